/*
 * Abstract base for equipment that is connected directly. Subclasses write the protected
 * connection, authentication, proxy and SSL fields, and read-only properties expose them.
 * HealthCheckResult is the only property with a public setter. Load stores the identity,
 * AfterLogOn stores the frame rate, and ConvertHostNameToIpAddress fills ConvertedHostName from
 * HostName. ExistingRecorder adds a UID and FTP settings, and declares logon and logoff for
 * subclasses to implement.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Security;
using Lorvolin.Bus.Asx.FW.CgiLib;
using Lorvolin.Bus.Asx.FW.Common;
using Lorvolin.Bus.Asx.FW.Equipments;

namespace Lorvolin.Bus.Asx.Logic.Equipments.Common
{
    /// <summary>
    /// 単体で接続する機器の基底 (接続先、認証、疎通状態)
    /// </summary>
    public abstract class IndependEquipment : IEquipment
    {
        #region enum

        /// <summary>RTSP の方式</summary>
        public enum Protocol
        {
            Rtsp = 0,
            Tls = 1,
        }

        /// <summary>モニター設定</summary>
        public enum MonitorSetting
        {
            SetToViewer = 0,
        }

        /// <summary>モニター表示の PTZ 可否</summary>
        public enum MonitorDispPTZEnable
        {
            Disable = 0,
        }

        #endregion

        #region protected field

        protected int _equipmentId;
        protected EquipmentType _equipmentType;
        protected string _version;
        /// <summary>
        /// The string fields start empty rather than null, so the getters return "" until a
        /// subclass sets them.
        /// </summary>
        protected string _hostName = string.Empty;
        protected string _convertedHostName = string.Empty;
        /// <summary>
        /// The HTTP port defaults to 80.
        /// </summary>
        protected int _httpPort = 80;
        protected string _userName = string.Empty;
        /// <summary>
        /// The password field has no initializer, so Password returns null until a subclass assigns
        /// it.
        /// </summary>
        protected SecureString _password;
        protected bool _proxySetting;
        protected string _proxyName = string.Empty;
        protected string _convertedProxyName = string.Empty;
        protected int _proxyPort;
        protected bool _internetModeSetting;
        protected AuthenticationType _authentication;
        protected bool _sslFlag;
        protected int _autoTracking;
        protected MikamiType _mikami;
        /// <summary>
        /// Stays NotPerformed until something assigns HealthCheckResult.
        /// </summary>
        protected HealthCheckStatus _healthCheckResult = HealthCheckStatus.NotPerformed;
        /// <summary>
        /// Stays 0 until AfterLogOn runs.
        /// </summary>
        protected int _allFrameRate;

        #endregion

        #region public property

        /// <summary>機器 ID</summary>
        public int EquipmentId
        {
            get { return _equipmentId; }
        }

        /// <summary>子機種別 ("Camera" のとき、カメラごとの SSL 設定を使う)</summary>
        public virtual string ChildType
        {
            // The base class reports "Recorder", and subclasses may override this.
            get { return "Recorder"; }
        }

        public string HostName
        {
            get { return _hostName; }
        }

        public string ConvertedHostName
        {
            get { return _convertedHostName; }
        }

        public int HttpPort
        {
            get { return _httpPort; }
        }

        public string UserName
        {
            get { return _userName; }
        }

        public SecureString Password
        {
            get { return _password; }
        }

        public bool ProxySetting
        {
            get { return _proxySetting; }
        }

        public string ProxyName
        {
            get { return _proxyName; }
        }

        public string ConvertedProxyName
        {
            get { return _convertedProxyName; }
        }

        public int ProxyPort
        {
            get { return _proxyPort; }
        }

        public bool InternetModeSetting
        {
            get { return _internetModeSetting; }
        }

        public AuthenticationType Authentication
        {
            get { return _authentication; }
        }

        public bool SslFlag
        {
            get { return _sslFlag; }
        }

        /// <summary>"http" または "https"</summary>
        public string SSLString
        {
            // Built from _sslFlag: true gives "https" and false gives "http", for use as a URL
            // scheme.
            get { return _sslFlag ? "https" : "http"; }
        }

        /// <summary>疎通確認の結果</summary>
        public HealthCheckStatus HealthCheckResult
        {
            get { return _healthCheckResult; }
            set { _healthCheckResult = value; }
        }

        /// <summary>全体フレームレート (ログオン後に設定)</summary>
        public int AllFrameRate
        {
            get { return _allFrameRate; }
        }

        #endregion

        #region public method

        /// <summary>
        /// 機器種別の情報を取得する
        /// </summary>
        public string GetInfo(string key, string defaultValue)
        {
            // With no equipment type set, or when the type's GetInfo returns null, defaultValue is
            // returned. An empty string from GetInfo is not null, so it is returned as is.
            string value = _equipmentType == null ? null : _equipmentType.GetInfo(key);
            return value ?? defaultValue;
        }

        /// <summary>データロード</summary>
        public virtual void Load(int id, EquipmentType equipmentType, string version)
        {
            _equipmentId = id;
            _equipmentType = equipmentType;
            _version = version;
        }

        /// <summary>データロード (部品の備考つき)</summary>
        public virtual void Load(int id, EquipmentType equipmentType, string version, string connection)
        {
            // The base ignores connection and stores only id, type and version. Because this calls
            // the virtual three-argument Load, a subclass override of that method also runs here.
            Load(id, equipmentType, version);
        }

        /// <summary>映像表示コントロールを作る</summary>
        public abstract IVideoActiveX NewVideoActiveX(int cameraId, string type);

        /// <summary>映像表示コントロールのイベントを付ける</summary>
        public abstract void AddActiveXEvent(IVideoActiveX activeX, int cameraId);

        /// <summary>映像表示コントロールのイベントを外す</summary>
        public abstract void DeleteActiveXEvent(IVideoActiveX activeX, int cameraId);

        /// <summary>ログオン後の設定</summary>
        public virtual void AfterLogOn(int allFrameRate)
        {
            // The base only records the rate, which AllFrameRate then returns.
            _allFrameRate = allFrameRate;
        }

        /// <summary>
        /// ホスト名を IP アドレスに変換する
        /// </summary>
        /// <returns>true:変換できた</returns>
        public bool ConvertHostNameToIpAddress()
        {
            IPAddress address;
            // A literal address, IPv4 or IPv6, is copied unchanged with no DNS lookup.
            if (IPAddress.TryParse(_hostName, out address))
            {
                _convertedHostName = _hostName;
                return true;
            }
            try
            {
                // Otherwise the name is resolved through DNS, and the first IPv4 address in the
                // returned order wins. A name that resolves only to IPv6 addresses falls through
                // to false.
                foreach (IPAddress entry in Dns.GetHostAddresses(_hostName))
                {
                    if (entry.AddressFamily == AddressFamily.InterNetwork)
                    {
                        _convertedHostName = entry.ToString();
                        return true;
                    }
                }
            }
            catch (SocketException)
            {
            }
            catch (ArgumentException)
            {
            }
            // If the lookup fails with a SocketException, or the name is rejected with an
            // ArgumentException (for example null), the method returns false. In that case
            // _convertedHostName keeps its previous value.
            return false;
        }

        #endregion
    }

    /// <summary>
    /// 既設レコーダーの基底 (UID、FTP、ログオン・ログオフ)
    /// </summary>
    public abstract class ExistingRecorder : IndependEquipment
    {
        #region protected field

        protected string _uid = string.Empty;
        /// <summary>
        /// The FTP port defaults to 21.
        /// </summary>
        protected int _ftpPort = 21;
        protected string _ftpUserName = string.Empty;
        /// <summary>
        /// The FTP password field stays null until a subclass assigns it.
        /// </summary>
        protected SecureString _ftpPassword;
        protected bool _ftpActionMode;

        #endregion

        #region public property

        /// <summary>レコーダー UID ("" は未取得)</summary>
        public string Uid
        {
            get { return _uid; }
        }

        public int FtpPort
        {
            get { return _ftpPort; }
        }

        /// <summary>FTP パッシブモード</summary>
        public bool FtpActionMode
        {
            get { return _ftpActionMode; }
        }

        public string FtpUserName
        {
            get { return _ftpUserName; }
        }

        /// <summary>FTP パスワード (FTP にそのまま渡す平文)</summary>
        public string FtpPassword
        {
            // The SecureString is decoded on every read, so each call returns a fresh plain
            // string.
            get { return SecureStringConverter.Decode(_ftpPassword); }
        }

        #endregion

        #region public method

        /// <summary>レコーダーにログオンする</summary>
        public abstract LogOnResult RecorderLogOn(LogOnCondition condition);

        /// <summary>レコーダーからログオフする</summary>
        public abstract void RecorderLogOff(NetworkErrorStatus networkErrorStatus);

        #endregion
    }
}
