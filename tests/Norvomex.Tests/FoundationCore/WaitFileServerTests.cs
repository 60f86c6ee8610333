using System;
using System.Collections.Generic;
using System.Threading;
using Norvomex.Foundation.WaitFile;
using Xunit;

namespace Norvomex.Tests.FoundationCore
{
    /// <summary>
    /// A later start of the client hands its file arguments to the running one, as App does; the
    /// later start runs in an AppDomain of its own.
    /// </summary>
    public class WaitFileServerTests
    {
        [Fact]
        public void LaterStartHandsItsFilesToTheRunningOne()
        {
            AppDomain later = AppDomain.CreateDomain("later start", null, AppDomain.CurrentDomain.SetupInformation);
            later.SetData("files", new[] { "/home/u/a.txt", "/home/u/Photos", "/home/u/b c.txt" });
            later.DoCallBack(LaterStart);
            Assert.False((bool)later.GetData("sent"));

            var added = new SemaphoreSlim(0);
            WaitFileServer.Instance.AddFile += (s, e) => added.Release();
            WaitFileServer.Instance.Start();
            later.DoCallBack(LaterStart);
            Assert.True((bool)later.GetData("sent"));

            var files = new List<string>();
            for (int i = 0; i < 3; i++)
            {
                Assert.True(added.Wait(TimeSpan.FromSeconds(10)));
                files.Add(WaitFileServer.Instance.GetFile());
            }
            Assert.Equal(new[] { "/home/u/a.txt", "/home/u/Photos", "/home/u/b c.txt" }, files);
        }

        private static void LaterStart()
        {
            AppDomain domain = AppDomain.CurrentDomain;
            domain.SetData("sent", WaitFileServer.Send((string[])domain.GetData("files")));
        }
    }
}
