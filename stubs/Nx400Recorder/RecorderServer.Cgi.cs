// Stand-in for the NX400-family network video recorder (a device): not the real recorder.
// The CGI answers, computed from the stand-in's state and data file, in the formats the analyzers in src/ parse.
using System;
using System.Collections.Specialized;
using System.Globalization;
using System.IO;
using System.Net;
using System.Text;

namespace Nx400Recorder
{
    /// <summary>
    /// The CGI answers of the stand-in recorder.
    /// </summary>
    public sealed partial class RecorderServer
    {
        #region Logon / logoff

        /// <summary>login.cgi: Basic auth; issues a UID up to the maximum.</summary>
        private Reply LogOn(HttpListenerRequest request)
        {
            string user;
            string password;
            if (!ParseBasic(request.Headers["Authorization"], out user, out password))
            {
                Reply challenge = Reply.Text(401, "RESULT=NG" + CrLf, "no credentials");
                challenge.Challenge = true;
                return challenge;
            }
            string expected;
            if (!_data.Users.TryGetValue(user, out expected) || expected != password)
            {
                Reply refused = Reply.Text(401, "RESULT=NG" + CrLf, "wrong user or password (" + user + ")");
                refused.Challenge = true;
                return refused;
            }
            lock (_sync)
            {
                if (_sessions.Count >= _data.MaxUids)
                {
                    return Reply.Text(200, "RESULT=UID_OVER" + CrLf, "UID over (" + _sessions.Count + "/" + _data.MaxUids + ")");
                }
                int uid;
                do
                {
                    uid = _random.Next(1000, 100000);
                }
                while (_sessions.ContainsKey(uid));
                _sessions.Add(uid, new Session { Uid = uid, User = user });
                return Reply.Text(200, "RESULT=OK" + CrLf + "UID=" + uid + CrLf,
                    "LOGON user=" + user + " UID=" + uid + " (" + _sessions.Count + "/" + _data.MaxUids + ")");
            }
        }

        /// <summary>logout.cgi: releases a UID.</summary>
        private Reply LogOff(NameValueCollection q)
        {
            int uid;
            lock (_sync)
            {
                if (int.TryParse(q["UID"], NumberStyles.Integer, CultureInfo.InvariantCulture, out uid) && _sessions.Remove(uid))
                {
                    return Reply.Text(200, "RESULT=OK" + CrLf, "LOGOFF UID=" + uid + " (" + _sessions.Count + "/" + _data.MaxUids + ")");
                }
            }
            return Reply.Text(200, ResultNg, "unknown UID");
        }

        /// <summary>Reads a Basic Authorization header.</summary>
        private static bool ParseBasic(string header, out string user, out string password)
        {
            user = null;
            password = null;
            if (header == null || !header.StartsWith("Basic ", StringComparison.OrdinalIgnoreCase))
            {
                return false;
            }
            try
            {
                string text = Encoding.UTF8.GetString(Convert.FromBase64String(header.Substring(6).Trim()));
                int colon = text.IndexOf(':');
                if (colon < 0)
                {
                    return false;
                }
                user = text.Substring(0, colon);
                password = text.Substring(colon + 1);
                return true;
            }
            catch (FormatException)
            {
                return false;
            }
        }

        #endregion

        #region Status / info bodies

        /// <summary>status.cgi body (key order matters: the analyzers search substrings).</summary>
        private string StatusBody(Session s)
        {
            StringBuilder b = new StringBuilder();
            Line(b, "LIVE_PLAY", s.LiveChannels.Count > 0 ? 1 : 0);
            Line(b, "REC", _data.RecordedChannels.Length > 0 ? 1 : 0);
            for (int ch = 1; ch <= _data.ChannelCount; ch++)
            {
                string nn = ch.ToString("D2", CultureInfo.InvariantCulture);
                CameraInfo cam;
                bool hasAudio = _data.Cameras.TryGetValue(ch, out cam) && cam.AudioBitrate > 0;
                Line(b, "REC_" + nn + "CH", Array.IndexOf(_data.RecordedChannels, ch) >= 0 ? 4 : 0);
                Line(b, "AUDIO_" + nn + "CH", hasAudio ? 1 : 0);
                Line(b, "LIVE_AUDIO_" + nn + "CH", 0);
            }
            Line(b, "COPY", 0);
            Line(b, "BUSY", 0);
            Line(b, "DELETE", 0);
            Line(b, "ALARM", 0);
            Line(b, "ERR", 0);
            Line(b, "ALARM_MSGNO", 0);
            Line(b, "PLAY_MODE", s.PlayMode);
            Line(b, "PLAY_SPEED", s.Step);
            Line(b, "SD_DATA", 0);
            Line(b, "SD_BTN", 0);
            Line(b, "EM_REC", 0);
            Line(b, "ALM_SUS", 0);
            Line(b, "PLAY_SDMODE", s.SdSearch);
            return b.ToString();
        }

