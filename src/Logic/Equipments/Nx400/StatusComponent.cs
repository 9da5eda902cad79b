/*
 * Polls a recorder's status over HTTP on a timer and keeps the latest reply for readers on other
 * threads. Start stops any running timer and decides once whether to poll without a UID. It runs
 * the first Poll synchronously on the calling thread and only then arms the periodic timer, so
 * Data holds a reply before the start call returns. Each Poll builds a fresh connection from the
 * equipment's current settings and sends the status CGI with or without the UID. It then swaps the
 * result into _data, carrying Sleep over from the previous reply. StopStatusCgi, also used by
 * Dispose, disposes the timer, after which IsAlive and IsNoUseUID report false.
 */
using System;
using System.Threading;
using Lorvolin.Bus.Asx.FW.APLogLib;
using Lorvolin.Bus.Asx.FW.CgiLib;
using Lorvolin.Bus.Asx.FW.Common;
using Lorvolin.Bus.Asx.Logic.Equipments.Common;

namespace Lorvolin.Bus.Asx.Logic.Equipments.Nx400
{
    /// <summary>
    /// レコーダーのステータス保持部 (ステータス CGI を一定間隔で送る)
    /// </summary>
    public class StatusComponent : IDisposable
    {
        #region private field

        private readonly Nx400Component _equipment;
        /// <summary>
        /// _lock guards creation and disposal of _timer only; Poll runs without it and replaces
        /// _data by a plain reference assignment.
        /// </summary>
        private readonly object _lock = new object();
        private Timer _timer;
        /// <summary>
        /// Fixed at each Start and read by Poll on every tick.
        /// </summary>
        private bool _noUseUID;
        private StatusInfoData _data;

        #endregion

        #region constructor

        public StatusComponent(Nx400Component equipment)
        {
            _equipment = equipment;
        }

        #endregion

        #region public property

        /// <summary>最新のステータス</summary>
        public StatusInfoData Data
        {
            get { return _data; }
            set { _data = value; }
        }

        /// <summary>ステータス取得中で、レコーダーが応答しているか</summary>
        public bool IsAlive
        {
            get
            {
                // Reads _data once into a local, so a Poll replacing it between the null check and
                // the field read cannot mix two replies.
                StatusInfoData data = _data;
                return _timer != null && data != null && data.StatusResultInfo == StatusResultInfo.Ok;
            }
        }

        /// <summary>UID を使わずにステータスを取得しているか</summary>
        public bool IsNoUseUID
        {
            get { return _timer != null && _noUseUID; }
        }

        #endregion

        #region public method

        /// <summary>
        /// ステータス取得を始める (共有メモリ利用時)
        /// </summary>
        /// <param name="result">ログオン結果</param>
        /// <param name="shareMemName">共有メモリ名</param>
        /// <param name="areaNo">エリア番号</param>
        /// <param name="memMutex">共有メモリの排他</param>
        /// <param name="noUseUID">UID を使わずに取得するか</param>
        public void StartStatusCgi(LogOnResult result, SharedMemoryName shareMemName, int areaNo, Mutex memMutex, bool noUseUID)
        {
            APLog.Print("Nx400", APLog.LogLevel.Information, "StatusComponent.StartStatusCgi() result=" + result + " memory=" + shareMemName + " area=" + areaNo + " noUseUID=" + noUseUID);
            // Polling is started through Start with the caller's noUseUID, whereas the other
            // overload always passes false.
            Start(noUseUID);
        }

        /// <summary>
        /// ステータス取得を始める
        /// </summary>
        /// <param name="result">ログオン結果</param>
        public void StartStatusCgi(LogOnResult result)
        {
            APLog.Print("Nx400", APLog.LogLevel.Information, "StatusComponent.StartStatusCgi() result=" + result);
            Start(false);
        }

        /// <summary>
        /// ステータス取得をやめる
        /// </summary>
        public void StopStatusCgi()
        {
            APLog.Print("Nx400", APLog.LogLevel.Information, "StatusComponent.StopStatusCgi()");
            lock (_lock)
            {
                // Does nothing when polling never started or was already stopped, so Dispose after
                // StopStatusCgi has no further effect.
                if (_timer != null)
                {
                    _timer.Dispose();
                    _timer = null;
                }
            }
        }

        public void Dispose()
        {
            StopStatusCgi();
        }

        #endregion

        #region private method

        /// <summary>
        /// 1 回目を今取得し、以後は定数 StatusInterval (ms) ごとに取得する
        /// (UID が無いときは UID なしのステータス)
        /// </summary>
        private void Start(bool noUseUID)
        {
            // Stopping first means a second Start replaces the timer instead of leaving two timers
            // polling.
            StopStatusCgi();
            lock (_lock)
            {
                // When the equipment has no UID, polling without a UID is forced even if the
                // caller passed false.
                _noUseUID = noUseUID || string.IsNullOrEmpty(_equipment.Uid);
                int interval = ConstantManager.Instance.GetAsInt("StatusInterval");
                // Created disarmed, so no tick can run before the synchronous first Poll below.
                _timer = new Timer(state => Poll(), null, Timeout.Infinite, Timeout.Infinite);
                Poll();
                // E.g. a StatusInterval of 5000 makes the first timed Poll 5 s after this line and
                // then every 5 s; ticks can overlap if one Poll takes longer than the interval.
                _timer.Change(interval, interval);
            }
        }

        private void Poll()
        {
            // A new connection on each tick picks up any change to the equipment's host, proxy or
            // credentials since the last one.
            HttpConnection connection = new HttpConnection(_equipment.HostName, _equipment.HttpPort, _equipment.ProxyName,
                _equipment.ProxyPort, _equipment.ProxySetting, _equipment.UserName, _equipment.Password,
                _equipment.SslFlag, _equipment.Authentication);
            string catalogName = _equipment.EquipmentType.CatalogName;
            StatusInfoData data = _noUseUID
                ? StatusCgiSender.SendStatusCgiNoUseUID(connection, catalogName)
                : StatusCgiSender.SendStatusCgi(_equipment.Uid, connection, catalogName);
            StatusInfoData previous = _data;
            if (previous != null)
            {
                // Sleep is taken from the previous reply, overriding what the new result holds, so
                // a value set through Data survives later polls; on the first poll there is no
                // previous reply and the returned value stays.
                data.Sleep = previous.Sleep;
            }
            _data = data;
        }

        #endregion
    }
}
