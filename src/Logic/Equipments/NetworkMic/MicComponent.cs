using AxWEBMEDIALib;
using Lorvolin.Bus.Asx.FW.APLogLib;
using Lorvolin.Bus.Asx.FW.DateLib;
using Lorvolin.Bus.Asx.Logic.ASDBRemoteObject;
using Lorvolin.Bus.Asx.Logic.Equipments.Common;
using Lorvolin.Bus.Asx.Logic.RegistryRemoteObject;

namespace Lorvolin.Bus.Asx.Logic.Equipments.NetworkMic
{
    /// <summary>
    /// カメラに連動するネットワークマイク (レジストリ NetworkMic_Setting から読む)
    /// </summary>
    public class MicComponent
    {
        private const string SECTION = "NetworkMic_Setting";
        private readonly int _cameraId;
        private readonly bool _recorderDelivery;

        /// <param name="cameraId">カメラ ID</param>
        /// <param name="recorderDelivery">レコーダー経由の配信か</param>
        public MicComponent(int cameraId, bool recorderDelivery)
        {
            _cameraId = cameraId;
            _recorderDelivery = recorderDelivery;
        }

        /// <summary>
        /// カメラに連動するネットワークマイクがあるか
        /// </summary>
        public bool CheckNetworkMicLinkageCamera()
        {
            return RegistryRemoteObjectManager.Instance.ASDB.GetIntRegistry(SECTION, "Linkage_" + _cameraId) == 1;
        }

        /// <summary>
        /// ネットワークマイクの音声設定 (レジストリ VoiceFormat_/VoiceBitRate_/VoiceInterval_カメラID) をプレーヤーに設定する
        /// </summary>
        public void SetNetworkMicCommon(AxWebMedia webMedia)
        {
            APLog.Print("NetworkMic", APLog.LogLevel.Info, "MicComponent.SetNetworkMicCommon() camera=" + _cameraId);
            webMedia.VoiceFormat = RegistryRemoteObjectManager.Instance.ASDB.GetIntRegistry(SECTION, "VoiceFormat_" + _cameraId);
            webMedia.VoiceBitRate = RegistryRemoteObjectManager.Instance.ASDB.GetIntRegistry(SECTION, "VoiceBitRate_" + _cameraId);
            webMedia.VoiceInterval = RegistryRemoteObjectManager.Instance.ASDB.GetIntRegistry(SECTION, "VoiceInterval_" + _cameraId);
        }

        /// <summary>
        /// ネットワークマイクの機器エラーを記録して通知する
        /// </summary>
        public void FireHardwareErrorEvent(string messageId)
        {
            APLog.Print("NetworkMic", APLog.LogLevel.Info, "MicComponent.FireHardwareErrorEvent() " + messageId);
            AsDateTime time = AsDateTime.FromNow();
            ASDBRemoteObjectManager.Instance.ASDB.AddNetworkErrorLog(time.Gmt, messageId, 0, _cameraId, time.Summertime, time.TimeZone);
            ErrorEventManager.Instance.FireNetworkErrorEvent(
                new NetworkErrorEventArgs(0, _cameraId, messageId, NetworkErrorStatus.No_CodecUseNetworkMic, time, false));
        }
    }
}
