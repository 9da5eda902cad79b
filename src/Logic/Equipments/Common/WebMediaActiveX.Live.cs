namespace Lorvolin.Bus.Asx.Logic.Equipments.Common
{
    /// <summary>
    /// WebMedia プレーヤーの映像表示コントロール (ライブ表示の値)
    /// </summary>
    public partial class WebMediaActiveX
    {
        #region enum

        /// <summary>映像形式 (プレーヤーの ImageFormat)</summary>
        public enum VideoFormat
        {
            Jpeg = 1,
            Mpeg4 = 2,
            H264 = 3,
            H265 = 5,
        }

        /// <summary>最大表示レート (MaxViewRate)</summary>
        public enum ViewLimit
        {
            /// <summary>制限なし</summary>
            Off = 0,
        }

        /// <summary>MPEG-4 表示モード (MPEG4ViewMode)</summary>
        public enum Mpeg4ViewMode
        {
            Full = 0,
        }

        /// <summary>動き検知表示 (VmdEnable。Disable は DecodeSizeCalculation.VmdDetect.Off と同じ値)</summary>
        public enum VmdDetectionMode
        {
            Disable = 0,
            Enable = 1,
        }

        #endregion
    }
}
