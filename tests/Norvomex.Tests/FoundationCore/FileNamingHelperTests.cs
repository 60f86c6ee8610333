using System;
using System.IO;
using Norvomex.Foundation.Helper;
using Xunit;

namespace Norvomex.Tests.FoundationCore
{
    public class FileNamingHelperTests
    {
        [Fact]
        public void ClashingNameGetsTheFirstFreeNumber()
        {
            string folder = Path.Combine(Path.GetTempPath(), "naming-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            File.WriteAllText(Path.Combine(folder, "photo (1).jpg"), string.Empty);

            Assert.Equal(Path.Combine(folder, "photo (2).jpg"), FileNamingHelper.GetNewName(Path.Combine(folder, "photo.jpg")));
            Assert.Equal(Path.Combine(folder, "notes (1)"), FileNamingHelper.GetNewName(Path.Combine(folder, "notes")));
        }
    }
}
