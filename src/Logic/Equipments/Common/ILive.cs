using System.Threading;
using Lorvolin.Bus.Asx.FW.Equipments;

namespace Lorvolin.Bus.Asx.Logic.Equipments.Common
{
    /// <summary>
    /// ライブ表示コマンド
    /// </summary>
    public interface ILive
    {
        /// <summary>
        /// ライブ表示を開始する (共有メモリで UID を共有する)
        /// </summary>
        bool StartLive(IVideoActiveX[] activeX, int screenNumber, SharedMemoryName shareMemName, int areaNo, Mutex memMutex, bool notStartSST);

        /// <summary>
        /// ライブ表示を開始する
        /// </summary>
        bool StartLive(IVideoActiveX[] activeX, int screenNumber);

        /// <summary>
        /// ライブ表示を停止する (共有メモリで UID を共有する)
        /// </summary>
        bool StopLive(IVideoActiveX[] activeX, NetworkErrorStatus networkErrorStatus, SharedMemoryName shareMemName, int procNo, Mutex memMutex, bool statusReset);

        /// <summary>
        /// ライブ表示を停止する
        /// </summary>
        bool StopLive(IVideoActiveX[] activeX, NetworkErrorStatus networkErrorStatus);

        /// <summary>
        /// 暗号化キーを設定する
        /// </summary>
        void setCipherKey(IVideoActiveX[] activeX, int cameraId, string cipherKey);
    }
}
