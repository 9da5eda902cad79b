/*
 * Wraps the AxWebMedia player control as an IVideoActiveX. The host sets most of the interface's
 * auto-properties. The fisheye crop state (positions, zoom ratios, presets) lives in dictionaries
 * keyed by crop number, and its set methods store values and return 0. Other members read or write
 * the inherited player properties FrameDate, FishCropType, MaxViewRate and PCMORLinestep.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Windows.Forms;
using AxWEBMEDIALib;
using Lorvolin.Bus.Asx.FW.APLogLib;
using Lorvolin.Bus.Asx.FW.DateLib;
using Lorvolin.Bus.Asx.FW.Equipments;

namespace Lorvolin.Bus.Asx.Logic.Equipments.Common
{
    /// <summary>
    /// 録画の途切れ状態
    /// </summary>
    public enum RecordStatus
    {
        NoneStatus = 0,
        Gap = 1,
    }

    /// <summary>
    /// WebMedia プレーヤーの映像表示コントロール
    /// </summary>
    public partial class WebMediaActiveX : AxWebMedia, IVideoActiveX
    {
        #region private field

        /// <summary>
        /// These dictionaries are keyed by crop number and hold fisheye state locally.
        /// </summary>
        private readonly Dictionary<int, PtzInfo> _ptzInfo = new Dictionary<int, PtzInfo>();
        private readonly Dictionary<int, PresetInfo> _presetInfo = new Dictionary<int, PresetInfo>();
        private readonly Dictionary<int, int[]> _cropPos = new Dictionary<int, int[]>();
        private readonly Dictionary<int, double> _zoomRatio = new Dictionary<int, double>();
        private readonly Dictionary<int, int> _decodeMaxRate = new Dictionary<int, int>();
        private PanoramaInfo _panoramaInfo = new PanoramaInfo();

        #endregion

        #region 識別・画面 (ホストが設定する)

        public Control AxHost
        {
            // Returns the control itself, so the host can place it in a form.
            get { return this; }
        }

        public int EquipmentId { get; set; }
        public int CameraId { get; set; }
        public short ChannelNo { get; set; }
        public VideoActiveXStatus Status { get; set; }
        public int AutoTrackSetting { get; set; }
        public int ViewWidth
        {
            // ViewWidth and ViewHeight are the control's size, not the decoded image size.
            get { return Width; }
        }
        public int ViewHeight
        {
            get { return Height; }
        }
        public int Monitor { get; set; }
        public AreaLayoutType LayoutType { get; set; }
        public AreaQuoridorType QuoridorType { get; set; }
        public int DotByDotMode { get; set; }
        public int DotByDot { get; set; }
        public int HalfTone { get; set; }
        public bool Sequence { get; set; }
        public int ImageFitToControl { get; set; }
        public bool FixedEleZoomEnable { get; set; }
        public bool DragZoomEnable { get; set; }

        #endregion

        #region 再生

        public int ExecStreamType { get; set; }
        public int StreamType { get; set; }
        public int SmoothFastPlayModeReg { get; set; }
        public int SDStatus { get; set; }
        public AsDateTime LastTimePlay { get; set; }
        public RecordStatus IsRecordGap { get; set; }

        /// <summary>表示中フレームの日時</summary>
        AsDateTime IVideoActiveX.FrameDate
        {
            get
            {
                // An explicit interface implementation, so the inherited string FrameDate stays
                // visible on the class. A null or empty string gives null.
                if (string.IsNullOrEmpty(FrameDate))
                {
                    return null;
                }
                // The player's string is parsed and then read as local time in FrameTimeZone.
                return AsDateTime.FromLocalTime(AsDateTime.GetDateTimeFromString(FrameDate, true), FrameTimeZone, false);
            }
        }

        #endregion

        #region 音声

        public bool AudioPossibleScreen { get; set; }
        public int MuteLevel { get; set; }
        public int VolumeLevel { get; set; }
        public bool UsedNetworkMic { get; set; }

        #endregion

        #region 魚眼

        public int FishEyeDecodeEnabled { get; set; }
        public int FishEyeReceiveMode { get; set; }

        public PtzInfo GetFishEyePtzInfo(int cropNo)
        {
            PtzInfo info;
            // An unknown crop gets a new default PtzInfo that is not stored, so changes to it are
            // lost.
            return _ptzInfo.TryGetValue(cropNo, out info) ? info : new PtzInfo();
        }

        public PresetInfo GetFishEyePresetInfo(int cropNo)
        {
            PresetInfo info;
            return _presetInfo.TryGetValue(cropNo, out info) ? info : new PresetInfo();
        }

        public int GetFishEyeCropPos(int cropNo, int axis, int reserve)
        {
            int[] pos;
            // Axis 0 selects x and any other axis selects y. An unknown crop gives -1, and reserve
            // is not used.
            return _cropPos.TryGetValue(cropNo, out pos) ? pos[axis == 0 ? 0 : 1] : -1;
        }

        public int SetFishEyeCropPos(int cropNo, int x, int y, int reserve)
        {
            // Replaces any earlier position for this crop.
            _cropPos[cropNo] = new[] { x, y };
            return 0;
        }

        public int SetFishEyeZoomRatio(int cropNo, double ratio)
        {
            _zoomRatio[cropNo] = ratio;
            return 0;
        }

        public int SetFishEyeCropPitching(int cropNo, double roll, double pitch, double yaw)
        {
            // Replaces the preset and carries over only Zoom from the previous entry, or from a
            // default PresetInfo when none exists.
            _presetInfo[cropNo] = new PresetInfo { Roll = roll, Pitch = pitch, Yaw = yaw, Zoom = GetFishEyePresetInfo(cropNo).Zoom };
            return 0;
        }

        /// <summary>
        /// 全視点の切り出しサイズを切り出し種別に合わせる
        /// </summary>
        /// <returns>true:魚眼デコード中で変更できた</returns>
        public bool SetFishEyeCropSizeAll(int cropType)
        {
            // Only a value of exactly 1 counts as decoding, and any other value leaves
            // FishCropType unchanged.
            if (FishEyeDecodeEnabled != 1)
            {
                return false;
            }
            FishCropType = cropType;
            return true;
        }

        /// <summary>切り出し種別の最大デコードレートを使う</summary>
        public void SetFishEyeDecodeMaxRateForType(int cropType)
        {
            // Stores the player's current MaxViewRate under cropType, and a repeat call overwrites
            // it.
            _decodeMaxRate[cropType] = MaxViewRate;
        }

        /// <summary>切り出し種別ごとの最大デコードレートを消す</summary>
        public void ClearFishEyeDecodeMaxRate()
        {
            _decodeMaxRate.Clear();
        }

        public PanoramaInfo GetFishEyePanoramaInfo()
        {
            // Returns the same instance on every call, so changes made by one caller are seen by
            // all.
            return _panoramaInfo;
        }

        #endregion

        #region PC-MOR

        public bool PcMorEnable { get; set; }
        public int MORInitialLearnMode { get; set; }
        public int RawImageWidth { get; set; }
        public int RawImageHeight { get; set; }
        public int prevMorLearnImageWidth { get; set; }
        public int prevMorLearnImageHeight { get; set; }

        /// <summary>PC-MOR の初期学習を始める</summary>
        public void StartMORInitialLearn()
        {
            // Resetting PCMORLinestep to 0 is what starts the initial learning.
            PCMORLinestep = 0;
        }

        #endregion

        #region ログ

        /// <summary>
        /// プレーヤーの設定値をログに出す
        /// </summary>
        public void OutputWebMediaProperty()
        {
            // The invariant culture keeps number formatting the same on every system locale.
            APLog.Print("WebMedia", APLog.LogLevel.Debug, string.Format(CultureInfo.InvariantCulture,
                "WebMediaActiveX.OutputWebMediaProperty() equipment={0} camera={1} ch={2} format={3} port={4} decode={5}x{6}",
                EquipmentId, CameraId, ChannelNo, ImageFormat, HttpPort, MPEG4DecWidth, MPEG4DecHeight));
        }

        #endregion
    }
}
