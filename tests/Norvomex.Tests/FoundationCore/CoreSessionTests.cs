using System.Threading;
using Norvomex.Foundation.Core;
using Xunit;

namespace Norvomex.Tests.FoundationCore
{
    /// <summary>
    /// The session status decides when a finished session is removed and reported.
    /// </summary>
    public class CoreSessionTests
    {
        private readonly CoreContext context;

        public CoreSessionTests()
        {
            // The context's download workers must not join xunit's synchronization context.
            SynchronizationContext current = SynchronizationContext.Current;
            SynchronizationContext.SetSynchronizationContext(null);
            context = new CoreContext();
            SynchronizationContext.SetSynchronizationContext(current);
        }

        [Theory]
        [InlineData(CoreSessionStatus.Cancelled, CoreItemStatus.Canceled, CoreItemStatus.Canceled)]
        [InlineData(CoreSessionStatus.Completed, CoreItemStatus.Transferred, CoreItemStatus.Canceled)]
        [InlineData(CoreSessionStatus.Failed, CoreItemStatus.Transferred, CoreItemStatus.Error)]
        [InlineData(CoreSessionStatus.Transferring, CoreItemStatus.Transferred, CoreItemStatus.Transferring)]
        public void EndStateFollowsTheItems(CoreSessionStatus expected, CoreItemStatus first, CoreItemStatus second)
        {
            var session = new CoreSession(context, "session", 2);
            session.AddItem(new CoreFileInfo("/tmp/a.txt") { Status = first });
            session.AddItem(new CoreFileInfo("/tmp/b.txt") { Status = second });

            Assert.Equal(expected, session.Status);
        }

        [Fact]
        public void SessionWaitsForAllItsItems()
        {
            var session = new CoreSession(context, "session", 2);
            session.AddItem(new CoreFileInfo("/tmp/a.txt") { Status = CoreItemStatus.Canceled });

            Assert.Equal(CoreSessionStatus.Pending, session.Status);
        }
    }
}
