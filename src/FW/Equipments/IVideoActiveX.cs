/*
 * Declares the client-side contract for a video display control, together with the small enums and
 * value classes its members use. Equipment objects create these controls and attach their events
 * through EquipmentManager's NewVideoActiveX and event helpers. The interface exposes identity,
 * screen, playback, audio, fish-eye and PC-MOR state. It is partial, so more members can be
 * declared elsewhere in the same assembly.
 */
using System.Windows.Forms;
using Lorvolin.Bus.Asx.FW.DateLib;

namespace Lorvolin.Bus.Asx.FW.Equipments
{
    /// <summary>
    /// 映像表示コントロールの状態
    /// </summary>
    public enum VideoActiveXStatus
    {
        /// <summary>
        /// Default and NORMAL share 0; Enum.ToString on a shared value may return either name, so
        /// compare values, not strings.
        /// </summary>
        Default = 0,
        NORMAL = 0,
        PlayBegin = 1,
        /// <summary>
        /// PLAY is 2 and PlayBegin 1, so the zero pair is the only shared value in this enum.
        /// </summary>
        PLAY = 2,
    }

    /// <summary>
    /// 画面レイアウト種別
    /// </summary>
    public enum AreaLayoutType
    {
        /// <summary>
        /// Both names mean 1, and no name has the value 0, so default(AreaLayoutType) has no name.
        /// </summary>
        Half = 1,
        VSCAN_4K = 1,
    }

    /// <summary>
    /// 縦長パネル種別
    /// </summary>
    public enum AreaQuoridorType
    {
        /// <summary>
        /// Likewise both names mean 1, and the default value 0 is unnamed.
        /// </summary>
        Exist = 1,
        STAND_ON_END = 1,
    }

    /// <summary>
    /// 魚眼 PTZ 位置
    /// </summary>
    public class PtzInfo
    {
        /// <summary>
        /// Mutable holder; every property starts at 0.
        /// </summary>
        public double Pan { get; set; }
        public double Tilt { get; set; }
        public double Zoom { get; set; }
    }

    /// <summary>
    /// 魚眼プリセット位置
    /// </summary>
    public class PresetInfo
    {
        /// <summary>
        /// Roll, Pitch and Yaw are the three angles that SetFishEyeCropPitching also takes.
        /// </summary>
        public double Roll { get; set; }
        public double Pitch { get; set; }
        public double Yaw { get; set; }
        public double Zoom { get; set; }
    }

    /// <summary>
    /// 魚眼パノラマ情報
    /// </summary>
    public class PanoramaInfo
    {
        /// <summary>
        /// The two panorama angles differ in type: PanoramaAngle is int, WPanoramaAngle is double.
        /// </summary>
        public int PanoramaAngle { get; set; }
        public int WPanoramaUpsideDown { get; set; }
        public double WPanoramaAngle { get; set; }
    }

    /// <summary>
    /// 映像表示コントロール (WebMedia プレーヤーを包むクライアント側の部品)
    /// </summary>
    public partial interface IVideoActiveX
    {
        #region 識別

        /// <summary>プレーヤー本体</summary>
        Control AxHost { get; }
        /// <summary>機器 ID</summary>
        int EquipmentId { get; }
        /// <summary>カメラ ID</summary>
        int CameraId { get; }
        /// <summary>チャンネル番号</summary>
        short ChannelNo { get; }
        /// <summary>表示エリア番号 (int)</summary>
        object Tag { get; }
        /// <summary>状態</summary>
        VideoActiveXStatus Status { get; set; }

        #endregion

        #region 画面

        int ViewWidth { get; }
        int ViewHeight { get; }
        int Monitor { get; }
        AreaLayoutType LayoutType { get; }
        AreaQuoridorType QuoridorType { get; }
        int DotByDotMode { get; }
        int DotByDot { get; set; }
        int HalfTone { get; }
        bool Sequence { get; }
        int ImageFitToControl { get; set; }
        bool FixedEleZoomEnable { get; set; }
        bool DragZoomEnable { get; set; }

        #endregion

        #region 再生

        int ExecStreamType { get; set; }
        int StreamType { get; }
        int SmoothFastPlayModeReg { get; }
        int SDStatus { get; set; }
        AsDateTime LastTimePlay { get; set; }
        AsDateTime FrameDate { get; }

        #endregion

        #region 音声

        bool AudioPossibleScreen { get; }
        int MuteLevel { get; }
        int VolumeLevel { get; }
        bool UsedNetworkMic { get; set; }

        #endregion

        #region 魚眼

        int FishEyeDecodeEnabled { get; }
        int FishEyeReceiveMode { get; }
        int FishEyeDecodeMode { get; }
        /// <summary>
        /// Crop-level fish-eye calls are addressed by cropNo; the two Get methods return objects,
        /// and the position, zoom and pitching calls return int.
        /// </summary>
        PtzInfo GetFishEyePtzInfo(int cropNo);
        PresetInfo GetFishEyePresetInfo(int cropNo);
        int GetFishEyeCropPos(int cropNo, int axis, int reserve);
        int SetFishEyeCropPos(int cropNo, int x, int y, int reserve);
        int SetFishEyeZoomRatio(int cropNo, double ratio);
        int SetFishEyeCropPitching(int cropNo, double roll, double pitch, double yaw);

        #endregion

        #region PC-MOR

        bool PcMorEnable { get; }
        int MORInitialLearnMode { get; }
        int RawImageWidth { get; }
        int RawImageHeight { get; }
        /// <summary>
        /// The two prev-prefixed sizes are the only settable PC-MOR members; the rest of this group
        /// is read-only apart from the start call.
        /// </summary>
        int prevMorLearnImageWidth { get; set; }
        int prevMorLearnImageHeight { get; set; }
        void StartMORInitialLearn();

        #endregion
    }
}
