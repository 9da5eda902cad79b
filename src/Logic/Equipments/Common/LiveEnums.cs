namespace Lorvolin.Bus.Asx.Logic.Equipments.Common
{
    /// <summary>
    /// 画像形式 (機器のカメラ圧縮方式。Nx400Component の ImageFormatJpeg.. と同じ値)
    /// </summary>
    public enum ImageFormat
    {
        Format_JPEG = 1,
        Format_MPEG4 = 2,
        Format_H264 = 3,
        Format_H265 = 5,
    }

    /// <summary>
    /// ライブ表示画像の取得元 (Nx400Component の RecorderDelivery / CameraOrMicDelivery と同じ値)
    /// </summary>
    public enum LiveImageSourceType
    {
        /// <summary>レコーダー経由</summary>
        RecorderImage = 1,
        /// <summary>カメラ直接</summary>
        CameraImage = 2,
    }

    /// <summary>
    /// カメラ種別 (名前はカメラのカタログ名と同じ綴り)
    /// </summary>
    public enum CameraType
    {
        CAMERA_4K2K,
        H265_CAMERA,
        CAPABILITY_CAMERA,
        MULTISENSOR_CAMERA,
        FISHEYE_CAMERA,
        NS202A,
    }

    #region プレーヤーのプロパティ値

    /// <summary>電子ズーム (EleZoom)</summary>
    public enum EleZoom
    {
        Off = 0,
        On = 1,
    }

    /// <summary>音声 (AudioMode)</summary>
    public enum AudioMode
    {
        Off = 0,
        On = 1,
    }

    /// <summary>接続先の機器種別 (RecorderType)</summary>
    public enum RecorderType
    {
        Camera = 0,
        RecorderType = 1,
    }

    /// <summary>音声形式 (VoiceFormat)</summary>
    public enum VoiceFormat
    {
        G726 = 0,
        ADPCM = 1,
    }

    /// <summary>音声バッファ (VoiceBuffer, ms)</summary>
    public enum VoiceBuffer
    {
        Buffer500 = 500,
    }

    /// <summary>中間調表示 (IVideoActiveX.HalfTone)</summary>
    public enum HalfTone
    {
        Off = 0,
        On = 1,
    }

    /// <summary>補間 (InterpolationMode)</summary>
    public enum InterpolationMode
    {
        Off = 0,
        Low = 1,
        Medium = 2,
        High = 3,
    }

    /// <summary>SSL 証明書エラーの扱い (IgnoreSSLError)</summary>
    public enum Security
    {
        /// <summary>証明書を検証する</summary>
        Valid = 0,
        /// <summary>証明書エラーを無視する</summary>
        Invalid = 1,
    }

    /// <summary>SD 録画モード (SDRecorderMode)</summary>
    public enum SDRecorderMode
    {
        Off = 0,
        On = 1,
    }

    /// <summary>レート推定 (RateEstimateMode)</summary>
    public enum RateEstimateMode
    {
        Off = 0,
        On = 1,
    }

    /// <summary>接続方法 (AccessType)</summary>
    public enum AccessType
    {
        /// <summary>直接 HTTP</summary>
        Http = 0,
        /// <summary>プロキシ経由 (ProxyName / ProxyPort)</summary>
        Proxy = 1,
    }

    /// <summary>映像の伝送方式 (TransMethod)</summary>
    public enum Protocol
    {
        /// <summary>自動 (UDP を試し、だめなら HTTP)</summary>
        Auto = 0,
        /// <summary>HTTP のみ</summary>
        Http = 1,
    }

    /// <summary>音声の伝送方式 (AudioTransMethod)</summary>
    public enum AudioTransMethod
    {
        HttpPush = 0,
        RtspRtp = 1,
    }

    /// <summary>マルチキャスト (MultiCastMode)</summary>
    public enum MultiCastMode
    {
        Off = 0,
        On = 1,
    }

    #endregion
}
