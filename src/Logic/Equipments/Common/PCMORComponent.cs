/*
 * Provides singleton readers for PC-MOR and fisheye settings. PCMORComponent reads integers from
 * the PCMOR_Setting registry section through RegistryRemoteObjectManager, and builds per-camera
 * keys by appending the camera id. The continuation time comes from ConstantManager instead.
 * FishEyeCameraManager forwards keys to ConstantManager. Nothing is cached, so every property read
 * queries its source again.
 */
using Lorvolin.Bus.Asx.FW.Common;
using Lorvolin.Bus.Asx.Logic.RegistryRemoteObject;

namespace Lorvolin.Bus.Asx.Logic.Equipments.Common
{
    /// <summary>
    /// PC-MOR (PC 側動体認識) の設定 (レジストリ PCMOR_Setting から読む)
    /// </summary>
    public class PCMORComponent
    {
        /// <summary>初期学習モード</summary>
        public enum MORInitialLearningMode
        {
            Continuance = 1,
        }

        private const string SECTION = "PCMOR_Setting";
        /// <summary>
        /// The instance is created once per process when the type is first used.
        /// </summary>
        private static readonly PCMORComponent _instance = new PCMORComponent();

        /// <summary>インスタンス</summary>
        public static PCMORComponent Instance
        {
            get { return _instance; }
        }

        /// <summary>学習時間を設定ソフトから取るか (1:取る)</summary>
        public int PCMORLearningTimefromSettingSoftware
        {
            get { return Registry("LearningTimefromSettingSoftware"); }
        }

        /// <summary>学習後の時間</summary>
        public int PcMorAfterLearningTime
        {
            get { return Registry("AfterLearningTime"); }
        }

        /// <summary>学習前の時間</summary>
        public int PcMorBeforeLearningTime
        {
            get { return Registry("BeforeLearningTime"); }
        }

        /// <summary>PC-MOR のフレームレート (1:30fps)</summary>
        public int PcMorFrameRate
        {
            get { return Registry("FrameRate"); }
        }

        /// <summary>学習を続けてよい間隔 (分)</summary>
        public int PC_MOR_CONTINUATION_LEARN_TIME
        {
            // Unlike the other values, this one is read from constants, not the registry.
            get { return ConstantManager.Instance.GetAsInt("PcMorContinuationLearnTime"); }
        }

        /// <summary>カメラの PC-MOR が有効か</summary>
        public bool GetPCMOREnable(int cameraId)
        {
            // For camera 3 the key is "Enable_3". Only a stored value of exactly 1 counts as
            // enabled; 0, 2 or any other value gives false.
            return Registry("Enable_" + cameraId) == 1;
        }

        /// <summary>カメラの通常学習ステップ</summary>
        public int GetPCMORNormalLearn(int cameraId)
        {
            return Registry("NormalLearn_" + cameraId);
        }

        /// <summary>カメラの初期学習ステップ</summary>
        public int GetPCMORInitialLearn(int cameraId)
        {
            return Registry("InitialLearn_" + cameraId);
        }

        /// <summary>
        /// Every PCMORComponent registry read goes through this helper, so all keys are looked up
        /// in the same section.
        /// </summary>
        private static int Registry(string key)
        {
            return RegistryRemoteObjectManager.Instance.ASDB.GetIntRegistry(SECTION, key);
        }
    }

    /// <summary>
    /// 魚眼カメラの補正設定 (定数から読む)
    /// </summary>
    public class FishEyeCameraManager
    {
        private static readonly FishEyeCameraManager _instance = new FishEyeCameraManager();

        /// <summary>インスタンス</summary>
        public static FishEyeCameraManager Instance
        {
            get { return _instance; }
        }

        /// <summary>補正設定を取得する</summary>
        public int GetAsInt(string key)
        {
            // Any key is passed through unchanged, so callers name the constant directly.
            return ConstantManager.Instance.GetAsInt(key);
        }
    }
}
