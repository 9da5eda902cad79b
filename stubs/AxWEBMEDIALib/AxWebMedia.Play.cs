// Stand-in for the WebMedia ActiveX video player (AxWEBMEDIALib), playback part: not the real player.
// It keeps what it is told, requests its pull URL from the recorder (Err 2013 when that fails) and
// reports a frame position that moves with the play direction (ShowMode), the speed (FastPlay) and
// the time since StartPlay (computed when read; paused keeps it). It decodes no video.
using System;
using System.Globalization;
using System.IO;
using System.Net;
using System.Text.RegularExpressions;

namespace AxWEBMEDIALib
{
    public partial class AxWebMedia
    {
        #region 再生 (スタンドイン)

        /// <summary>逆方向の ShowMode</summary>
        private const int SHOW_MODE_BACK = 2;
        /// <summary>MPEG-4 の ImageFormat (MPEG4PullUrl を使う)</summary>
        private const int FORMAT_MP4 = 1;
        private const int FORMAT_MP4_200 = 2;
        /// <summary>H.264 / H.265 の ImageFormat (H264PullUrl を使う)</summary>
        private const int FORMAT_H264 = 3;
        private const int FORMAT_H265 = 5;
        /// <summary>1 フレームの間隔 (30fps)</summary>
        private static readonly TimeSpan FrameInterval = TimeSpan.FromMilliseconds(1000.0 / 30);

        private readonly object _playSync = new object();
        private bool _playing;
        private bool _hasPosition;
        /// <summary>基準位置 (GMT) と、それが動き始めた時刻</summary>
        private DateTime _baseGmt;
        private DateTime _baseTickUtc;
        private int _baseDirection;
        private int _baseSpeed;
        /// <summary>NextImageSync でレコーダーから得た次フレーム (GMT)</summary>
        private DateTime? _syncGmt;
        /// <summary>レコーダーが知らせたタイムゾーン (分、知らされるまではこの PC のもの)</summary>
        private int? _recorderTimeZone;

        /// <summary>再生中か</summary>
        public bool IsPlaying
        {
            get { lock (_playSync) { return _playing; } }
        }

        /// <summary>最後に要求した再生 URL</summary>
        public string PlayRequestUrl { get; private set; }

        /// <summary>バッファを消した回数</summary>
        public int ClearBufferCount { get; private set; }

        /// <summary>
        /// 再生を始める (nextFrameDate: GMT "yyyy/MM/dd HH:mm:ss:fff"、null は今の位置から)
        /// </summary>
        public void StartPlay(string nextFrameDate)
        {
            DateTime? recorderFrame;
            if (!RequestPullUrl(out recorderFrame))
            {
                RaiseErr(ERR_HTTP_START);
                return;
            }
            lock (_playSync)
            {
                DateTime start;
                if (!string.IsNullOrEmpty(nextFrameDate))
                {
                    start = DateTime.ParseExact(nextFrameDate, "yyyy/MM/dd HH:mm:ss:fff", CultureInfo.InvariantCulture);
                }
                else if (_hasPosition)
                {
                    start = CurrentGmt();
                }
                else
                {
                    start = recorderFrame ?? DateTime.UtcNow;
                }
                SetBase(start);
                _playing = true;
                _syncGmt = null;
            }
            PaintPlayState();
        }

        /// <summary>一時停止 (位置を止める)</summary>
        public void Pause()
        {
            lock (_playSync)
            {
                if (_playing)
                {
                    SetBase(CurrentGmt());
                    _playing = false;
                }
            }
            PaintPlayState();
        }

        /// <summary>再生を止める (位置は残す)</summary>
        public void StopPlay()
        {
            lock (_playSync)
            {
                if (_playing)
                {
                    SetBase(CurrentGmt());
                }
                _playing = false;
                _syncGmt = null;
            }
            SetState("STOP " + FrameDate);
        }

        /// <summary>受信済みのフレームを捨てる</summary>
        public void ClearBuffer()
        {
            lock (_playSync)
            {
                ClearBufferCount++;
                _syncGmt = null;
            }
        }

        /// <summary>次の画像 (レコーダーの現在位置) に合わせる</summary>
        public void NextImageSync()
        {
            DateTime? recorderFrame;
            if (RequestPullUrl(out recorderFrame) && recorderFrame.HasValue)
            {
                lock (_playSync)
                {
                    _syncGmt = recorderFrame.Value.AddTicks((ShowMode == SHOW_MODE_BACK ? -1 : 1) * FrameInterval.Ticks);
                }
            }
        }

        /// <summary>次のフレームを 1 枚表示する (一時停止中のコマ送り)</summary>
        public void ShowImage()
        {
            lock (_playSync)
            {
                int direction = ShowMode == SHOW_MODE_BACK ? -1 : 1;
                SetBase(_syncGmt ?? CurrentGmt().AddTicks(direction * FrameInterval.Ticks));
                _syncGmt = null;
            }
            PaintPlayState();
        }

