/*
 * Tests live video on the NX400 recorder through the ILive command and WebMediaActiveX players:
 * start and stop with and without shared memory, the mutex and UID handling when shared memory
 * fails, and how player error codes become NetworkError events, log lines and player settings. The
 * constructor subscribes to the singleton ErrorEventManager and Dispose unsubscribes, so each test
 * instance records only events raised while it runs. Every started session is stopped in finally
 * so its logon UID goes back to the recorder.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using Lorvolin.Bus.Asx.FW.Equipments;
using Lorvolin.Bus.Asx.Logic.ASDBRemoteObject;
using Lorvolin.Bus.Asx.Logic.DataModel.OperationDataModel;
using Lorvolin.Bus.Asx.Logic.Equipments.Common;
using Lorvolin.Bus.Asx.Logic.Equipments.Nx400;
using Xunit;

namespace Nx400.Tests
{
    [Collection("Recorder")]
    public class LiveTests : IDisposable
    {
        /// <summary>Equipment whose recorder refuses the login (ASDB.xml: wrong password).</summary>
        private const int RefusingId = 7;

        private readonly RecorderFixture _fixture;
        /// <summary>
        /// Filled from the error handler, which may run on another thread, so every access takes
        /// its lock.
        /// </summary>
        private readonly List<NetworkErrorEventArgs> _events = new List<NetworkErrorEventArgs>();

        public LiveTests(RecorderFixture fixture)
        {
            _fixture = fixture;
            ErrorEventManager.Instance.NetworkError += OnNetworkError;
        }

        public void Dispose()
        {
            ErrorEventManager.Instance.NetworkError -= OnNetworkError;
        }

        private void OnNetworkError(object sender, NetworkErrorEventArgs e)
        {
            lock (_events)
            {
                _events.Add(e);
            }
        }

        private NetworkErrorEventArgs[] Events(int equipmentId, int cameraId)
        {
            lock (_events)
            {
                // Copies the matching events under the lock so the caller can check them while
                // further events may still arrive.
                return _events.Where(e => e.EquipmentId == equipmentId && e.CameraId == cameraId).ToArray();
            }
        }

        /// <summary>Players as the host makes them: ChannelNo from the ASDB camera, Tag = panel index.</summary>
        private static WebMediaActiveX[] NewPlayers(int equipmentId, params int[] cameraIds)
        {
            WebMediaActiveX[] players = new WebMediaActiveX[cameraIds.Length];
            for (int i = 0; i < cameraIds.Length; i++)
            {
                CameraModel camera = null;
                ASDBRemoteObjectManager.Instance.ASDB.GetCameraInfo(cameraIds[i], ref camera);
                // The cast expects the "WebMedia" kind to come back as a WebMediaActiveX.
                players[i] = (WebMediaActiveX)EquipmentManager.Instance.NewVideoActiveX(equipmentId, cameraIds[i], "WebMedia");
                players[i].ChannelNo = (short)camera.ChannelId;
                players[i].Tag = i;
            }
            return players;
        }

        private static ILive Live(int equipmentId)
        {
            return (ILive)EquipmentManager.Instance.QueryCommand(equipmentId, "Live", null).Command;
        }

        private static Nx400Component Nx400(int equipmentId)
        {
            return (Nx400Component)EquipmentManager.Instance.GetEquipment(equipmentId);
        }

        /// <summary>
        /// Each row pairs a camera with its channel, the image format the player must get and the
        /// push.cgi start path: 1 with JPEG, 2 with MPEG4, 3 with H264 and 5 with H265. The UID is
        /// read from the component after StartLive and put into the expected path.
        /// </summary>
        [Theory]
        [InlineData(104, 4, 1, "/cgi-bin/push.cgi?UID={0}&CAM=4&CMD=START&COMP=JPEG")]
        [InlineData(103, 3, 2, "/cgi-bin/push.cgi?UID={0}&CAM=3&CMD=START&COMP=MPEG4")]
        [InlineData(101, 1, 3, "/cgi-bin/push.cgi?UID={0}&CAM=1&CMD=START&COMP=H264")]
        [InlineData(102, 2, 5, "/cgi-bin/push.cgi?UID={0}&CAM=2&CMD=START&COMP=H265")]
        public void StartStopLive_ShowsTheFormatsStreamAndReleasesTheUid(int cameraId, int channel, int format, string path)
        {
            ILive live = Live(RecorderFixture.Nx400Id);
            WebMediaActiveX[] players = NewPlayers(RecorderFixture.Nx400Id, cameraId);

            Assert.True(live.StartLive(players, 1));
            // Read right after the start, since StopLive clears the session's UID on the
            // component.
            int uid = Nx400(RecorderFixture.Nx400Id).UID;
            try
            {
                Assert.Contains(uid, _fixture.Nx400.HeldUids);
                WebMediaActiveX player = players[0];
                Assert.Equal(format, player.ImageFormat);
                Assert.Equal(_fixture.Nx400.HttpPort, player.HttpPort);
                Assert.Equal("http://127.0.0.1" + string.Format(path, uid), player.LiveStartUrl);
                Assert.True(player.IsLive);
                Assert.StartsWith("STREAM LIVE CAM=" + channel + " COMP=", player.LiveReply);
                Assert.Contains("LIVE", player.StateText);
                Assert.Equal(VideoActiveXStatus.PlayBegin, player.Status);
                Assert.Equal(1920, player.MPEG4DecWidth);
                // While live, the equipment's health check result is SessionAuthorized.
                Assert.Equal(HealthCheckStatus.SessionAuthorized, Nx400(RecorderFixture.Nx400Id).HealthCheckResult);
            }
            finally
            {
                Assert.True(live.StopLive(players, NetworkErrorStatus.NoError));
            }

            // After stop the player is back in its default state and the UID is cleared on the
            // component and released on the recorder.
            Assert.False(players[0].IsLive);
            Assert.Null(players[0].StateText);
            Assert.Equal(VideoActiveXStatus.Default, players[0].Status);
            Assert.Equal("", Nx400(RecorderFixture.Nx400Id).Uid);
            Assert.DoesNotContain(uid, _fixture.Nx400.HeldUids);
        }

        [Fact]
        public void StartStopLive_SharedMemory_H265And4K2KWaitTime()
        {
            ILive live = Live(RecorderFixture.Nx400Id);
            // Cameras 102 and 104 share one session through the common shared-memory area.
            WebMediaActiveX[] players = NewPlayers(RecorderFixture.Nx400Id, 102, 104);
            using (Mutex mutex = new Mutex(false))
            {
                Assert.True(live.StartLive(players, 2, SharedMemoryName.COMMON_MEMORY_AREA, 0, mutex, false));
                int uid = Nx400(RecorderFixture.Nx400Id).UID;
                try
                {
                    // The area stores the session UID under the equipment id; after stop the same
                    // search gives 0.
                    Assert.Equal(uid, SharedMemoryComponent.EquipmentIDSearch(SharedMemoryName.COMMON_MEMORY_AREA, RecorderFixture.Nx400Id));
                    Assert.Equal(5, players[0].ImageFormat);
                    Assert.Equal("http://127.0.0.1/cgi-bin/push.cgi?UID=" + uid + "&CAM=2&CMD=START&COMP=H265", players[0].H264StartUrl);
                    Assert.StartsWith("STREAM LIVE CAM=2 COMP=H265", players[0].LiveReply);
                    // Here the H265 decoder width is 2048, against 1920 in the single-player start
                    // above.
                    Assert.Equal(2048, players[0].MPEG4DecWidth);
                    Assert.True(players[1].IsLive);
                    // 4K2K camera: its own buffering time is not overwritten by the multi-sensor else-branch
                    Assert.Equal(1500, players[1].ReceiveWaitTime);
                    Assert.Equal(300, players[0].ReceiveWaitTime);
                }
                finally
                {
                    Assert.True(live.StopLive(players, NetworkErrorStatus.NoError, SharedMemoryName.COMMON_MEMORY_AREA, 0, mutex, false));
                }
                Assert.Equal(0, SharedMemoryComponent.EquipmentIDSearch(SharedMemoryName.COMMON_MEMORY_AREA, RecorderFixture.Nx400Id));
                Assert.DoesNotContain(uid, _fixture.Nx400.HeldUids);
                Assert.All(players, p => Assert.False(p.IsLive));
            }
        }

        /// <summary>Holds the shared memory's file: every shared-memory call fails (after its retries)</summary>
        internal static FileStream HoldSharedMemory(SharedMemoryName name)
        {
            // FileShare.None makes every other open of this file fail until the returned stream is
            // disposed.
            string folder = Path.Combine(Path.GetTempPath(), "Lorvolin", "Asx", "SharedMemory");
            Directory.CreateDirectory(folder);
            return new FileStream(Path.Combine(folder, name + ".bin"), FileMode.OpenOrCreate, FileAccess.ReadWrite, FileShare.None);
        }

        /// <summary>Whether another thread can take the mutex</summary>
        internal static bool FreeForOthers(Mutex mutex)
        {
            bool free = false;
            // Runs on a new thread because a Mutex belongs to the thread that holds it and can be
            // taken again by that thread, so a check on the test thread would pass even if it were
            // still held.
            Thread thread = new Thread(() => { free = mutex.WaitOne(0); if (free) mutex.ReleaseMutex(); });
            thread.Start();
            thread.Join();
            return free;
        }

        [Fact]
        public void SharedMemoryFails_StartAndStopLiveReleaseTheMutex()
        {
            ILive live = Live(RecorderFixture.Nx400Id);
            WebMediaActiveX[] players = NewPlayers(RecorderFixture.Nx400Id, 101);
            using (Mutex mutex = new Mutex(false))
            {
                using (HoldSharedMemory(SharedMemoryName.COMMON_MEMORY_AREA))
                {
                    // Start fails while the file is held, and the mutex must not be left owned
                    // afterwards.
                    Assert.False(live.StartLive(players, 1, SharedMemoryName.COMMON_MEMORY_AREA, 0, mutex, false));
                }
                Assert.True(FreeForOthers(mutex));

                Assert.True(live.StartLive(players, 1, SharedMemoryName.COMMON_MEMORY_AREA, 0, mutex, false));
                using (HoldSharedMemory(SharedMemoryName.COMMON_MEMORY_AREA))
                {
                    // Its result is ignored while the file is held, but the mutex must still be
                    // freed, and the second stop after the file is released returns true.
                    live.StopLive(players, NetworkErrorStatus.NoError, SharedMemoryName.COMMON_MEMORY_AREA, 0, mutex, false);
                }
                Assert.True(FreeForOthers(mutex));
                Assert.True(live.StopLive(players, NetworkErrorStatus.NoError, SharedMemoryName.COMMON_MEMORY_AREA, 0, mutex, false));
            }
            Assert.Empty(_fixture.Nx400.HeldUids);
        }

        [Fact]
        public void StartLive_LogOnFails_FiresLogonErrorAndReturnsFalse()
        {
            ILive live = Live(RefusingId);
            WebMediaActiveX[] players = NewPlayers(RefusingId, 701);
            try
            {
                // The refused logon makes StartLive return false; StopLive still runs to clear the
                // players.
                Assert.False(live.StartLive(players, 1));
            }
            finally
            {
                live.StopLive(players, NetworkErrorStatus.NoError);
            }

            // Exactly one LogonError event with camera 0 and message id NW_LOG_USER_ERR, also
            // written to the log, and no start URL was set.
            NetworkErrorEventArgs e = Assert.Single(Events(RefusingId, 0));
            Assert.Equal(NetworkErrorStatus.LogonError, e.Status);
            Assert.Equal("NW_LOG_USER_ERR", e.MessageId);
            Assert.Contains(ASDBRemoteObjectManager.Instance.ASDB.Logs, l => l.Contains("NW_LOG_USER_ERR equipment=7 "));
            Assert.Null(players[0].LiveStartUrl);
        }

        [Fact]
        public void ActiveXErr_2013_StartRequestFails_ClearsThePlayer()
        {
            ILive live = Live(RecorderFixture.Nx400Id);
            WebMediaActiveX[] players = NewPlayers(RecorderFixture.Nx400Id, 101);
            players[0].ChannelNo = 99; // a channel the recorder does not have: push.cgi answers 404
            players[0].LeaveImageEnable = 1;
            try
            {
                // StartLive still returns true: the failed start request only clears this player,
                // turning off its leave-image setting and its state text.
                Assert.True(live.StartLive(players, 1));
                Assert.False(players[0].IsLive);
                Assert.Equal(0, players[0].LeaveImageEnable);
                Assert.Null(players[0].StateText);
            }
            finally
            {
                live.StopLive(players, NetworkErrorStatus.NoError);
            }
            // The UID is still released on stop.
            Assert.Equal("", Nx400(RecorderFixture.Nx400Id).Uid);
        }

        [Fact]
        public void ActiveXErr_2021_FirstLossIsLoggedRepeatedIsNot()
        {
            WebMediaActiveX player = NewPlayers(RecorderFixture.Nx400Id, 104)[0];

            // The first 2021 raises an event with the video-loss message id and writes one log
            // line; the repeat raises an event with an empty message id and writes none.
            player.RaiseErr(2021);
            player.RaiseErr(2021);

            NetworkErrorEventArgs[] events = Events(RecorderFixture.Nx400Id, 104);
            Assert.Equal(2, events.Length);
            Assert.All(events, e => Assert.Equal(NetworkErrorStatus.No_Cameraimage, e.Status));
            Assert.Equal("NW_LOG_ACTIVEX_VIDEO_LOSS_ERR", events[0].MessageId);
            Assert.Equal("", events[1].MessageId);
            Assert.Single(ASDBRemoteObjectManager.Instance.ASDB.Logs, l => l.Contains("NW_LOG_ACTIVEX_VIDEO_LOSS_ERR equipment=1 camera=104 "));
        }

        /// <summary>
        /// Each row starts from decode on, Ptz1 crop, VMDAreaMax 1 and mode -1: 7101 sets
        /// VMDAreaMax 0 and mode 1, 7120 keeps VMDAreaMax 1 with mode 1, and 7151 sets VMDAreaMax
        /// 0, the Fisheye crop and mode 0. Each code raises one FishEyeCrop event.
        /// </summary>
        [Theory]
        [InlineData(7101, 0, (int)FishCropType.Ptz1, 1)]
        [InlineData(7120, 1, (int)FishCropType.Ptz1, 1)]
        [InlineData(7151, 0, (int)FishCropType.Fisheye, 0)]
        public void ActiveXErr_FishEye_SetsTheCropAndFiresFishEyeCrop(int errCode, int vmdAreaMax, int cropType, int decodeMode)
        {
            WebMediaActiveX player = NewPlayers(RecorderFixture.Nx400Id, 103)[0];
            player.FishEyeDecodeEnabled = 1;
            player.FishCropType = (int)FishCropType.Ptz1;
            player.VMDAreaMax = 1;
            player.FishEyeDecodeMode = -1;

            player.RaiseErr(errCode);

            Assert.Equal(vmdAreaMax, player.VMDAreaMax);
            Assert.Equal(cropType, player.FishCropType);
            Assert.Equal(decodeMode, player.FishEyeDecodeMode);
            NetworkErrorEventArgs e = Assert.Single(Events(RecorderFixture.Nx400Id, 103));
            Assert.Equal(NetworkErrorStatus.FishEyeCrop, e.Status);
        }

        [Fact]
        public void ActiveXErr_901_FiresResolutionChange()
        {
            WebMediaActiveX player = NewPlayers(RecorderFixture.Nx400Id, 101)[0];

            // 901 only raises a ResolutionChange event with an empty message id.
            player.RaiseErr(901);

            NetworkErrorEventArgs e = Assert.Single(Events(RecorderFixture.Nx400Id, 101));
            Assert.Equal(NetworkErrorStatus.ResolutionChange, e.Status);
            Assert.Equal("", e.MessageId);
        }

        [Fact]
        public void ActiveXErr_801_802_SleepOnlyWhilePlaying()
        {
            Nx400Component nx400 = Nx400(RecorderFixture.Nx400Id);
            WebMediaActiveX player = NewPlayers(RecorderFixture.Nx400Id, 101)[0];
            // The equipment's status data is replaced for the test and put back in finally, since
            // other tests read it.
            StatusInfoData previous = nx400.Status.Data;
            try
            {
                // With PlayMode 1, 801 sets Sleep and 802 clears it; with PlayMode 0, 801 leaves
                // it off.
                nx400.Status.Data = new StatusInfoData { PlayMode = 1 };
                player.RaiseErr(801);
                Assert.True(nx400.Status.Data.Sleep);
                player.RaiseErr(802);
                Assert.False(nx400.Status.Data.Sleep);

                nx400.Status.Data.PlayMode = 0;
                player.RaiseErr(801);
                Assert.False(nx400.Status.Data.Sleep);
            }
            finally
            {
                nx400.Status.Data = previous;
            }
        }
    }
}
