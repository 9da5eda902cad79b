// Stand-in for the NX400-family network video recorder (a device): not the real recorder.
// Console entry: Nx400Recorder.exe <httpPort> [ftpPort] [dataFile] [--camera-ports]
using System;
using System.Globalization;
using System.Threading;

namespace Nx400Recorder
{
    /// <summary>
    /// Runs the stand-in recorder from the command line.
    /// </summary>
    public static class Program
    {
        /// <summary>
        /// Nx400Recorder.exe &lt;httpPort&gt; [ftpPort] [dataFile] [--camera-ports]:
        /// runs until Enter or Ctrl+C; when stdin is not interactive (or is closed) it runs until killed.
        /// </summary>
        /// <param name="args">Command line</param>
        /// <returns>0 on a clean stop, 1 on a start error, 2 on a usage error</returns>
        public static int Main(string[] args)
        {
            bool cameraPorts = Array.IndexOf(args, "--camera-ports") >= 0;
            string[] rest = Array.FindAll(args, a => a != "--camera-ports");
            int httpPort;
            int ftpPort = 0;
            if (rest.Length < 1 || !int.TryParse(rest[0], NumberStyles.Integer, CultureInfo.InvariantCulture, out httpPort)
                || (rest.Length > 1 && !int.TryParse(rest[1], NumberStyles.Integer, CultureInfo.InvariantCulture, out ftpPort)))
            {
                Console.Error.WriteLine("usage: Nx400Recorder.exe <httpPort> [ftpPort] [dataFile] [--camera-ports]   (ftpPort 0 = no FTP)");
                return 2;
            }
            string dataFile = rest.Length > 2 ? rest[2] : RecorderServer.DefaultDataFile;

            using (ManualResetEvent stop = new ManualResetEvent(false))
            using (RecorderServer server = new RecorderServer(httpPort, ftpPort, dataFile, cameraPorts))
            {
                try
                {
                    server.Start();
                }
                catch (Exception ex)
                {
                    Console.Error.WriteLine("start failed: " + ex.Message);
                    return 1;
                }
                Console.CancelKeyPress += (sender, e) =>
                {
                    e.Cancel = true;
                    stop.Set();
                };
                if (!Console.IsInputRedirected)
                {
                    Console.WriteLine("Press Enter or Ctrl+C to stop.");
                    Thread reader = new Thread(() =>
                    {
                        // A line stops the recorder; a closed stdin does not.
                        if (Console.ReadLine() != null)
                        {
                            stop.Set();
                        }
                    });
                    reader.IsBackground = true;
                    reader.Start();
                }
                stop.WaitOne();
                server.Stop();
            }
            return 0;
        }
    }
}
