using System.Collections.Generic;
using Lorvolin.Bus.Asx.FW.APLogLib;
using Lorvolin.Bus.Asx.FW.Equipments;
using Lorvolin.Bus.Asx.Logic.RegistryRemoteObject;

namespace Lorvolin.Bus.Asx.Logic.Equipments.NetworkMic
{
    /// <summary>
    /// 音声抽出の設定 (表示コントロールごと: 機器ID_CH_カメラID)
    /// </summary>
    public class ExtractionAudioManager
    {
        private const string SECTION = "NetworkMic_Setting";
        private static readonly ExtractionAudioManager _instance = new ExtractionAudioManager();
        private readonly Dictionary<string, int> _noiseReduction = new Dictionary<string, int>();
        private readonly object _sync = new object();

        /// <summary>インスタンス</summary>
        public static ExtractionAudioManager Instance
        {
            get { return _instance; }
        }

        /// <summary>
        /// コントロールの音声抽出情報を消す
        /// </summary>
        public void ClearExtractionAudio(IVideoActiveX activeX)
        {
            APLog.Print("NetworkMic", APLog.LogLevel.Debug, "ExtractionAudioManager.ClearExtractionAudio() " + Key(activeX, activeX.CameraId));
            lock (_sync)
            {
                _noiseReduction.Remove(Key(activeX, activeX.CameraId));
            }
        }

        /// <summary>
        /// カメラのノイズ除去設定 (レジストリ NoiseReduction_カメラID) を音声抽出情報に入れる
        /// </summary>
        public void SetPrevNoiseReduction(IVideoActiveX activeX, int cameraId)
        {
            int value = RegistryRemoteObjectManager.Instance.ASDB.GetIntRegistry(SECTION, "NoiseReduction_" + cameraId);
            APLog.Print("NetworkMic", APLog.LogLevel.Debug, "ExtractionAudioManager.SetPrevNoiseReduction() " + Key(activeX, cameraId) + "=" + value);
            lock (_sync)
            {
                _noiseReduction[Key(activeX, cameraId)] = value;
            }
        }

        /// <summary>
        /// 音声抽出のノイズ除去設定 (なければ -1)
        /// </summary>
        public int GetPrevNoiseReduction(IVideoActiveX activeX, int cameraId)
        {
            lock (_sync)
            {
                int value;
                return _noiseReduction.TryGetValue(Key(activeX, cameraId), out value) ? value : -1;
            }
        }

        private static string Key(IVideoActiveX activeX, int cameraId)
        {
            return activeX.EquipmentId + "_" + activeX.ChannelNo + "_" + cameraId;
        }
    }
}
