/*
 * Shared status enums for equipment logon, network and system errors, health checks, fail-over and
 * fish-eye cropping. Several enums give more than one name to the same number, so the names are
 * interchangeable when compared or cast from int. Other code compares the values directly; for
 * example, ControlCgiSender skips sending whenever the health check equals NG.
 */
namespace Lorvolin.Bus.Asx.Logic.Equipments.Common
{
    /// <summary>
    /// 機器ログオンの結果 (各ファイルの綴りをすべて持つ。同じ意味の綴りは同じ値)
    /// </summary>
    public enum LogOnResult
    {
        /// <summary>ログオンした (UID を取得した)</summary>
        Success = 1,
        /// <summary>
        /// These names are the same constant as Success, so a switch cannot have case labels for
        /// two of them.
        /// </summary>
        LogOn = 1,
        LogOnSuccess = 1,
        SUCCESS = 1,
        /// <summary>UID を取得済み (取得し直さない)</summary>
        AlreadyLogOn = 2,
        SUCCESS_NOT_NEED = 2,
        LogOnNoConnectCheck = 2,
        /// <summary>UID を使わない</summary>
        NoNeedUId = 3,
        /// <summary>
        /// From 4 up, each value is one more than the last, with no gaps up to 26.
        /// </summary>
        LogOnError = 4,
        OverUid = 5,
        LoginUidFail = 6,
        HostnameConvertError = 7,
        NetworkServerOrCameraNotFound = 8,
        SettingsNotMade = 9,
        ResponseOverTime = 10,
        SelfLoginUidExcessError = 11,
        SystemCatalogSettingActionLog = 12,
        WakeUpAlarm = 13,
        PlayAloneMode = 14,
        NoHardDisk = 15,
        SimpleIPSetting = 16,
        SystemCatalogSettingChangeLog = 17,
        Blackout = 18,
        UidLoginSettingActionLog = 19,
        GetCorresponding = 20,
        ActiveXVideoLossError = 21,
        FishEyeCropError = 22,
        HealthCheckFailed = 23,
        ResolutionChange = 24,
        ActiveXOtherError = 25,
        NoCodecUseNetworkMic = 26,
    }

    /// <summary>
    /// ログオン条件
    /// </summary>
    public enum LogOnCondition
    {
        /// <summary>疎通確認 NG でもログオンする</summary>
        Default = 0,
        /// <summary>通常のログオン</summary>
        LogOn = 1,
        /// <summary>
        /// NORMAL aliases LogOn; Default is 0, so an uninitialised LogOnCondition is Default.
        /// </summary>
        NORMAL = 1,
    }

    /// <summary>
    /// ネットワークエラー状態 (各ファイルの綴りをすべて持つ。「エラーなし」の綴りは同じ値)
    /// </summary>
    public enum NetworkErrorStatus
    {
        /// <summary>指定なし</summary>
        NONE = -1,
        /// <summary>エラーなし</summary>
        No_Error = 0,
        /// <summary>
        /// NONE at -1 stays distinct from this zero group, so "not specified" can be told apart
        /// from "no error".
        /// </summary>
        NoError = 0,
        Normal = 0,
        NORMAL = 0,
        No_Authentication = 1,
        No_CatalogInfo = 2,
        No_CameraStreamInfo = 3,
        No_PlayerInfo = 4,
        No_Cameraimage = 5,
        AudioFormatChange = 6,
        FishEyeCrop = 7,
        ResolutionChange = 8,
        DecodeError = 9,
        DigitalPTZError = 10,
        DecodePerformanceError = 11,
        No_CodecUseNetworkMic = 12,
        PCMORLearningProcessEND = 13,
        PCMORLearningProcessStart0 = 14,
        ErrorForStob = 15,
        LogonError = 16,
        MonitorDisconnect = 17,
        ExtAppTerminate = 18,
        SwitchChange = 19,
        STREAM_START_TIMEOUT = 20,
        STREAM_START_CONNECTION_ONLY = 21,
        STREAM_START_CONNECTION_SOCKET = 22,
        STREAM_START_CONNECTION_OTHER = 23,
        CNX_SLEEP_PROGRESS = 24,
        CNX_SLEEP_END = 25,
    }

    /// <summary>
    /// 疎通確認の状態 (各ファイルの綴りをすべて持つ。同じ意味の綴りは同じ値)
    /// </summary>
    public enum HealthCheckStatus
    {
        /// <summary>
        /// NotPerformed is 0, not NG, so ControlCgiSender still sends when no health check ran;
        /// only the value 2, under any of its names, stops sending.
        /// </summary>
        NotPerformed = 0,
        /// <summary>疎通 OK</summary>
        Ok = 1,
        HealthCheck_OK = 1,
        SessionAuthorized = 1,
        /// <summary>疎通 NG (応答なしを含む)</summary>
        NG = 2,
        HealthCheck_NG = 2,
        DefectiveMachine = 2,
        /// <summary>
        /// HealthCheck_NG, DefectiveMachine and Other all equal NG, so each counts as a failed
        /// check wherever NG is compared.
        /// </summary>
        Other = 2,
        /// <summary>確認不要で OK</summary>
        RepairNepOk = 4,
    }

    /// <summary>
    /// フェイルオーバー状態 (ASDB の FailoverMode の値)
    /// </summary>
    public enum FailOverStatus
    {
        /// <summary>
        /// This enum and SystemErrorStatus number fail-over states differently: StandbyMaster is 3
        /// here but FailOverStandbyMaster is 2, and ActiveSlave 4 matches FailOverActiveSlave 3, so
        /// a direct cast between them changes the meaning.
        /// </summary>
        UnDetermined = 0,
        UnsetFailover = 1,
        ActiveMaster = 2,
        StandbyMaster = 3,
        ActiveSlave = 4,
        Working = 5,
        HealthChecked = 6,
    }

    /// <summary>
    /// フェイルオーバーモード
    /// </summary>
    public enum FailOverMode
    {
        OFF = 0,
        ON = 1,
    }

    /// <summary>
    /// システムエラー状態
    /// </summary>
    public enum SystemErrorStatus
    {
        NonError = 0,
        FailOverUnsetFailover = 1,
        FailOverStandbyMaster = 2,
        FailOverActiveSlave = 3,
    }

    /// <summary>
    /// 共有メモリ名
    /// </summary>
    public enum SharedMemoryName
    {
        /// <summary>
        /// Session areas 1 to 4 have their session number as their value; 0 is the common area.
        /// </summary>
        COMMON_MEMORY_AREA = 0,
        COMMON_MEMORY_AREA_SESSION_1 = 1,
        COMMON_MEMORY_AREA_SESSION_2 = 2,
        COMMON_MEMORY_AREA_SESSION_3 = 3,
        COMMON_MEMORY_AREA_SESSION_4 = 4,
    }

    /// <summary>
    /// 魚眼切り出し種別 (プレーヤーの値)
    /// </summary>
    public enum FishCropType
    {
        /// <summary>
        /// The values are not contiguous (Ptz4 is 7, Panorama 9), so only the named numbers have a
        /// name.
        /// </summary>
        Fisheye = 0,
        Ptz1 = 1,
        Ptz4 = 7,
        Panorama = 9,
        WPanorama = 10,
    }

    /// <summary>
    /// 見守り設定
    /// </summary>
    public enum MikamiType
    {
        /// <summary>
        /// The only named value is 0, the default of the type.
        /// </summary>
        NOT_USE = 0,
    }
}
