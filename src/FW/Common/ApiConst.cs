/*
 * Groups the numeric codes set on the player for video, audio and connection. Every member has an
 * explicit value, so reordering members changes nothing, but changing a value changes the integer
 * that any cast of it yields.
 */
namespace Lorvolin.Bus.Asx.FW.Common
{
    /// <summary>
    /// WebMedia プレーヤーに設定する値
    /// </summary>
    public static class ApiConst
    {
        #region 映像

        /// <summary>受信する映像形式</summary>
        public enum VideoRecvFormat
        {
            /// <summary>
            /// Codes are not contiguous: no member has 4, so casting 4 gives an unnamed value.
            /// </summary>
            JPEG = 0,
            MP4 = 1,
            MP4_MPEG4_200 = 2,
            H264_500 = 3,
            H265_500 = 5,
        }

        /// <summary>レート推定モード</summary>
        public enum RateEstimateMode
        {
            RATE_ESTIMATE_OFF = 0,
            RATE_ESTIMATE = 1,
        }

        /// <summary>MPEG-4 デコードモード (FrameRateCalculation.Mpeg4DecMode と同じ値)</summary>
        public enum Mpeg4DecodeMode
        {
            MPEG4_DECODE_NORMAL = 0,
            MPEG4_DECODE_QUAD_VGA = 1,
        }

        /// <summary>MPEG-4 デコードサイズ (画素数)</summary>
        public enum Mpeg4DecodeSize
        {
            /// <summary>QVGA の 2 倍 (VGA) の高さ: 4 分割 (1280x960) の高さ</summary>
            MPEG4_DECODE_VGA_Y = 960,
            /// <summary>Quad VGA の幅</summary>
            MPEG4_DECODE_QUAD_VGA_X = 1280,
            MPEG4_DECODE_2048X2048 = 2048,
            MPEG4_DECODE_2992X2992 = 2992,
        }

        /// <summary>MPEG-4 表示モード</summary>
        public enum Mpeg4ViewMode
        {
            MPEG4_VIEW_NORMAL = 0,
            MPEG4_VIEW_SCALE_Y = 1,
        }

        /// <summary>補間モード</summary>
        public enum InterpolationMode
        {
            BILINEAR_FILTERING = 0,
            BILINEAR_FILTERING_WITH_HALFTONE = 1,
        }

        /// <summary>ドットバイドット (1 と比べる箇所があるので ON は 1)</summary>
        public enum DotByDot
        {
            OFF = 0,
            ON = 1,
        }

        /// <summary>電子ズーム</summary>
        public enum EleZoom
        {
            /// <summary>
            /// EleZoom and SmoothFastPlay use the same OFF 0 / ON 1 pair as DotByDot.
            /// </summary>
            OFF = 0,
            ON = 1,
        }

        /// <summary>スマート高速再生</summary>
        public enum SmoothFastPlay
        {
            OFF = 0,
            ON = 1,
        }

        /// <summary>VMD 検知エリア数</summary>
        public enum VmdArMax
        {
            /// <summary>
            /// The value equals the number of detection areas it names.
            /// </summary>
            ONE_VMD_AREA = 1,
            TWO_VMD_AREA = 2,
        }

        #endregion

        #region 音声

        /// <summary>音声モード</summary>
        public enum AudioMode
        {
            SOUND_SC_OFF = 0,
            SOUND_SC_J = 1,
        }

        /// <summary>音声ビットレート</summary>
        public enum VoiceBitRate
        {
            /// <summary>
            /// Values are the bit rate in kbit/s: 16 and 32.
            /// </summary>
            VOICE_BIT_RATE_16k = 16,
            VOICE_BIT_RATE_32k = 32,
        }

        #endregion

        #region 接続

        /// <summary>接続方法</summary>
        public enum AccessType
        {
            /// <summary>
            /// In AccessType, TransMethods and RecorderType, the 0 member is the enum default.
            /// </summary>
            DEFAULT_ACCESS = 0,
            PROXY_ACCESS = 1,
        }

        /// <summary>転送方式</summary>
        public enum TransMethods
        {
            TCP_PROTOCOL = 0,
            UDP_PROTOCOL = 1,
        }

        /// <summary>レコーダー種別</summary>
        public enum RecorderType
        {
            RECORDER_NONE = 0,
            RECORDER_AS_AREMOS = 1,
        }

        #endregion
    }
}
