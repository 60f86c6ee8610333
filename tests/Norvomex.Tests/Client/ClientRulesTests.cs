using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using GalaSoft.MvvmLight.Threading;
using Norvomex.Foundation.Core;
using Norvomex.Helper;
using Norvomex.Model;
using Norvomex.Models;
using Xunit;

namespace Norvomex.Tests.Client
{
    /// <summary>
    /// The parts of the desktop client that run without WPF: turning dropped or picked paths into
    /// the items a session sends, and the transfer-row rules of the records list.
    /// </summary>
    public class ClientRulesTests : IDisposable
    {
        private readonly string dir = Path.Combine(Path.GetTempPath(), "norvomex-client-" + Guid.NewGuid().ToString("N"));

        public ClientRulesTests()
        {
            Directory.CreateDirectory(dir);
        }

        public void Dispose()
        {
            Directory.Delete(dir, true);
        }

        [Fact]
        public void DroppedPathsBecomeOutboundFileAndFolderItems()
        {
            var photo = Path.Combine(dir, "Holiday.JPG");
            File.WriteAllBytes(photo, new byte[10]);
            var song = Path.Combine(dir, "song.mp3");
            File.WriteAllBytes(song, new byte[3]);
            var card = Path.Combine(dir, "card.vcf");
            File.WriteAllBytes(card, new byte[2]);
            var folder = Directory.CreateDirectory(Path.Combine(dir, "docs")).FullName;
            File.WriteAllBytes(Path.Combine(folder, "a.txt"), new byte[7]);
            File.WriteAllBytes(Path.Combine(folder, "b.txt"), new byte[5]);

            var items = StringConverterToCoreItemInfo.ConverterToCoreItemInfo(
                new[] { photo, Path.Combine(dir, "missing.txt"), song, card, folder }).ToList();

            Assert.Equal(4, items.Count);
            Assert.All(items, item => Assert.Equal(CoreShareType.Send, item.ShareType));
            var first = Assert.IsType<CoreFileInfo>(items[0]);
            Assert.Equal(CoreFileType.Picture, first.FileType);
            Assert.Equal(10, first.Length);
            Assert.Equal(CoreFileType.Music, ((CoreFileInfo)items[1]).FileType);
            Assert.NotEqual(CoreFileType.Apk, ((CoreFileInfo)items[2]).FileType);
            var docs = Assert.IsType<CoreDirectoryInfo>(items[3]);
            Assert.Equal("docs", docs.Name);
            Assert.Equal(12, docs.Length);
        }

        [Fact]
        public void NoPathsGiveNoItems()
        {
            Assert.Null(StringConverterToCoreItemInfo.ConverterToCoreItemInfo(null));
            Assert.Null(StringConverterToCoreItemInfo.ConverterToCoreItemInfo(new string[0]));
        }

        [Fact]
        public void ProgressFollowsBytesAndNeverGoesBack()
        {
            var path = Path.Combine(dir, "big.bin");
            File.WriteAllBytes(path, new byte[200]);
            var item = new ItemInfo { SourceItem = new CoreFileInfo(path) { Length = 200 } };

            item.BytesTransferred = 1;
            Assert.Equal(0, item.Progress);
            item.BytesTransferred = 101;
            Assert.Equal(50, item.Progress);
            item.BytesTransferred = 40;
            Assert.Equal(50, item.Progress);
            item.BytesTransferred = 200;
            Assert.Equal(100, item.Progress);
            item.BytesTransferred = 400;
            Assert.Equal(100, item.Progress);
        }

        [Fact]
        public void HistoryRecordIsReadBackWhenTheTimeSeparatorIsADot()
        {
            // The regional settings may make the time separator a dot.
            var culture = (CultureInfo)CultureInfo.InvariantCulture.Clone();
            culture.DateTimeFormat.TimeSeparator = ".";
            var saved = Thread.CurrentThread.CurrentCulture;
            DispatcherHelper.Initialize();
            var database = SQLiteDatabaseHelper.GetInstance(Path.Combine(dir, "History.db"), HistoryDatabase.TableName, HistoryDatabase.TableRowStructure);
            try
            {
                Thread.CurrentThread.CurrentCulture = culture;
                var sent = new HistoryRecord { Guid = "h1", Timestamp = new DateTime(2026, 3, 4, 5, 6, 7), DeviceName = "Phone-H", ItemFullPath = Path.Combine(dir, "a.txt") };
                Assert.True(database.AddRowDataToTable(HistoryDatabase.ConstructTableRowData(sent)));

                var records = HistoryDatabase.ParseRecordsFromDataReader(
                    database.QueryDataFromTable(HistoryDatabase.ConstructTableQueryCondition(DateTime.Now, 0)));

                var read = Assert.Single(records);
                Assert.Equal(sent.Timestamp, read.Timestamp);
            }
            finally
            {
                Thread.CurrentThread.CurrentCulture = saved;
                database.Dispose();
            }
        }

        [Fact]
        public void PairingPasswordStrengthFollowsThePassword()
        {
            var info = new SecureInfo();
            var changed = new System.Collections.Generic.List<string>();
            info.PropertyChanged += (s, e) => changed.Add(e.PropertyName);

            info.Password = "abcdefgh";
            var weak = info.SecureLevel;
            info.Password = "Abcd1234xyzQ";

            Assert.Contains("SecureLevel", changed);
            Assert.True(info.SecureLevel > weak);
        }
    }
}