        /// <summary>
        /// as_getinfo.cgi body: the recording state per channel (status without UID:
        /// 1 continuous, 2 stopped, 0 no camera) followed by summer time and time zones.
        /// </summary>
        private string AsGetInfoBody()
        {
            StringBuilder b = new StringBuilder();
            for (int ch = 1; ch <= _data.ChannelCount; ch++)
            {
                int rec = Array.IndexOf(_data.RecordedChannels, ch) >= 0 ? 1 : (_data.Cameras.ContainsKey(ch) ? 2 : 0);
                Line(b, "CAM_REC_" + ch.ToString("D2", CultureInfo.InvariantCulture) + "CH", rec);
            }
            Line(b, "S_TIME", _data.SummerTime);
            Line(b, "TMZ", _data.TimeZone);
            for (int n = 1; n <= 10; n++)
            {
                DateTime[] period = n <= _data.SummerPeriods.Count ? _data.SummerPeriods[n - 1] : null;
                DatePart(b, "ON_", n, period == null ? (DateTime?)null : period[0]);
                DatePart(b, "OFF_", n, period == null ? (DateTime?)null : period[1]);
            }
            for (int ch = 1; ch <= 128; ch++)
            {
                string tz;
                Line(b, "TMZ" + ch, _data.ChannelTimeZones.TryGetValue(ch, out tz) ? tz : _data.TimeZone);
            }
            return b.ToString();
        }

        /// <summary>The YY, MM, DD, H, M lines of one summer-time switch (all 0 when unused).</summary>
        private static void DatePart(StringBuilder b, string prefix, int n, DateTime? date)
        {
            Line(b, prefix + "YY" + n, date.HasValue ? date.Value.ToString("yy", CultureInfo.InvariantCulture) : "0");
            Line(b, prefix + "MM" + n, date.HasValue ? date.Value.ToString("MM", CultureInfo.InvariantCulture) : "0");
            Line(b, prefix + "DD" + n, date.HasValue ? date.Value.ToString("dd", CultureInfo.InvariantCulture) : "0");
            Line(b, prefix + "H" + n, date.HasValue ? date.Value.Hour : 0);
            Line(b, prefix + "M" + n, date.HasValue ? date.Value.Minute : 0);
        }

        /// <summary>hdrinfo.cgi body: the camera table of channels 1..32 (a channel without camera has model "--").</summary>
        private string HdrBody()
        {
            StringBuilder b = new StringBuilder();
            int channels = Math.Min(_data.ChannelCount, 32);
            for (int ch = 1; ch <= channels; ch++)
            {
                string nn = ch.ToString("D2", CultureInfo.InvariantCulture);
                CameraInfo c;
                bool has = _data.Cameras.TryGetValue(ch, out c);
                Line(b, "LIVE_RATE_" + nn + "CH", has ? c.LiveRate : "0");
                Line(b, "LIVE_COMP_" + nn + "CH", has ? c.Compress : "--");
                Line(b, "CAM_TYPE_" + nn + "CH", has ? c.Type : "0");
                Line(b, "CAM_TITLE_" + nn + "CH", has ? c.Title : "");
                Line(b, "CAM_MODEL_" + nn + "CH", has ? c.Model : "--");
                Line(b, "CAM_ADD_" + nn + "CH", has ? c.Address : "");
                Line(b, "CAM_HPORT_" + nn + "CH", has ? c.Port : "0");
                Line(b, "CAM_USER_" + nn + "CH", has ? c.User : "");
                Line(b, "CAM_PWD_" + nn + "CH", has ? c.Password : "");
                Line(b, "CAM_AUDIO_BITRATE_" + nn + "CH", has ? c.AudioBitrate : 0);
                Line(b, "CAM_AUDIO_INTERVAL_" + nn + "CH", has ? c.AudioInterval : "0");
                Line(b, "CAM_ATH_" + nn + "CH", has ? c.Auth : "0");
            }
            return b.ToString();
        }

