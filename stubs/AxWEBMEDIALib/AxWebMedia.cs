// Stand-in for the WebMedia ActiveX video player (AxWEBMEDIALib, a renderer of the maker's, not part of
// this plug-in). A Windows Forms control that keeps the values it is given, paints its state and raises
// Err with the player's error codes. It decodes no video.
using System;
using System.Drawing;
using System.Windows.Forms;

namespace AxWEBMEDIALib
{
    /// <summary>
    /// Err イベントの引数
    /// </summary>
    public class _DWebMediaEvents_ErrEvent
    {
        public _DWebMediaEvents_ErrEvent(int errCode)
        {
            this.errCode = errCode;
        }

        /// <summary>エラーコード</summary>
        public int errCode;
    }

    /// <summary>
    /// Err イベントのハンドラ
    /// </summary>
    public delegate void _DWebMediaEvents_ErrEventHandler(object sender, _DWebMediaEvents_ErrEvent e);

    /// <summary>
    /// WebMedia プレーヤー (スタンドイン)
    /// </summary>
    public partial class AxWebMedia : Control
    {
        #region エラーコード

        /// <summary>HTTP 開始エラー</summary>
        public const int ERR_HTTP_START = 2013;

        #endregion

        /// <summary>
        /// This control derives from Control, not AxHost, so it creates no ActiveX instance and
        /// needs no registered COM class.
        /// </summary>
        public AxWebMedia()
        {
            BackColor = Color.Black;
            ForeColor = Color.White;
            Size = new Size(320, 240);
        }

        /// <summary>エラー</summary>
        public event _DWebMediaEvents_ErrEventHandler Err;

        #region プロパティ (設定値を保持する)

        /// <summary>
        /// Each property only keeps its value and works before the control has a handle. In a
        /// wrapper generated by AxImp, which derives from AxHost, every property call goes to the
        /// ActiveX control and throws InvalidActiveXStateException until that control has been
        /// created.
        /// </summary>
        public int InterpolationMode { get; set; }
        public int ShowMode { get; set; }
        public int FastPlay { get; set; }
        public int SmoothFastPlay { get; set; }
        public int SmoothFastPlaySkip { get; set; }
        public int MPEG4DecMode { get; set; }
        public int ImageFormat { get; set; }
        public int RateEstimateMode { get; set; }
        public int AudioMode { get; set; }
        public int Mute { get; set; }
        public int Volume { get; set; }
        public int VoiceBitRate { get; set; }
        public int VoiceInterval { get; set; }
        public int VoiceFormat { get; set; }
        public int VoiceBuffer { get; set; }
        public int HttpPort { get; set; }
        public int AccessType { get; set; }
        public int ProxyPort { get; set; }
        public int RetryCount { get; set; }
        public int RetryTime { get; set; }
        public int TransMethod { get; set; }
        public int RecorderType { get; set; }
        public int MaxViewRate { get; set; }
        public int MPEG4ViewMode { get; set; }
        public int RecordGapTime { get; set; }
        public int UseRecordGapEvent { get; set; }
        public int EleZoom { get; set; }
        public int MPEG4DecWidth { get; set; }
        public int MPEG4DecHeight { get; set; }
        public int H264DecoderType { get; set; }
        public int HEVCDecoderType { get; set; }
        public int DecodeBufferCount { get; set; }
        public int MPEG4FluctionCtrl { get; set; }
        public int ReceiveWaitTime { get; set; }
        public int SleepChkTime { get; set; }
        public int IgnoreSSLError { get; set; }
        public int RTSPScheme { get; set; }
        public int RTSPSchemeAudio { get; set; }
        public int SDRecorderMode { get; set; }
        public int VmdEnable { get; set; }
        public int VMDAreaMax { get; set; }
        public int PCMORLinestep { get; set; }
        public int MultiCastMode { get; set; }
        public int UDPPort { get; set; }
        public int FixUDPPort { get; set; }
        public int AudioTransMethod { get; set; }
        public int AudioUDPPort { get; set; }
        public int ErrorConcealment { get; set; }
        public int LeaveImageEnable { get; set; }
        public int ShowStreamStatus { get; set; }
        public int StreamStatusColor { get; set; }
        public int FisyEyeCropMoveMode { get; set; }
        public int FishEyeDecodeMode { get; set; }
        public int FishEyeInstallationStyle { get; set; }
        public int FishEyeInstallationStyle2 { get; set; }
        public int FishEyeDoublePanoramaUpsideDown { get; set; }
        public int FishEyeImageDecodeWidth { get; set; }
        public int VMREnable { get; set; }
        public int FishCropType { get; set; }
        public double FishEyePanoramaStartAngle { get; set; }
        public double FishEyePanoramaCropPosUpDown { get; set; }
        public double FishEyeDoublePanoramaCropPosUpDown { get; set; }
        public double FishEyeDoublePanoramaStartAngle { get; set; }
        public string HTTPPullUrl { get; set; }
        public string RTSPPathName { get; set; }
        public string ProxyName { get; set; }
        public string JPEGPullUrl { get; set; }
        public string MPEG4PullUrl { get; set; }
        public string H264PullUrl { get; set; }
        public string AudioHealthCheckUrl { get; set; }
        public string HealthCheckUrl { get; set; }
        public string SendHealthCheckUrl { get; set; }
        public string DstHost { get; set; }
        public string RTPStartSendUrl { get; set; }
        public string RTPStopSendUrl { get; set; }
        public string RTPStopUrl { get; set; }
        public string RTPUrl { get; set; }
        public string MyPortString { get; set; }
        public string AudioMyPortString { get; set; }
        public string JPEGPushUrl { get; set; }
        public string JPEGPushStopUrl { get; set; }
        public string GetLiveFrameRateCgi { get; set; }
        public string HTTPPushUrl { get; set; }
        public string HTTPPushStopUrl { get; set; }
        public string MPEG4Url { get; set; }
        public string MPEG4StopUrl { get; set; }
        public string H264StartUrl { get; set; }
        public string H264StopUrl { get; set; }

