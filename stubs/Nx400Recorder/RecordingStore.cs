// Stand-in for the NX400-family network video recorder (a device): not the real recorder.
// This file writes the stand-in's recordings and serves them over FTP with Debian's pyftpdlib.
using System;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace Nx400Recorder
{
    /// <summary>
    /// The recordings of the stand-in recorder: files in a temp folder of its own, served by an FTP server.
    /// </summary>
    internal sealed class RecordingStore : IDisposable
    {
        #region Constants

        /// <summary>Kinds of files the download component asks for</summary>
        private static readonly string[] Extensions = { ".n3n", ".n3r", ".n3a", ".mp4" };
        /// <summary>Longest chunk (minutes) the download component asks for</summary>
        private const int MaxChunkMinutes = 60;
        /// <summary>The video files must be larger than this (the download component treats smaller ones as damaged)</summary>
        private const int MinimumFileSize = 2048;
        /// <summary>FTP server program (Debian's python3-pyftpdlib)</summary>
        private const string Python = "/usr/bin/python3";

        #endregion

        #region Members

        /// <summary>Data of the recorder</summary>
        private readonly RecorderData _data;
        /// <summary>Where the lines are written</summary>
        private readonly Action<string> _print;
        /// <summary>Root folder served by FTP</summary>
        private readonly string _root;
        /// <summary>FTP guard shell (it runs pyftpdlib and ends it when its stdin closes)</summary>
        private Process _ftp;

        #endregion

        #region Constructor

        /// <summary>
        /// Creates the store for the recorder on a given HTTP port.
        /// </summary>
        /// <param name="data">Data of the recorder</param>
        /// <param name="httpPort">HTTP port (names the folder)</param>
        /// <param name="print">Where the lines are written</param>
        public RecordingStore(RecorderData data, int httpPort, Action<string> print)
        {
            _data = data;
            _print = print;
            _root = Path.Combine(Path.GetTempPath(), "Nx400Recorder-" + httpPort.ToString(CultureInfo.InvariantCulture));
        }

        #endregion

        #region Properties

        /// <summary>Root folder served by FTP</summary>
        public string Root
        {
            get { return _root; }
        }

        /// <summary>Folder holding the recordings (ROOT/MASTER_DATA)</summary>
        public string MasterData
        {
            get { return Path.Combine(_root, "MASTER_DATA"); }
        }

        #endregion

        #region Methods

        /// <summary>
        /// Writes every file the download component can ask for a period inside the recording period:
        /// for each recorded channel, each whole-minute start and each length of 1..60 minutes that ends
        /// inside the period, the files CCC_yyMMddHHmmss_MM00_00_00_00.{n3n,n3r,n3a,mp4}
        /// (and _80_00_00 for the SD-converted copies when the data file asks for them).
        /// The files starting at the data file's "damaged" minute get no filler (a damaged, short recording).
        /// </summary>
        /// <returns>Number of files written</returns>
        public int WriteRecordings()
        {
            DeleteFolder();
            Directory.CreateDirectory(MasterData);

            int periodMinutes = (int)(_data.RecordEnd - _data.RecordStart).TotalMinutes;
            string[] filters = _data.RecordSd ? new[] { "_00_00_00", "_80_00_00" } : new[] { "_00_00_00" };
            byte[] filler = Encoding.ASCII.GetBytes(BuildFiller());
            int count = 0;

            foreach (int ch in _data.RecordedChannels)
            {
                for (int startMinute = 0; startMinute < periodMinutes; startMinute++)
                {
                    DateTime start = _data.RecordStart.AddMinutes(startMinute);
                    int longest = Math.Min(MaxChunkMinutes, periodMinutes - startMinute);
                    for (int minutes = 1; minutes <= longest; minutes++)
                    {
                        string baseName = ch.ToString("000", CultureInfo.InvariantCulture) + "_"
                            + start.ToString("yyMMddHHmmss", CultureInfo.InvariantCulture) + "_"
                            + (minutes * 100).ToString("0000", CultureInfo.InvariantCulture);
                        foreach (string filter in filters)
                        {
                            foreach (string extension in Extensions)
                            {
                                string name = baseName + filter + extension;
                                byte[] header = Encoding.ASCII.GetBytes(BuildHeader(name, ch, start, minutes));
                                using (FileStream file = new FileStream(Path.Combine(MasterData, name), FileMode.Create, FileAccess.Write, FileShare.None, 8192))
                                {
                                    file.Write(header, 0, header.Length);
                                    if (start != _data.DamagedStart)
                                    {
                                        file.Write(filler, 0, filler.Length);
                                    }
                                }
                                count++;
                            }
                        }
                    }
                }
            }
            _print("RECORDINGS " + count + " files in " + MasterData + " (" + _data.RecordStart.ToString("yyyy/MM/dd HH:mm", CultureInfo.InvariantCulture)
                + " - " + _data.RecordEnd.ToString("HH:mm", CultureInfo.InvariantCulture) + ", channels " + string.Join(",", _data.RecordedChannels) + ")");
            return count;
        }

        /// <summary>
        /// Starts pyftpdlib on 127.0.0.1:ftpPort serving the root folder with the data file's FTP user,
        /// and waits until it accepts connections.
        /// </summary>
        /// <param name="ftpPort">FTP port</param>
        public void StartFtp(int ftpPort)
        {
            // sh runs pyftpdlib in the background and ends it when our end of its stdin closes,
            // so that the FTP server does not outlive this process even when it is killed.
            string script = Python + " -m pyftpdlib -i 127.0.0.1 -p \"$1\" -d \"$2\" -u \"$3\" -P \"$4\" & p=$!; read x; kill $p 2>/dev/null; wait $p";
            ProcessStartInfo info = new ProcessStartInfo("/bin/sh")
            {
                Arguments = Quote("-c") + " " + Quote(script) + " " + Quote("sh") + " "
                    + Quote(ftpPort.ToString(CultureInfo.InvariantCulture)) + " " + Quote(_root) + " "
                    + Quote(_data.FtpUser) + " " + Quote(_data.FtpPassword),
                UseShellExecute = false,
                RedirectStandardInput = true,
                RedirectStandardOutput = true,
                RedirectStandardError = true,
                CreateNoWindow = true
            };
            _ftp = new Process { StartInfo = info };
            _ftp.OutputDataReceived += OnFtpLog;
            _ftp.ErrorDataReceived += OnFtpLog;
            _ftp.Start();
            _ftp.BeginOutputReadLine();
            _ftp.BeginErrorReadLine();

            DateTime limit = DateTime.UtcNow.AddSeconds(15);
            while (DateTime.UtcNow < limit)
            {
                if (_ftp.HasExited)
                {
                    break;
                }
                if (CanConnect(ftpPort))
                {
                    _print("FTP ftp://127.0.0.1:" + ftpPort + "/MASTER_DATA/ user=" + _data.FtpUser + " (pyftpdlib)");
                    return;
                }
                Thread.Sleep(100);
            }
            StopFtp();
            throw new InvalidOperationException("pyftpdlib did not start on port " + ftpPort + " (is python3-pyftpdlib installed?)");
        }

        /// <summary>
        /// Stops the FTP server.
        /// </summary>
        public void StopFtp()
        {
            Process ftp = _ftp;
            _ftp = null;
            if (ftp == null)
            {
                return;
            }
            try
            {
                if (!ftp.HasExited)
                {
                    ftp.StandardInput.Close();
                    if (!ftp.WaitForExit(5000))
                    {
                        ftp.Kill();
                        ftp.WaitForExit(2000);
                    }
                }
            }
            catch (InvalidOperationException)
            {
                // already gone
            }
            catch (IOException)
            {
                // stdin already closed
            }
            ftp.Dispose();
        }

        /// <summary>
        /// Stops the FTP server and deletes the folder.
        /// </summary>
        public void Dispose()
        {
            StopFtp();
            DeleteFolder();
        }

        #endregion

        #region Private methods

        /// <summary>Deletes the root folder if it exists.</summary>
        private void DeleteFolder()
        {
            try
            {
                if (Directory.Exists(_root))
                {
                    Directory.Delete(_root, true);
                }
            }
            catch (IOException)
            {
                // left for the next start
            }
            catch (UnauthorizedAccessException)
            {
                // left for the next start
            }
        }

        /// <summary>Printable filler lines that make every file larger than the minimum size.</summary>
        private static string BuildFiller()
        {
            StringBuilder filler = new StringBuilder();
            for (int i = 1; filler.Length <= MinimumFileSize; i++)
            {
                filler.Append("FRAME ").Append(i.ToString("0000", CultureInfo.InvariantCulture))
                    .Append(" STAND-IN DATA ABCDEFGHIJKLMNOPQRSTUVWXYZ 0123456789\r\n");
            }
            return filler.ToString();
        }

        /// <summary>Header lines of one file (the filler follows): printable ASCII lines only.</summary>
        private static string BuildHeader(string name, int ch, DateTime start, int minutes)
        {
            return "NX400 STAND-IN RECORDING (not real video)\r\n"
                + "FILE=" + name + "\r\n"
                + "CH=" + ch.ToString(CultureInfo.InvariantCulture) + "\r\n"
                + "START=" + start.ToString("yyyy/MM/dd HH:mm:ss", CultureInfo.InvariantCulture) + "\r\n"
                + "END=" + start.AddMinutes(minutes).ToString("yyyy/MM/dd HH:mm:ss", CultureInfo.InvariantCulture) + "\r\n";
        }

        /// <summary>Prints the FTP server's transfer lines (and its errors).</summary>
        private void OnFtpLog(object sender, DataReceivedEventArgs e)
        {
            string line = e.Data;
            if (line != null && (line.Contains(" RETR ") || line.Contains(" LIST ") || line.IndexOf("fail", StringComparison.OrdinalIgnoreCase) >= 0
                || line.IndexOf("error", StringComparison.OrdinalIgnoreCase) >= 0))
            {
                _print("FTP " + line);
            }
        }

        /// <summary>Whether something accepts TCP connections on 127.0.0.1:port.</summary>
        private static bool CanConnect(int port)
        {
            try
            {
                using (TcpClient client = new TcpClient())
                {
                    client.Connect("127.0.0.1", port);
                    return true;
                }
            }
            catch (SocketException)
            {
                return false;
            }
        }

        /// <summary>Quotes one command-line argument (Windows/Mono rules).</summary>
        private static string Quote(string arg)
        {
            StringBuilder quoted = new StringBuilder("\"");
            int backslashes = 0;
            foreach (char c in arg)
            {
                if (c == '\\')
                {
                    backslashes++;
                    continue;
                }
                if (c == '"')
                {
                    quoted.Append('\\', backslashes * 2 + 1);
                }
                else
                {
                    quoted.Append('\\', backslashes);
                }
                backslashes = 0;
                quoted.Append(c);
            }
            quoted.Append('\\', backslashes * 2);
            return quoted.Append('"').ToString();
        }

        #endregion
    }
}
