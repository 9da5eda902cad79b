/*
 * Drives a PlayComponent through a fixed sequence of playback commands on one player per camera.
 * It loads the equipment, queries the Play command and puts players on a shown form through
 * Program's helpers. It then runs each command through Step, which pumps the message loop and
 * refreshes the recorder's status while a UID is held. Step prints the recorder's play mode and
 * speed with each player's state. Stop comes last, and then the form is closed.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Windows.Forms;
using Lorvolin.Bus.Asx.FW.Common;
using Lorvolin.Bus.Asx.FW.DateLib;
using Lorvolin.Bus.Asx.FW.Equipments;
using Lorvolin.Bus.Asx.Logic.ASDBRemoteObject;
using Lorvolin.Bus.Asx.Logic.DataModel.OperationDataModel;
using Lorvolin.Bus.Asx.Logic.Equipments.Common;
using Lorvolin.Bus.Asx.Logic.Equipments.Nx400;

namespace Nx400Host
{
    /// <summary>
    /// play &lt;equipmentId&gt; &lt;"yyyy/MM/dd HH:mm:ss" recorder local&gt; &lt;cameraId&gt;...: players on a form, then start play,
    /// pause, fast play, reverse, frame, skip, jump, go to date, go to last, stop (the plain overloads)
    /// </summary>
    internal static class PlayJob
    {
        public static int Run(string[] args)
        {
            // At least one camera id is required, so activeX[0] below always exists.
            if (args.Length < 3)
            {
                Console.WriteLine("usage: Nx400Host.exe play <equipmentId> \"yyyy/MM/dd HH:mm:ss\" <cameraId>...");
                return 2;
            }
            int equipmentId = int.Parse(args[0], CultureInfo.InvariantCulture);
            // Only the format with seconds is accepted; any other text throws FormatException.
            DateTime local = DateTime.ParseExact(args[1], "yyyy/MM/dd HH:mm:ss", CultureInfo.InvariantCulture);
            Nx400Component nx400 = (Nx400Component)EquipmentManager.Instance.GetEquipment(equipmentId);
            CommandInfo info = EquipmentManager.Instance.QueryCommand(equipmentId, "Play", null);
            Console.WriteLine("equipment {0}: {1} at {2}:{3}, Play command: {4}", equipmentId, nx400.EquipmentType.CatalogName,
                nx400.HostName, nx400.HttpPort, info.CommandStatus);
            PlayComponent play = (PlayComponent)info.Command;

            Form form = Program.CreateForm("play");
            IVideoActiveX[] activeX = Program.CreatePlayers(form, equipmentId, args.Skip(2).ToList());
            // screens is the player count and is passed to every command.
            int screens = activeX.Length;
            Step(nx400, activeX, "start play", () => play.StartPlay(activeX, screens));
            // the date given is the recorder's local time (the time zone its frames come with)
            AsDateTime date = AsDateTime.FromLocalTime(local, ((WebMediaActiveX)activeX[0]).FrameTimeZone, false);
            Step(nx400, activeX, "pause", () => play.Pause(activeX, screens));
            Step(nx400, activeX, "fast play", () => play.FastPlay(activeX, screens, 0, 0));
            // Fast play is issued twice in a row, and Step prints the speed after each call.
            Step(nx400, activeX, "fast play", () => play.FastPlay(activeX, screens, 0, 0));
            Step(nx400, activeX, "reverse", () => play.BackPlay(activeX, screens));
            Step(nx400, activeX, "frame", () => play.FramePlay(activeX, screens));
            Step(nx400, activeX, "skip", () => play.Skip(activeX, screens));
            Step(nx400, activeX, "jump +30s", () => play.Jump(activeX, TimeSpan.FromSeconds(30), SdSearchStatus.Quit, screens, 0, 0));
            Step(nx400, activeX, "go to date " + args[1], () => play.GoToDate(activeX, date, SdSearchStatus.Quit, screens, 0, 0));
            Step(nx400, activeX, "go to last", () => play.GoToLast(activeX, screens));
            // The UID is kept before the stop step so the released value can be printed next to
            // the Uid left afterwards.
            string uid = nx400.Uid;
            Step(nx400, activeX, "stop", () => play.StopPlay(activeX, NetworkErrorStatus.NORMAL, screens));
            Console.WriteLine("UID {0} released, UID now \"{1}\"", uid, nx400.Uid);
            form.Close();
            return 0;
        }

        /// <summary>
        /// Runs one command, polls the recorder's status and prints its play mode and each player's state
        /// </summary>
        private static void Step(Nx400Component nx400, IVideoActiveX[] activeX, string name, Func<bool> command)
        {
            // The command's bool result is printed as it is; 700 ms of pumping lets the players
            // paint and events arrive before the state is read.
            bool ret = command();
            Program.Pump(700);
            string recorder = "no UID";
            // Status is refreshed only while a UID is held, with SUCCESS_NOT_NEED as the log-on
            // result; without a UID the line shows "no UID" instead.
            if (!string.IsNullOrEmpty(nx400.Uid))
            {
                nx400.StartStatus(LogOnResult.SUCCESS_NOT_NEED);
                recorder = "PLAY_MODE=" + nx400.Status.Data.PlayMode + " PLAY_SPEED=" + nx400.Status.Data.PlaySpeed;
            }
            // {0,-30} and {1,-5} left-align the step name and result in fixed-width columns.
            Console.WriteLine("{0,-30} -> {1,-5} recorder {2}", name, ret, recorder);
            foreach (IVideoActiveX ax in activeX)
            {
                // Each player is cast to WebMediaActiveX to read IsPlaying, ShowMode, FastPlay and
                // FrameDate; a ShowMode equal to BACK prints BACK, and anything else prints
                // FORWARD.
                WebMediaActiveX player = (WebMediaActiveX)ax;
                Console.WriteLine("    camera {0} ch{1}: {2} {3} {4} speed x{5} frame {6}", ax.CameraId, ax.ChannelNo, ax.Status,
                    player.IsPlaying ? "playing" : "stopped", player.ShowMode == (int)AxShowModeValue.BACK ? "BACK" : "FORWARD",
                    player.FastPlay, player.FrameDate);
            }
        }
    }
}