        /// <summary>
        /// フレーム位置を計算する (FrameDate などを読むとき)
        /// </summary>
        partial void RefreshFrame()
        {
            lock (_playSync)
            {
                if (!_hasPosition)
                {
                    return;
                }
                int timeZone = _recorderTimeZone ?? (int)TimeZoneInfo.Local.GetUtcOffset(DateTime.UtcNow).TotalMinutes;
                DateTime current = CurrentGmt();
                DateTime next = _syncGmt ?? current.AddTicks((ShowMode == SHOW_MODE_BACK ? -1 : 1) * FrameInterval.Ticks);
                _frameDate = current.AddMinutes(timeZone).ToString("yyyy/MM/dd HH:mm:ss:fff", CultureInfo.InvariantCulture);
                _frameMsec = current.Millisecond / 10;
                _frameTimeZone = timeZone;
                _nextFrameDate = next.AddMinutes(timeZone).ToString("yyyy/MM/dd HH:mm:ss:fff", CultureInfo.InvariantCulture);
                _nextFrameTimeZone = timeZone;
            }
        }

        /// <summary>今の位置 (GMT)</summary>
        private DateTime CurrentGmt()
        {
            if (!_playing)
            {
                return _baseGmt;
            }
            long elapsed = (DateTime.UtcNow - _baseTickUtc).Ticks;
            return _baseGmt.AddTicks(elapsed * _baseSpeed * _baseDirection);
        }

        /// <summary>基準位置を置き、今の方向・速度で動かし始める</summary>
        private void SetBase(DateTime gmt)
        {
            _baseGmt = gmt;
            _baseTickUtc = DateTime.UtcNow;
            _baseDirection = ShowMode == SHOW_MODE_BACK ? -1 : 1;
            _baseSpeed = Math.Max(1, FastPlay);
            _hasPosition = true;
        }

        /// <summary>状態 (モード・速度・フレーム日時) を描く</summary>
        private void PaintPlayState()
        {
            bool playing;
            lock (_playSync)
            {
                playing = _playing;
            }
            SetState((playing ? (ShowMode == SHOW_MODE_BACK ? "PLAY <<" : "PLAY >>") : "PAUSE") + " x" + Math.Max(1, FastPlay) + " " + FrameDate);
        }

        /// <summary>
        /// 画像形式に合った再生 URL をレコーダーに要求する (応答の FRAME= がレコーダーの再生位置 (GMT)、TZ= がタイムゾーン)
        /// </summary>
        private bool RequestPullUrl(out DateTime? recorderFrame)
        {
            recorderFrame = null;
            string url = ImageFormat == FORMAT_MP4 || ImageFormat == FORMAT_MP4_200 ? MPEG4PullUrl
                : (ImageFormat == FORMAT_H264 || ImageFormat == FORMAT_H265 ? H264PullUrl : JPEGPullUrl);
            if (string.IsNullOrEmpty(url))
            {
                return false;
            }
            try
            {
                UriBuilder builder = new UriBuilder(url);
                builder.Port = HttpPort;
                PlayRequestUrl = builder.Uri.AbsoluteUri;
                HttpWebRequest request = (HttpWebRequest)WebRequest.Create(builder.Uri);
                request.Timeout = 5000;
                request.Proxy = AccessType == ACCESS_PROXY && !string.IsNullOrEmpty(ProxyName) ? new WebProxy(ProxyName, ProxyPort) : null;
                using (HttpWebResponse response = (HttpWebResponse)request.GetResponse())
                using (StreamReader reader = new StreamReader(response.GetResponseStream()))
                {
                    string body = reader.ReadToEnd();
                    Match tz = Regex.Match(body, @"TZ=(-?\d+)");
                    if (tz.Success)
                    {
                        lock (_playSync)
                        {
                            _recorderTimeZone = int.Parse(tz.Groups[1].Value, CultureInfo.InvariantCulture);
                        }
                    }
                    Match m = Regex.Match(body, @"FRAME=(\d{14})");
                    if (m.Success)
                    {
                        DateTime frame = DateTime.ParseExact(m.Groups[1].Value.Substring(0, 12), "yyMMddHHmmss", CultureInfo.InvariantCulture);
                        recorderFrame = frame.AddMilliseconds(int.Parse(m.Groups[1].Value.Substring(12, 2), CultureInfo.InvariantCulture) * 10);
                    }
                    return response.StatusCode == HttpStatusCode.OK;
                }
            }
            catch (WebException)
            {
                return false;
            }
            catch (UriFormatException)
            {
                return false;
            }
        }

        #endregion
    }
}