        /// <summary>getmicinfo.cgi body: address / port / mic of every channel (empty address = no mic).</summary>
        private string MicBody()
        {
            StringBuilder b = new StringBuilder();
            int channels = Math.Min(_data.ChannelCount, 128);
            for (int ch = 1; ch <= channels; ch++)
            {
                string nn = ch.ToString("D2", CultureInfo.InvariantCulture);
                MicInfo mic = _data.Mics.Find(m => m.Channel == ch);
                Line(b, "CAM_ADD_" + nn + "CH", mic == null ? "" : mic.Address);
                Line(b, "CAM_HPORT_" + nn + "CH", mic == null ? "" : mic.Port);
                Line(b, "CAM_MIC_" + nn + "CH", mic == null ? "" : mic.Mic);
            }
            return b.ToString();
        }

        /// <summary>terminalinfo.cgi body: the terminal table as a script array (two or three digits each).</summary>
        private string TerminalBody()
        {
            string[] ids = new string[_data.Terminals.Length];
            for (int i = 0; i < ids.Length; i++)
            {
                ids[i] = Math.Min(Math.Max(_data.Terminals[i], 0), 999).ToString("D2", CultureInfo.InvariantCulture);
            }
            return "TERMINAL_INFO" + CrLf + "CAM_TBL=new Array(" + string.Join(",", ids) + ");" + CrLf;
        }

        /// <summary>failover.cgi: the fail-over state, or the status the switch asks for.</summary>
        private Reply FailOver()
        {
            if (FailOverHttpStatus != 200)
            {
                return Reply.Text(FailOverHttpStatus, FailOverHttpStatus == 404 ? "Not Found" + CrLf : "Forbidden" + CrLf, "fail-over answer " + FailOverHttpStatus);
            }
            StringBuilder b = new StringBuilder();
            int index = FailOverIndex;
            Line(b, "FAILOVER_MODE", FailOverMode);
            Line(b, "FAILOVER", index == 0 ? "SLAVE_NVR0" : "MASTER_NVR" + index);
            for (int i = 0; i < _data.FailOverMasters.Length; i++)
            {
                Line(b, "MASTER_NVR" + (i + 1), _data.FailOverMasters[i]);
            }
            return Reply.Text(200, b.ToString(), "FAILOVER_MODE=" + FailOverMode + " FAILOVER=" + index);
        }

        /// <summary>n3dllist.cgi: the recordings list as a binary body.</summary>
        private Reply N3DlList()
        {
            // "N3DL", version 1, count, then per recorded channel: channel, start and end (yy MM dd HH mm ss).
            MemoryStream body = new MemoryStream();
            body.Write(Encoding.ASCII.GetBytes("N3DL"), 0, 4);
            body.WriteByte(1);
            body.WriteByte((byte)_data.RecordedChannels.Length);
            foreach (int ch in _data.RecordedChannels)
            {
                body.WriteByte((byte)ch);
                foreach (DateTime t in new[] { _data.RecordStart, _data.RecordEnd })
                {
                    body.Write(new[] { (byte)(t.Year % 100), (byte)t.Month, (byte)t.Day, (byte)t.Hour, (byte)t.Minute, (byte)t.Second }, 0, 6);
                }
            }
            return new Reply { Body = body.ToArray(), ContentType = "application/octet-stream", Note = body.Length + " bytes" };
        }

        /// <summary>ftp_on.cgi: turns FTP on for the UID.</summary>
        private Reply FtpOn(Session s)
        {
            s.FtpOn = true;
            System.Threading.Interlocked.Increment(ref _ftpOnCount);
            return Reply.Text(200, "RESULT=OK" + CrLf, "FTP on UID=" + s.Uid);
        }

        /// <summary>The recorder's own web page (operating window).</summary>
        private Reply WebPage()
        {
            string html = "<html><head><title>" + _data.Model + " " + _data.HostName + "</title></head><body><h1>" + _data.Model
                + " stand-in recorder</h1><p>" + _data.Cameras.Count + " cameras, " + HeldUids.Length + " UIDs held</p></body></html>";
            Reply reply = Reply.Text(200, html, null);
            reply.ContentType = "text/html";
            return reply;
        }

        #endregion

        #region Play

