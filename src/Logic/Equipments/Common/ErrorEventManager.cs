/*
 * Lets equipment parts report network and system errors to a host through one shared instance. A
 * part builds an immutable NetworkErrorEventArgs or SystemErrorEventArgs and passes it to the
 * matching Fire method. That method raises the event at once on the calling thread; with no
 * subscriber the report is dropped.
 */
using System;
using Lorvolin.Bus.Asx.FW.DateLib;

namespace Lorvolin.Bus.Asx.Logic.Equipments.Common
{
    /// <summary>
    /// ネットワークエラーの通知内容
    /// </summary>
    public class NetworkErrorEventArgs : EventArgs
    {
        /// <summary>
        /// All values are fixed here; the private setters keep any handler from changing what later
        /// handlers see.
        /// </summary>
        public NetworkErrorEventArgs(int equipmentId, int cameraId, string messageId, NetworkErrorStatus status, AsDateTime time, bool recovered)
        {
            EquipmentId = equipmentId;
            CameraId = cameraId;
            MessageId = messageId;
            Status = status;
            Time = time;
            Recovered = recovered;
        }

        public int EquipmentId { get; private set; }
        public int CameraId { get; private set; }
        /// <summary>メッセージ ID ("" は記録なし)</summary>
        public string MessageId { get; private set; }
        public NetworkErrorStatus Status { get; private set; }
        public AsDateTime Time { get; private set; }
        /// <summary>復旧の通知か</summary>
        public bool Recovered { get; private set; }
    }

    /// <summary>
    /// システムエラーの通知内容
    /// </summary>
    public class SystemErrorEventArgs : EventArgs
    {
        /// <summary>
        /// FailOverNvrIp is stored as given, with no check, so it can be null.
        /// </summary>
        public SystemErrorEventArgs(int equipmentId, int cameraId, string messageId, SystemErrorStatus status, string failOverNvrIp, AsDateTime time)
        {
            EquipmentId = equipmentId;
            CameraId = cameraId;
            MessageId = messageId;
            Status = status;
            FailOverNvrIp = failOverNvrIp;
            Time = time;
        }

        public int EquipmentId { get; private set; }
        public int CameraId { get; private set; }
        public string MessageId { get; private set; }
        public SystemErrorStatus Status { get; private set; }
        /// <summary>フェイルオーバー先 NVR の IP</summary>
        public string FailOverNvrIp { get; private set; }
        public AsDateTime Time { get; private set; }
    }

    /// <summary>
    /// エラーイベント管理 (部品からのエラーをホストに通知する)
    /// </summary>
    public class ErrorEventManager
    {
        /// <summary>
        /// Created on first use of the class; hosts subscribe on Instance, so an event raised on
        /// any other instance reaches none of them.
        /// </summary>
        private static readonly ErrorEventManager _instance = new ErrorEventManager();

        /// <summary>インスタンス</summary>
        public static ErrorEventManager Instance
        {
            get { return _instance; }
        }

        /// <summary>ネットワークエラー</summary>
        public event EventHandler<NetworkErrorEventArgs> NetworkError;

        /// <summary>システムエラー</summary>
        public event EventHandler<SystemErrorEventArgs> SystemError;

        /// <summary>ネットワークエラーを通知する</summary>
        public void FireNetworkErrorEvent(NetworkErrorEventArgs e)
        {
            // The local copy keeps a concurrent unsubscribe from nulling the delegate between the
            // check and the call; a handler that throws stops later handlers, and the exception
            // reaches the caller.
            EventHandler<NetworkErrorEventArgs> handler = NetworkError;
            if (handler != null)
            {
                handler(this, e);
            }
        }

        /// <summary>システムエラーを通知する</summary>
        public void FireSystemErrorEvent(SystemErrorEventArgs e)
        {
            // Same pattern as FireNetworkErrorEvent; the args object is passed on unchanged.
            EventHandler<SystemErrorEventArgs> handler = SystemError;
            if (handler != null)
            {
                handler(this, e);
            }
        }
    }
}
