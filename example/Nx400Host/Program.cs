using System;
using System.Drawing;
using System.Windows.Forms;
using Lorvolin.Bus.Asx.FW.Exceptions;
using Lorvolin.Bus.Asx.Logic.Equipments.Common;

namespace Nx400Host
{
    /// <summary>
    /// The host's part of the ASX client: runs one NX400 job (Nx400Host.exe &lt;job&gt; ...) the way the client
    /// does and prints what came back.
    /// </summary>
    internal static class Program
    {
        [STAThread]
        private static int Main(string[] args)
        {
            if (args.Length == 0)
            {
                Console.WriteLine("usage: Nx400Host.exe <job> <equipmentId> ...   jobs: logon, live");
                return 2;
            }
            ErrorEventManager.Instance.NetworkError += (sender, e) =>
                Console.WriteLine("network-error event: equipment={0} camera={1} status={2} message={3}", e.EquipmentId, e.CameraId, e.Status, e.MessageId);
            ErrorEventManager.Instance.SystemError += (sender, e) =>
                Console.WriteLine("system-error event: equipment={0} status={1} message={2} nvr={3}", e.EquipmentId, e.Status, e.MessageId, e.FailOverNvrIp);
            ExceptionManager.Instance.ExceptionThrown += (sender, e) =>
                Console.WriteLine("exception: " + e.ExceptionObject);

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
            Form form = new Form { Text = "Nx400Host - " + title, ClientSize = new Size(680, 520) };
            form.Show();
            return form;
        }

        /// <summary>
        /// Lets the window run for a while (the players paint, events arrive)
        /// </summary>
        public static void Pump(int milliseconds)
        {
            DateTime end = DateTime.Now.AddMilliseconds(milliseconds);
            while (DateTime.Now < end)
            {
                Application.DoEvents();
                System.Threading.Thread.Sleep(20);
            }
        }
    }
}