        /// <summary>
        /// The play CGIs: sendmask, playcmd, playfast, playdirect, gotodate, sdclear.
        /// Reply PLAY_MODE / STEP / STANDBY; while the HDD "sleeps" the play commands answer STANDBY=1 and change nothing.
        /// </summary>
        private Reply Play(string cgi, NameValueCollection q, Session s)
        {
            string cmd = (q["CMD"] ?? "").ToUpperInvariant();
            string frame = q["FRAME"];
            bool command = cgi != "sendmask" && cgi != "sdclear";
            if (command && _hddStandbyReplies > 0)
            {
                _hddStandbyReplies--;
                return Reply.Text(200, PlayBody(s, 1), "HDD standby UID=" + s.Uid + " " + cmd + (q["NOTIME"] == "ON" ? " NOTIME" : "")
                    + " (" + _hddStandbyReplies + " left)");
            }
            switch (cgi)
            {
                case "sendmask":
                    s.Mask = q["MASK"] ?? "";
                    cmd = "MASK ch" + MaskChannels(s.Mask);
                    break;
                case "sdclear":
                    s.SdSearch = 0;
                    cmd = "SDCLEAR";
                    break;
                case "gotodate":
                    SetPlay(s, 1, 1, true);
                    s.SdSearch = ParseInt(q["SDSEARCH"], 0);
                    cmd = "GOTODATE";
                    break;
                case "playdirect":
                    int step = Math.Min(Math.Max(ParseInt(q["STEP"], 1), 1), 7);
                    if (cmd == "FF" || cmd == "REW")
                    {
                        SetPlay(s, cmd == "FF" ? 3 : 4, step, cmd == "FF");
                    }
                    else
                    {
                        return Reply.Text(400, ResultNg, "unknown command " + cmd);
                    }
                    cmd = "DIRECT_" + cmd;
                    break;
                default:
                    if (!PlayCommand(s, cmd))
                    {
                        return Reply.Text(400, ResultNg, "unknown command " + cmd);
                    }
                    break;
            }
            if (!string.IsNullOrEmpty(frame) && frame != "AS60_UNKNOWN")
            {
                s.Frame = frame;
            }
            return Reply.Text(200, PlayBody(s, 0), "PLAY UID=" + s.Uid + " " + cmd + " -> PLAY_MODE=" + s.PlayMode + " STEP=" + s.Step
                + (string.IsNullOrEmpty(frame) ? "" : " FRAME=" + frame));
        }

        /// <summary>The commands of playcmd / playfast.</summary>
        private static bool PlayCommand(Session s, string cmd)
        {
            switch (cmd)
            {
                case "PLAY":
                case "GOTOLAST":
                    SetPlay(s, 1, 1, true);
                    return true;
                case "BPLAY":
                    SetPlay(s, 2, 1, false);
                    return true;
                case "FF":
                    SetPlay(s, 3, s.PlayMode == 3 ? Math.Min(s.Step + 1, 7) : 1, true);
                    return true;
                case "REW":
                    SetPlay(s, 4, s.PlayMode == 4 ? Math.Min(s.Step + 1, 7) : 1, false);
                    return true;
                case "PAUSE":
                    SetPlay(s, 5, 1, s.Forward);
                    return true;
                case "NEXTFRAME":
                    SetPlay(s, 5, 1, true);
                    return true;
                case "PREVFRAME":
                    SetPlay(s, 5, 1, false);
                    return true;
                case "NEXTSKIP":
                case "PREVSKIP":
                    SetPlay(s, s.Forward ? 1 : 2, 1, s.Forward);
                    return true;
                case "STOP":
                    SetPlay(s, 0, 1, true);
                    return true;
                default:
                    return false;
            }
        }

        /// <summary>Sets the play state of a session.</summary>
        private static void SetPlay(Session s, int mode, int step, bool forward)
        {
            s.PlayMode = mode;
            s.Step = step;
            s.Forward = forward;
        }

        /// <summary>Channels set in a mask ("1,3").</summary>
        private static string MaskChannels(string mask)
        {
            StringBuilder channels = new StringBuilder();
            for (int i = 0; i < mask.Length; i++)
            {
                if (mask[i] == '1')
                {
                    channels.Append(channels.Length > 0 ? "," : "").Append(i + 1);
                }
            }
            return channels.ToString();
        }

        /// <summary>Play reply body.</summary>
        private static string PlayBody(Session s, int standby)
        {
            return "PLAY_MODE=" + s.PlayMode + CrLf + "STEP=" + s.Step + CrLf + "STANDBY=" + standby + CrLf;
        }

        #endregion

        #region Streams

