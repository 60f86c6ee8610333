using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using Norvomex.Foundation.Core;
using Norvomex.Helper;
using Norvomex.Model;
using Xunit;

namespace Norvomex.Tests.Client
{
    /// <summary>
    /// The client's trusted devices, kept by BuddyDatabase in Buddy.db under DataLocation (the test
    /// home). BuddyViewModel can't load here (its CollectionViewSource is WPF), so these go through
    /// the store it calls: it lists GetAllRecords, IsTrusted looks for the Id in that list, Remove
    /// calls RemoveRecord, and Remove all calls RemoveRecord for each stored device. A restart is
    /// a new store on the same file.
    /// </summary>
    public class TrustedDevicesListTests
    {
        public TrustedDevicesListTests()
        {
            // The client's first start (the guide) has saved its configuration there by then.
            Directory.CreateDirectory(ConfigurationManager.DataLocation);
        }

        private static BuddyDatabase Open()
        {
            return new BuddyDatabase(Path.Combine(ConfigurationManager.DataLocation, "Buddy.db"));
        }

        private static BuddyRecord Trust(BuddyDatabase store, string name)
        {
            var record = new BuddyRecord { Id = Guid.NewGuid().ToString("N"), Name = name, Avatar = CoreAvatar.Avatar02 };
            Assert.True(store.AddRecord(record));
            return record;
        }

        [Fact]
        public void TrustedDeviceIsListedAfterARestart()
        {
            var store = Open();
            var record = Trust(store, "Phone-A");
            store.Dispose();

            var restarted = Open();
            try
            {
                var listed = Assert.Single(restarted.GetAllRecords(), r => r.Id == record.Id);
                Assert.Equal("Phone-A", listed.Name);
                Assert.Equal(CoreAvatar.Avatar02, listed.Avatar);
                Assert.True(restarted.HasRecords);
            }
            finally
            {
                restarted.Dispose();
            }
        }

        [Fact]
        public void TrustedDeviceIsListedWhenTheTimeSeparatorIsADot()
        {
            // The regional settings may make the time separator a dot.
            var culture = (CultureInfo)CultureInfo.InvariantCulture.Clone();
            culture.DateTimeFormat.TimeSeparator = ".";
            var saved = Thread.CurrentThread.CurrentCulture;
            var store = Open();
            try
            {
                Thread.CurrentThread.CurrentCulture = culture;
                var record = Trust(store, "Phone-T");

                Assert.Single(store.GetAllRecords(), r => r.Id == record.Id);
            }
            finally
            {
                Thread.CurrentThread.CurrentCulture = saved;
                store.Dispose();
            }
        }

        [Fact]
        public void RemoveTakesOneDeviceOut()
        {
            var store = Open();
            var removed = Trust(store, "Phone-R");
            var kept = Trust(store, "Phone-K");

            Assert.True(store.RemoveRecord(removed));
            var ids = store.GetAllRecords().Select(r => r.Id).ToList();
            store.Dispose();

            Assert.DoesNotContain(removed.Id, ids);
            Assert.Contains(kept.Id, ids);
        }

        [Fact]
        public void RenameAfterTheListWasClosedIsKept()
        {
            // Closing the list disposes the store; reopening it uses the same store again.
            var store = Open();
            var record = Trust(store, "Phone-U");
            store.Dispose();

            record.Name = "Phone-V";
            Assert.True(store.UpdateRecord(record));
            var listed = Assert.Single(store.GetAllRecords(), r => r.Id == record.Id);
            store.Dispose();
            Assert.Equal("Phone-V", listed.Name);
        }

        [Fact]
        public void RemoveAllLeavesNoneAlsoAfterARestart()
        {
            var store = Open();
            Trust(store, "Phone-1");
            Trust(store, "Phone-2");

            foreach (var record in store.GetAllRecords())
            {
                store.RemoveRecord(record);
            }
            Assert.Empty(store.GetAllRecords());
            Assert.False(store.HasRecords);
            store.Dispose();

            var restarted = Open();
            try
            {
                Assert.Empty(restarted.GetAllRecords());
                Assert.False(restarted.HasRecords);
            }
            finally
            {
                restarted.Dispose();
            }
        }
    }
}
