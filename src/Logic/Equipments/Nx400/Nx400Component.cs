/*
 * Represents one network recorder. Load reads its host, credentials, proxy, failover and
 * per-camera settings from ASDB into dictionaries keyed by camera id, then builds a status
 * component. NewVideoActiveX and the Add/Delete event methods use those dictionaries to decide
 * whether a camera's video control is handled here or handed to EquipmentManager. Logon stores a
 * CGI-issued UID in _uid, and logoff stops status polling, may release that UID and clears it.
 * Control error codes reach activeX_Err, which adjusts the control, redoes the fisheye crop or
 * raises events through FireNetworkErrorEvent, and Dispose releases the status component and the
 * mic map.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Lorvolin.Bus.Asx.FW.Common;
using Lorvolin.Bus.Asx.FW.APLogLib;
using Lorvolin.Bus.Asx.FW.DateLib;
using Lorvolin.Bus.Asx.FW.Equipments;
using Lorvolin.Bus.Asx.Logic.DataModel.OperationDataModel;
using Lorvolin.Bus.Asx.Logic.Equipments.Common;
using Lorvolin.Bus.Asx.Logic.Equipments.NetworkMic;
using Lorvolin.Bus.Asx.Logic.RegistryRemoteObject;
using Lorvolin.Bus.Asx.Logic.ASDBRemoteObject;

namespace Lorvolin.Bus.Asx.Logic.Equipments.Nx400
{
    /// <summary>
    /// Nx400-Component
    /// </summary>
    public class Nx400Component : ExistingRecorder, IDisposable
    {
        #region public const(Nx400独自）

        //配信先
        public const int RecorderDelivery = 1;
        /// <summary>
        /// Compared against each camera's DisplayImage value. When a camera holds this value and
        /// its id differs from EquipmentId, control creation and Err wiring go to EquipmentManager
        /// instead of being done here.
        /// </summary>
        public const int CameraOrMicDelivery = 2;

        //ActiveXリトライ
        public const int ActiveXRetryTime = 10;
        public const int ActiveXRetryCount = -1;

        //配信形態
        public const int ImageFormatJpeg = 1;
        public const int ImageFormatMpeg = 2;
        public const int ImageFormatH264 = 3;
        public const int ImageFormatH265 = 5;
        #region PCMOR
        /// <summary>
        /// These arrive as ActiveX error codes. activeX_Err uses them to set the control's
        /// PCMORLinestep for the end and the start of learning, and to raise the matching events.
        /// </summary>
        private const int PC_MOR_FINISH_STUDY = 9010;
        private const int PC_MOR_INITIALIZE_STUDY = 9011;
        #endregion

        #endregion

        #region private const(Nx400独自）

        //解像度
        private const int RESOLUTION_CHANGE = 901;//解像度変更（通常）
        /// <summary>
        /// Both resolution-change codes take the same path in activeX_Err: a ResolutionChange event
        /// with no database log entry.
        /// </summary>
        private const int RESOLUTION_CHANGE_FROM_FISHEYE = 902;//解像度変更（歪補正固定）

        #region Activex 通常系(2000 toまで)
        /// <summary>
        /// Every code in these groups is a case label in activeX_Err, so each value must stay
        /// distinct from all the others there or the switch will not compile.
        /// </summary>
        private const int ERR_HTTP_START = 2013;
        private const int ERR_VIDEO_LOSS = 2021;
        private const int ERR_VOICE_FORMAT_CHANGE_G726 = 2601;
        private const int ERR_VOICE_FORMAT_CHANGE_AAC = 2602;
        private const int ERR_VOICE_FORMAT_CHANGE_MCDA = 2603;
        private const int ERR_DECODE = 2200;
        #endregion

        #region fish eye specific
        /// <summary>
        /// The 7101 to 7111 codes redo the crop keeping stored positions, 7120 redoes it with
        /// positions re-read from the control, and 7151 first forces fisheye display. 7600 and 7601
        /// only raise events, and 7601 also caps the draw rate.
        /// </summary>
        private const int ERR_FISHEYE_7100 = 7100;
        private const int ERR_FISHEYE_7101 = 7101;
        private const int ERR_FISHEYE_7102 = 7102;
        private const int ERR_FISHEYE_7108 = 7108;
        private const int ERR_FISHEYE_7110 = 7110;
        private const int ERR_FISHEYE_7111 = 7111;
        private const int ERR_FISHEYE_7120 = 7120;
        private const int ERR_FISHEYE_7151 = 7151;
        private const int ERR_FISHEYE_7600 = 7600;
        private const int ERR_FISHEYE_7601 = 7601;
        #endregion
        #region Activex 電動ズーム対応:9020～
        /// <summary>
        /// In activeX_Err, 9021 is caught with no action, while 9022 caps the control's draw rate
        /// with SetMaxDrawRate(0).
        /// </summary>
        private const int ERR_ELE_ZOOM_9021 = 9021;
        private const int ERR_ELE_ZOOM_9022 = 9022;
        #endregion
        #region NETWORK-MIC:8000～
        /// <summary>
        /// 8001 is only written to the debug log. 8051 raises a hardware error on the camera's
        /// MicComponent unless the BFDecodeErrorEnable constant is 0.
        /// </summary>
        private const int ERR_NETWORK_MIC_8001 = 8001;
        private const int ERR_NETWORK_MIC_8051 = 8051;

        #endregion
        // Activex 擬似無音音声対応:5000～
        #region Decode_Error
        public const int DECODE_ERR_5001 = 5001;// デコードエラー５００１
        /// <summary>
        /// These decode codes, like BUFFER_UNDERFLOW and CHANGE_QSVtoIPP below, are only written to
        /// the debug log. None of them raises an event or changes the control.
        /// </summary>
        public const int DECODE_ERR_5002 = 5002;// デコードエラー５００２
        public const int DECODE_ERR_5003 = 5003;// デコードエラー５００３
        public const int DECODE_ERR_5004 = 5004;// デコードエラー５００４
        public const int BUFFER_UNDERFLOW = 5106;
        public const int CHANGE_QSVtoIPP= 5107;//QSVからIPPへデコーダーの切り替わりが発生
        #endregion
        #region NETWORK-MIC:8000～
        /// <summary>
        /// Raised as an equipment-level No_CodecUseNetworkMic event: activeX_Err passes camera id
        /// 0, not the sending control's camera id.
        /// </summary>
        private const int ERR_NETWORK_MIC_8100 = 8100;
        #endregion

        #endregion

        #region private field

        /// <summary> 魚眼視点座標：ダブルパノラマ開始角度最小値 </summary>
        private readonly double FISHEYE_WPANORAMA_START_ANGLE_MIN = 0.0;

        /// <summary> 度からラジアンへの変換係数 </summary>
        private readonly double DEGREE_TO_RAD = 0.017453292519943295;
        /// <summary> パノラマ開始角度最小値 </summary>
        private readonly double FISHEYE_PANORAMA_START_ANGLE_MIN = -3.141592653589793;
        /// <summary> パノラマ開始角度最大値 </summary>
        private readonly double FISHEYE_PANORAMA_START_ANGLE_MAX = 3.141592653589793;
        /// <summary> ダブルパノラマ開始角度最大値 </summary>
        private readonly double FISHEYE_WPANORAMA_START_ANGLE_MAX = 6.283185307179586;
        /// <summary> パノラマ上下切り出し位置最小値 </summary>
        private readonly double FISHEYE_PANORAMA_UPDOWN_MIN = -0.3490658503988659;
        /// <summary> パノラマ上下切り出し位置最大値 </summary>
        private readonly double FISHEYE_PANORAMA_UPDOWN_MAX = 0.3490658503988659;
        /// <summary> ダブルパノラマ上下切り出し位置最小値 </summary>
        private readonly double FISHEYE_WPANORAMA_UPDOWN_MIN = 0.17453292519943295;
        /// <summary> ダブルパノラマ上下切り出し位置最大値 </summary>
        private readonly double FISHEYE_WPANORAMA_UPDOWN_MAX = 1.3962634015954636;

        #endregion

        #region Const
        //コントロールイベント
        private const int RECORDER_SLEEP = 801;    //Sleep（カメラモジュール切連）
        /// <summary>
        /// Clears Status.Data.Sleep in every play mode, whereas RECORDER_SLEEP sets it only when
        /// PlayMode is not 0. RECORDER_SLEEP_RETRY_OVER is caught with no action.
        /// </summary>
        private const int RECORDER_SLEEP_OFF = 802;//Sleep解除（カメラモジュール切りあり）
        private const int RECORDER_SLEEP_RETRY_OVER = 803; // リトライオーバー、予備機あり復帰しない
        /// <summary>
        /// Sets the length of the array that SetRecorderInfo allocates for FailOverNvrList. Every
        /// slot starts as null.
        /// </summary>
        public const int FAILOVER_NVR_COUNT = 5; //冗長構成(フェイルオーバー)機器台数

        //ActiveX イベント(13000番台はBFのみ)
        public const int ACTIVEX_STATE_ERR = 13000;
        /// <summary>
        /// Of the 13000-range codes, only ACTIVEX_STATE_ERR raises an event (ErrorForStob). The
        /// rest, up to 13306, are written to the debug log with the host name and nothing else.
        /// </summary>
        public const int ACTIVEX_CREATE_PIN_ERR = 13001;
        public const int ACTIVEX_FILTER_SET_ERR = 13002;
        public const int ACTIVEX_FILTER_CONF_ERR = 13003;
        public const int ACTIVEX_FILTER_CONNECT_ERR = 13004;
        public const int ACTIVEX_FILTER_RUN_ERR = 13005;
        public const int ACTIVEX_MEDIA_CONTROL_RUN_ERR = 13006;
        public const int ACTIVEX_FILTER_STOP_ERR = 13200;
        public const int ACTIVEX_MEDIA_CONTROL_STOP_ERR = 13201;
        public const int ACTIVEX_FILTER_RELEASE_ERR = 13202;
        public const int ACTIVEX_DISCONNECT_ERR_13203 = 13203;
        public const int ACTIVEX_DISCONNECT_ERR_13204 = 13204;
        public const int ACTIVEX_DISCONNECT_ERR_13205 = 13205;
        public const int ACTIVEX_DISCONNECT_ERR_13206 = 13206;
        public const int ACTIVEX_DISCONNECT_ERR_13207 = 13207;
        public const int ACTIVEX_DISCONNECT_ERR_13208 = 13208;
        public const int ACTIVEX_DISCONNECT_ERR_13209 = 13209;
        public const int ACTIVEX_DISCONNECT_ERR_13210 = 13210;
        public const int ACTIVEX_DISCONNECT_ERR_13211 = 13211;
        public const int ACTIVEX_DISCONNECT_ERR_13212 = 13212;
        public const int ACTIVEX_DISCONNECT_ERR_13213 = 13213;
        public const int ACTIVEX_DISCONNECT_ERR_13214 = 13214;
        public const int ACTIVEX_DISCONNECT_ERR_13215 = 13215;
        /// <summary>
        /// The 13216 to 13228 not-stopped codes pair one for one with the pins of the 13203 to
        /// 13215 E_FAIL group, as their log texts in activeX_Err show.
        /// </summary>
        public const int ACTIVEX_DISCONNECT_ERR_NOT_STOP_13216 = 13216;
        public const int ACTIVEX_DISCONNECT_ERR_NOT_STOP_13217 = 13217;
        public const int ACTIVEX_DISCONNECT_ERR_NOT_STOP_13218 = 13218;
        public const int ACTIVEX_DISCONNECT_ERR_NOT_STOP_13219 = 13219;
        public const int ACTIVEX_DISCONNECT_ERR_NOT_STOP_13220 = 13220;
        public const int ACTIVEX_DISCONNECT_ERR_NOT_STOP_13221 = 13221;
        public const int ACTIVEX_DISCONNECT_ERR_NOT_STOP_13222 = 13222;
        public const int ACTIVEX_DISCONNECT_ERR_NOT_STOP_13223 = 13223;
        public const int ACTIVEX_DISCONNECT_ERR_NOT_STOP_13224 = 13224;
        public const int ACTIVEX_DISCONNECT_ERR_NOT_STOP_13225 = 13225;
        public const int ACTIVEX_DISCONNECT_ERR_NOT_STOP_13226 = 13226;
        public const int ACTIVEX_DISCONNECT_ERR_NOT_STOP_13227 = 13227;
        public const int ACTIVEX_DISCONNECT_ERR_NOT_STOP_13228 = 13228;
        /// <summary>
        /// Each RemoveFilter code names one filter in its log text and triggers nothing further.
        /// </summary>
        public const int ACTIVEX_REMOVE_FILTER_ERR_13300 = 13300;
        public const int ACTIVEX_REMOVE_FILTER_ERR_13301 = 13301;
        public const int ACTIVEX_REMOVE_FILTER_ERR_13302 = 13302;
        public const int ACTIVEX_REMOVE_FILTER_ERR_13303 = 13303;
        public const int ACTIVEX_REMOVE_FILTER_ERR_13304 = 13304;
        public const int ACTIVEX_REMOVE_FILTER_ERR_13305 = 13305;
        public const int ACTIVEX_REMOVE_FILTER_ERR_13306 = 13306;

        #endregion

        #region Private field(Nx400独自）

        /// <summary> コンポーネントの備考 </summary>
        private string _connection = "";
        /// <summary> 制限付最大カメラ数 </summary>
        private int _maxCameraCount = 0;
        /// <summary> 撮像方式(カメライメージ映像取得) </summary>
        private Dictionary<int, int> _imageFormat = new Dictionary<int, int>();
        /// <summary> 画像出力設定（カメライメージ映像取得） </summary>
        private Dictionary<int, int> _displayImage = new Dictionary<int, int>();
        /// <summary> AUDIO配信出力設定(AAC:0,16:1) </summary>
        private Dictionary<int, int> _audioBitrate = new Dictionary<int, int>();
        /// <summary> AUDIO間引き(カメライメージ映像取得) </summary>
        private Dictionary<int, int> _audioInterval = new Dictionary<int, int>();
        /// <summary> 表示名称カタログ上の設定値(カメライメージ映像取得) </summary>
        private Dictionary<int, string> _cameraDispCatalogName = new Dictionary<int, string>();
        /// <summary> 機器名称カタログ上の設定値(カメライメージ映像取得) </summary>
        private Dictionary<int, string> _cameraCatalogName = new Dictionary<int, string>();
        /// <summary> ステータス保持部 </summary>
        private StatusComponent _status = null;
        /// <summary> Audio設定(対面ソフト設定->ASDB:ASM300_Setting/AudioLivePlay→ASM300Component) </summary>
        private bool _audioSetting = false;
        /// <summary> スマート高速再生設定(対面ソフト設定->ASDB:PlaySetting/SmoothFastPlayCount→Nx400Component) </summary>
        private int _SmoothFastPlayCount;
        /// <summary> CameraNetwork-Mic対応 </summary>
        private Dictionary<int, MicComponent> _micInfo = new Dictionary<int, MicComponent>();
        /// <summary> Activex VideoLoss発生保持 </summary>
        private Dictionary<int, DateTime> _activexVideoLossErrorTime = new Dictionary<int, DateTime>();

        /// <summary>
        /// True only when the camera model's Cipher is exactly 1. Any other value maps to false.
        /// </summary>
        private Dictionary<int,bool> _cipherList = new Dictionary<int,bool>(); //SSL対応
        /// <summary>
        /// True only when the camera model's Ssl is exactly 1. Any other value maps to false.
        /// </summary>
        private Dictionary<int, bool> _sslList = new Dictionary<int, bool>(); //SSL対応
        /// <summary>
        /// The cipher key text for each camera id, copied as given from the camera model.
        /// </summary>
        private Dictionary<int, string> _cipherKeyList = new Dictionary<int, string>(); //SSL対応

        #endregion

        #region プロパティ

        /// <summary>
        /// 制限付最大カメラ数取得
        /// </summary>
        /// <value>制限付最大カメラ数</value>
        public int MaxCameraCount
        {
            // Parsed from the equipment type's MaxCameraConnection info during Load, and 0 until
            // Load has run.
            get { return this._maxCameraCount; }
        }

        /// <summary>
        /// ステータス取得
        /// </summary>
        /// <value>ステータス各のカメラの情報</value>
        public StatusComponent Status
        {
            // Created in Load and set to null by Dispose, so it is null before Load and after
            // disposal. IsAlive and IsNoUseUID read through it.
            get { return this._status; }
        }

        /// <summary>
        /// 撮像方式(カメライメージ映像取得)
        /// </summary>
        public Dictionary<int, int> ImageFormat
        {
            // Returns the live dictionary, so callers that change it change what this component
            // sees. The values are the camera model's CompressType, keyed by camera id.
            get { return this._imageFormat; }
        }

        /// <summary>
        /// 画像出力設定（カメライメージ映像取得）
        /// </summary>
        public Dictionary<int, int> DisplayImage
        {
            // Holds each camera's GetTarget value. NewVideoActiveX, AddActiveXEvent and
            // DeleteActiveXEvent index it by camera id, so a camera missing here makes those
            // methods throw KeyNotFoundException.
            get { return this._displayImage; }
        }

        /// <summary>
        /// AUDIO配信出力設定
        /// </summary>
        public Dictionary<int, int> AudioBitrate
        {
            // A value is 1 when the camera model's AudioBitrate is 16 and 0 for anything else; for
            // example, 64 maps to 0.
            get { return this._audioBitrate; }
        }

        /// <summary>
        /// AUDIO間引き(カメライメージ映像取得)
        /// </summary>
        public Dictionary<int, int> AudioInterval
        {
            // Copied from the camera model's AudionInterval for each camera id, once, in
            // SetRecorderInfo.
            get { return this._audioInterval; }
        }

        /// <summary>
        /// 表示名称カタログ上の設定値(カメライメージ映像取得)
        /// </summary>
        public Dictionary<int, string> CameraDispCatalogName
        {
            // The display name for each camera id, from the camera model's DispCatalogName and
            // filled once in SetRecorderInfo.
            get { return this._cameraDispCatalogName; }
        }

        /// <summary>
        /// 機器名称カタログ上の設定値(カメライメージ映像取得)
        /// </summary>
        public Dictionary<int, string> CameraCatalogName
        {
            // The equipment-name counterpart of CameraDispCatalogName, taken from the camera
            // model's CatalogName.
            get { return this._cameraCatalogName; }
        }

        /// <summary>
        /// 暗号化設定
        /// </summary>
        public Dictionary<int, bool> CipherList
        {
            get { return this._cipherList; }
        }

        /// <summary>
        /// SSL
        /// </summary>
        public Dictionary<int, bool> SslList
        {
            get { return this._sslList; }
        }

        /// <summary>
        /// 暗号化キー
        /// </summary>
        public Dictionary<int, string> CipherKeyList
        {
            get { return this._cipherKeyList; }
        }

        /// <summary>
        /// EquipmentType取得
        /// </summary>
        /// <value>EquipmentType</value>
        public EquipmentType EquipmentType
        {
            get { return _equipmentType; }
        }

        /// <summary>
        /// Audio設定(対面ソフト設定->ASDB:ASM300_Setting/AudioLivePlay→ASM300Component)
        /// </summary>
        public bool AudioSetting
        {
            // True when the ASM300_Setting/AudioLivePlay registry integer is non-zero, because
            // Convert.ToBoolean maps every non-zero int to true. It is read once in Load.
            get { return _audioSetting; }
        }

        /// <summary> ４分割時マルチキャスト解像度設定 </summary>
        private int _liveResolutionScreen1 = 0;

        /// 4分割時ライブ解像度取得
        public int liveResolutionScreen1
        {
            // Seeded from the equipment model's LiveResolutionScreen1 in SetRecorderInfo. The
            // setter lets callers override it, and a later Load overwrites it again.
            get { return _liveResolutionScreen1; }
            set { _liveResolutionScreen1 = value; }
        }

        /// <summary> ９分割時マルチキャスト解像度設定 </summary>
        private int _liveResolutionScreen4 = 0;

        /// 9分割時ライブ解像度取得
        public int liveResolutionScreen4
        {
            // Seeded from LiveResolutionScreen4 in SetRecorderInfo, with the same override rules
            // as liveResolutionScreen1.
            get { return _liveResolutionScreen4; }
            set { _liveResolutionScreen4 = value; }
        }

        /// <summary>
        /// スマート高速再生設定(対面ソフトウェア設定)
        /// </summary>
        public int SmoothFastPlayCount
        {
            // Read in Load from the SmoothFastPlayMode constant, not from equipment data.
            get { return _SmoothFastPlayCount; }
        }

        /// フェイルオーバー状態取得
        private FailOverStatus _failoverStatus;
        /// フェイルオーバー状態
        private int _failoverNvrIndex;
        /// フェイルオーバーNVRリスト
        private string[] _failoverNvrList;
        /// フェイルオーバー用疎通確認状態
        private HealthCheckStatus _failoverHealthCheckStatus = HealthCheckStatus.NotPerformed;

        /// <summary>フェイルオーバー状態プロパティ</summary>
        public FailOverStatus FailOverStatus
        {
            // Starts as the equipment model's FailoverMode cast to FailOverStatus. The setter
            // stores any value without checking it.
            get { return _failoverStatus; }
            set { _failoverStatus = value; }
        }

        /// <summary>フェイルオーバーNVRインデックスプロパティ</summary>
        public int FailOverNvrIndex
        {
            // SetRecorderInfo initialises this to -1, which lies outside FailOverNvrList's index
            // range of 0 to 4, so callers must check it before indexing.
            get { return _failoverNvrIndex; }
            set { _failoverNvrIndex = value; }
        }

        /// <summary>フェイルオーバーNVRリストプロパティ</summary>
        public string[] FailOverNvrList
        {
            // There is no setter: SetRecorderInfo fixes the array reference, but callers can still
            // write its elements.
            get { return _failoverNvrList; }
        }


        /// <summary>フェイルオーバー用疎通確認状態プロパティ</summary>
        public HealthCheckStatus FailOverHealthCheckStatus
        {
            // Reset to NotPerformed on every Load; afterwards callers update it through the
            // setter.
            get { return _failoverHealthCheckStatus; }
            set { _failoverHealthCheckStatus = value; }
        }


        /// <summary>UID</summary>
        public int UID
        {
            get
            {
                // An empty _uid reads as 0. Otherwise int.Parse is used, so _uid must hold base-10
                // integer text; for example, "42" gives 42.
                if (_uid.Length == 0)
                {
                    return 0;
                }
                return int.Parse(_uid);
            }
            set
            {
                // Zero means no UID: setting 0 stores the empty string, which RecorderLogOn treats
                // as not logged on, so 0 round-trips through the setter and getter.
                if (value == 0)
                {
                    _uid = "";
                }
                else
                {
                    _uid = value.ToString();
                }
            }
        }
        
        /// <summary>MIC情報取得</summary>
        public Dictionary<int, MicComponent> MicInfo
        {
            get { return this._micInfo; }
        }

        /// <summary>
        /// ライブ停止状態保持
        /// </summary>
        /// <returns>True:ライブ停止</returns>
        public bool IsStopPlay
        {
            get;
            set;
        }

        /// <summary>
        /// 機器が稼動中か、使用されているUIDか。
        /// </summary>
        public bool IsAlive
        {
            // Delegates to the status component, so it throws NullReferenceException before Load
            // or after Dispose, when _status is null.
            get { return this._status.IsAlive; }
        }

        /// <summary>
        /// UIDを使用しない機器か。
        /// </summary>
        public bool IsNoUseUID
        {
            get { return this._status.IsNoUseUID; }
        }

        #endregion

        #region Nx400独自メソッド

        #region  内部メソッド

        /*************************************************************************************************
         * 処理メソッド(Nx400独自）
         *************************************************************************************************/
        #region Load
        /// <summary>データロード</summary>
        public override void Load(int id, EquipmentType equipmentType, string version)
        {
            // The base load runs first and the recorder and camera data are filled next. The
            // StatusComponent is built with this instance only after those fields are set.
            base.Load(id, equipmentType, version);

            // レコーダー情報取得
            SetRecorderInfo(id);

            // ステータス初期化
            _status = new StatusComponent(this);

            // Audio設定取得(対面ソフト設定->ASDB:ASM300_Setting/AudioLivePlay→ASM300Component)
            _audioSetting = Convert.ToBoolean(RegistryRemoteObjectManager.Instance.ASDB.GetIntRegistry("ASM300_Setting", "AudioLivePlay"));

            //制限付最大カメラ数取得
            _maxCameraCount = int.Parse(equipmentType.GetInfo("MaxCameraConnection"));

            //スマート高速再生設定(対面ソフトウェア設定)
            _SmoothFastPlayCount = ConstantManager.Instance.GetAsInt("SmoothFastPlayMode");
        }

        /// <summary>データロード</summary>
        public override void Load(int id, EquipmentType equipmentType, string version, string connection)
        {
            // コンポーネントの備考を保持
            _connection = connection;

            // _connection is stored first, so it is in place before the base load and the recorder
            // setup run.
            Load(id, equipmentType, version);
        }

        #endregion

        #region ActiveX

        #region NewVideoActiveX

        /// <summary>ActiveX作成</summary>
        public override IVideoActiveX NewVideoActiveX(int cameraId, String type)
        {
            // Creates the video control for one camera. The camera id must already be in
            // DisplayImage, which SetRecorderInfo fills, or the lookup below throws.
            WebMediaActiveX activeX;

            // For a camera with CameraOrMicDelivery that is not this equipment itself, creation is
            // handed to EquipmentManager with cameraId in both id positions, and no Err handler
            // from this class is attached.
            if (_displayImage[cameraId] == CameraOrMicDelivery && EquipmentId != cameraId)
            {
                activeX = (WebMediaActiveX)EquipmentManager.Instance.NewVideoActiveX(cameraId, cameraId, type);
            }
            else
            {
                // Local branch: the equipment type builds the control and this method configures
                // it.
                activeX = (WebMediaActiveX)_equipmentType.NewControl(type);

                //カメラ初期設定
                //デバッグモードの場合
                if (ConstantManager.Instance.GetAsInt("WebVideoDebugMode") == 2)
                {
                    // In debug mode 2 the stream status is shown with value 2 and a fixed colour,
                    // and the registry display settings are ignored.
                    activeX.ShowStreamStatus = ConstantManager.Instance.GetAsInt("WebVideoDebugMode");
                    activeX.StreamStatusColor = 0xC8FF;
                }
                else
                {
                    //ストリーム情報表示設定
                    activeX.ShowStreamStatus = RegistryRemoteObjectManager.Instance.ASDB.GetIntRegistry("ASM300_Setting", "ImageInfoDisplay");
                    // Otherwise both the info display flag and its colour come from the
                    // ASM300_Setting registry section.
                    activeX.StreamStatusColor = RegistryRemoteObjectManager.Instance.ASDB.GetIntRegistry("ASM300_Setting", "ImageInfoDisplayColor");
                }
                // activeX_Err reads these ids back from the sender to log, route events and look
                // up MicInfo, so they must be set before the control can raise errors.
                activeX.EquipmentId = EquipmentId;
                activeX.CameraId = cameraId;
                // Taken from _autoTracking, which SetRecorderInfo sets to 0.
                activeX.AutoTrackSetting = _autoTracking;


                // Only locally created controls get this handler here; the delegated branch leaves
                // the wiring to EquipmentManager.
                activeX.Err += new AxWEBMEDIALib._DWebMediaEvents_ErrEventHandler(activeX_Err);
            }

            return activeX;

        }

        #endregion

        #region delete ActiveXEvent

        /// <summary>ActiveXイベント削除</summary>
        public override void DeleteActiveXEvent(IVideoActiveX activeX, int cameraId)
        {
            // Uses the same test as NewVideoActiveX, so a handler is removed from the same place
            // it was attached.
            if (_displayImage[cameraId] == CameraOrMicDelivery && EquipmentId != cameraId)
            {
                EquipmentManager.Instance.DeleteActiveXEvent(activeX, cameraId, cameraId);
                return;
            }
            WebMediaActiveX cls = (WebMediaActiveX)activeX;

            // Removing with a new delegate works because delegate equality compares target and
            // method. The cast above throws InvalidCastException if the control is not a
            // WebMediaActiveX.
            cls.Err -= new AxWEBMEDIALib._DWebMediaEvents_ErrEventHandler(activeX_Err);
        }

        #endregion

        #region add ActiveXEvent

        /// <summary>ActiveXイベント追加</summary>
        public override void AddActiveXEvent(IVideoActiveX activeX, int cameraId)
        {
            // Mirrors DeleteActiveXEvent. Each call adds one more subscription, and
            // NewVideoActiveX already attaches one, so pair every AddActiveXEvent with a
            // DeleteActiveXEvent or activeX_Err runs more than once per error.
            if (_displayImage[cameraId] == CameraOrMicDelivery && EquipmentId != cameraId)
            {
                EquipmentManager.Instance.AddActiveXEvent(activeX, cameraId, cameraId);
                return;
            }

            WebMediaActiveX cls = (WebMediaActiveX)activeX;

            cls.Err += new AxWEBMEDIALib._DWebMediaEvents_ErrEventHandler(activeX_Err);
        }

        #endregion

        /// <summary>
        /// ActiveXエラーイベント(Nx400独自）
        /// </summary>
        private void activeX_Err(object sender, AxWEBMEDIALib._DWebMediaEvents_ErrEvent e)
        {
            // Start and end log lines bracket the switch. A code with no case leaves only these
            // two log lines.
            APLog.Print("Nx400", APLog.LogLevel.Information, "★★★Nx400Component.activeX_Err() Start ip=" + _hostName + ", equipmentId=" + ((WebMediaActiveX)sender).EquipmentId + ", cameraId=" + ((WebMediaActiveX)sender).CameraId + ", err=" + e.errCode);
            // The sender is cast to WebMediaActiveX here and in both log lines, so this handler
            // expects controls built by NewVideoActiveX's local branch.
            WebMediaActiveX cls = (WebMediaActiveX)sender;

            switch (e.errCode)
            {
                #region レコーダーSleep

                // In live play (PlayMode 0) the sleep is only logged; in any other mode
                // Status.Data.Sleep is set.
                case RECORDER_SLEEP:
                    if (Status.Data.PlayMode != 0)
                    {
                        Status.Data.Sleep = true;
                    }
                    else
                    {
                        APLog.Print("Nx400", APLog.LogLevel.Information, "Live sleep");
                    }
                    break;
                case RECORDER_SLEEP_OFF:
                    Status.Data.Sleep = false;
                    break;
                case RECORDER_SLEEP_RETRY_OVER:
                    break;

                #endregion

                #region Activex 通常系(2000 toまで)

                // ライブ切れ発生時
                case ERR_HTTP_START://ライブ切れ(ClearImage)
                    ((AxWEBMEDIALib.AxWebMedia)cls).LeaveImageEnable = 0;
                    // LeaveImageEnable is cleared first and then the picture is wiped. No event is
                    // raised for this code.
                    cls.ClearImage();
                    break;
                // CheckFirstVideoLossError supplies the message flag, so the database log is
                // written only for the first loss in a burst. For example, with VideoLossInterval
                // 10, losses 25 s apart give true and then false.
                case ERR_VIDEO_LOSS://カメラ未接続(ClearImage,表示更新)
                    FireNetworkErrorEvent(NetworkErrorStatus.No_Cameraimage, LogOnResult.ActiveXVideoLossError, cls.CameraId, CheckFirstVideoLossError(cls.CameraId));
                    break;
                // 音声フォーマット相違エラー
                case ERR_VOICE_FORMAT_CHANGE_G726:
                case ERR_VOICE_FORMAT_CHANGE_AAC:
                case ERR_VOICE_FORMAT_CHANGE_MCDA:
                    // The message flag is false, so no database entry is written and only the
                    // AudioFormatChange event is raised.
                    FireNetworkErrorEvent(NetworkErrorStatus.AudioFormatChange, LogOnResult.Success, cls.CameraId, false);
                    break;
                // 魚眼補正フレームサイズ異常、フォーマット不正
                case ERR_FISHEYE_7101:
                case ERR_FISHEYE_7102:
                case ERR_FISHEYE_7108:
                case ERR_FISHEYE_7110:
                case ERR_FISHEYE_7111:
                    // getCropPos false keeps positions from the stored PTZ info, and vmdAreaMaxIni
                    // true resets VMDAreaMax to 0 before the crop is rebuilt.
                    SetFishEyeCrop(cls, false, true);
                    FireNetworkErrorEvent(NetworkErrorStatus.FishEyeCrop, LogOnResult.FishEyeCropError, cls.CameraId, false);
                    break;

                // パノラマ解像度異常
                case ERR_FISHEYE_7120:
                    // Here the positions are re-read from the control (getCropPos true) and
                    // VMDAreaMax is left unchanged.
                    SetFishEyeCrop(cls, true, false);
                    FireNetworkErrorEvent(NetworkErrorStatus.FishEyeCrop, LogOnResult.FishEyeCropError, cls.CameraId, false);
                    break;

                // 魚眼補正フレームサイズ異常(魚眼表示に切り替え)
                case ERR_FISHEYE_7151:
                    // The crop type is forced to Fisheye before SetFishEyeCrop, so the size setup
                    // and the decode-mode switch there take the fisheye branch, which is decode
                    // mode 0.
                    cls.FishCropType = (int)FishCropType.Fisheye;
                    SetFishEyeCrop(cls, false, true);
                    FireNetworkErrorEvent(NetworkErrorStatus.FishEyeCrop, LogOnResult.FishEyeCropError, cls.CameraId, false);
                    break;

                // CallBackイベント発生（解像度変更をお知らせする表示行う）
                case RESOLUTION_CHANGE:
                case RESOLUTION_CHANGE_FROM_FISHEYE:
                    // The message flag is false, so the ResolutionChange result is never looked up
                    // and nothing is written to the database.
                    FireNetworkErrorEvent(NetworkErrorStatus.ResolutionChange, LogOnResult.ResolutionChange, cls.CameraId, false);
                    break;

                // Decodeエラー（Videoロスと同じ）
                case DECODE_ERR_5001:
                case DECODE_ERR_5002:
                case DECODE_ERR_5003:
                case DECODE_ERR_5004:
                    APLog.Print("Nx400", APLog.LogLevel.Debug, "ActiveX Decode Err:" + e.errCode);
                    break;

                case BUFFER_UNDERFLOW:
                    APLog.Print("Nx400", APLog.LogLevel.Debug, "Buffer underflow in ActiveX");
                    break;

                case CHANGE_QSVtoIPP:
                    APLog.Print("Nx400", APLog.LogLevel.Debug, "QSVからIPPへデコーダーの切り替わりが発生");
                    break;

                // Decodeエラー
                case ERR_DECODE:
                    // FishEyeCropError is passed as the result, but with the message flag false it
                    // is never turned into a message id, so only the DecodeError event is raised.
                    FireNetworkErrorEvent(NetworkErrorStatus.DecodeError, LogOnResult.FishEyeCropError, cls.CameraId, false);
                    break;

                #endregion

                #region 歪補正,デジタルPTZ関連エラー

                case ERR_FISHEYE_7600:
                    // Raises DigitalPTZError only; the control's settings are not changed.
                    FireNetworkErrorEvent(NetworkErrorStatus.DigitalPTZError, LogOnResult.Success, cls.CameraId, false);
                    break;
                case ERR_FISHEYE_7601:
                    ((AxWEBMEDIALib.AxWebMedia)cls).SetMaxDrawRate(0);
                    // SetMaxDrawRate(0) has already been applied to the control by the time
                    // DecodePerformanceError is raised.
                    FireNetworkErrorEvent(NetworkErrorStatus.DecodePerformanceError, LogOnResult.Success, cls.CameraId, false);
                    break;

                #endregion

                #region NwMic 関連
                case ERR_NETWORK_MIC_8001:
                    APLog.Print("Nx400", APLog.LogLevel.Debug, "Nx400Component.activeX_Err() ip=" + _hostName + ", err=" + e.errCode);
                    break;

                case ERR_NETWORK_MIC_8051://音声フォーマット不正
                    // When BFDecodeErrorEnable is 0 the code is dropped. Otherwise MicInfo must
                    // hold the sender's camera id, or the lookup below throws.
                    if (ConstantManager.Instance.GetAsInt("BFDecodeErrorEnable") == 0)
                    {
                        break;
                    }

                    MicInfo[cls.CameraId].FireHardwareErrorEvent("NW_LOG_NETWORK_MIC_INVALID_SOUND");
                    break;
                
                case ERR_NETWORK_MIC_8100:
                    //Network-Mic(8100)対応
                    FireNetworkErrorEvent(NetworkErrorStatus.No_CodecUseNetworkMic, LogOnResult.NoCodecUseNetworkMic, 0, false);
                    break;

                #endregion

                #region PCMOR学習ムーブ
                case PC_MOR_FINISH_STUDY:
                    // finishPostion stays 0 unless learning time comes from the setting software
                    // (value 1) and PC-MOR is enabled for this camera. A 0 from either path
                    // selects the global PcMorAfterLearningTime. For example, an enabled camera
                    // whose normal-learn value is 30 gets 30.
                    int finishPostion = 0;
                    if (PCMORComponent.Instance.PCMORLearningTimefromSettingSoftware == 1 && PCMORComponent.Instance.GetPCMOREnable(cls.CameraId))
                    {
                        finishPostion = PCMORComponent.Instance.GetPCMORNormalLearn(cls.CameraId);
                    }

                    if (finishPostion == 0)
                    {
                        ((AxWEBMEDIALib.AxWebMedia)cls).PCMORLinestep = PCMORComponent.Instance.PcMorAfterLearningTime;
                    }
                    else
                    {
                        ((AxWEBMEDIALib.AxWebMedia)cls).PCMORLinestep = finishPostion;
                    }

                    // Raised after PCMORLinestep is set, so listeners see the new step already
                    // applied.
                    FireNetworkErrorEvent(NetworkErrorStatus.PCMORLearningProcessEND, LogOnResult.Success, cls.CameraId, false);
                    break;
                case PC_MOR_INITIALIZE_STUDY:
                    // Uses the same selection as the finish case, with the initial-learn value and
                    // PcMorBeforeLearningTime as the fallback.
                    int initPostion = 0;
                    if (PCMORComponent.Instance.PCMORLearningTimefromSettingSoftware == 1 && PCMORComponent.Instance.GetPCMOREnable(cls.CameraId))
                    {
                        initPostion = PCMORComponent.Instance.GetPCMORInitialLearn(cls.CameraId);
                    }

                    if (initPostion == 0)
                    {
                        ((AxWEBMEDIALib.AxWebMedia)cls).PCMORLinestep = PCMORComponent.Instance.PcMorBeforeLearningTime;
                    }
                    else
                    {
                        ((AxWEBMEDIALib.AxWebMedia)cls).PCMORLinestep = initPostion;
                    }

                    // Raised after the step is applied, just as in the finish case.
                    FireNetworkErrorEvent(NetworkErrorStatus.PCMORLearningProcessStart0, LogOnResult.Success, cls.CameraId, false);
                    break;
                #endregion
                
                #region Activex 下位(13000～)

                case ACTIVEX_STATE_ERR:
                    APLog.Print("Nx400", APLog.LogLevel.Debug, "ActiveX Notify = 13000: Status error (Not INITIALIZE)0 , IP =" + _hostName);
                    // The only 13000-range code that reaches listeners. Its ActiveXOtherError
                    // result is never looked up, because the message flag is false.
                    FireNetworkErrorEvent(NetworkErrorStatus.ErrorForStob, LogOnResult.ActiveXOtherError, cls.CameraId, false);
                    break;
                case ACTIVEX_CREATE_PIN_ERR:
                    APLog.Print("Nx400", APLog.LogLevel.Debug, "ActiveX Notify = 13001: CreatePin error , IP =" + _hostName);
                    break;
                case ACTIVEX_FILTER_SET_ERR:
                    APLog.Print("Nx400", APLog.LogLevel.Debug, "ActiveX Notify = 13002: FilterSet error , IP =" + _hostName);
                    break;
                case ACTIVEX_FILTER_CONF_ERR:
                    APLog.Print("Nx400", APLog.LogLevel.Debug, "ActiveX Notify = 13003: FilterConf error , IP =" + _hostName);
                    break;
                case ACTIVEX_FILTER_CONNECT_ERR:
                    APLog.Print("Nx400", APLog.LogLevel.Debug, "ActiveX Notify = 13004: FilterConnect error , IP =" + _hostName);
                    break;
                case ACTIVEX_FILTER_RUN_ERR:
                    APLog.Print("Nx400", APLog.LogLevel.Debug, "ActiveX Notify = 13005: FilterRun error , IP =" + _hostName);
                    break;
                case ACTIVEX_MEDIA_CONTROL_RUN_ERR:
                    APLog.Print("Nx400", APLog.LogLevel.Debug, "ActiveX Notify = 13006: m_pMediaControl->Run error , IP =" + _hostName);
                    break;
                case ACTIVEX_FILTER_STOP_ERR:
                    APLog.Print("Nx400", APLog.LogLevel.Debug, "ActiveX Notify = 13200: FilterStop error , IP =" + _hostName);
                    break;
                case ACTIVEX_MEDIA_CONTROL_STOP_ERR:
                    APLog.Print("Nx400", APLog.LogLevel.Debug, "ActiveX Notify = 13201: m_pMediaControl->Stop error , IP =" + _hostName);
                    break;
                case ACTIVEX_FILTER_RELEASE_ERR:
                    APLog.Print("Nx400", APLog.LogLevel.Debug, "ActiveX Notify = 13202: FilterRelease error , IP =" + _hostName);
                    break;
                case ACTIVEX_DISCONNECT_ERR_13203:
                    APLog.Print("Nx400", APLog.LogLevel.Debug, "ActiveX Notify = 13203: Disconnect error E_FAIL (RTPReceiverOutputPin) , IP =" + _hostName);
                    break;
                case ACTIVEX_DISCONNECT_ERR_13204:
                    APLog.Print("Nx400", APLog.LogLevel.Debug, "ActiveX Notify = 13204: Disconnect error E_FAIL (RTSPReceiverOutputPin) , IP =" + _hostName);
                    break;
                case ACTIVEX_DISCONNECT_ERR_13205:
                    APLog.Print("Nx400", APLog.LogLevel.Debug, "ActiveX Notify = 13205: Disconnect error E_FAIL (H264RPHInputPin1) , IP =" + _hostName);
                    break;
                case ACTIVEX_DISCONNECT_ERR_13206:
                    APLog.Print("Nx400", APLog.LogLevel.Debug, "ActiveX Notify = 13206: Disconnect error E_FAIL (H264RPHOutputPin) , IP =" + _hostName);
                    break;
                case ACTIVEX_DISCONNECT_ERR_13207:
                    APLog.Print("Nx400", APLog.LogLevel.Debug, "ActiveX Notify = 13207: Disconnect error E_FAIL (H264DecInputPin) , IP =" + _hostName);
                    break;
                case ACTIVEX_DISCONNECT_ERR_13208:
                    APLog.Print("Nx400", APLog.LogLevel.Debug, "ActiveX Notify = 13208: Disconnect error E_FAIL (H264DecOutputPin) , IP =" + _hostName);
                    break;
                case ACTIVEX_DISCONNECT_ERR_13209:
                    APLog.Print("Nx400", APLog.LogLevel.Debug, "ActiveX Notify = 13209: Disconnect error E_FAIL (H265DecInputPin) , IP =" + _hostName);
                    break;
                case ACTIVEX_DISCONNECT_ERR_13210:
                    APLog.Print("Nx400", APLog.LogLevel.Debug, "ActiveX Notify = 13210: Disconnect error E_FAIL (H265DecOutputPin) , IP =" + _hostName);
                    break;
                case ACTIVEX_DISCONNECT_ERR_13211:
                    APLog.Print("Nx400", APLog.LogLevel.Debug, "ActiveX Notify = 13211: Disconnect error E_FAIL (PlaybackInputPin) , IP =" + _hostName);
                    break;
                case ACTIVEX_DISCONNECT_ERR_13212:
                    APLog.Print("Nx400", APLog.LogLevel.Debug, "ActiveX Notify = 13212: Disconnect error E_FAIL (PlaybackOutputPin) , IP =" + _hostName);
                    break;
                case ACTIVEX_DISCONNECT_ERR_13213:
                    APLog.Print("Nx400", APLog.LogLevel.Debug, "ActiveX Notify = 13213: Disconnect error E_FAIL (SampleGrabberInputPin) , IP =" + _hostName);
                    break;
                case ACTIVEX_DISCONNECT_ERR_13214:
                    APLog.Print("Nx400", APLog.LogLevel.Debug, "ActiveX Notify = 13214: Disconnect error E_FAIL (SampleGrabberOutputPin) , IP =" + _hostName);
                    break;
                case ACTIVEX_DISCONNECT_ERR_13215:
                    APLog.Print("Nx400", APLog.LogLevel.Debug, "ActiveX Notify = 13215: Disconnect error E_FAIL (RenderInputPin) , IP =" + _hostName);
                    break;
                case ACTIVEX_DISCONNECT_ERR_NOT_STOP_13216:
                    APLog.Print("Nx400", APLog.LogLevel.Debug, "ActiveX Notify = 13216: Disconnect error Not Stopped (RTPReceiverOutputPin) , IP =" + _hostName);
                    break;
                case ACTIVEX_DISCONNECT_ERR_NOT_STOP_13217:
                    APLog.Print("Nx400", APLog.LogLevel.Debug, "ActiveX Notify = 13217: Disconnect error Not Stopped (RTSPReceiverOutputPin) , IP =" + _hostName);
                    break;
                case ACTIVEX_DISCONNECT_ERR_NOT_STOP_13218:
                    APLog.Print("Nx400", APLog.LogLevel.Debug, "ActiveX Notify = 13218: Disconnect error Not Stopped (H264RPHInputPin1) , IP =" + _hostName);
                    break;
                case ACTIVEX_DISCONNECT_ERR_NOT_STOP_13219:
                    APLog.Print("Nx400", APLog.LogLevel.Debug, "ActiveX Notify = 13219: Disconnect error Not Stopped (H264RPHOutputPin) , IP =" + _hostName);
                    break;
                case ACTIVEX_DISCONNECT_ERR_NOT_STOP_13220:
                    APLog.Print("Nx400", APLog.LogLevel.Debug, "ActiveX Notify = 13220: Disconnect error Not Stopped (H264DecInputPin) , IP =" + _hostName);
                    break;
                case ACTIVEX_DISCONNECT_ERR_NOT_STOP_13221:
                    APLog.Print("Nx400", APLog.LogLevel.Debug, "ActiveX Notify = 13221: Disconnect error Not Stopped (H264DecOutputPin) , IP =" + _hostName);
                    break;
                case ACTIVEX_DISCONNECT_ERR_NOT_STOP_13222:
                    APLog.Print("Nx400", APLog.LogLevel.Debug, "ActiveX Notify = 13222: Disconnect error Not Stopped (H265DecInputPin) , IP =" + _hostName);
                    break;
                case ACTIVEX_DISCONNECT_ERR_NOT_STOP_13223:
                    APLog.Print("Nx400", APLog.LogLevel.Debug, "ActiveX Notify = 13223: Disconnect error Not Stopped (H265DecOutputPin) , IP =" + _hostName);
                    break;
                case ACTIVEX_DISCONNECT_ERR_NOT_STOP_13224:
                    APLog.Print("Nx400", APLog.LogLevel.Debug, "ActiveX Notify = 13224: Disconnect error Not Stopped (PlaybackInputPin) , IP =" + _hostName);
                    break;
                case ACTIVEX_DISCONNECT_ERR_NOT_STOP_13225:
                    APLog.Print("Nx400", APLog.LogLevel.Debug, "ActiveX Notify = 13225: Disconnect error Not Stopped (PlaybackOutputPin) , IP =" + _hostName);
                    break;
                case ACTIVEX_DISCONNECT_ERR_NOT_STOP_13226:
                    APLog.Print("Nx400", APLog.LogLevel.Debug, "ActiveX Notify = 13226: Disconnect error Not Stopped (SampleGrabberInputPin) , IP =" + _hostName);
                    break;
                case ACTIVEX_DISCONNECT_ERR_NOT_STOP_13227:
                    APLog.Print("Nx400", APLog.LogLevel.Debug, "ActiveX Notify = 13227: Disconnect error Not Stopped (SampleGrabberOutputPin) , IP =" + _hostName);
                    break;
                case ACTIVEX_DISCONNECT_ERR_NOT_STOP_13228:
                    APLog.Print("Nx400", APLog.LogLevel.Debug, "ActiveX Notify = 13228: Disconnect error Not Stopped (RenderInputPin) , IP =" + _hostName);
                    break;
                case ACTIVEX_REMOVE_FILTER_ERR_13300:
                    APLog.Print("Nx400", APLog.LogLevel.Debug, "ActiveX Notify = 13300: RemoveFilter error (RTPReceiver) , IP =" + _hostName);
                    break;
                case ACTIVEX_REMOVE_FILTER_ERR_13301:
                    APLog.Print("Nx400", APLog.LogLevel.Debug, "ActiveX Notify = 13301: RemoveFilter error (RTSPReceiver) , IP =" + _hostName);
                    break;
                case ACTIVEX_REMOVE_FILTER_ERR_13302:
                    APLog.Print("Nx400", APLog.LogLevel.Debug, "ActiveX Notify = 13302: RemoveFilter error (H264RTPRPH) , IP =" + _hostName);
                    break;
                case ACTIVEX_REMOVE_FILTER_ERR_13303:
                    APLog.Print("Nx400", APLog.LogLevel.Debug, "ActiveX Notify = 13303: RemoveFilter error (H264DecodeFilter) , IP =" + _hostName);
                    break;
                case ACTIVEX_REMOVE_FILTER_ERR_13304:
                    APLog.Print("Nx400", APLog.LogLevel.Debug, "ActiveX Notify = 13304: RemoveFilter error (H265DecodeFilter) , IP =" + _hostName);
                    break;
                case ACTIVEX_REMOVE_FILTER_ERR_13305:
                    APLog.Print("Nx400", APLog.LogLevel.Debug, "ActiveX Notify = 13305: RemoveFilter error (Playback) , IP =" + _hostName);
                    break;
                case ACTIVEX_REMOVE_FILTER_ERR_13306:
                    APLog.Print("Nx400", APLog.LogLevel.Debug, "ActiveX Notify = 13306: RemoveFilter error (SampleGrabber) , IP =" + _hostName);
                    break;

                #endregion

                #region Activex 電動ズーム対応(9020～)

                // 電動ズームエラー
                case ERR_ELE_ZOOM_9021:
                    // Caught with no action, so only the start and end log lines record this code.
                    break;

                //デジタルズームエラー
                case ERR_ELE_ZOOM_9022:
                    ((AxWEBMEDIALib.AxWebMedia)cls).SetMaxDrawRate(0);
                    break;

                #endregion
            }
            APLog.Print("Nx400", APLog.LogLevel.Information, "Nx400Component.activeX_Err() End ip=" + _hostName + ", equipmentId=" + ((WebMediaActiveX)sender).EquipmentId + ", cameraId=" + ((WebMediaActiveX)sender).CameraId + ", err=" + e.errCode);
        }

        /// <summary>
        /// 一回目のビデオロスエラーか判定する。
        /// </summary>
        /// <param name="cameraId">カメラID</param>
        /// <returns>一回目のビデオロスエラーならtrue</returns>
        private bool CheckFirstVideoLossError(int cameraId)
        {
            // The first loss for a camera returns true and records the time; later losses are
            // judged against the stored time.
            bool check = true;
            if (_activexVideoLossErrorTime.ContainsKey(cameraId))
            {
                // Elapsed time since the previous video loss recorded for this camera.
                TimeSpan ts = DateTime.Now - _activexVideoLossErrorTime[cameraId];

                // The window is three times the VideoLossInterval constant and is compared in
                // seconds; with VideoLossInterval 10, the window is 30 s.
                long calculation = ConstantManager.Instance.GetAsInt("VideoLossInterval") * 3;
                APLog.Print("Nx400", APLog.LogLevel.Information, "Nx400Component.CheckFirstVideoLossError() 計算時刻=" + calculation + ", 発生時刻差=" + ts.TotalSeconds);
                // A loss exactly at the window, such as 30.0 s, still counts as repeated; only a
                // gap beyond it returns true.
                if (ts.TotalSeconds <= calculation)
                {
                    check = false;
                }

                // The timestamp is refreshed on every repeat, so losses every 20 s against a 30 s
                // window keep returning false for as long as they continue.
                _activexVideoLossErrorTime[cameraId] = DateTime.Now;
            }
            else
            {
                _activexVideoLossErrorTime.Add(cameraId, DateTime.Now);
            }

            return check;
        }

        #endregion

        #region AfterLogOn
        /// <summary>認証後の処理</summary>
        public override void AfterLogOn(int allFrameRate)
        {
            // FTP credentials are copied from the HTTP ones after the base step. _password holds
            // the encoded form set in SetRecorderInfo, so FTP gets that same encoded value.
            base.AfterLogOn(allFrameRate);

            _ftpUserName = _userName;
            _ftpPassword = _password;
        }

        #endregion

        #region FireNetworkErrorEvent
        /// <summary>ネットワークエラーのイベント発生</summary>
        public void FireNetworkErrorEvent(NetworkErrorStatus networkErrorInfo, LogOnResult result)
        {
            // Shortcut for equipment-wide errors: camera id 0 and message flag true, so any
            // non-empty message id for the result is written to the database.
            FireNetworkErrorEvent(networkErrorInfo, result, 0, true);
        }

        /// <summary>ネットワークエラーのイベント発生</summary>
        /// <param name="networkErrorInfo">イベント種別</param>
        /// <param name="result">ログイン結果（メッセージ取得元）</param>
        /// <param name="cameraId">カメラID</param>
        /// <param name="message">ログにメッセージIDを表示するか</param>
        public void FireNetworkErrorEvent(NetworkErrorStatus networkErrorInfo, LogOnResult result, int cameraId, bool message)
        {
            string messageId;
            // The result matters only here: with message false it is never looked up, and the
            // event carries an empty message id.
            if (message)
            {
                messageId = GetMessageId(result);
            }
            else
            {
                messageId = "";
            }

            // One timestamp is shared by the database entry and the event, so both report the same
            // moment.
            AsDateTime time = AsDateTime.FromNow();

            APLog.Print("Nx400", APLog.LogLevel.Information, "Nx400Component.FireNetworkErrorEvent() ネットワーク障害ログ出力" + messageId);
            // An empty message id, whether from message false or from a result such as Success,
            // skips the database log, but the event below is still raised.
            if (messageId != "")
            {
                ASDBRemoteObjectManager.Instance.ASDB.AddNetworkErrorLog(time.Gmt, messageId, base.EquipmentId, cameraId, time.Summertime, time.TimeZone);
            }

            NetworkErrorEventArgs args = new NetworkErrorEventArgs(EquipmentId, cameraId, messageId, networkErrorInfo, time, false);
            // The event goes out on every call, logged or not, through the shared
            // ErrorEventManager.
            ErrorEventManager.Instance.FireNetworkErrorEvent(args);
        }
        #endregion

        #region ネットワーク障害メッセージ取得
        /// <summary>ネットワーク障害メッセージ取得</summary>
        private static string GetMessageId(LogOnResult result)
        {
            // Maps a logon result to a message id. An empty id means nothing is written to the
            // network error log.
            String messagId;

            switch (result)
            {
                case LogOnResult.Success:                       // ログイン成功
                    messagId = "";
                    break;

                case LogOnResult.OverUid:                       // UID超過
                    messagId = "NW_LOG_EXCESS_ERR";
                    break;

                case LogOnResult.LoginUidFail:                  // ユーザーＵＩＤ認証失敗
                    messagId = "NW_LOG_USER_ERR";
                    break;

                case LogOnResult.HostnameConvertError:          // ホスト名未設定エラー
                    messagId = "NW_LOG_HOST_ERR";
                    break;

                case LogOnResult.NetworkServerOrCameraNotFound: // 回線障害ログ取得エラー
                    messagId = "NW_LOG_NWIMPOSSIBLE_ERR";
                    break;

                case LogOnResult.SettingsNotMade:               // 設定がされていない
                    messagId = "NW_LOG_CONFIG_ERR";
                    break;

                case LogOnResult.ResponseOverTime:              // タイムアウト
                    messagId = "NW_LOG_MEASUREMENT_ERR";
                    break;

                case LogOnResult.SelfLoginUidExcessError:       // 自他ユーザーのログインUID超過
                    messagId = "NW_LOG_CONFIGUSER_ERR";
                    break;

                case LogOnResult.SystemCatalogSettingActionLog: // 「Reboot中」
                    messagId = "NW_LOG_REBOOTING_ERR";
                    break;

                case LogOnResult.WakeUpAlarm:                   // 「Sleep」
                    messagId = "NW_LOG_SLEEP_ERR";
                    break;

                case LogOnResult.PlayAloneMode:                 // 「PlayAlone」
                    messagId = "NW_LOG_PLAYONLY_ERR";
                    break;

                case LogOnResult.NoHardDisk:                    // 「NoHardDisk」
                    messagId = "NW_LOG_NODISK_ERR";
                    break;

                case LogOnResult.SimpleIPSetting:                // 「SimpleIPSetting」
                    messagId = "NW_LOG_IPEASYSETTING_ERR";
                    break;

                case LogOnResult.SystemCatalogSettingChangeLog: // 「ChangeSetting」
                    messagId = "NW_LOG_CHANGESETTING_ERR";
                    break;

                case LogOnResult.Blackout:                      // 「blackout」
                    messagId = "NW_LOG_BLACKOUT_ERR";
                    break;

                case LogOnResult.UidLoginSettingActionLog:      // UID NG
                    messagId = "NW_LOG_UID_NG";
                    break;

                case LogOnResult.GetCorresponding:             // 応答なし
                    messagId = "NW_LOG_NORESPONSE";
                    break;

                case LogOnResult.ActiveXVideoLossError:         //カメラ未接続
                    messagId = "NW_LOG_ACTIVEX_VIDEO_LOSS_ERR";
                    break;

                // FishEyeCropError gets the same id as the default branch.
                case LogOnResult.FishEyeCropError:
                    messagId = "NW_LOG_UID_NG";
                    break;

                // HealthCheckFailed and ResolutionChange give empty ids, like Success, and so
                // produce no log entry.
                case LogOnResult.HealthCheckFailed:             // メッセージ表示なし
                    messagId = "";
                    break;

                case LogOnResult.ResolutionChange:              // メッセージ表示なし
                    messagId = "";
                    break;

                // Any unlisted result, such as AlreadyLogOn, falls back to NW_LOG_UID_NG.
                default:                                        // その他
                    messagId = "NW_LOG_UID_NG";
                    break;
            }

            return messagId;
        }
        #endregion
        #endregion
        #region 外部メソッド
        /// <summary> 録画機ログオン </summary>
        /// <returns>ログオン結果</returns>
        public override LogOnResult RecorderLogOn(LogOnCondition condition)
        {
            APLog.Print("Nx400", APLog.LogLevel.Information, "Nx400Component.RecorderLogOn()");

            // A failed health check blocks logon only for conditions other than Default; with
            // LogOnCondition.Default the attempt continues.
            if ((_healthCheckResult == HealthCheckStatus.NG) && (condition != LogOnCondition.Default))
            {
                return LogOnResult.HealthCheckFailed;
            }

            // A non-empty _uid means a UID is already held, so the method returns AlreadyLogOn
            // without contacting the recorder.
            if (String.IsNullOrEmpty(_uid))
            {
                // A UID is requested only when the equipment is not alive or does not use UIDs. An
                // empty _uid on an alive device that uses UIDs also ends in AlreadyLogOn.
                if ((!_status.IsAlive) || (_status.IsNoUseUID))    //一括モードにより機器が稼動中か、UIDを使用しない機器かを判定する
                {
                    String uid = String.Empty;
                    LogOnResult result;

                    // The CGI request is sent only if host-name conversion reports true; otherwise
                    // the result is HealthCheckFailed and no request is made.
                    if (ConvertHostNameToIpAddress().Equals(true))
                    {
                        result = RecorderLogOnCgiSender.AcquireRecorderUId(_hostName, _httpPort, _userName, _password, _proxySetting, _proxyName, _proxyPort
                                                                         , _sslFlag, ref uid); //SSl対応
                    }
                    else
                    {
                        APLog.Print("Nx400", APLog.LogLevel.Information, "Nx400Component.RecorderLogOn() ★ホスト名変換失敗");
                        result = LogOnResult.HealthCheckFailed;
                    }
                    // Stored even on failure, so _uid stays empty unless the CGI call filled uid,
                    // and the next call tries again.
                    _uid = uid;                     //機器の取得したUIDを保存しておく
                    return result;                  //ログオン結果を戻す
                }
            }

            return LogOnResult.AlreadyLogOn;
        }


        /// <summary> リトライ用ログオン </summary>
        /// <returns>ログオン結果</returns>
        public LogOnResult RetryContinueRecorderLogOn()
        {
            APLog.Print("Nx400", APLog.LogLevel.Information, "Nx400Component.RetryContinueRecorderLogOn()");

            // Unlike RecorderLogOn, an NG health check blocks here in every case, because there is
            // no logon condition to override it.
            if (_healthCheckResult != HealthCheckStatus.NG)
            {
                if (String.IsNullOrEmpty(_uid))
                {
                    if ((!_status.IsAlive) || (_status.IsNoUseUID))    //一括モードにより機器が稼動中か、UIDを使用しない機器かを判定する
                    {
                        String uid = String.Empty;
                        LogOnResult result;

                        if (ConvertHostNameToIpAddress().Equals(true))
                        {
                            result = RecorderLogOnCgiSender.AcquireRecorderUId(_hostName, _httpPort, _userName, _password, _proxySetting, _proxyName, _proxyPort
                                                                             , _sslFlag, ref uid); //SSl対応
                        }
                        else
                        {
                            APLog.Print("Nx400", APLog.LogLevel.Information, "Nx400Component.RetryContinueRecorderLogOn() ★ホスト名変換失敗");
                            result = LogOnResult.HealthCheckFailed;
                        }
                        _uid = uid;                     //機器の取得したUIDを保存しておく
                        return result;                  //ログオン結果を戻す
                    }
                    else
                    {
                        // An alive device that uses UIDs but holds none yields FishEyeCropError
                        // here, where RecorderLogOn would return AlreadyLogOn.
                        return LogOnResult.FishEyeCropError;
                    }
                }
                else
                {
                    return LogOnResult.AlreadyLogOn;
                }
            }

            return LogOnResult.HealthCheckFailed;
        }

        /// <summary> 録画機ログオフUIDを解放しない </summary>
        /// <param name="networkErrorStatus">録画機ログオフ関数の呼び出し理由</param>
        public void RecorderLogOffNotReleaseUId(NetworkErrorStatus networkErrorStatus)
        {
            APLog.Print("Nx400", APLog.LogLevel.Information, "Nx400Component.RecorderLogOffNotReleaseUId()");

            // Stops the status CGI but keeps _uid, so a later RecorderLogOn returns AlreadyLogOn
            // without requesting a new UID.
            switch (networkErrorStatus)
            {
                case NetworkErrorStatus.No_Error:                         // 正常
                    _status.StopStatusCgi();
                    break;
                // The four setup-failure statuses skip stopping the status CGI; every other
                // status, No_Error included, stops it.
                case NetworkErrorStatus.No_Authentication:                // 認証エラーは以降の処理不要
                    break;
                case NetworkErrorStatus.No_CatalogInfo:                   // カタログ情報取得エラーは以降の処理不要
                    break;
                case NetworkErrorStatus.No_CameraStreamInfo:              // カメラ情報取得エラーは以降の処理不要
                    break;
                case NetworkErrorStatus.No_PlayerInfo:                    // プレイヤー起動情報取得エラーは以降の処理不要
                    break;
                default:
                    _status.StopStatusCgi();
                    break;
            }
        }

        /// <summary> 録画機ログオフ </summary>
        /// <param name="networkErrorStatus">録画機ログオフ関数の呼び出し理由</param>
        public override void RecorderLogOff(NetworkErrorStatus networkErrorStatus)
        {
            APLog.Print("Nx400", APLog.LogLevel.Information, "Nx400Component.RecorderLogOff()");

            // Same split as RecorderLogOffNotReleaseUId, but the other statuses go through
            // RecorderLogOffCompleted, which can also release the UID.
            switch (networkErrorStatus)
            {
                case NetworkErrorStatus.No_Error:                         // 正常
                    RecorderLogOffCompleted(NetworkErrorStatus.No_Error);
                    break;
                case NetworkErrorStatus.No_Authentication:                // 認証エラーは以降の処理不要
                    break;
                case NetworkErrorStatus.No_CatalogInfo:                   // カタログ情報取得エラーは以降の処理不要
                    break;
                case NetworkErrorStatus.No_CameraStreamInfo:              // カメラ情報取得エラーは以降の処理不要
                    break;
                case NetworkErrorStatus.No_PlayerInfo:                    // プレイヤー起動情報取得エラーは以降の処理不要
                    break;
                default:
                    RecorderLogOffCompleted(NetworkErrorStatus.No_Error);
                    break;
            }
        }

        /// <summary> 録画機ログオフ処理完了 </summary>
        /// <param name="networkErrorStatus"> 録画機ログオフ関数の呼び出し理由</param>
        private void RecorderLogOffCompleted(NetworkErrorStatus networkErrorStatus)
        {
            // Status polling is stopped before the UID is released.
            _status.StopStatusCgi();

            // The release CGI is sent only when a UID is held, the health check is not NG and the
            // shared-memory check passes for this UID and equipment id. If any test fails, the UID
            // is only dropped locally.
            if (!String.IsNullOrEmpty(_uid)
            && _healthCheckResult != HealthCheckStatus.NG
            && SharedMemoryComponent.CheckUIDSearchMemory(_uid, this.EquipmentId))
            {
                RecorderLogOnCgiSender.ReleaseRecorderUId(_hostName, _httpPort, _proxySetting, _proxyName, _proxyPort
                                                            , _sslFlag, _uid); //SSL対応
            }
            // Cleared in every case, so after logoff RecorderLogOn will request a new UID.
            _uid = string.Empty;
        }
        #endregion
        #region Status

        /// <summary> UIDを払い出されている機器のステータスCGI処理を開始する </summary>
        public void StartStatus(LogOnResult result, SharedMemoryName shareMemName, int areaNo, System.Threading.Mutex memMutex, bool noUseUID)
        {
            APLog.Print("Nx400", APLog.LogLevel.Information, "Nx400Component.StartStatus()");
            // Passes all arguments unchanged to StatusComponent.StartStatusCgi. _status must
            // exist, so Load must have run first.
            _status.StartStatusCgi(result, shareMemName, areaNo, memMutex, noUseUID);
        }

        public void StartStatus(LogOnResult result)
        {
            APLog.Print("Nx400", APLog.LogLevel.Information, "Nx400Component.StartStatus()");
            // Overload without shared-memory details, with the same precondition on _status.
            _status.StartStatusCgi(result);
        }

        #endregion

        #region private method

        /// <summary>レコーダー情報を設定する</summary>
        /// <remarks>
        /// レコーダー情報を設定する。
        /// </remarks>
        private void SetRecorderInfo(int EquipmentId)
        {
            APLog.Print("Nx400", APLog.LogLevel.Information, "Nx400Component.SetRecorderInfo()");
            // カタログ情報からホストIPを取得
            EquipmentModel equipmentModel = null;
            // Fills equipmentModel by ref. The assignments below read it with no null check, so
            // the lookup must succeed.
            ASDBRemoteObjectManager.Instance.ASDB.GetEquipmentInfo(EquipmentId, ref equipmentModel);

            _hostName = equipmentModel.IPAddress;
            _convertedHostName = equipmentModel.IPAddress;
            _httpPort = equipmentModel.HttpPortNo;
            _ftpPort = equipmentModel.FtpPortNo;
            _userName = equipmentModel.EquipmentLoginId;
            // The login password is kept only in the form returned by
            // SecureStringConverter.Encode.
            _password = SecureStringConverter.Encode(equipmentModel.EquipmentLoginPass);

            SystemSettingModel systemSettingModel = null;
            ASDBRemoteObjectManager.Instance.ASDB.GetSystemSetting(ref systemSettingModel);
            // The FTP mode comes from the system-wide setting, not from the equipment record.
            _ftpActionMode = systemSettingModel.FtpMode;

            // 参加中レコーダーのプロキシ設定取得
            _proxySetting = equipmentModel.UseHttpFlag;
            // Proxy address and port are read only when the equipment uses an HTTP proxy;
            // otherwise the proxy fields keep the values they already had.
            if (_proxySetting)
            {
                _proxyName = systemSettingModel.HttpProxyAddress;
                _convertedProxyName = systemSettingModel.HttpProxyAddress;
                // A null proxy address becomes an empty string in both the plain and the converted
                // copy.
                if (_proxyName == null)
                {
                    _proxyName = string.Empty;
                    _convertedProxyName = string.Empty;
                }

                _proxyPort = systemSettingModel.HttpProxyPortNo;
            }


            // 参加中レコーダーのインターネット中継モード設定取得
            _internetModeSetting = equipmentModel.UseFtpFlag;

            // 認証設定取得
            _authentication = equipmentModel.Authentication;

            //ssl対応設定取得
            _sslFlag = equipmentModel.SslFlag;

            // Auto-tracking is forced to 0 and _mikami to NOT_USE for this equipment.
            _autoTracking = 0;
            _mikami = MikamiType.NOT_USE;

            // 参加中レコーダー情報取得
            _liveResolutionScreen1 = equipmentModel.LiveResolutionScreen1;
            _liveResolutionScreen4 = equipmentModel.LiveResolutionScreen4;

            //フェイルオーバー
            _failoverStatus = (FailOverStatus)equipmentModel.FailoverMode;
            // Failover starts with no NVR chosen, an empty five-slot list and no health check
            // performed.
            _failoverNvrIndex = -1;
            _failoverNvrList = new string[Nx400Component.FAILOVER_NVR_COUNT];
            _failoverHealthCheckStatus = HealthCheckStatus.NotPerformed;

            Collection<CameraModel> cameraModel = null;

            // The camera dictionaries are filled only when GetCameraList returns something other
            // than 1. When it returns 1 every per-camera map stays empty, and later lookups by
            // camera id throw.
            int value = ASDBRemoteObjectManager.Instance.ASDB.GetCameraList(EquipmentId, ref cameraModel);
            if (value != 1)
            {

                // Each map uses Add and none is cleared first, so a duplicate CameraId, or a
                // second Load on the same instance, throws ArgumentException.
                for (int index = 0; index < cameraModel.Count; index++)
                {
                    _displayImage.Add(cameraModel[index].CameraId, cameraModel[index].GetTarget);
                    _imageFormat.Add(cameraModel[index].CameraId, cameraModel[index].CompressType);
                    _audioBitrate.Add(cameraModel[index].CameraId, (cameraModel[index].AudioBitrate == 16) ? 1 : 0);
                    _audioInterval.Add(cameraModel[index].CameraId, cameraModel[index].AudionInterval);
                    _cameraDispCatalogName.Add(cameraModel[index].CameraId, cameraModel[index].DispCatalogName);
                    _cameraCatalogName.Add(cameraModel[index].CameraId, cameraModel[index].CatalogName);
                    // One MicComponent is created per camera, with true; activeX_Err depends on
                    // this entry for network-mic errors.
                    _micInfo.Add(cameraModel[index].CameraId, new MicComponent(cameraModel[index].CameraId, true));

                    //sslが1のときtrue、そうでないときfalse
                    if (cameraModel[index].Ssl == 1)
                    {
                        _sslList.Add(cameraModel[index].CameraId, true);
                    }
                    else
                    {
                        _sslList.Add(cameraModel[index].CameraId, false);
                    }

                    if (cameraModel[index].Cipher == 1)
                    {
                        _cipherList.Add(cameraModel[index].CameraId, true);
                    }
                    else
                    {
                        _cipherList.Add(cameraModel[index].CameraId, false);
                    }

                    _cipherKeyList.Add(cameraModel[index].CameraId, cameraModel[index].CipherKey);
                     
                }
            }
        }
        #endregion

        #region fish eye specific

        /// <summary>
        /// カメラの歪補正の設定に基づき、魚眼補正の表示設定を行う。
        /// </summary>
        /// <param name="activeX">ActiveXインスタンス</param>
        /// <param name="getCropPos">座標を上書きするか否か</param>
        /// <param name="vmdAreaMaxIni">異常動き検出領域最大化を行うか否か</param>
        public void SetFishEyeCrop(WebMediaActiveX activeX, bool getCropPos, bool vmdAreaMaxIni)
        {
            APLog.Print("Nx400", APLog.LogLevel.Information, "Nx400Component.SetFishEyeCrop() getCropPos=" + getCropPos + ", vmdAreaMaxIni=" + vmdAreaMaxIni);
            bool cropPosSet = false;

            //異常動き検出領域最大化
            if (vmdAreaMaxIni == true)
            {
                // VMDAreaMax is reset before the crop size is changed.
                activeX.VMDAreaMax = 0;
            }

            // Everything below depends on the size change succeeding; when SetFishEyeCropSizeAll
            // fails, no crop or decode setting is touched.
            if (activeX.SetFishEyeCropSizeAll(activeX.FishCropType))		// 全視点サイズ変更
            {
                ((AxWEBMEDIALib.AxWebMedia)activeX).FisyEyeCropMoveMode = 0;
                // Each of views 1 to 4 is tried from stored PTZ info, then from pitching info,
                // then from fixed defaults, and the first success stops the chain for that view.
                for (int cropNumber = 1; cropNumber <= 4; cropNumber++)
                {
                    cropPosSet = SetFishEyeCropForRegistry(activeX, cropNumber, getCropPos);	// レジストリ上の設定値に従って座標設定
                    if (!cropPosSet)
                    {
                        cropPosSet = SetFishEyeCropForPitching(activeX, cropNumber);			// ピッチング値に従って座標設定
                    }
                    if (!cropPosSet)
                    {
                        cropPosSet = SetFishEyeCropForDefault(activeX, cropNumber);			// デフォルト座標設定
                    }
                }

                //歪補正前映像サイズチェック
                if (!cropPosSet || ((activeX.FishEyeImageDecodeWidth > 0 && activeX.FishEyeImageDecodeWidth <= 640) || (activeX.VMREnable == 2)))
                {
                    //歪補正無しに強制
                    ((AxWEBMEDIALib.AxWebMedia)activeX).FishEyeDecodeMode = 0;
                    // cropPosSet is overwritten on each pass, so the check above sees only view 4.
                    // Decoding falls back to mode 0 and rate type 0 when that view failed, when
                    // VMREnable is 2, or when the width is 1 to 640; for example, 640 qualifies,
                    // while 641 and 0 do not.
                    activeX.SetFishEyeDecodeMaxRateForType(0);
                    APLog.Print("Nx400", APLog.LogLevel.Information, "Nx400Component.SetFishEyeCrop() 魚眼 result=" + cropPosSet + ", FishEyeImageDecodeWidth=" + activeX.FishEyeImageDecodeWidth);
                    return;
                }

                // The panorama values default to 0 when the control returns no panorama info.
                int tmpPanoramaAngle = 0; //イニシャル
                int tmpUpSideDown = 0; //イニシャル
                double tmpcropStartAngle = 0;
                double tmpcropUpDownAngle = 0;
                int ImagecropInstallationStyle = activeX.FishEyeInstallationStyle;
                double ImageCropStartAngle = 0;//イニシャル

                PanoramaInfo fishEyePanoramaInfo = activeX.GetFishEyePanoramaInfo();
                if (fishEyePanoramaInfo != null)
                {
                    tmpPanoramaAngle = fishEyePanoramaInfo.PanoramaAngle;
                    tmpUpSideDown = fishEyePanoramaInfo.WPanoramaUpsideDown;
                    tmpcropStartAngle = fishEyePanoramaInfo.WPanoramaAngle;
                }

                // The maximum decode rate is set for the current crop type before the per-type
                // settings below.
                activeX.SetFishEyeDecodeMaxRateForType(activeX.FishCropType);
                switch (activeX.FishCropType)
                {
                    case (int)FishCropType.Fisheye:
                        ((AxWEBMEDIALib.AxWebMedia)activeX).FishEyeDecodeMode = 0;// 魚眼映像	
                        APLog.Print("Nx400", APLog.LogLevel.Information, "Nx400Component.SetFishEyeCrop() 魚眼");
                        break;
                    // Both PTZ modes enable VMD and copy the installation style read from the
                    // control before the switch; they differ only in decode mode, 1 or 7.
                    case (int)FishCropType.Ptz1:
                        activeX.VmdEnable = 1;
                        ((AxWEBMEDIALib.AxWebMedia)activeX).FishEyeInstallationStyle2 = ImagecropInstallationStyle;
                        ((AxWEBMEDIALib.AxWebMedia)activeX).FishEyeDecodeMode = 1;// 1画PTZ
                        APLog.Print("Nx400", APLog.LogLevel.Information, "Nx400Component.SetFishEyeCrop() 1画PTZ(歪補正)");
                        break;
                    case (int)FishCropType.Ptz4:
                        activeX.VmdEnable = 1;
                        ((AxWEBMEDIALib.AxWebMedia)activeX).FishEyeInstallationStyle2 = ImagecropInstallationStyle;
                        ((AxWEBMEDIALib.AxWebMedia)activeX).FishEyeDecodeMode = 7;// 4PTZ
                        APLog.Print("Nx400", APLog.LogLevel.Information, "Nx400Component.SetFishEyeCrop() 4画PTZ(歪補正)");
                        break;
                    case (int)FishCropType.Panorama:
                        activeX.VmdEnable = 1;
                        ((AxWEBMEDIALib.AxWebMedia)activeX).FishEyeInstallationStyle2 = 90;
                        // Degrees are converted to radians and then clamped to about ±π. For
                        // example, PanoramaAngle 200 gives 3.49066 rad, which is clamped to
                        // 3.14159, while 90 gives 1.5708 and passes unchanged.
                        ImageCropStartAngle = tmpPanoramaAngle * DEGREE_TO_RAD;
                        ImageCropStartAngle = FishEyeLimitAngle(ImageCropStartAngle, FISHEYE_PANORAMA_START_ANGLE_MIN, FISHEYE_PANORAMA_START_ANGLE_MAX);
                        ((AxWEBMEDIALib.AxWebMedia)activeX).FishEyePanoramaStartAngle = ImageCropStartAngle;

                        // The vertical crop position comes from the FishEyeCameraManager setting
                        // in degrees, converted and then clamped to the panorama up/down limits.
                        tmpcropUpDownAngle = (FishEyeCameraManager.Instance.GetAsInt("FishEyeCorrection_VerticalPosition_Panorama") * DEGREE_TO_RAD);
                        tmpcropUpDownAngle = FishEyeLimitAngle(tmpcropUpDownAngle, FISHEYE_PANORAMA_UPDOWN_MIN, FISHEYE_PANORAMA_UPDOWN_MAX);
                        ((AxWEBMEDIALib.AxWebMedia)activeX).FishEyePanoramaCropPosUpDown = tmpcropUpDownAngle;

                        ((AxWEBMEDIALib.AxWebMedia)activeX).FishEyeDecodeMode = 9;
                        APLog.Print("FishEyeCamera", APLog.LogLevel.Information, "Nx400Component.SetFishEyeCrop() パノラマ(歪補正)");
                        break;
                    case (int)FishCropType.WPanorama:
                        activeX.VmdEnable = 1;
                        activeX.FishEyeDoublePanoramaUpsideDown = tmpUpSideDown;
                        int ImageInstallationStyle = ((AxWEBMEDIALib.AxWebMedia)activeX).FishEyeInstallationStyle;
                        // Only 0 and 180 are kept as installation styles; any other, such as 90,
                        // is treated as 0.
                        if ((ImageInstallationStyle != 0) && (ImageInstallationStyle != 180))
                        {
                            ImageInstallationStyle = 0;
                        }

                        if (tmpUpSideDown == 0)
                        {
                            ((AxWEBMEDIALib.AxWebMedia)activeX).FishEyeInstallationStyle2 = ImageInstallationStyle;
                        }
                        else
                        {
                            // With the upside-down flag set the style is flipped, so 0 becomes 180
                            // and 180 becomes 0; with the flag at 0 it is used unchanged.
                            if (ImageInstallationStyle == 0)
                            {
                                ((AxWEBMEDIALib.AxWebMedia)activeX).FishEyeInstallationStyle2 = 180;
                            }
                            else
                            {
                                ((AxWEBMEDIALib.AxWebMedia)activeX).FishEyeInstallationStyle2 = 0;
                            }
                        }

                        //ダブルパノラマ上下切り出し位置
                        tmpcropUpDownAngle = (FishEyeCameraManager.Instance.GetAsInt("FishEyeCorrection_VerticalPosition_WPanorama") * DEGREE_TO_RAD);
                        // The double-panorama vertical position uses its own setting key and its
                        // own limits.
                        tmpcropUpDownAngle = FishEyeLimitAngle(tmpcropUpDownAngle, FISHEYE_WPANORAMA_UPDOWN_MIN, FISHEYE_WPANORAMA_UPDOWN_MAX);
                        ((AxWEBMEDIALib.AxWebMedia)activeX).FishEyeDoublePanoramaCropPosUpDown = tmpcropUpDownAngle;

                        // WPanoramaAngle is clamped between 0 and 2π as it arrives, with no degree
                        // conversion, unlike the panorama start angle.
                        tmpcropStartAngle = FishEyeLimitAngle(tmpcropStartAngle, FISHEYE_WPANORAMA_START_ANGLE_MIN, FISHEYE_WPANORAMA_START_ANGLE_MAX);
                        ((AxWEBMEDIALib.AxWebMedia)activeX).FishEyeDoublePanoramaStartAngle = tmpcropStartAngle;

                        ((AxWEBMEDIALib.AxWebMedia)activeX).FishEyeDecodeMode = 10;
                        APLog.Print("FishEyeCamera", APLog.LogLevel.Information, "Nx400Component.SetFishEyeCrop() ダブルパノラマ(歪補正)");
                        break;
                }
            }
        }

        /// <summary>
        /// レジストリ上の設定値に従って座標設定
        /// </summary>
        /// <param name="activeX">ActiveXインスタンス</param>
        /// <param name="cropNumber">視点</param>
        /// <param name="getCropPos">座標を上書きするか否か</param>
        /// <returns>座標設定に成功した場合true</returns>
        private bool SetFishEyeCropForRegistry(IVideoActiveX activeX, int cropNumber, bool getCropPos)
        {
            // Null info, or pan, tilt and zoom all exactly 0, counts as nothing stored and returns
            // false, so the caller tries pitching next.
            PtzInfo regInfo = activeX.GetFishEyePtzInfo(cropNumber);
            if (regInfo == null || ((regInfo.Pan == 0.0) && (regInfo.Tilt == 0.0) && (regInfo.Zoom == 0.0)))
            {
                return false;
            }

            int width = activeX.ViewWidth;		// 描画領域　幅
            int height = activeX.ViewHeight;		//　描画領域　高さ
            // A zero or negative view size is rejected before any scaling.
            if ((width <= 0) || (height <= 0))
            {
                APLog.Print("Nx400", APLog.LogLevel.Information, "Nx400Component.SetFishEyeCropForRegistry() ★★★描画サイズエラー view=(" + width + ", " + height + ")");
                return false;
            }

            // Pan and tilt are scaled by the view size and truncated. For example, pan 0.25 and
            // tilt 0.5 in a 640×480 view give (160, 240).
            int xpos = (int)(regInfo.Pan * activeX.ViewWidth);		//X座標←パン値
            int ypos = (int)(regInfo.Tilt * activeX.ViewHeight);	//Y座標←チルト値
            double zpos = regInfo.Zoom;		//ズーム率

            // With getCropPos set, the control's current x and y (axis 0 and axis 1) replace the
            // scaled values, while zoom still comes from the stored info.
            if (getCropPos)								// ActiveXの値で座標を上書き
            {
                xpos = activeX.GetFishEyeCropPos(cropNumber, 0, 0);
                ypos = activeX.GetFishEyeCropPos(cropNumber, 1, 0);
                APLog.Print("Nx400", APLog.LogLevel.Information, "Nx400Component.SetFishEyeCropForRegistry() GetFishEyeCropPos xy=(" + xpos + ", " + ypos + ")");
            }

            APLog.Print("Nx400", APLog.LogLevel.Information, "Nx400Component.SetFishEyeCropForRegistry() cropNo=" + cropNumber +
                                                                                ", xyz=(" + xpos + ", " + ypos + ", " + zpos + ")" +
                                                                                ", view=(" + width + ", " + height + ")" + ", mode=魚眼上指定");

            // Both setters must return 0. Because of &&, zoom is not attempted when setting the
            // position fails.
            if (activeX.SetFishEyeCropPos(cropNumber, xpos, ypos, 0) == 0
            && activeX.SetFishEyeZoomRatio(cropNumber, zpos) == 0)
            {
                return true;
            }
            APLog.Print("Nx400", APLog.LogLevel.Information, "Nx400Component.SetFishEyeCropForRegistry() ★★★座標設定エラー");
            return false;
        }

        /// <summary>
        /// ピッチング値に従って座標設定
        /// </summary>
        /// <param name="activeX">ActiveXインスタンス</param>
        /// <param name="cropNumber">視点</param>
        private bool SetFishEyeCropForPitching(IVideoActiveX activeX, int cropNumber)
        {
            PresetInfo preInfo = activeX.GetFishEyePresetInfo(cropNumber);
            // Zoom is not part of the empty test: roll, pitch and yaw all at 0 is what counts as
            // no pitching info.
            if (preInfo == null || ((preInfo.Roll == 0.0) && (preInfo.Pitch == 0.0) && (preInfo.Yaw == 0.0)))
            {
                return false;
            }

            APLog.Print("Nx400", APLog.LogLevel.Information, "Nx400Component.SetFishEyeCropForPitching() cropNo=" + cropNumber + ", rpyz=(" + preInfo.Roll + ", " + preInfo.Pitch + ", " + preInfo.Yaw + ", " + preInfo.Zoom + ")");

            // Same success rule as the stored-info path: both calls must return 0.
            if (activeX.SetFishEyeCropPitching(cropNumber, preInfo.Roll, preInfo.Pitch, preInfo.Yaw) == 0
            && activeX.SetFishEyeZoomRatio(cropNumber, preInfo.Zoom) == 0)
            {
                return true;
            }
            APLog.Print("Nx400", APLog.LogLevel.Information, "Nx400Component.SetFishEyeCropForPitching() ★★★座標設定エラー");
            return false;
        }

        /// <summary>
        /// デフォルト座標設定
        /// </summary>
        /// <param name="activeX">ActiveXインスタンス</param>
        /// <param name="cropNumber">視点</param>
        private bool SetFishEyeCropForDefault(IVideoActiveX activeX, int cropNumber)
        {
            int xpos = 0;
            int ypos = 0;
            double zpos = 0.0;

            int width = activeX.ViewWidth;		// 描画領域　幅
            int height = activeX.ViewHeight;		//　描画領域　高さ
            if (width <= 0 || height <= 0)
            {
                APLog.Print("Nx400", APLog.LogLevel.Information, "Nx400Component.SetFishEyeCropForDefault() ★★★描画サイズエラー view=(" + width + ", " + height + ")");
                return false;
            }
            // Fixed layout at zoom 1.0: view 1 upper middle, view 3 lower middle, and views 2 and
            // 4 right and left of centre.
            switch (cropNumber)
            {
                case 1:
                    xpos = (int)(0.500 * width);
                    ypos = (int)(0.250 * height);
                    zpos = 1.0;
                    break;

                case 2:
                    // Square views use 0.7 of the width and others 0.6875. For example, 640×480
                    // gives (440, 240) and 480×480 gives (336, 240).
                    xpos = (width == height) ? (int)(0.7000 * width) : (int)(0.6875 * width);
                    ypos = (int)(0.5000 * height);
                    zpos = 1.0;
                    break;

                case 3:
                    xpos = (int)(0.5000 * width);
                    ypos = (int)(0.7500 * height);
                    zpos = 1.0;
                    break;

                case 4:
                    // Mirror of view 2: 0.3 of the width when square, otherwise 0.3125. For
                    // example, 640×480 gives (200, 240).
                    xpos = (width == height) ? (int)(0.3000 * width) : (int)(0.3125 * width);
                    ypos = (int)(0.5000 * height);
                    zpos = 1.0;
                    break;

                // Any other view number leaves x, y and zoom at 0 and still passes those zeros to
                // the setters.
                default:
                    break;
            }

            APLog.Print("Nx400", APLog.LogLevel.Information, "Nx400Component.SetFishEyeCropForDefault() cropNo=" + cropNumber +
                                                                                ", xyz=(" + xpos + ", " + ypos + ", " + zpos + ")" +
                                                                                ", view=(" + width + ", " + height + ")" + ", mode=魚眼上指定");
            if (activeX.SetFishEyeCropPos(cropNumber, xpos, ypos, 0) == 0
          && activeX.SetFishEyeZoomRatio(cropNumber, zpos) == 0)
            {
                return true;
            }
            APLog.Print("Nx400", APLog.LogLevel.Information, "Nx400Component.SetFishEyeCropForDefault() ★★★座標設定エラー");
            return false;
        }

        /// <summary>
        /// 値が範囲外であれば最大／最小値を戻す。
        /// </summary>
        /// <param name="value">入力値</param>
        /// <param name="min">最小値</param>
        /// <param name="max">最大値</param>
        private double FishEyeLimitAngle(double value, double min, double max)
        {
            // Both bounds are truncated to five decimals toward zero, which moves each slightly
            // inward: π becomes 3.14159 and −π becomes −3.14159.
            double tempMin = Math.Truncate(min * 100000) / 100000;
            double tempMax = Math.Truncate(max * 100000) / 100000;
            // Values inside the bounds come back unchanged and untruncated. For example, 3.1416
            // becomes 3.14159, while 1.234567 stays 1.234567.
            if (value < tempMin)
            {
                value = tempMin;
            }
            if (value > tempMax)
            {
                value = tempMax;
            }
            return value;
        }
        #endregion


        #region スマート高速再生設定(対面ソフトウェア設定)

        /// <summary>
        /// 与えられた条件下での当機器に格納されたスマート高速再生スキップ値を返却する。
        /// </summary>
        /// <param name="fastPlay">高速再生ステップ数</param>
        /// <param name="smoothFastPlay">スムーズ高速再生状態</param>
        /// <returns>FastPlay及びsmoothFastPlayの状態における、スキップ値</returns>
        public int GetSmoothFastPlaySkip(int fastPlay, int smoothFastPlay)
        {
            int ret = 0;

            // All three conditions must hold. Below 8, with smooth play off, or with
            // IsSmoothFastPlaySkip not 1, the skip is 0 and nothing is logged.
            if ((smoothFastPlay == 1) && (fastPlay >= 8) && (ConstantManager.Instance.GetAsInt("IsSmoothFastPlaySkip") == 1))
            {
                // スムーズ高速再生が有効かつIsSmoothFastPlaySkipが有効な場合に
                // 8以上の高速再生が行われたときのみ間引きを行う。
                switch (fastPlay)
                {
                    // Only the speeds 8, 16, 32 and 48 map to the step4 to step7 settings.
                    case 8:
                        ret = ConstantManager.Instance.GetAsInt("SmoothFastPlaySkip_step4");
                        break;

                    case 16:
                        ret = ConstantManager.Instance.GetAsInt("SmoothFastPlaySkip_step5");
                        break;

                    case 32:
                        ret = ConstantManager.Instance.GetAsInt("SmoothFastPlaySkip_step6");
                        break;

                    case 48:
                        ret = ConstantManager.Instance.GetAsInt("SmoothFastPlaySkip_step7");
                        break;

                    // Any other speed of 8 or more, such as 24 or 64, is logged and gives 0.
                    default:
                        APLog.Print("Nx400", APLog.LogLevel.Information, "GetSmoothFastPlaySkip FastPlay値異常:" + fastPlay);
                        ret = 0;
                        break;
                }
            }

            return ret;
        }

        #endregion

        #endregion

        #region IDisposable メンバ

        /// <summary>IDisposableの実装</summary>
        public void Dispose()
        {
            // Dispose(true) releases the managed state, and SuppressFinalize stops the runtime
            // from calling a finalizer afterwards.
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary> リソース解放メソッド </summary>
        protected virtual void Dispose(bool disposing)
        {
            // Only the managed path does any work; a call with false leaves everything as it is.
            if (disposing == true)
            {
                // マネージリソースの解放
                if (_status != null)
                {
                    _status.Dispose();
                    // Setting the field to null makes a second Dispose skip this block, but Status
                    // then returns null and IsAlive throws.
                    _status = null;
                }
                if (_micInfo != null)
                {
                    _micInfo.Clear();
                    // Only the map itself is cleared; it is then set to null, so MicInfo returns
                    // null afterwards.
                    _micInfo = null;
                }
            }
        }

        #endregion
    }
}