        /// <summary>The player URLs: push, pull, camlive (live), camera, playaudio (playback).</summary>
        private Reply Stream(string cgi, NameValueCollection q, Session s)
        {
            int cam = ParseInt(q["CAM"], 0);
            CameraInfo camera;
            if (!_data.Cameras.TryGetValue(cam, out camera))
            {
                return Reply.Text(404, "Not Found" + CrLf, "unknown camera " + q["CAM"]);
            }
            bool live = cgi == "push" || cgi == "pull" || cgi == "camlive";
            string comp = cgi == "playaudio" ? "AUDIO" : (q["COMP"] ?? camera.Compress);
            string cmd = (q["CMD"] ?? "").ToUpperInvariant();
            if (live && cmd == "START")
            {
                s.LiveChannels.Add(cam);
            }
            else if (live && cmd == "STOP")
            {
                s.LiveChannels.Remove(cam);
            }
            string text = "STREAM " + (live ? "LIVE" : "PLAY") + " CAM=" + cam + " COMP=" + comp + " UID=" + s.Uid + (cmd.Length > 0 ? " CMD=" + cmd : "");
            return Reply.Text(200, text + CrLf, text);
        }

        #endregion

        #region Pan / tilt / zoom

        /// <summary>The Pt_* and Zoom_* CGIs: move the channel's (and area's) position and print it.</summary>
        private Reply PanTiltZoom(string cgi, NameValueCollection q)
        {
            int ch = ParseInt(q["CH"], 0);
            if (!_data.Cameras.ContainsKey(ch))
            {
                return Reply.Text(404, ResultNg, "unknown channel " + q["CH"]);
            }
            int area = ParseInt(q["AREA"], 0);
            PtzPosition p = Ptz(ch, area);
            int x = ParseInt(q["X"], 0);
            int y = ParseInt(q["Y"], 0);
            switch (cgi)
            {
                case "pt_up": p.Tilt++; break;
                case "pt_down": p.Tilt--; break;
                case "pt_left": p.Pan--; break;
                case "pt_right": p.Pan++; break;
                case "pt_lu": p.Pan--; p.Tilt++; break;
                case "pt_ru": p.Pan++; p.Tilt++; break;
                case "pt_ld": p.Pan--; p.Tilt--; break;
                case "pt_rd": p.Pan++; p.Tilt--; break;
                case "pt_pad": p.Pan += x; p.Tilt += y; break;
                case "pt_start": p.Pan = x; p.Tilt = y; break;
                case "zoom_tele": p.Zoom++; break;
                case "zoom_wide": p.Zoom = Math.Max(p.Zoom - 1, 0); break;
                case "zoom_reset": p.Zoom = 0; p.Pan = 0; p.Tilt = 0; break;
                case "pt_end":
                case "zoom_end":
                    break;
                default:
                    return Reply.Text(404, "Not Found" + CrLf, null);
            }
            return Reply.Text(200, "RESULT=OK" + CrLf, "PTZ ch" + ch + (area != 0 ? " area" + area : "") + " " + p);
        }

        /// <summary>The position of a channel and area (created at home).</summary>
        private PtzPosition Ptz(int channel, int area)
        {
            PtzPosition p;
            if (!_ptz.TryGetValue(channel * 10 + area, out p))
            {
                p = new PtzPosition();
                _ptz[channel * 10 + area] = p;
            }
            return p;
        }

        /// <summary>The drag-and-zoom CGIs (camera ports 60000 + channel; channel 0 = asked on the recorder port).</summary>
        private Reply DragZoom(string cgi, NameValueCollection q, int channel)
        {
            string text = "DRAGZOOM " + (channel == 0 ? "(recorder port)" : "ch" + channel) + " " + cgi
                + " (" + q["SX"] + "," + q["SY"] + ")-(" + q["EX"] + "," + q["EY"] + ") width=" + q["WIDTH"]
                + (string.IsNullOrEmpty(q["RS485"]) ? "" : " rs485=" + q["RS485"]);
            lock (_sync)
            {
                _lastDragZoom = text;
            }
            return Reply.Text(200, "RESULT=OK" + CrLf, text);
        }

        #endregion

        #region Helpers

        /// <summary>Appends "KEY=value\r\n".</summary>
        private static void Line(StringBuilder b, string key, object value)
        {
            b.Append(key).Append('=').Append(Convert.ToString(value, CultureInfo.InvariantCulture)).Append(CrLf);
        }

        /// <summary>Parses an integer parameter, or gives the default.</summary>
        private static int ParseInt(string text, int defaultValue)
        {
            int value;
            return int.TryParse(text, NumberStyles.Integer, CultureInfo.InvariantCulture, out value) ? value : defaultValue;
        }

        #endregion
    }
}
