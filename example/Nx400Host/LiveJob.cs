/*
 * Runs a live-view check against one Nx400 equipment, taking the equipment ID from the first
 * argument and camera IDs from the rest. It gets the "Live" command from the equipment manager and
 * builds one player per camera on a form. It starts live on all players, prints each player's
 * stream settings and displayed state, then stops live and closes the form. It returns 0 on
 * success and 1 when the command is unavailable or StartLive fails.
 */
using System;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Lorvolin.Bus.Asx.FW.Common;
using Lorvolin.Bus.Asx.FW.Equipments;
using Lorvolin.Bus.Asx.Logic.ASDBRemoteObject;
using Lorvolin.Bus.Asx.Logic.DataModel.OperationDataModel;
using Lorvolin.Bus.Asx.Logic.Equipments.Common;
using Lorvolin.Bus.Asx.Logic.Equipments.Nx400;

namespace Nx400Host
{
    /// <summary>
    /// live &lt;equipmentId&gt; &lt;cameraId&gt;...: one player per camera in a window, start live, show it a few
    /// seconds, stop live
    /// </summary>
    internal static class LiveJob
    {
        public static int Run(string[] args)
        {
            // int.Parse throws on a missing or non-numeric first argument, and the cast below
            // throws if this equipment is not an Nx400Component.
            int equipmentId = int.Parse(args[0]);
            Nx400Component equipment = (Nx400Component)EquipmentManager.Instance.GetEquipment(equipmentId);
            CommandInfo info = EquipmentManager.Instance.QueryCommand(equipmentId, "Live", null);
            if (info.CommandStatus != CommandStatus.OK)
            {
                Console.WriteLine("QueryCommand Live: {0}", info.CommandStatus);
                return 1;
            }
            ILive live = (ILive)info.Command;

            Form form = Program.CreateForm("live " + string.Join(" ", args));
            WebMediaActiveX[] players = Program.CreatePlayers(form, equipmentId, args.Skip(1).ToList());

            Console.WriteLine("equipment {0}: UID before \"{1}\"", equipmentId, equipment.Uid);
            bool started = live.StartLive(players, players.Length);
            Console.WriteLine("StartLive: {0}, UID \"{1}\"", started, equipment.Uid);
            if (!started)
            {
                // Stop runs even after a failed start, before the form is closed, and the job then
                // returns 1.
                live.StopLive(players, NetworkErrorStatus.NoError);
                form.Close();
                return 1;
            }

            foreach (WebMediaActiveX player in players)
            {
                Console.WriteLine("camera {0} ch{1}: format {2}, start URL {3} (port {4}), decode {5}x{6}, live={7}, reply: {8}",
                    player.CameraId, player.ChannelNo, player.ImageFormat, player.LiveStartUrl, player.HttpPort,
                    player.MPEG4DecWidth, player.MPEG4DecHeight, player.IsLive, player.LiveReply);
            }
            Program.Pump(4000);
            foreach (WebMediaActiveX player in players)
            {
                Console.WriteLine("camera {0} shows: {1}", player.CameraId, (player.StateText ?? "(nothing)").Replace("\n", " | "));
            }

            // The UID is read before StopLive so the line below can show the value that was in use
            // next to whatever StopLive leaves on the equipment.
            string uid = equipment.Uid;
            live.StopLive(players, NetworkErrorStatus.NoError);
            Console.WriteLine("StopLive: UID {0} released, UID now \"{1}\"", uid, equipment.Uid);
            foreach (WebMediaActiveX player in players)
            {
                Console.WriteLine("camera {0}: stop URL {1}, live={2}", player.CameraId, player.LiveStopUrl, player.IsLive);
            }
            Program.Pump(500);
            form.Close();
            return 0;
        }
    }
}
