/*
 * Dispatches a job name to one of the job classes and returns that job's exit code. It also holds
 * the window helpers the jobs share. Main subscribes to the network-error, system-error and
 * exception events before dispatching, so anything raised during a job is printed. CreateForm,
 * CreatePlayers and Pump give the jobs a shown window with players on it, plus a way to keep it
 * processing messages while they wait.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Drawing;
using System.Windows.Forms;
using Lorvolin.Bus.Asx.FW.Equipments;
using Lorvolin.Bus.Asx.FW.Exceptions;
using Lorvolin.Bus.Asx.Logic.ASDBRemoteObject;
using Lorvolin.Bus.Asx.Logic.DataModel.OperationDataModel;
using Lorvolin.Bus.Asx.Logic.Equipments.Common;

namespace Nx400Host
{
    /// <summary>
    /// The host's part of the ASX client: runs one NX400 job (Nx400Host.exe &lt;job&gt; ...) the way the client
    /// does and prints what came back.
    /// </summary>
    internal static class Program
    {
        /// <summary>
        /// The single-threaded apartment is needed for the Windows Forms window and the ActiveX
        /// players created on this thread.
        /// </summary>
        [STAThread]
        private static int Main(string[] args)
        {
            // Exit code 2 marks a usage error, here and for an unknown job.
            if (args.Length == 0)
            {
                Console.WriteLine("usage: Nx400Host.exe <job> <equipmentId> ...   jobs: logon, live, play, ptz, zoom, download, catalog, failover, health, window, license");
                return 2;
            }
            ErrorEventManager.Instance.NetworkError += (sender, e) =>
                Console.WriteLine("network-error event: equipment={0} camera={1} status={2} message={3}", e.EquipmentId, e.CameraId, e.Status, e.MessageId);
            ErrorEventManager.Instance.SystemError += (sender, e) =>
                Console.WriteLine("system-error event: equipment={0} status={1} message={2} nvr={3}", e.EquipmentId, e.Status, e.MessageId, e.FailOverNvrIp);
            ExceptionManager.Instance.ExceptionThrown += (sender, e) =>
                Console.WriteLine("exception: " + e.ExceptionObject);

            // The job name is stripped so each job sees its own arguments from index 0; with only
            // a job name, rest is empty.
            string[] rest = new string[args.Length - 1];
            Array.Copy(args, 1, rest, 0, rest.Length);
            switch (args[0])
            {
                case "logon": return LogOnJob.Run(rest);
                case "live": return LiveJob.Run(rest);
                case "play": return PlayJob.Run(rest);
                case "catalog": return CatalogJob.Run(rest);
                case "failover": return CatalogJob.FailOver(rest);
                case "health": return CatalogJob.Health(rest);
                case "window": return CatalogJob.Window(rest);
                case "license": return CatalogJob.License(rest);
                case "download": return DownloadJob.Run(rest);
                case "ptz": return PtzJob.Run(rest);
                case "zoom": return PtzJob.Zoom(rest);
                default:
                    Console.WriteLine("unknown job: " + args[0]);
                    return 2;
            }
        }

        /// <summary>
        /// A shown window for the players of a job
        /// </summary>
        public static Form CreateForm(string title)
        {
            // The 680 x 520 client area fits two columns of 330-wide players: 5 + 340 + 330 = 675.
            Form form = new Form { Text = "Nx400Host - " + title, ClientSize = new Size(680, 520) };
            form.Show();
            return form;
        }

        /// <summary>
        /// One player per camera from the equipment (NewVideoActiveX), on the form, two a row
        /// </summary>
        public static WebMediaActiveX[] CreatePlayers(Form form, int equipmentId, IList<string> cameraIds)
        {
            WebMediaActiveX[] players = new WebMediaActiveX[cameraIds.Count];
            for (int i = 0; i < players.Length; i++)
            {
                // GetCameraInfo fills camera through the ref parameter, and its ChannelId becomes
                // the player's channel number.
                int cameraId = int.Parse(cameraIds[i], CultureInfo.InvariantCulture);
                CameraModel camera = null;
                ASDBRemoteObjectManager.Instance.ASDB.GetCameraInfo(cameraId, ref camera);
                // Each player comes from NewVideoActiveX with the "WebMedia" type and is cast to
                // WebMediaActiveX.
                players[i] = (WebMediaActiveX)EquipmentManager.Instance.NewVideoActiveX(equipmentId, cameraId, "WebMedia");
                players[i].ChannelNo = (short)camera.ChannelId;
                // Tag holds the player's index in the array.
                players[i].Tag = i;
                // Players sit two to a row in 340 x 260 cells: index 3 is column 1, row 1, so it
                // goes to (345, 265) with size 330 x 250.
                players[i].SetBounds(5 + (i % 2) * 340, 5 + (i / 2) * 260, 330, 250);
                form.Controls.Add(players[i]);
            }
            return players;
        }

        /// <summary>
        /// Lets the window run for a while (the players paint, events arrive)
        /// </summary>
        public static void Pump(int milliseconds)
        {
            // The deadline uses wall-clock time, so the loop runs at least once for any positive
            // duration.
            DateTime end = DateTime.Now.AddMilliseconds(milliseconds);
            while (DateTime.Now < end)
            {
                // Queued window messages are processed, then the thread sleeps 20 ms, so the wait
                // can overrun the request by about one slice.
                Application.DoEvents();
                System.Threading.Thread.Sleep(20);
            }
        }
    }
}
