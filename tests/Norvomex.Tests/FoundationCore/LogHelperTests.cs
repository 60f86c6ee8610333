using System;
using System.IO;
using NLog;
using Norvomex.Foundation.Helper;
using Xunit;

namespace Norvomex.Tests.FoundationCore
{
    public class LogHelperTests
    {
        [Fact]
        public void LoggerWritesTheDailyFile()
        {
            string folder = Path.Combine(Path.GetTempPath(), "logs-" + Guid.NewGuid().ToString("N"));
            LogHelper.InitiateLogger(folder);

            LogManager.GetLogger("LogHelperTests").Error("written {0}", 42);
            LogManager.GetLogger("LogHelperTests").Info("below the level");
            LogManager.Flush();

            string text = File.ReadAllText(Path.Combine(folder, DateTime.Now.ToString("yyyy-MM-dd") + ".log"));
            Assert.Contains("|ERROR|LogHelperTests|written 42", text);
            Assert.DoesNotContain("below the level", text);
        }
    }
}