        private string _frameDate;
        private int _frameTimeZone;
        private int _frameMsec;
        private string _nextFrameDate;
        private int _nextFrameTimeZone;

        /// <summary>読まれる前にフレーム位置を計算し直す (再生の部分で実装)</summary>
        partial void RefreshFrame();

        /// <summary>表示中フレームの日時 ("yyyy/MM/dd HH:mm:ss:fff" 現地時刻)</summary>
        public string FrameDate { get { RefreshFrame(); return _frameDate; } protected set { _frameDate = value; } }
        /// <summary>表示中フレームのタイムゾーン (分)</summary>
        public int FrameTimeZone { get { RefreshFrame(); return _frameTimeZone; } protected set { _frameTimeZone = value; } }
        /// <summary>表示中フレームのミリ秒 (10ms 単位の 2 桁)</summary>
        public int FrameMsec { get { RefreshFrame(); return _frameMsec; } protected set { _frameMsec = value; } }
        /// <summary>次フレームの日時 ("yyyy/MM/dd HH:mm:ss:fff" 現地時刻)</summary>
        public string NextFrameDate { get { RefreshFrame(); return _nextFrameDate; } protected set { _nextFrameDate = value; } }
        /// <summary>次フレームのタイムゾーン (分)</summary>
        public int NextFrameTimeZone { get { RefreshFrame(); return _nextFrameTimeZone; } protected set { _nextFrameTimeZone = value; } }

        #endregion

        #region 表示

        /// <summary>表示中の状態 (画面に描く)</summary>
        public string StateText { get; protected set; }

        /// <summary>画面を消す</summary>
        public void ClearImage()
        {
            SetState(null);
        }

        /// <summary>最大描画レート</summary>
        public void SetMaxDrawRate(int rate)
        {
            MaxViewRate = rate;
        }

        /// <summary>
        /// 状態を変えて描き直す
        /// </summary>
        protected void SetState(string text)
        {
            StateText = text;
            if (IsHandleCreated && InvokeRequired)
            {
                BeginInvoke((MethodInvoker)Invalidate);
            }
            else
            {
                Invalidate();
            }
        }

        /// <summary>
        /// Err を起こす
        /// </summary>
        public void RaiseErr(int errCode)
        {
            _DWebMediaEvents_ErrEventHandler handler = Err;
            if (handler != null)
            {
                handler(this, new _DWebMediaEvents_ErrEvent(errCode));
            }
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            if (!string.IsNullOrEmpty(StateText))
            {
                using (Brush brush = new SolidBrush(ForeColor))
                {
                    e.Graphics.DrawString(StateText, Font, brush, new RectangleF(4, 4, Width - 8, Height - 8));
                }
            }
        }

        #endregion
    }
}
