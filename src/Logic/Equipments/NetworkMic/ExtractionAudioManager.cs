/*
 * Keeps, for each display control, a small table of named integer settings for audio extraction,
 * shared across the process through one static instance. Every public method turns the control
 * into a string key of equipment ID, channel number and camera ID. Two controls showing the same
 * camera on the same channel of the same equipment therefore share one entry.
 * SetPrevNoiseReduction creates the entry on first use and ClearExtractionAudio drops it, and both
 * take the lock on the outer dictionary.
 */
using System.Collections.Generic;
using System.Globalization;
using Lorvolin.Bus.Asx.FW.APLogLib;
using Lorvolin.Bus.Asx.FW.Equipments;
using Lorvolin.Bus.Asx.Logic.RegistryRemoteObject;

namespace Lorvolin.Bus.Asx.Logic.Equipments.NetworkMic
{
    /// <summary>
    /// 音声抽出 (トーク取得・配信) 関連情報。表示コントロールごと (機器ID_チャンネル_カメラID) に持つ。
    /// </summary>
    public class ExtractionAudioManager
    {
        #region private field

        private const string SECTION = "NetworkMic_Setting";
        private static readonly ExtractionAudioManager _instance = new ExtractionAudioManager();
        /// <summary>
        /// The outer key comes from Key(); the inner key is a setting name, and the only one
        /// written here is "PrevNoiseReduction".
        /// </summary>
        private readonly Dictionary<string, Dictionary<string, int>> _extractionAudio = new Dictionary<string, Dictionary<string, int>>();

        #endregion

        #region public property

        public static ExtractionAudioManager Instance
        {
            get { return _instance; }
        }

        #endregion

        #region public method

        /// <summary>
        /// 表示コントロールの音声抽出関連情報を消す
        /// </summary>
        public void ClearExtractionAudio(IVideoActiveX activeX)
        {
            APLog.Print("NetworkMic", APLog.LogLevel.Debug, "ExtractionAudioManager.ClearExtractionAudio() " + Key(activeX));
            lock (_extractionAudio)
            {
                // Removing a key that was never added does nothing, so clearing twice or before
                // any Set call has no effect.
                _extractionAudio.Remove(Key(activeX));
            }
        }

        /// <summary>
        /// カメラのノイズリダクション設定 (レジストリ NetworkMic_Setting/NoiseReduction_カメラID) を
        /// 表示コントロールの直前の設定として持つ
        /// </summary>
        public void SetPrevNoiseReduction(IVideoActiveX activeX, int cameraId)
        {
            APLog.Print("NetworkMic", APLog.LogLevel.Debug, "ExtractionAudioManager.SetPrevNoiseReduction() " + Key(activeX));
            // The registry read runs before the lock is taken, so the lock is not held during it;
            // the value name uses the invariant culture, e.g. camera 12 gives NoiseReduction_12.
            int noiseReduction = RegistryRemoteObjectManager.Instance.ASDB.GetIntRegistry(SECTION, "NoiseReduction_" + cameraId.ToString(CultureInfo.InvariantCulture));
            lock (_extractionAudio)
            {
                Dictionary<string, int> values;
                if (!_extractionAudio.TryGetValue(Key(activeX), out values))
                {
                    values = new Dictionary<string, int>();
                    _extractionAudio.Add(Key(activeX), values);
                }
                // Overwrites any earlier value stored for this control.
                values["PrevNoiseReduction"] = noiseReduction;
            }
        }

        #endregion

        #region private method

        private static string Key(IVideoActiveX activeX)
        {
            // E.g. equipment 3, channel 1, camera 12 gives "3_1_12"; a null activeX throws here,
            // and the log line calls this first.
            return activeX.EquipmentId + "_" + activeX.ChannelNo + "_" + activeX.CameraId;
        }

        #endregion
    }
}
