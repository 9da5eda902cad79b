/*
 * Plain property bags for rows read from ASDB: equipment, system settings and cameras. They hold
 * no logic. EquipmentManager reads an EquipmentModel's CatalogName to pick the equipment type and
 * passes its VersionNo to the equipment's Load.
 */
using Lorvolin.Bus.Asx.FW.CgiLib;

namespace Lorvolin.Bus.Asx.Logic.DataModel.OperationDataModel
{
    /// <summary>
    /// 機器情報 (ASDB)
    /// </summary>
    public class EquipmentModel
    {
        public int EquipmentId { get; set; }
        /// <summary>カタログ名 (機器種別)</summary>
        public string CatalogName { get; set; }
        /// <summary>
        /// Kept as a string and passed to IEquipment.Load unchanged.
        /// </summary>
        public string VersionNo { get; set; }
        public string IPAddress { get; set; }
        public int HttpPortNo { get; set; }
        public int FtpPortNo { get; set; }
        public string EquipmentLoginId { get; set; }
        /// <summary>
        /// Credentials are held as plain strings, while ControlCgiSender's senders take the
        /// password as a SecureString.
        /// </summary>
        public string EquipmentLoginPass { get; set; }
        /// <summary>HTTP プロキシを使うか</summary>
        public bool UseHttpFlag { get; set; }
        /// <summary>インターネット中継モード</summary>
        public bool UseFtpFlag { get; set; }
        public AuthenticationType Authentication { get; set; }
        public bool SslFlag { get; set; }
        public int LiveResolutionScreen1 { get; set; }
        public int LiveResolutionScreen4 { get; set; }
        /// <summary>フェイルオーバー状態 (FailOverStatus の値)</summary>
        public int FailoverMode { get; set; }
    }

    /// <summary>
    /// システム設定 (ASDB)
    /// </summary>
    public class SystemSettingModel
    {
        /// <summary>FTP パッシブモード</summary>
        public bool FtpMode { get; set; }
        public string HttpProxyAddress { get; set; }
        public int HttpProxyPortNo { get; set; }
    }

    /// <summary>
    /// カメラ情報 (ASDB)
    /// </summary>
    public class CameraModel
    {
        public int CameraId { get; set; }
        /// <summary>レコーダーのチャンネル番号</summary>
        public int ChannelId { get; set; }
        /// <summary>配信先 (1:レコーダー 2:カメラ)</summary>
        public int GetTarget { get; set; }
        /// <summary>撮像方式</summary>
        public int CompressType { get; set; }
        public int AudioBitrate { get; set; }
        public int AudionInterval { get; set; }
        /// <summary>
        /// Two catalog names are kept; CapabilityInfoCommon's checks take a display catalog name
        /// and a version string, the same shape as DispCatalogName and VersionNo.
        /// </summary>
        public string DispCatalogName { get; set; }
        public string CatalogName { get; set; }
        public string VersionNo { get; set; }
        public int FourStreamMode { get; set; }
        public string IPAddress { get; set; }
        public int HttpPortNo { get; set; }
        public string CameraLogId { get; set; }
        public string CameraLogPass { get; set; }
        public AuthenticationType Authentication { get; set; }
        /// <summary>
        /// Ssl is an int here, while EquipmentModel uses the bool SslFlag.
        /// </summary>
        public int Ssl { get; set; }
        public int Cipher { get; set; }
        public string CipherKey { get; set; }
    }
}
