using System;
using System.Globalization;
using System.Resources;
using Norvomex.Resource.Text;
using Xunit;

namespace Norvomex.Tests.Resource
{
    using Common = Norvomex.Resource.Text.Common;

    /// <summary>
    /// The string classes' .resources, as their ResourceManagers find them in NorvoMex.Resource.
    /// Mono cannot build those ResourceManagers: it looks for NeutralResourcesLanguage among the
    /// assembly's attributes and fails on the WPF ThemeInfo attribute (no PresentationFramework
    /// here). So the tests open the same manifest resources with a ResourceSet.
    /// </summary>
    public class TextTests
    {
        private static string Read(Type textClass, string name)
        {
            string resourceName = textClass.FullName + ".resources";
            using (var stream = textClass.Assembly.GetManifestResourceStream(resourceName))
            {
                Assert.True(stream != null, resourceName);
                using (var set = new ResourceSet(stream))
                {
                    return set.GetString(name);
                }
            }
        }

        [Fact]
        public void EveryStringTheCallersReadIsPresent()
        {
            var strings = new[]
            {
                Tuple.Create(typeof(Common), nameof(Common.Lang)), Tuple.Create(typeof(Common), nameof(Common.HelpPath)),
                Tuple.Create(typeof(Dialog), nameof(Dialog.ConnectionReject)), Tuple.Create(typeof(Dialog), nameof(Dialog.ExitPrompt)),
                Tuple.Create(typeof(Dialog), nameof(Dialog.SetPasswrod)), Tuple.Create(typeof(MyPhonePage), nameof(MyPhonePage.ConnectToMyPhone)),
                Tuple.Create(typeof(ScanPC), nameof(ScanPC.Tips_Initializing)), Tuple.Create(typeof(ScanPC), nameof(ScanPC.Tips_hotspot_not_sup)),
                Tuple.Create(typeof(WlanConnection), nameof(WlanConnection.SecureCode)),
            };
            foreach (var s in strings)
            {
                Assert.False(string.IsNullOrEmpty(Read(s.Item1, s.Item2)), s.Item2);
            }
            // The updater and the bulletin library match this against their language filters.
            Assert.Equal("en", new CultureInfo(Read(typeof(Common), nameof(Common.Lang))).TwoLetterISOLanguageName);
        }

        [Fact]
        public void FormattedStringsTakeTheCallersArguments()
        {
            // Each format string with the number of arguments its caller passes.
            var formats = new[]
            {
                Tuple.Create(typeof(Common), nameof(Common.PortOcuppied), 1), Tuple.Create(typeof(Dialog), nameof(Dialog.ExitPromptPC), 1),
                Tuple.Create(typeof(Dialog), nameof(Dialog.HistoryReceiveTitle), 2), Tuple.Create(typeof(Dialog), nameof(Dialog.HistorySendTitle), 2),
                Tuple.Create(typeof(Dialog), nameof(Dialog.InputPassword), 1), Tuple.Create(typeof(Dialog), nameof(Dialog.PeerRequestMessage), 1),
                Tuple.Create(typeof(Dialog), nameof(Dialog.RemoteRequestMessage), 1), Tuple.Create(typeof(MyPhonePage), nameof(MyPhonePage.MyPhone), 1),
                Tuple.Create(typeof(MyPhonePage), nameof(MyPhonePage.MyPhoneOffline), 1), Tuple.Create(typeof(ScanPC), nameof(ScanPC.Can_Update), 1),
                Tuple.Create(typeof(ScanPC), nameof(ScanPC.Connecting_Text), 1), Tuple.Create(typeof(WlanConnection), nameof(WlanConnection.ConnectedTips), 1),
            };
            foreach (var format in formats)
            {
                var args = new object[format.Item3];
                for (int i = 0; i < args.Length; i++)
                {
                    args[i] = "<arg" + i + ">";
                }
                // A placeholder beyond the caller's arguments throws FormatException here.
                string text = string.Format(Read(format.Item1, format.Item2), args);
                foreach (var arg in args)
                {
                    Assert.Contains((string)arg, text);
                }
            }
        }
    }
}
