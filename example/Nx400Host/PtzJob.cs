/*
 * Exercises a recorder's pan-tilt and zoom commands on one channel. Run and Zoom each pass their
 * steps to WhileLoggedOn, which parses the equipment and channel, logs the component on and
 * queries the named command. It then runs the steps on that command and logs off in a finally
 * block. The steps hold a move for a set time with Thread.Sleep before ending it, and every line
 * goes through Print with a millisecond timestamp.
 */
using System;
using System.Globalization;
using System.Threading;
using Lorvolin.Bus.Asx.FW.Common;
using Lorvolin.Bus.Asx.FW.Equipments;
using Lorvolin.Bus.Asx.Logic.Equipments.Common;
using Lorvolin.Bus.Asx.Logic.Equipments.Nx400;

namespace Nx400Host
{
    /// <summary>
    /// ptz &lt;equipmentId&gt; &lt;channel&gt;: log on, hold a direction, use the pad, tap a point, drag a rectangle, log off.
    /// zoom &lt;equipmentId&gt; &lt;channel&gt;: log on, hold Tele, hold Wide, Reset, log off.
    /// The recorder prints the position each CGI leaves (PTZ chN pan=.. tilt=.. zoom=..); this prints what was sent.
    /// </summary>
    internal static class PtzJob
    {
        public static int Run(string[] args)
        {
            return WhileLoggedOn(args, "CameraPanTilt", (command, nx400, channel) =>
            {
                ICameraPanTilt panTilt = (ICameraPanTilt)command;

                // The sleeps set how long each move is held and how long the job pauses before the
                // next one.
                Print("Right(ch{0}) held 2.5 s: Pt_Right_Cgi now and every second", channel);
                panTilt.Right(channel, 0);
                Thread.Sleep(2500);
                Print("End(ch{0}): repeating stops, nothing sent", channel);
                panTilt.End(channel);
                Thread.Sleep(1500);

                Print("Start(ch{0}, x=20, y=12) pad held 1.5 s: Pt_Pad_Cgi X=16-20=-4 Y=16-12=4, repeated", channel);
                panTilt.Start(channel, 20, 12, 0);
                Thread.Sleep(1500);
                Print("PtPadEnd(ch{0}): Pt_Pad_Cgi X=0 Y=0 once", channel);
                panTilt.PtPadEnd(channel);
                Thread.Sleep(300);

                Print("ScreenPt(ch{0}, 10, 22): Pt_Start_Cgi X=10 Y=22 once", channel);
                // The point (10, 22) is passed for both coordinate pairs.
                panTilt.ScreenPt(channel, 10, 22, 10, 22, 0);
                Thread.Sleep(300);

                // The printed port is 60000 plus the channel, so channel 2 gives 60002.
                Print("DragAndZoom(ch{0}, (100,80)-(400,300)): drag zoom CGI to {1}:{2} (recorder started with --camera-ports answers it)",
                    channel, nx400.HostName, 60000 + channel);
                // The rectangle runs from (100, 80) to (400, 300).
                panTilt.DragAndZoom(channel, 100, 80, 400, 300);
                Thread.Sleep(300);
            });
        }

        public static int Zoom(string[] args)
        {
            return WhileLoggedOn(args, "CameraZoom", (command, nx400, channel) =>
            {
                ICameraZoom zoom = (ICameraZoom)command;

                Print("Tele(ch{0}) held 2.5 s: Zoom_Tele_Cgi now and every second", channel);
                // The trailing 0 is passed to Tele, Wide and Reset as it stands.
                zoom.Tele(channel, 0);
                Thread.Sleep(2500);
                Print("End(ch{0}): repeating stops, nothing sent", channel);
                zoom.End(channel);
                Thread.Sleep(1500);

                Print("Wide(ch{0}) held 1.5 s: Zoom_Wide_Cgi now and every second", channel);
                zoom.Wide(channel, 0);
                Thread.Sleep(1500);
                Print("End(ch{0})", channel);
                zoom.End(channel);
                Thread.Sleep(300);

                Print("Reset(ch{0}): Zoom_Reset_Cgi once", channel);
                zoom.Reset(channel, 0);
                Thread.Sleep(1500);
            });
        }

        /// <summary>
        /// Logs on to the equipment of args[0], runs the steps on its command for channel args[1], logs off
        /// </summary>
        private static int WhileLoggedOn(string[] args, string commandName, Action<ICommand, Nx400Component, int> steps)
        {
            // Both arguments are required, and a missing channel throws IndexOutOfRangeException
            // before any log-on.
            int equipmentId = int.Parse(args[0], CultureInfo.InvariantCulture);
            int channel = int.Parse(args[1], CultureInfo.InvariantCulture);
            Nx400Component nx400 = LogOn(equipmentId);
            // A failed log-on has already raised the network-error event in LogOn, so the job ends
            // with 1 without querying.
            if (nx400 == null)
            {
                return 1;
            }
            try
            {
                // The command is cast inside the steps; if Query returned null, the first call
                // throws and the finally block still logs off.
                steps(Query(equipmentId, commandName), nx400, channel);
            }
            finally
            {
                LogOff(nx400);
            }
            return 0;
        }

        private static Nx400Component LogOn(int equipmentId)
        {
            Nx400Component nx400 = (Nx400Component)EquipmentManager.Instance.GetEquipment(equipmentId);
            // Only LogOnResult.Success counts; any other result is reported through
            // FireNetworkErrorEvent and null is returned.
            LogOnResult result = nx400.RecorderLogOn(LogOnCondition.LogOn);
            Print("logon {0} at {1}:{2}: {3}, UID={4}", nx400.EquipmentType.CatalogName, nx400.HostName, nx400.HttpPort, result, nx400.Uid);
            if (result != LogOnResult.Success)
            {
                nx400.FireNetworkErrorEvent(NetworkErrorStatus.LogonError, result);
                return null;
            }
            return nx400;
        }

        private static ICommand Query(int equipmentId, string command)
        {
            CommandInfo info = EquipmentManager.Instance.QueryCommand(equipmentId, command, null);
            // Status and command are printed whatever the status, and the command is returned even
            // when it is null.
            Print("QueryCommand({0}, \"{1}\"): {2} {3}", equipmentId, command, info.CommandStatus, info.Command);
            return info.Command;
        }

        private static void LogOff(Nx400Component nx400)
        {
            // The UID is read before RecorderLogOff so the released value can be printed.
            string uid = nx400.Uid;
            nx400.RecorderLogOff(NetworkErrorStatus.No_Error);
            Print("logoff: UID {0} released", uid);
        }

        private static void Print(string format, params object[] values)
        {
            // The HH:mm:ss.fff timestamp and [host] tag let these lines be lined up in time with
            // the recorder's PTZ output.
            Console.WriteLine(DateTime.Now.ToString("HH:mm:ss.fff", CultureInfo.InvariantCulture) + " [host] " + string.Format(format, values));
        }
    }
}
