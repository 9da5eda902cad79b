// Stand-in for the WebMedia ActiveX video player (AxWEBMEDIALib), live view part: StartLive requests the
// start URL of the current image format from the recorder (port HttpPort, through ProxyName:ProxyPort when
// AccessType is proxy) and paints which stream it shows, or raises Err 2013 when the request fails.
// StopLive / StopLiveCompel request the stop URL and clear the picture. It decodes no video.
using System;
using System.Globalization;
using System.IO;
using System.Net;

namespace AxWEBMEDIALib
{
    /// <summary>
    /// WebMedia プレーヤー (スタンドイン) ライブ表示
    /// </summary>
    public partial class AxWebMedia
    {
        #region private field

        /// <summary>開始・停止要求のタイムアウト (ms)</summary>
        private const int REQUEST_TIMEOUT = 3000;
        /// <summary>AccessType: プロキシ経由</summary>
        private const int ACCESS_PROXY = 1;

        #endregion

        #region プロパティ (設定値を保持する)

        /// <summary>ライブ表示中か</summary>
        public bool IsLive { get; private set; }
        /// <summary>最後に要求した開始 URL</summary>
        public string LiveStartUrl { get; private set; }
        /// <summary>最後に要求した停止 URL</summary>
        public string LiveStopUrl { get; private set; }
        /// <summary>開始要求への応答 (本文の 1 行目)</summary>
        public string LiveReply { get; private set; }
        /// <summary>ストリーム復号キー</summary>
        public string AESPassword { get; private set; }
        /// <summary>等倍表示 (DotByDotView の値)</summary>
        public int DotByDotViewMode { get; private set; }
        /// <summary>動き検知エリア (SetVMDAreaPattern の値: エリア, 感度, マスク, マスク解像度)</summary>
        public int[] VMDAreaPattern { get; private set; }

        #endregion

        #region ライブ

        /// <summary>
        /// ライブ表示を始める (画像形式の開始 URL を要求する。失敗は Err 2013)
        /// </summary>
        public void StartLive()
        {
            string url = StartUrlOfFormat();
            LiveStartUrl = url;
            string reply;
            if (string.IsNullOrEmpty(url) || !Request(url, out reply))
            {
                IsLive = false;
                LiveReply = null;
                SetState("LIVE START ERROR " + FormatName() + "\n" + url);
                RaiseErr(ERR_HTTP_START);
                return;
            }
            IsLive = true;
            LiveReply = reply;
            SetState("LIVE " + FormatName() + " " + MPEG4DecWidth + "x" + MPEG4DecHeight + "\n" + reply + "\n" + url);
        }

        /// <summary>
        /// ライブ表示を止める (停止 URL を要求し、画面を消す)
        /// </summary>
        public void StopLive()
        {
            StopLiveRequest();
        }

        /// <summary>
        /// ライブ表示を強制的に止める (停止 URL を要求し、応答を待たずに画面を消す)
        /// </summary>
        public void StopLiveCompel()
        {
            StopLiveRequest();
        }

        /// <summary>等倍表示</summary>
        public void DotByDotView(int mode)
        {
            DotByDotViewMode = mode;
        }

        /// <summary>動き検知エリアの表示パターン</summary>
        public void SetVMDAreaPattern(int area, int sensitivity, int maskArea, int maskReso)
        {
            VMDAreaPattern = new[] { area, sensitivity, maskArea, maskReso };
        }

        /// <summary>ストリーム復号キーを設定する ("" で暗号化なし)</summary>
        public void SetAESPassword(string password)
        {
            AESPassword = password;
        }

        /// <summary>ストリーム復号キーを解除する</summary>
        public void CancelAESPassword()
        {
            AESPassword = string.Empty;
        }

        #endregion

        #region private method

        private void StopLiveRequest()
        {
            string url = StopUrlOfFormat();
            LiveStopUrl = url;
            string reply;
            if (IsLive && !string.IsNullOrEmpty(url))
            {
                Request(url, out reply);
            }
            IsLive = false;
            LiveReply = null;
            SetState(null);
        }

        private string StartUrlOfFormat()
        {
            switch (ImageFormat)
            {
                case 1:
                    return JPEGPushUrl;
                case 2:
                    return MPEG4Url;
                case 3:
                case 5:
                    return H264StartUrl;
                default:
                    return null;
            }
        }

        private string StopUrlOfFormat()
        {
            switch (ImageFormat)
            {
                case 1:
                    return JPEGPushStopUrl;
                case 2:
                    return MPEG4StopUrl;
                case 3:
                case 5:
                    return H264StopUrl;
                default:
                    return null;
            }
        }

        private string FormatName()
        {
            switch (ImageFormat)
            {
                case 1:
                    return "JPEG";
                case 2:
                    return "MPEG4";
                case 3:
                    return "H264";
                case 5:
                    return "H265";
                default:
                    return "format " + ImageFormat.ToString(CultureInfo.InvariantCulture);
            }
        }

        /// <summary>
        /// URL を要求する (URL にポートは無い。HttpPort を使う)
        /// </summary>
        /// <returns>true: 200 が返った</returns>
        private bool Request(string url, out string reply)
        {
            reply = null;
            try
            {
                UriBuilder builder = new UriBuilder(url);
                if (HttpPort > 0)
                {
                    builder.Port = HttpPort;
                }
                HttpWebRequest request = (HttpWebRequest)WebRequest.Create(builder.Uri);
                request.Timeout = REQUEST_TIMEOUT;
                request.ReadWriteTimeout = REQUEST_TIMEOUT;
                request.Proxy = AccessType == ACCESS_PROXY && !string.IsNullOrEmpty(ProxyName)
                    ? new WebProxy(ProxyName, ProxyPort)
                    : null;
                using (HttpWebResponse response = (HttpWebResponse)request.GetResponse())
                using (StreamReader readerBody = new StreamReader(response.GetResponseStream()))
                {
                    reply = readerBody.ReadLine();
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
