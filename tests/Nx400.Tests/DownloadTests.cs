/*
 * Tests FTP download of recordings from the NX400 recorder: building remote file names for a
 * period, checking a local folder for them, and downloading synchronously or with events, plus the
 * log lines for FTP and login failures. xUnit builds a new instance per test, so each test gets
 * its own temporary folder, created in the constructor and deleted in Dispose. Every period goes
 * through At, so all times are recorder local time, and commands are queried only after AfterLogOn
 * has run on the equipment.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Lorvolin.Bus.Asx.FW.Common;
using Lorvolin.Bus.Asx.FW.DateLib;
using Lorvolin.Bus.Asx.FW.Equipments;
using Lorvolin.Bus.Asx.Logic.ASDBRemoteObject;
using Lorvolin.Bus.Asx.Logic.Equipments.Common;
using Lorvolin.Bus.Asx.Logic.Equipments.Nx400;
using Xunit;

namespace Nx400.Tests
{
    [Collection("Recorder")]
    public class DownloadTests : IDisposable
    {
        /// <summary>Equipment 7 of ASDB.xml: the NX400 stand-in with a wrong login password</summary>
        private const int WrongPasswordId = 7;
        /// <summary>
        /// Prefix of every local file name, put in front of the remote name.
        /// </summary>
        private const string Host = "127.0.0.1_";

        private readonly RecorderFixture _fixture;
        private readonly string _folder;

        public DownloadTests(RecorderFixture fixture)
        {
            _fixture = fixture;
            _folder = Path.Combine(Path.GetTempPath(), "Nx400DownloadTests-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(_folder);
        }

        public void Dispose()
        {
            // Deleted recursively, so the files a test downloaded need no removal one by one.
            Directory.Delete(_folder, true);
        }

        /// <summary>Recorder local time (time zone 540 minutes, no summer time)</summary>
        private static AsDateTime At(string localTime)
        {
            // Only the time of day comes from the string and the day is fixed; the HH:mm form has
            // zero seconds, while "10:31:30" keeps its 30.
            DateTime t = DateTime.ParseExact(localTime, new[] { "HH:mm", "HH:mm:ss" }, CultureInfo.InvariantCulture, DateTimeStyles.None);
            return AsDateTime.FromLocalTime(new DateTime(2024, 5, 1, t.Hour, t.Minute, t.Second), 540, false);
        }

        /// <summary>The equipment after log-on settings (the client copies the login to the FTP account there)</summary>
        private static Nx400Component Equipment(int id)
        {
            Nx400Component equipment = (Nx400Component)EquipmentManager.Instance.GetEquipment(id);
            equipment.AfterLogOn(0);
            return equipment;
        }

        private static IFtpDownload Query(int id)
        {
            // Called for its side effect: the FTP account must be set up before the command is
            // built.
            Equipment(id);
            CommandInfo info = EquipmentManager.Instance.QueryCommand(id, "FtpDownload", null);
            Assert.Equal(CommandStatus.OK, info.CommandStatus);
            return (IFtpDownload)info.Command;
        }

        [Fact]
        public void ListCheckAndDownloadSynchronously()
        {
            IFtpDownload download = Query(RecorderFixture.Nx400Id);
            // With true as the fourth argument each channel gives an .n3r and an .n3a name,
            // channel by channel; the 15-minute period becomes the duration part 1500.
            Collection<string> names = download.GetDownloadFileNames(new[] { 1, 2 }, At("10:00"), At("10:15"), true, EXTENSION.RawFormat);
            Assert.Equal(new[] { Host + "001_240501100000_1500.n3r", Host + "001_240501100000_1500.n3a",
                Host + "002_240501100000_1500.n3r", Host + "002_240501100000_1500.n3a" }, names);
            // The fresh folder holds none of the names, so the check gives 0; after the download
            // it gives 1.
            Assert.Equal(0, download.CheckFileNameINFolder(names, _folder, false));
            int ftpOn = _fixture.Nx400.FtpOnCount;

            // The synchronous download returns 0 when every file arrives.
            Assert.Equal(0, download.SvStartDownloadFiles(names, _folder, false, false, false));

            // Each file holds the remote name that was requested: the local name without the
            // prefix, with "_00_00_00" inserted at index 21, right after the 21-character
            // channel_start_duration part.
            Assert.All(names, n => Assert.Contains("FILE=" + n.Substring(Host.Length).Insert(21, "_00_00_00"), File.ReadAllText(Path.Combine(_folder, n))));
            Assert.Empty(Directory.GetFiles(_folder, "*.tmp"));
            Assert.Equal(1, download.CheckFileNameINFolder(names, _folder, false));
            // A higher FTP_On count shows the download switched the recorder's FTP on first.
            Assert.True(_fixture.Nx400.FtpOnCount > ftpOn);
            Assert.Empty(_fixture.Nx400.HeldUids);

            // a channel the recorder does not record: FTP 550 on every try
            Collection<string> missing = download.GetDownloadFileNames(new[] { 3 }, At("10:00"), At("10:15"), false, EXTENSION.RawFormat);
            // One failed file makes the result 1 and leaves no partial file behind.
            Assert.Equal(1, download.SvStartDownloadFiles(missing, _folder, false, false, false));
            Assert.False(File.Exists(Path.Combine(_folder, missing[0])));
        }

        /// <summary>
        /// Raw names (infoDir -1) are cut at quarter hours, the last keeping its remaining length:
        /// 10:00 to 10:40 gives 1500, 1500 and 1000, 10:31:30 makes the last 0130, and 10:30 gives
        /// just two. Info names (.n3n) are cut per hour, 6000 then 1530; with infoDir 0 the last
        /// part is one minute short, so a quarter hour gives 1400 and a 30-second period no name,
        /// while 1 gives 0030. A start after the end gives an empty list for info names.
        /// </summary>
        [Theory]
        [InlineData("10:00", "10:40", -1, "001_240501100000_1500.n3r 001_240501101500_1500.n3r 001_240501103000_1000.n3r")]
        [InlineData("10:00", "10:31:30", -1, "001_240501100000_1500.n3r 001_240501101500_1500.n3r 001_240501103000_0130.n3r")]
        [InlineData("10:00", "10:30", -1, "001_240501100000_1500.n3r 001_240501101500_1500.n3r")]
        [InlineData("10:00", "10:15", 0, "001_240501100000_1400.n3n")]
        [InlineData("10:00", "10:15", 1, "001_240501100000_1500.n3n")]
        [InlineData("10:00", "11:16:30", 0, "001_240501100000_6000.n3n 001_240501110000_1530.n3n")]
        [InlineData("10:00", "10:00:30", 1, "001_240501100000_0030.n3n")]
        [InlineData("10:00", "10:00:30", 0, "")]
        [InlineData("10:15", "10:00", 0, "")]
        [InlineData("10:15", "10:00", 1, "")]
        public void NamesForAPeriod(string start, string end, int infoDir, string expected)
        {
            IFtpDownload download = Query(RecorderFixture.Nx400Id);
            Collection<string> names = infoDir < 0
                ? download.GetDownloadFileNames(new[] { 1 }, At(start), At(end), false, EXTENSION.RawFormat)
                : download.GetDownloadInfoFileNames(new[] { 1 }, At(start), At(end), infoDir, EXTENSION.RawFormat);
            Assert.Equal(expected.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries).Select(n => Host + n), names);
        }

        [Fact]
        public void StartAfterEndAndMp4Names()
        {
            IFtpDownload download = Query(RecorderFixture.Nx400Id);
            // Raw names throw ArgumentException for a start after the end, unlike the info names
            // above; MP4 with true gives a single .mp4 name with no companion.
            Assert.Throws<ArgumentException>(() => download.GetDownloadFileNames(new[] { 1 }, At("10:15"), At("10:00"), false, EXTENSION.RawFormat));
            Assert.Equal(new[] { Host + "002_240501100000_0500.mp4" },
                download.GetDownloadFileNames(new[] { 2 }, At("10:00"), At("10:05"), true, EXTENSION.Mp4Format));
        }

        [Fact]
        public void FolderCheck()
        {
            IFtpDownload download = Query(RecorderFixture.Nx400Id);
            // Only the second name has a local file, stored with "_SD" before its extension: the
            // check finds it when the third argument is true and not when it is false, a missing
            // folder gives -1 and a null list throws.
            Collection<string> names = new Collection<string> { Host + "001_240501100000_1500.n3r", Host + "002_240501100000_1500.n3r" };
            File.WriteAllText(Path.Combine(_folder, Host + "002_240501100000_1500_SD.n3r"), "x");

            Assert.Equal(1, download.CheckFileNameINFolder(names, _folder, true));
            Assert.Equal(0, download.CheckFileNameINFolder(names, _folder, false));
            Assert.Equal(-1, download.CheckFileNameINFolder(names, Path.Combine(_folder, "none"), false));
            Assert.Throws<ArgumentNullException>(() => download.CheckFileNameINFolder(null, _folder, false));
        }

        [Fact]
        public void AsynchronousDownloadWithEvents()
        {
            // The events come through Control.BeginInvoke on the thread that built the component: it is built
            // here, on the test thread, which pumps its messages until the final event.
            using (DownloadComponent download = new DownloadComponent(Equipment(RecorderFixture.Nx400Id)))
            {
                List<DownloadEventArgs> events = new List<DownloadEventArgs>();
                DownloadFinalEventArgs final = null;
                download.DownloadEvent += (s, e) => events.Add(e);
                download.DownloadFinalEvent += (s, e) => final = e;
                Collection<string> names = download.GetDownloadFileNames(new[] { 1, 2 }, At("10:00"), At("10:15"), false, EXTENSION.RawFormat);
                names.Add(Host + "001_240501101400_0100.n3r"); // written short by the recorder (damaged)
                names.Add(Host + "003_240501100000_1500.n3r"); // not recorded
                int ftpOn = _fixture.Nx400.FtpOnCount;

                // With these arguments the events and local files use "_SD" before the extension
                // and, as the content check below shows, the file is requested with "_80_00_00"
                // instead of "_00_00_00".
                download.StartDownloadFiles(names, _folder, true, true, false);
                DateTime limit = DateTime.UtcNow.AddSeconds(60);
                // Waits for the final event and two events per file, downloading then the result,
                // so 8 here, pumping messages so the BeginInvoke calls run; the 60-second limit
                // keeps a lost event from hanging the run.
                while ((final == null || events.Count < 2 * names.Count) && DateTime.UtcNow < limit)
                {
                    Application.DoEvents();
                    System.Threading.Thread.Sleep(20);
                }

                Assert.NotNull(final);
                Assert.Equal(ViewerCopyResult.Succeed, final.Result);
                // The viewer installer is copied into the folder alongside the recordings.
                Assert.True(File.Exists(Path.Combine(_folder, "n3vsetupnx.exe")));
                string[] sd = names.Select(n => n.Insert(n.LastIndexOf('.'), "_SD")).ToArray();
                // Expected result per name in order: two normal files, the short-written one
                // damaged, the unrecorded one an FTP error.
                DownloadStatus[] results = { DownloadStatus.Normal, DownloadStatus.Normal, DownloadStatus.FileDamage, DownloadStatus.FTPError };
                // Each file's two events, not their order: Mono's X11 message queue loses the order of BeginInvoke
                // calls when its ring buffer grows while wrapped (XEventQueue.XQueue.Grow)
                Assert.Equal(sd.SelectMany((n, i) => new[] { n + "|" + DownloadStatus.FTPDownloading, n + "|" + results[i] }).OrderBy(n => n, StringComparer.Ordinal),
                    events.Select(e => e.FileName + "|" + e.Status).OrderBy(n => n, StringComparer.Ordinal));
                // TotalCount is 4, the number of names, on every event.
                Assert.All(events, e => Assert.Equal(4, e.TotalCount));
                Assert.Contains("FILE=001_240501100000_1500_80_00_00.n3r", File.ReadAllText(Path.Combine(_folder, sd[0])));
                Assert.True(File.Exists(Path.Combine(_folder, sd[1])));
                // The damaged file is not kept.
                Assert.False(File.Exists(Path.Combine(_folder, sd[2])));
                Assert.Empty(Directory.GetFiles(_folder, "*.tmp"));
                Assert.True(_fixture.Nx400.FtpOnCount > ftpOn);
                Assert.Empty(_fixture.Nx400.HeldUids);
                // The unrecorded channel's 550 reply is logged with the user of the FTP account.
                Assert.Contains(ASDBRemoteObjectManager.Instance.ASDB.Logs, l => l.StartsWith("SystemError SYS_LOG_DOWNLOAD_OTHERS_ERR/[550] equipment=1 camera=0 user=admin"));
            }
        }

        [Fact]
        public void LoginFailureIsLogged()
        {
            // Equipment 7's password is wrong: the recorder log-on fails (no FTP_On is sent) and the FTP login
            // with the same account is refused with 530.
            IFtpDownload download = Query(WrongPasswordId);
            Collection<string> names = download.GetDownloadFileNames(new[] { 1 }, At("10:00"), At("10:15"), false, EXTENSION.RawFormat);

            // The run returns 1, writes exactly one login-error line for equipment 7, leaves the
            // folder empty and holds no UID.
            Assert.Equal(1, download.SvStartDownloadFiles(names, _folder, false, false, false));

            Assert.Single(ASDBRemoteObjectManager.Instance.ASDB.Logs, l => l == "SystemError SYS_LOG_DOWNLOAD_LOGIN_ERR equipment=7 camera=0 user=admin");
            Assert.Empty(Directory.GetFiles(_folder));
            Assert.Empty(_fixture.Nx400.HeldUids);
        }
    }
}
