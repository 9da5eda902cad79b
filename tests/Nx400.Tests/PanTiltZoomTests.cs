/*
 * Checks which pan/tilt, zoom and drag-zoom requests reach the simulated recorders, and how the
 * camera position that the fixture reports changes. Commands are taken as ICameraPanTilt and
 * ICameraZoom through EquipmentManager.QueryCommand. Most tests log on first through LogOn, then
 * end held commands and log off in finally, so the shared recorder is left idle. Request lines are
 * captured by pointing a recorder's Output at a StringWriter (Capture) and are filtered by
 * ControlLines. Output is set back to TextWriter.Null afterwards so that later tests do not keep
 * writing into a discarded log. Fixed sleeps give repeated or asynchronous sends time to land
 * before positions or logs are compared.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading;
using Lorvolin.Bus.Asx.FW.Equipments;
using Lorvolin.Bus.Asx.Logic.Equipments.Common;
using Lorvolin.Bus.Asx.Logic.Equipments.Nx400;
using Nx400Recorder;
using Xunit;

namespace Nx400.Tests
{
    [Collection("Recorder")]
    public class PanTiltZoomTests
    {
        private readonly RecorderFixture _fixture;

        public PanTiltZoomTests(RecorderFixture fixture)
        {
            _fixture = fixture;
        }

        [Theory]
        [InlineData("CameraPanTilt")]
        [InlineData("CameraZoom")]
        public void HeldCommandRepeatsUntilEnd(string command)
        {
            // Logging on first gives the commands a session UID to send with.
            Nx400Component nx400 = LogOn(RecorderFixture.Nx400Id);
            ICameraPanTilt panTilt = PanTilt(RecorderFixture.Nx400Id);
            ICameraZoom zoom = Zoom(RecorderFixture.Nx400Id);
            try
            {
                // Position of channel 2 before the held command, used to count how many repeats
                // reached the recorder.
                PtzPosition before = _fixture.Nx400.GetPtz(2);
                if (command == "CameraZoom")
                {
                    zoom.Tele(2, 0);
                }
                else
                {
                    panTilt.LeftDown(2, 0);
                }
                // While the command is held for about 2.5 s it keeps being resent, and each send
                // moves the position by one unit; 2 to 4 sends are accepted as timing slack.
                Thread.Sleep(2500);
                if (command == "CameraZoom")
                {
                    zoom.End(2);
                }
                else
                {
                    panTilt.End(2);
                }

                PtzPosition held = _fixture.Nx400.GetPtz(2);
                // Zoom is counted from Zoom rising; pan/tilt is counted from Pan falling. LeftDown
                // must lower Tilt by the same count, so 3 sends give Pan -3 and Tilt -3, while
                // tele must leave Tilt unchanged.
                int sends = command == "CameraZoom" ? held.Zoom - before.Zoom : before.Pan - held.Pan;
                Assert.InRange(sends, 2, 4);
                Assert.Equal(command == "CameraZoom" ? 0 : sends, before.Tilt - held.Tilt);

                // A further 1.5 s with no position change shows that End stopped the repetition.
                Thread.Sleep(1500);
                Assert.Equal(held.ToString(), _fixture.Nx400.GetPtz(2).ToString());
            }
            finally
            {
                // Both commands are ended whatever the branch, so a failed assertion cannot leave
                // a command repeating into later tests.
                panTilt.End(2);
                zoom.End(2);
                nx400.RecorderLogOff(NetworkErrorStatus.No_Error);
            }
        }

        [Theory]
        [InlineData(0, 32, 0, 16, -16)]
        [InlineData(40, -10, 0, -16, 16)]
        [InlineData(10, 20, 2, 6, -4)]
        public void PadSpeedIsClampedAndReleaseStops(int x, int y, int area, int panStep, int tiltStep)
        {
            Nx400Component nx400 = LogOn(RecorderFixture.Nx400Id);
            ICameraPanTilt panTilt = PanTilt(RecorderFixture.Nx400Id);
            try
            {
                PtzPosition before = _fixture.Nx400.GetPtz(1, area);
                // The exact comparison right after PtPadEnd means exactly one pad step was applied
                // and the release sent no further move.
                panTilt.Start(1, x, y, area);
                panTilt.PtPadEnd(1);

                PtzPosition after = _fixture.Nx400.GetPtz(1, area);
                Assert.Equal(panStep, after.Pan - before.Pan);
                Assert.Equal(tiltStep, after.Tilt - before.Tilt);
            }
            finally
            {
                panTilt.End(1);
                nx400.RecorderLogOff(NetworkErrorStatus.No_Error);
            }
        }

        /// <summary>A four-stream channel (ch4) and a recorder whose health check is NG get no CGI.</summary>
        [Theory]
        [InlineData(4, false)]
        [InlineData(1, true)]
        public void NothingIsSent(int channel, bool healthCheckNg)
        {
            // Logging on first rules out a missing session as the reason nothing is sent.
            Nx400Component nx400 = LogOn(RecorderFixture.Nx400Id);
            // The current health value is saved so the finally block can restore it for other
            // tests.
            HealthCheckStatus health = nx400.HealthCheckResult;
            StringWriter log = Capture(_fixture.Nx400);
            try
            {
                if (healthCheckNg)
                {
                    nx400.HealthCheckResult = HealthCheckStatus.NG;
                }
                PtzPosition before = _fixture.Nx400.GetPtz(channel);
                SendEverything(RecorderFixture.Nx400Id, channel);
                // The pause lets any asynchronously sent request reach the log before the log is
                // asserted empty.
                Thread.Sleep(300);

                Assert.Empty(ControlLines(log));
                Assert.Equal(before.ToString(), _fixture.Nx400.GetPtz(channel).ToString());
            }
            finally
            {
                _fixture.Nx400.Output = TextWriter.Null;
                nx400.HealthCheckResult = health;
                PanTilt(RecorderFixture.Nx400Id).End(channel);
                Zoom(RecorderFixture.Nx400Id).End(channel);
                nx400.RecorderLogOff(NetworkErrorStatus.No_Error);
            }
        }

        /// <summary>NX300 ch3 is camera 203 taken straight from the camera (GetTarget 2); equipment 203 has no type.</summary>
        [Fact]
        public void DirectCameraIsForwardedAndRecorderGetsNothing()
        {
            StringWriter log = Capture(_fixture.Nx300);
            try
            {
                // Equipment 203 has no CameraPanTilt command, so the NX300's channel 3 commands
                // must go straight to the camera; the recorder log therefore stays empty,
                // including for drag zoom.
                Assert.Null(EquipmentManager.Instance.QueryCommand(203, "CameraPanTilt", null).Command);
                SendEverything(RecorderFixture.Nx300Id, 3);
                PanTilt(RecorderFixture.Nx300Id).DragAndZoom(3, 10, 20, 300, 200);
                Thread.Sleep(300);

                Assert.Empty(ControlLines(log));
            }
            finally
            {
                _fixture.Nx300.Output = TextWriter.Null;
            }
        }

        /// <summary>Drag zoom goes to 60000 + ch on the recorder host, named by the camera's catalog name.</summary>
        [Theory]
        [InlineData(1, "dragzoom_capabilitycamera", "")]
        [InlineData(2, "dragzoom_capabilitycamera_rs485", " rs485=on")]
        [InlineData(3, "dragzoom_fisheyecamera", "")]
        [InlineData(4, "dragzoom_camera4k2k", "")]
        public void DragZoomChoosesCgiByCatalogName(int channel, string cgi, string rs485)
        {
            string data = Path.Combine(Directory.GetCurrentDirectory(), "Recorder.xml");
            // A second RecorderServer, on a free port and loaded from Recorder.xml in the working
            // folder, takes the drag-zoom requests; the check reads its LastDragZoom rather than
            // its output.
            using (RecorderServer cameras = new RecorderServer(RecorderFixture.FreePort(), 0, data, true))
            {
                cameras.Output = TextWriter.Null;
                cameras.Start();

                PanTilt(RecorderFixture.Nx400Id).DragAndZoom(channel, 10, 20, 300, 200);

                // Channel 2, for example, is expected as "DRAGZOOM ch2
                // dragzoom_capabilitycamera_rs485 (10,20)-(300,200) width=640 rs485=on".
                Assert.Equal("DRAGZOOM ch" + channel + " " + cgi + " (10,20)-(300,200) width=640" + rs485, cameras.LastDragZoom);
            }
        }

        [Fact]
        public void ZoomResetIsSentOnceAndStopsTele()
        {
            Nx400Component nx400 = LogOn(RecorderFixture.Nx400Id);
            ICameraZoom zoom = Zoom(RecorderFixture.Nx400Id);
            StringWriter log = Capture(_fixture.Nx400);
            try
            {
                // The 1.5 s wait is long enough for a held tele to repeat, yet exactly one tele
                // line and one reset line must appear, so the reset ends the tele. Afterwards,
                // area 3 of channel 1 must be back at pan=0 tilt=0 zoom=0.
                zoom.Tele(1, 3);
                zoom.Reset(1, 3);
                Thread.Sleep(1500);

                string[] lines = ControlLines(log);
                // The URL carries the current session's Uid, so only lines sent under this logon
                // match.
                Assert.Single(lines, l => l.Contains("/cgi-bin/zoom_tele.cgi?UID=" + nx400.Uid + "&CH=1&AREA=3&"));
                Assert.Single(lines, l => l.Contains("/cgi-bin/zoom_reset.cgi?UID=" + nx400.Uid + "&CH=1&AREA=3&"));
                Assert.Equal(2, lines.Length);
                Assert.Equal("pan=0 tilt=0 zoom=0", _fixture.Nx400.GetPtz(1, 3).ToString());
            }
            finally
            {
                _fixture.Nx400.Output = TextWriter.Null;
                zoom.End(1);
                nx400.RecorderLogOff(NetworkErrorStatus.No_Error);
            }
        }

        private static Nx400Component LogOn(int equipmentId)
        {
            Nx400Component equipment = (Nx400Component)EquipmentManager.Instance.GetEquipment(equipmentId);
            // Asserting success here stops a test before any command is sent without a session.
            Assert.Equal(LogOnResult.Success, equipment.RecorderLogOn(LogOnCondition.LogOn));
            return equipment;
        }

        private static ICameraPanTilt PanTilt(int equipmentId)
        {
            // QueryCommand's Command is null for equipment without the command, as the
            // direct-camera test shows for 203; the cast then yields null.
            return (ICameraPanTilt)EquipmentManager.Instance.QueryCommand(equipmentId, "CameraPanTilt", null).Command;
        }

        private static ICameraZoom Zoom(int equipmentId)
        {
            return (ICameraZoom)EquipmentManager.Instance.QueryCommand(equipmentId, "CameraZoom", null).Command;
        }

        /// <summary>
        /// Replaces the recorder's Output, so every caller must reset it to TextWriter.Null when
        /// done.
        /// </summary>
        private static StringWriter Capture(RecorderServer recorder)
        {
            StringWriter log = new StringWriter();
            recorder.Output = log;
            return log;
        }

        /// <summary>The pan/tilt, zoom and drag zoom requests the recorder printed (not the logon lines).</summary>
        private static string[] ControlLines(StringWriter log)
        {
            // Blank entries are dropped, and only pt_, zoom_ and dragzoom CGI paths are kept, so
            // logon, logoff and status traffic cannot make a "nothing sent" check fail.
            return log.ToString().Split(new[] { Environment.NewLine }, StringSplitOptions.RemoveEmptyEntries)
                .Where(l => l.Contains("/cgi-bin/pt_") || l.Contains("/cgi-bin/zoom_") || l.Contains("/cgi-bin/dragzoom")).ToArray();
        }

        /// <summary>Every pan/tilt and zoom command once on a channel (held ones ended).</summary>
        private static void SendEverything(int equipmentId, int channel)
        {
            // Each held command is ended (End, PtPadEnd, zoom End), so nothing keeps repeating
            // after the helper returns.
            ICameraPanTilt panTilt = PanTilt(equipmentId);
            ICameraZoom zoom = Zoom(equipmentId);
            panTilt.Up(channel, 0);
            panTilt.End(channel);
            panTilt.Start(channel, 4, 4, 0);
            panTilt.PtPadEnd(channel);
            panTilt.ScreenPt(channel, 5, 6, 5, 6, 0);
            zoom.Tele(channel, 0);
            zoom.Reset(channel, 0);
            zoom.End(channel);
        }
    }
}
