// Stand-in for the NX400-family network video recorder (a device): not the real recorder.
// This file reads the stand-in's data file (Recorder.xml / RecorderNX300.xml).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Xml.Linq;

namespace Nx400Recorder
{
    /// <summary>
    /// One camera of the stand-in recorder's camera table.
    /// </summary>
    internal sealed class CameraInfo
    {
        /// <summary>Channel number (1..)</summary>
        public int Channel;
        /// <summary>Camera title</summary>
        public string Title;
        /// <summary>Camera model name</summary>
        public string Model;
        /// <summary>Camera type code</summary>
        public string Type;
        /// <summary>Compress type of the stream (JPEG, MPEG4, H264, H265)</summary>
        public string Compress;
        /// <summary>Live frame rate</summary>
        public string LiveRate;
        /// <summary>Camera IP address</summary>
        public string Address;
        /// <summary>Camera HTTP port</summary>
        public string Port;
        /// <summary>Camera login user</summary>
        public string User;
        /// <summary>Camera login password</summary>
        public string Password;
        /// <summary>Audio bit rate (0 = no audio)</summary>
        public int AudioBitrate;
        /// <summary>Audio interval</summary>
        public string AudioInterval;
        /// <summary>Camera authentication kind</summary>
        public string Auth;
    }

    /// <summary>
    /// One network microphone entry.
    /// </summary>
    internal sealed class MicInfo
    {
        /// <summary>Channel number</summary>
        public int Channel;
        /// <summary>Microphone address</summary>
        public string Address;
        /// <summary>Microphone HTTP port</summary>
        public string Port;
        /// <summary>Microphone number</summary>
        public string Mic;
    }

    /// <summary>
    /// Contents of the stand-in recorder's data file.
    /// </summary>
    internal sealed class RecorderData
    {
        #region Members

        /// <summary>Model: NX400, NX300, NX200 or NX100</summary>
        public string Model;
        /// <summary>Host name shown on the web page</summary>
        public string HostName;
        /// <summary>Number of channels reported by the status CGIs</summary>
        public int ChannelCount;
        /// <summary>Maximum number of UIDs held at once</summary>
        public int MaxUids;
        /// <summary>Users of the Basic authentication (name -> password)</summary>
        public Dictionary<string, string> Users = new Dictionary<string, string>();
        /// <summary>FTP user</summary>
        public string FtpUser;
        /// <summary>FTP password</summary>
        public string FtpPassword;
        /// <summary>Cameras by channel</summary>
        public SortedDictionary<int, CameraInfo> Cameras = new SortedDictionary<int, CameraInfo>();
        /// <summary>Fail-over mode (on / off)</summary>
        public string FailOverMode;
        /// <summary>Fail-over NVR index (0 = slave, 1..5 = master)</summary>
        public int FailOverIndex;
        /// <summary>Fail-over master NVR addresses (index 0..4 = MASTER_NVR1..5)</summary>
        public string[] FailOverMasters = new string[5];
        /// <summary>Summer time on (1) / off (0)</summary>
        public string SummerTime;
        /// <summary>Time-zone value (TMZ and the TMZn not given per channel)</summary>
        public string TimeZone;
        /// <summary>Time-zone value per channel (TMZn)</summary>
        public Dictionary<int, string> ChannelTimeZones = new Dictionary<int, string>();
        /// <summary>Summer-time periods (at most 10): on / off local times</summary>
        public List<DateTime[]> SummerPeriods = new List<DateTime[]>();
        /// <summary>Terminal table (user ids of the 32 terminals)</summary>
        public int[] Terminals = new int[32];
        /// <summary>Network microphones</summary>
        public List<MicInfo> Mics = new List<MicInfo>();
        /// <summary>Start of the recording period (recorder local time)</summary>
        public DateTime RecordStart;
        /// <summary>End of the recording period (recorder local time)</summary>
        public DateTime RecordEnd;
        /// <summary>Channels recorded during the period</summary>
        public int[] RecordedChannels = new int[0];
        /// <summary>Whether the SD-converted copies (_80_00_00) of the recordings are written too</summary>
        public bool RecordSd;
        /// <summary>Start minute whose files are written short (a damaged recording; null = none)</summary>
        public DateTime? DamagedStart;

        #endregion

        #region Load

