/*
 * Exercises the recorder Play command of equipment Nx400Id: start and stop, fast, reverse, frame
 * and jump playback, HDD standby retries, logon failure, shared-memory failure and argument
 * checks. Players are WebMediaActiveX objects made through EquipmentManager and bound to the
 * channel of their ASDB camera. The recorder fixture reports the play mode and step it received
 * for the component's UID, and the tests compare these with the player's status, show mode, speed
 * and frame time. Stop is the usual ending: it stops play and asserts that the UID was released
 * and cleared, so each test leaves the shared recorder logged off. Error events are collected
 * under a lock because they may be raised on other threads.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using Lorvolin.Bus.Asx.FW.Common;
using Lorvolin.Bus.Asx.FW.Equipments;
using Lorvolin.Bus.Asx.Logic.ASDBRemoteObject;
using Lorvolin.Bus.Asx.Logic.DataModel.OperationDataModel;
using Lorvolin.Bus.Asx.Logic.Equipments.Common;
using Lorvolin.Bus.Asx.Logic.Equipments.Nx400;
using Xunit;

namespace Nx400.Tests
{
    [Collection("Recorder")]
    public class PlayTests
    {
        private readonly RecorderFixture _fixture;

        public PlayTests(RecorderFixture fixture)
        {
            _fixture = fixture;
        }

        private static Nx400Component Nx400
        {
            // Read from the manager on each access, so tests always see the current component and
            // its current UID.
            get { return (Nx400Component)EquipmentManager.Instance.GetEquipment(RecorderFixture.Nx400Id); }
        }

        private static PlayComponent Play
        {
            get { return (PlayComponent)EquipmentManager.Instance.QueryCommand(RecorderFixture.Nx400Id, "Play", null).Command; }
        }

        /// <summary>A player as the host makes it (channel from the ASDB camera)</summary>
        private static WebMediaActiveX NewPlayer(int equipmentId, int cameraId)
        {
            // The channel comes from the ASDB camera record rather than the camera id, so camera
            // 101 plays channel 1.
            WebMediaActiveX ax = (WebMediaActiveX)EquipmentManager.Instance.NewVideoActiveX(equipmentId, cameraId, "WebMedia");
            CameraModel camera = new CameraModel();
            ASDBRemoteObjectManager.Instance.ASDB.GetCameraInfo(cameraId, ref camera);
            ax.ChannelNo = (short)camera.ChannelId;
            ax.Tag = 0;
            return ax;
        }

        /// <summary>Starts a player of camera 101 (ch1 H.264)</summary>
        private static WebMediaActiveX[] Started()
        {
            WebMediaActiveX[] ax = { NewPlayer(RecorderFixture.Nx400Id, 101) };
            Assert.True(Play.StartPlay(ax, 1));
            return ax;
        }

        /// <summary>Stops, logs off and checks the UID is released</summary>
        private void Stop(WebMediaActiveX[] ax)
        {
            // The UID is read before stopping because stopping the last player logs off and clears
            // Uid to "".
            int uid = Nx400.UID;
            Assert.True(Play.StopPlay(ax, NetworkErrorStatus.NORMAL, 1));
            Assert.Equal(VideoActiveXStatus.NORMAL, ax[0].Status);
            Assert.False(ax[0].IsPlaying);
            Assert.DoesNotContain(uid, _fixture.Nx400.HeldUids);
            Assert.Equal("", Nx400.Uid);
        }

        [Fact]
        public void QueryCommandStartFastPlayStop()
        {
            CommandInfo info = EquipmentManager.Instance.QueryCommand(RecorderFixture.Nx400Id, "Play", null);
            Assert.Equal(CommandStatus.OK, info.CommandStatus);
            PlayComponent play = (PlayComponent)info.Command;
            WebMediaActiveX[] ax = { NewPlayer(RecorderFixture.Nx400Id, 101) };

            // After StartPlay, the recorder must be in mode 1 for this UID, and the player must be
            // playing forward from a camera.cgi request for channel 1 with a frame time set.
            Assert.True(play.StartPlay(ax, 1));
            Assert.Equal(1, _fixture.Nx400.GetPlayMode(Nx400.UID));
            Assert.Equal(VideoActiveXStatus.PLAY, ax[0].Status);
            Assert.True(ax[0].IsPlaying);
            Assert.Equal((int)AxShowModeValue.FORWARD, ax[0].ShowMode);
            Assert.Contains("/cgi-bin/camera.cgi?UID=" + Nx400.Uid + "&CAM=1", ax[0].PlayRequestUrl);
            Assert.False(string.IsNullOrEmpty(ax[0].FrameDate));

            // Two calls leave the recorder at step 2 in mode 3; FRAME_4_SMOOTH is what
            // StepGivesSpeed expects for step 2 with smoothing off.
            Assert.True(play.FastPlay(ax, 1, 0, 0));
            Assert.True(play.FastPlay(ax, 1, 0, 0));
            Assert.Equal(3, _fixture.Nx400.GetPlayMode(Nx400.UID));
            Assert.Equal(2, _fixture.Nx400.GetPlayStep(Nx400.UID));
            Assert.True(ax[0].IsPlaying);
            Assert.Equal((int)PlayRepFps.FRAME_4_SMOOTH, ax[0].FastPlay);

            Stop(ax);
        }

        [Theory]
        [InlineData(false, 1, PlayRepFps.FRAME_NONE_SKIP)]
        [InlineData(false, 2, PlayRepFps.FRAME_4_SMOOTH)]
        [InlineData(false, 3, PlayRepFps.FRAME_8_SMOOTH)]
        [InlineData(false, 4, PlayRepFps.FRAME_16_SMOOTH)]
        [InlineData(false, 5, PlayRepFps.FRAME_32_SMOOTH)]
        [InlineData(false, 6, PlayRepFps.FRAME_48_SMOOTH)]
        [InlineData(false, 7, PlayRepFps.FRAME_96_SMOOTH)]
        [InlineData(true, 1, PlayRepFps.FRAME_NONE_SKIP)]
        [InlineData(true, 2, PlayRepFps.FRAME_2_SMOOTH)]
        [InlineData(true, 3, PlayRepFps.FRAME_4_SMOOTH)]
        [InlineData(true, 4, PlayRepFps.FRAME_8_SMOOTH)]
        [InlineData(true, 5, PlayRepFps.FRAME_16_SMOOTH)]
        [InlineData(true, 6, PlayRepFps.FRAME_32_SMOOTH)]
        [InlineData(true, 7, PlayRepFps.FRAME_48_SMOOTH)]
        public void StepGivesSpeed(bool smooth, int step, PlayRepFps speed)
        {
            WebMediaActiveX[] ax = Started();
            // The registry-style setting is changed before the fast play, and the player's
            // SmoothFastPlay must then report ON or OFF to match.
            ax[0].SmoothFastPlayModeReg = smooth ? 1 : 0;

            Assert.True(Play.DirectFastPlay(ax, step, 1, 0, 0));
            Assert.Equal(step, _fixture.Nx400.GetPlayStep(Nx400.UID));
            Assert.Equal((int)speed, ax[0].FastPlay);
            Assert.Equal((int)(smooth ? ApiConst.SmoothFastPlay.ON : ApiConst.SmoothFastPlay.OFF), ax[0].SmoothFastPlay);
            Assert.Equal((int)AxShowModeValue.FORWARD, ax[0].ShowMode);

            Stop(ax);
        }

        [Theory]
        [InlineData("BackPlay", 2, AxShowModeValue.BACK, true)]
        [InlineData("BackFastPlay", 4, AxShowModeValue.BACK, true)]
        [InlineData("Pause", 5, AxShowModeValue.FORWARD, false)]
        [InlineData("FramePlay", 5, AxShowModeValue.FORWARD, false)]
        [InlineData("BackFramePlay", 5, AxShowModeValue.BACK, false)]
        [InlineData("Skip", 1, AxShowModeValue.FORWARD, true)]
        [InlineData("GoToLast", 1, AxShowModeValue.FORWARD, true)]
        public void ReplyModeDecidesPlayer(string command, int mode, AxShowModeValue showMode, bool playing)
        {
            WebMediaActiveX[] ax = Started();
            // Pausing first makes every command start from the same still frame, which the
            // FramePlay rows measure from.
            Assert.True(Play.Pause(ax, 1));
            DateTime before = Frame(ax[0]);

            bool ret;
            switch (command)
            {
                case "BackPlay": ret = Play.BackPlay(ax, 1); break;
                case "BackFastPlay": ret = Play.BackFastPlay(ax, 1); break;
                case "Pause": ret = Play.Pause(ax, 1); break;
                case "FramePlay": ret = Play.FramePlay(ax, 1); break;
                case "BackFramePlay": ret = Play.BackFramePlay(ax, 1); break;
                case "Skip": ret = Play.Skip(ax, 1); break;
                default: ret = Play.GoToLast(ax, 1); break;
            }

            Assert.True(ret);
            Assert.Equal(mode, _fixture.Nx400.GetPlayMode(Nx400.UID));
            Assert.Equal((int)showMode, ax[0].ShowMode);
            Assert.Equal(playing, ax[0].IsPlaying);
            Assert.Equal(VideoActiveXStatus.PLAY, ax[0].Status);
            if (command.EndsWith("FramePlay", StringComparison.Ordinal))
            {
                // one frame (about 33 ms) in the play direction
                double moved = (Frame(ax[0]) - before).TotalMilliseconds * (showMode == AxShowModeValue.BACK ? -1 : 1);
                Assert.InRange(moved, 10, 60);
            }

            Stop(ax);
        }

        [Fact]
        public void JumpFromReverseResendsBackPlay()
        {
            WebMediaActiveX[] ax = Started();
            Assert.True(Play.BackPlay(ax, 1));
            Assert.True(Play.Pause(ax, 1));
            DateTime before = Frame(ax[0]);

            // Jumping while paused after reverse play must resend back play: mode 2, show mode
            // BACK and the player running.
            Assert.True(Play.Jump(ax, TimeSpan.FromSeconds(10), SdSearchStatus.Quit, 1, 0, 0));

            Assert.Equal(2, _fixture.Nx400.GetPlayMode(Nx400.UID));
            Assert.Equal((int)AxShowModeValue.BACK, ax[0].ShowMode);
            Assert.True(ax[0].IsPlaying);
            // The frame must land between 9 and 10.1 s after the paused frame for the 10 s jump.
            Assert.InRange((Frame(ax[0]) - before).TotalSeconds, 9, 10.1);

            Stop(ax);
        }

        [Fact]
        public void SleepingRecorderIsRetried()
        {
            List<NetworkErrorStatus> events = new List<NetworkErrorStatus>();
            EventHandler<NetworkErrorEventArgs> handler = (s, e) => { lock (events) { events.Add(e.Status); } };
            ErrorEventManager.Instance.NetworkError += handler;
            // Stays null if Started throws, so the finally block only stops a player that actually
            // started.
            WebMediaActiveX[] ax = null;
            try
            {
                // The fixture answers the next two play requests as HDD standby; Started must
                // retry past both, which leaves the counter at 0, raises two SLEEP_PROGRESS events
                // and finishes with SLEEP_END.
                _fixture.Nx400.HddStandbyReplies = 2;
                ax = Started();

                Assert.Equal(0, _fixture.Nx400.HddStandbyReplies);
                Assert.Equal(1, _fixture.Nx400.GetPlayMode(Nx400.UID));
                Assert.True(ax[0].IsPlaying);
                Assert.False(Nx400.Status.Data.Sleep);
                lock (events)
                {
                    Assert.Equal(2, events.Count(s => s == NetworkErrorStatus.CNX_SLEEP_PROGRESS));
                    Assert.Equal(NetworkErrorStatus.CNX_SLEEP_END, events.Last());
                }
            }
            finally
            {
                ErrorEventManager.Instance.NetworkError -= handler;
                // Reset here so that a failed assertion cannot leave the recorder answering
                // standby to later tests.
                _fixture.Nx400.HddStandbyReplies = 0;
                if (ax != null)
                {
                    Stop(ax);
                }
            }
        }

        [Fact]
        public void LogOnFailureFiresStreamStartConnectionOnly()
        {
            List<NetworkErrorStatus> events = new List<NetworkErrorStatus>();
            EventHandler<NetworkErrorEventArgs> handler = (s, e) => { lock (events) { events.Add(e.Status); } };
            List<string> taken = new List<string>();
            ErrorEventManager.Instance.NetworkError += handler;
            try
            {
                // every UID of the recorder is held by other clients
                string uid;
                // Logs on as another client until the reply carries no UID, so the component's own
                // logon will find none free; every UID taken is logged out in finally.
                while ((uid = Recorder("login.cgi?RAND=1", true)) != null)
                {
                    taken.Add(uid);
                }
                WebMediaActiveX[] ax = { NewPlayer(RecorderFixture.Nx400Id, 101) };

                // The failed start must leave the player NORMAL and not playing, and must raise
                // STREAM_START_CONNECTION_ONLY.
                Assert.False(Play.StartPlay(ax, 1));
                Assert.Equal(VideoActiveXStatus.NORMAL, ax[0].Status);
                Assert.False(ax[0].IsPlaying);
                lock (events)
                {
                    Assert.Contains(NetworkErrorStatus.STREAM_START_CONNECTION_ONLY, events);
                }
            }
            finally
            {
                ErrorEventManager.Instance.NetworkError -= handler;
                foreach (string uid in taken)
                {
                    Recorder("logout.cgi?UID=" + uid + "&RAND=1", false);
                }
                Nx400.RecorderLogOff(NetworkErrorStatus.No_Error);
            }
        }

        [Fact]
        public void SharedMemoryFails_StartAndStopPlayReleaseTheMutex()
        {
            WebMediaActiveX[] ax = { NewPlayer(RecorderFixture.Nx400Id, 101) };
            // An unowned mutex is handed to the shared-memory overloads; after each failure it
            // must be free for other threads.
            using (Mutex mutex = new Mutex(false))
            {
                using (LiveTests.HoldSharedMemory(SharedMemoryName.COMMON_MEMORY_AREA))
                {
                    // The result is ignored; holding COMMON_MEMORY_AREA forces the shared-memory
                    // step to fail, and only the mutex release is checked.
                    Play.StartPlay(ax, 1, SharedMemoryName.COMMON_MEMORY_AREA, 0, mutex, 0, 0);
                }
                Assert.True(LiveTests.FreeForOthers(mutex));

                Assert.True(Play.StartPlay(ax, 1));
                using (LiveTests.HoldSharedMemory(SharedMemoryName.COMMON_MEMORY_AREA))
                {
                    // The same failure is forced during stop, again checking only that the mutex
                    // is not left owned.
                    Play.StopPlay(ax, NetworkErrorStatus.NORMAL, SharedMemoryName.COMMON_MEMORY_AREA, 0, mutex, 1);
                }
                Assert.True(LiveTests.FreeForOthers(mutex));
            }
            // This test does not go through Stop, so it logs off explicitly.
            Nx400.RecorderLogOff(NetworkErrorStatus.No_Error);
        }

        [Theory]
        [InlineData(RecorderFixture.Nx300Id, 201, 1)]
        [InlineData(RecorderFixture.Nx400Id, 101, 0)]
        [InlineData(RecorderFixture.Nx400Id, 101, 129)]
        public void WrongEquipmentOrChannelIsRejected(int equipmentId, int cameraId, short channel)
        {
            WebMediaActiveX ax = NewPlayer(equipmentId, cameraId);
            ax.ChannelNo = channel;

            Exception ex = Record.Exception(() => Play.StartPlay(new IVideoActiveX[] { ax }, 1));

            // the plain overload waits on the task (.Result), which wraps the exception
            Assert.IsType<ArgumentException>(ex is AggregateException ? ex.InnerException : ex);
            // No UID of the component is held afterwards, so the rejection left no session open.
            Assert.DoesNotContain(Nx400.UID, _fixture.Nx400.HeldUids);
        }

        /// <summary>The frame the player shows (local)</summary>
        private static DateTime Frame(WebMediaActiveX ax)
        {
            // FrameDate uses a colon before the milliseconds, so the fixed format must match it
            // exactly.
            return DateTime.ParseExact(ax.FrameDate, "yyyy/MM/dd HH:mm:ss:fff", CultureInfo.InvariantCulture);
        }

        /// <summary>Calls a recorder CGI as another client; returns the UID given, if any</summary>
        private string Recorder(string cgi, bool auth)
        {
            // A separate WebClient talks to the recorder directly, bypassing the component's
            // session. Only logon calls add the Basic header, and the first UID= digits in the
            // reply are returned, or null when there are none.
            using (WebClient client = new WebClient())
            {
                if (auth)
                {
                    client.Headers[HttpRequestHeader.Authorization] = "Basic " + Convert.ToBase64String(Encoding.ASCII.GetBytes("admin:nx400pass"));
                }
                string body = client.DownloadString("http://127.0.0.1:" + _fixture.Nx400.HttpPort + "/cgi-bin/" + cgi);
                Match m = Regex.Match(body, @"UID=(\d+)");
                return m.Success ? m.Groups[1].Value : null;
            }
        }
    }
}
