namespace Lorvolin.Bus.Asx.Logic.Equipments.Common
{
    /// <summary>
    /// SD 検索の状態 (値は GoToDate の CGI に送る)
    /// </summary>
    public enum SdSearchStatus
    {
        /// <summary>SD 検索なし・終了</summary>
        Quit = 0,
        /// <summary>SD 検索中</summary>
        Normal = 1,
    }

    /// <summary>
    /// 実行するストリーム
    /// </summary>
    public enum StreamType
    {
        ALL_STREAM_1 = 1,
        ALL_STREAM_2 = 2,
    }

    /// <summary>
    /// プレーヤーの再生方向 (ShowMode)。逆方向は 2 (PlayComponent が 2 と比べる)
    /// </summary>
    public enum AxShowModeValue
    {
        FORWARD = 1,
        BACK = 2,
    }

    /// <summary>
    /// 再生速度 (プレーヤーの FastPlay: 何フレームにつき 1 フレーム表示するか)
    /// </summary>
    public enum PlayRepFps
    {
        FRAME_NONE_SKIP = 1,
        FRAME_2_SMOOTH = 2,
        FRAME_4_SMOOTH = 4,
        FRAME_8_SMOOTH = 8,
        FRAME_16_SMOOTH = 16,
        FRAME_32_SMOOTH = 32,
        FRAME_48_SMOOTH = 48,
        FRAME_96_SMOOTH = 96,
    }

    /// <summary>
    /// 指定ステップ高速再生のステップの範囲 (レコーダーの STEP 1〜7)
    /// </summary>
    public enum DirectPlayStep
    {
        /// <summary>最小ステップ</summary>
        NEXT_SKIP = 1,
        /// <summary>最大ステップ</summary>
        PREV_SKIP = 7,
    }

    /// <summary>
    /// カメラの圧縮形式 (ASDB CameraModel.CompressType と同じ値)
    /// </summary>
    public enum LiveImageFormat
    {
        JPEG = 1,
        MPEG4_500_KBPS = 2,
        H264_500_KBPS = 3,
        MPEG4_200_KBPS = 4,
        H265_500_KBPS = 5,
    }

    /// <summary>
    /// ライブのストリーム種別 (IVideoActiveX.StreamType、0 は指定なし)
    /// </summary>
    public enum LiveStreamType
    {
        NONE = 0,
        FULL_HD_STREAMING = 1,
        HALF_FULL_HD_STREAMING_30FPS = 2,
    }

    /// <summary>
    /// 画像のコントロールへの合わせ方 (IVideoActiveX.ImageFitToControl)
    /// </summary>
    public enum AxViewRepShowCtrlType
    {
        DEFAULT = 0,
        ZOOMING_SHOW = 1,
    }

    /// <summary>
    /// 魚眼デコードモード
    /// </summary>
    public enum FishEyeDecodeModeValue
    {
        OFF = 0,
        ON = 1,
    }
}
