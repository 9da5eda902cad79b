using Lorvolin.Bus.Asx.Logic.RegistryRemoteObject;

namespace Lorvolin.Bus.Asx.Logic.Equipments.Common
{
    /// <summary>
    /// PC-MOR の設定値 (レジストリ PCMOR_Setting) を読む
    /// </summary>
    public class PcMorInfoManager
    {
        private const string SECTION = "PCMOR_Setting";
        private static readonly PcMorInfoManager _instance = new PcMorInfoManager();

        /// <summary>インスタンス</summary>
        public static PcMorInfoManager Instance
        {
            get { return _instance; }
        }

        /// <summary>
        /// 設定値を整数で読む
        /// </summary>
        /// <param name="key">キー (例: SetNextFrameLineStep)</param>
        public int GetValueToInt(string key)
        {
            return RegistryRemoteObjectManager.Instance.ASDB.GetIntRegistry(SECTION, key);
        }
    }
}
