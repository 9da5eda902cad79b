/*
 * Downloads a recorder's files for a period and a set of channels through the FtpDownload command.
 * After parsing the arguments and creating the target folder, it calls AfterLogOn(0) and merges
 * the recorded and info file names. It then reports whether any are already in the folder and
 * downloads them asynchronously. During the asynchronous download it pumps the message loop until
 * DownloadFinalEvent arrives or two minutes pass. It then downloads the same list again with the
 * synchronous SvStartDownloadFiles and prints the recorder UID and the ASDB logs.
 */
using System;
using System.Collections.ObjectModel;
using System.Globalization;
using System.IO;
using System.Linq;
using Lorvolin.Bus.Asx.FW.Common;
using Lorvolin.Bus.Asx.FW.DateLib;
using Lorvolin.Bus.Asx.FW.Equipments;
using Lorvolin.Bus.Asx.Logic.ASDBRemoteObject;
using Lorvolin.Bus.Asx.Logic.Equipments.Common;
using Lorvolin.Bus.Asx.Logic.Equipments.Nx400;

namespace Nx400Host
{
    /// <summary>
    /// download &lt;equipmentId&gt; &lt;start "yyyy/MM/dd HH:mm"&gt; &lt;end&gt; &lt;folder&gt; &lt;channel&gt;...:
    /// list the recorded files of a period, check the folder, download them with events, then once more synchronously.
    /// The times are the recorder's local time; the recorder's time zone is GMT+9 (540 minutes, no summer time).
    /// </summary>
    internal static class DownloadJob
    {
        /// <summary>Time zone of the recorder (minutes from GMT)</summary>
        private const int RecorderTimeZone = 540;

        public static int Run(string[] args)
        {
            // Five arguments is the minimum: id, start, end, folder and at least one channel; exit
            // code 2 marks a usage error.
            if (args.Length < 5)
            {
                Console.WriteLine("usage: Nx400Host.exe download <equipmentId> <start \"yyyy/MM/dd HH:mm\"> <end> <folder> <channel>...");
                return 2;
            }
            int equipmentId = int.Parse(args[0], CultureInfo.InvariantCulture);
            AsDateTime start = RecorderTime(args[1]);
            AsDateTime end = RecorderTime(args[2]);
            // GetFullPath makes a relative folder absolute against the current directory, and
            // CreateDirectory leaves an existing folder as it is.
            string folder = Path.GetFullPath(args[3]);
            // Every argument after the folder is a channel number, so "1 3" gives { 1, 3 }.
            int[] channels = args.Skip(4).Select(a => int.Parse(a, CultureInfo.InvariantCulture)).ToArray();
            Directory.CreateDirectory(folder);

            // the client copies the recorder login to the FTP account after log-on
            Nx400Component nx400 = (Nx400Component)EquipmentManager.Instance.GetEquipment(equipmentId);
            nx400.AfterLogOn(0);
            Console.WriteLine("equipment {0}: {1} at {2}, FTP port {3}, FTP user {4}", equipmentId, nx400.EquipmentType.CatalogName,
                nx400.HostName, nx400.FtpPort, nx400.FtpUserName);

            CommandInfo info = EquipmentManager.Instance.QueryCommand(equipmentId, "FtpDownload", null);
            Console.WriteLine("QueryCommand FtpDownload: {0}", info.CommandStatus);
            if (info.CommandStatus != CommandStatus.OK)
            {
                return 1;
            }
            IFtpDownload download = (IFtpDownload)info.Command;

            Collection<string> names = download.GetDownloadFileNames(channels, start, end, true, EXTENSION.RawFormat);
            Collection<string> infoNames = download.GetDownloadInfoFileNames(channels, start, end, 0, EXTENSION.RawFormat);
            Console.WriteLine("file names ({0}): {1}", names.Count, string.Join(" ", names));
            Console.WriteLine("info names ({0}): {1}", infoNames.Count, string.Join(" ", infoNames));
            // Info file names are appended to the recorded file names, so the folder check and
            // both downloads cover both kinds.
            foreach (string name in infoNames)
            {
                names.Add(name);
            }
            Console.WriteLine("CheckFileNameINFolder {0}: {1} (0 none there, 1 some there, -1 error)", folder, download.CheckFileNameINFolder(names, folder, false));

            // the events come through the message loop of this thread (it built the component)
            DownloadFinalEventArgs final = null;
            download.DownloadEvent += (sender, e) =>
                Console.WriteLine("DownloadEvent: {0} {1} (of {2}{3})", e.FileName, e.Status, e.TotalCount, e.SubFolder == null ? "" : ", sub-folder " + e.SubFolder);
            download.DownloadFinalEvent += (sender, e) =>
            {
                Console.WriteLine("DownloadFinalEvent: viewer copy {0}", e.Result);
                // final is set only here, and the polling loop below ends on it.
                final = e;
            };
            Console.WriteLine("StartDownloadFiles ({0} files, viewer on)", names.Count);
            download.StartDownloadFiles(names, folder, true, false, false);
            // The loop pumps in 50 ms slices, so the final event is noticed within about one
            // slice, and it gives up after two minutes of wall-clock time.
            DateTime limit = DateTime.Now.AddMinutes(2);
            while (final == null && DateTime.Now < limit)
            {
                Program.Pump(50);
            }
            if (final == null)
            {
                Console.WriteLine("no final event within 2 minutes: stopping");
                // On timeout the asynchronous download is stopped before the synchronous run
                // starts.
                download.StopDownloadFiles();
            }
            Console.WriteLine("folder now: {0}", string.Join(" ", Directory.GetFiles(folder).Select(Path.GetFileName).OrderBy(n => n)));

            // The synchronous run downloads the same merged list into the same folder, and its
            // return code is printed with its meaning.
            Console.WriteLine("SvStartDownloadFiles ({0} files): {1} (0 OK, 1 some failed, -1 stopped)", names.Count,
                download.SvStartDownloadFiles(names, folder, false, false, false));
            Console.WriteLine("recorder UID after the downloads: \"{0}\"", nx400.Uid);
            foreach (string log in ASDBRemoteObjectManager.Instance.ASDB.Logs)
            {
                Console.WriteLine("ASDB log: " + log);
            }
            // The exit code is 0 once the command was available, whatever the download results.
            return 0;
        }

        /// <summary>Recorder local time "yyyy/MM/dd HH:mm" (time zone 540 minutes)</summary>
        private static AsDateTime RecorderTime(string text)
        {
            // Seconds are optional: both formats are tried with the invariant culture, and
            // anything else throws FormatException.
            DateTime local = DateTime.ParseExact(text, new[] { "yyyy/MM/dd HH:mm", "yyyy/MM/dd HH:mm:ss" }, CultureInfo.InvariantCulture, DateTimeStyles.None);
            // 540 minutes is nine hours ahead of GMT.
            return AsDateTime.FromLocalTime(local, RecorderTimeZone, false);
        }
    }
}