        /// <summary>
        /// Reads a data file.
        /// </summary>
        /// <param name="path">Path of the data file</param>
        /// <returns>The data</returns>
        public static RecorderData Load(string path)
        {
            XElement root = XDocument.Load(path).Root;
            RecorderData data = new RecorderData();

            data.Model = Attr(root, "model", "NX400").ToUpperInvariant();
            data.HostName = Attr(root, "hostName", data.Model + "-STANDIN");
            data.ChannelCount = int.Parse(Attr(root, "channels", DefaultChannels(data.Model).ToString(CultureInfo.InvariantCulture)), CultureInfo.InvariantCulture);
            data.MaxUids = int.Parse(Attr(root, "maxUids", "4"), CultureInfo.InvariantCulture);

            foreach (XElement user in root.Elements("Users").Elements("User"))
            {
                data.Users[Attr(user, "name", "")] = Attr(user, "password", "");
            }

            XElement ftp = root.Element("Ftp");
            data.FtpUser = ftp == null ? "admin" : Attr(ftp, "user", "admin");
            data.FtpPassword = ftp == null ? "" : Attr(ftp, "password", "");

            foreach (XElement cam in root.Elements("Cameras").Elements("Camera"))
            {
                CameraInfo info = new CameraInfo
                {
                    Channel = Int(cam, "channel", 0),
                    Title = Attr(cam, "title", ""),
                    Model = Attr(cam, "model", "--"),
                    Type = Attr(cam, "type", "1"),
                    Compress = Attr(cam, "compress", "H264"),
                    LiveRate = Attr(cam, "liveRate", "30"),
                    Address = Attr(cam, "address", ""),
                    Port = Attr(cam, "port", "80"),
                    User = Attr(cam, "user", ""),
                    Password = Attr(cam, "password", ""),
                    AudioBitrate = Int(cam, "audioBitrate", 0),
                    AudioInterval = Attr(cam, "audioInterval", "0"),
                    Auth = Attr(cam, "auth", "0")
                };
                data.Cameras[info.Channel] = info;
            }

            XElement failOver = root.Element("FailOver");
            data.FailOverMode = failOver == null ? "off" : Attr(failOver, "mode", "off");
            data.FailOverIndex = failOver == null ? 0 : Int(failOver, "index", 0);
            for (int i = 0; i < data.FailOverMasters.Length; i++)
            {
                data.FailOverMasters[i] = "";
            }
            if (failOver != null)
            {
                foreach (XElement master in failOver.Elements("Master"))
                {
                    int no = Int(master, "no", 0);
                    if (no >= 1 && no <= 5)
                    {
                        data.FailOverMasters[no - 1] = Attr(master, "address", "");
                    }
                }
            }

            XElement summer = root.Element("SummerTime");
            data.SummerTime = summer == null ? "0" : Attr(summer, "enabled", "0");
            data.TimeZone = summer == null ? "0" : Attr(summer, "timeZone", "0");
            if (summer != null)
            {
                foreach (XElement period in summer.Elements("Period").Take(10))
                {
                    data.SummerPeriods.Add(new DateTime[] { Date(period, "on"), Date(period, "off") });
                }
                foreach (XElement tz in summer.Elements("ChannelTimeZone"))
                {
                    data.ChannelTimeZones[Int(tz, "channel", 0)] = Attr(tz, "timeZone", data.TimeZone);
                }
            }

            foreach (XElement terminal in root.Elements("Terminals").Elements("Terminal"))
            {
                int no = Int(terminal, "no", 0);
                if (no >= 1 && no <= data.Terminals.Length)
                {
                    data.Terminals[no - 1] = Int(terminal, "user", 0);
                }
            }

            foreach (XElement mic in root.Elements("NetworkMics").Elements("Mic"))
            {
                data.Mics.Add(new MicInfo
                {
                    Channel = Int(mic, "channel", 0),
                    Address = Attr(mic, "address", ""),
                    Port = Attr(mic, "port", "80"),
                    Mic = Attr(mic, "mic", "1")
                });
            }

            XElement rec = root.Element("Recording");
            if (rec != null)
            {
                data.RecordStart = Date(rec, "start");
                data.RecordEnd = Date(rec, "end");
                data.RecordedChannels = Attr(rec, "channels", "")
                    .Split(new[] { ',', ' ' }, StringSplitOptions.RemoveEmptyEntries)
                    .Select(s => int.Parse(s, CultureInfo.InvariantCulture)).ToArray();
                data.RecordSd = Attr(rec, "sd", "false") == "true";
                if (rec.Attribute("damaged") != null)
                {
                    data.DamagedStart = Date(rec, "damaged");
                }
            }
            return data;
        }

        /// <summary>
        /// Channel count of a model when the data file gives none.
        /// </summary>
        /// <param name="model">Model name</param>
        /// <returns>Channel count</returns>
        private static int DefaultChannels(string model)
        {
            switch (model)
            {
                case "NX400":
                    return 128;
                case "NX100":
                    return 16;
                default:
                    return 32;
            }
        }

        #endregion

        #region Helpers

        /// <summary>Reads an attribute, or the default value.</summary>
        private static string Attr(XElement element, string name, string defaultValue)
        {
            XAttribute attribute = element.Attribute(name);
            return attribute == null ? defaultValue : attribute.Value;
        }

        /// <summary>Reads an integer attribute, or the default value.</summary>
        private static int Int(XElement element, string name, int defaultValue)
        {
            XAttribute attribute = element.Attribute(name);
            return attribute == null ? defaultValue : int.Parse(attribute.Value, CultureInfo.InvariantCulture);
        }

        /// <summary>Reads a local date/time attribute ("yyyy-MM-dd HH:mm[:ss]").</summary>
        private static DateTime Date(XElement element, string name)
        {
            return DateTime.ParseExact(Attr(element, name, ""), new[] { "yyyy-MM-dd HH:mm:ss", "yyyy-MM-dd HH:mm" },
                CultureInfo.InvariantCulture, DateTimeStyles.None);
        }

        #endregion
    }
}
