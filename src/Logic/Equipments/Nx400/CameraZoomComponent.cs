/*
 * Drives zoom wide, tele, end and reset for the channels of an Nx400Component by posting CGI
 * requests, or passes the call to another unit's zoom command when the channel's camera is
 * delivered directly. The constructor loads the camera list for the equipment once. Wide, Tele and
 * Reset use that list to route direct cameras and to ignore channels in four-stream mode. Wide and
 * Tele store a CGI name and arguments in fields, post once, then start a one-shot timer whose
 * handler reposts the same request and rearms itself, so zooming continues until End or another
 * command calls StopTimer. Reset posts a single request and starts no timer.
 */
using System;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Timers;
using Lorvolin.Bus.Asx.FW.APLogLib;
using Lorvolin.Bus.Asx.FW.Common;
using Lorvolin.Bus.Asx.FW.Equipments;
using Lorvolin.Bus.Asx.Logic.ASDBRemoteObject;
using Lorvolin.Bus.Asx.Logic.DataModel.OperationDataModel;
using Lorvolin.Bus.Asx.Logic.Equipments.Common;

namespace Lorvolin.Bus.Asx.Logic.Equipments.Nx400
{
    public class CameraZoomComponent : Lorvolin.Bus.Asx.FW.Common.ICommand, ICameraZoom
    {
        /// <summary>
        /// Holds one element: the channel number text, optionally followed by an area parameter.
        /// TimerStart and every ZoomClock repost send this same array.
        /// </summary>
        private string[] _args;
        /// <summary>
        /// Non-null only while a wide or tele zoom is repeating. StopTimer disposes it and sets it
        /// to null, and ZoomClock checks for null under the same lock.
        /// </summary>
        private Timer _timer;
        private Nx400Component _equipment;
        private const string COMMAND_NAME = "CameraZoom"; //NON_LOCALIZABLE
        /// <summary>
        /// Repeat period of the timer in milliseconds.
        /// </summary>
        private int _interval = 1000;
        /// <summary>
        /// Wide and Tele overwrite this before TimerStart posts it, and ZoomClock keeps reposting
        /// whatever it holds.
        /// </summary>
        private string _cgiName = "Zoom_End_Cgi"; //NON_LOCALIZABLE
        private Collection<CameraModel> _cameraModels = new Collection<CameraModel>();

        public CameraZoomComponent(Lorvolin.Bus.Asx.FW.Equipments.IEquipment equipment)
        {
            APLog.Print("Nx400", APLog.LogLevel.DEBUG, "CameraZoomComponent.CameraZoomComponent()"); //NON_LOCALIZABLE
            _equipment = (Nx400Component)equipment;
            // Fills _cameraModels once from the database for this equipment id. Nothing in this
            // class reloads it, so all routing decisions use this snapshot.
            ASDBRemoteObjectManager.Instance.ASDB.GetCameraList(_equipment.EquipmentId, ref _cameraModels);
        }

        public virtual void Wide(int chNo, int fourPtzNo)
        {
            APLog.Print("Nx400", APLog.LogLevel.DEBUG, "CameraZoomComponent.Wide()"); //NON_LOCALIZABLE

            FW.Common.ICommand command;
            // A direct camera is handed to the "CameraZoom" command of the unit that holds it.
            // When that lookup yields null the call is dropped, and the method still returns
            // without posting anything here.
            if (this.CheckDirectCamera(chNo, out command))
            {
                if (command != null)
                {
                    ((ICameraZoom)command).Wide(chNo, fourPtzNo);
                }
                return;
            }
            // Only the first camera model with this channel decides; a FourStreamMode of 1 means
            // no zoom is sent.
            if (this.CheckFourStreamMode(chNo))
            {
                return;
            }
            // Stopping first ends any earlier repeating zoom, so only one timer posts at a time.
            StopTimer();
            _args = new string[1];
            _args[0] = chNo.ToString(CultureInfo.CurrentCulture);
            // Only area numbers 1 to 4 add the parameter. For example, chNo 3 with fourPtzNo 2
            // gives "3&AREA=2", while fourPtzNo 0 or 5 leaves just "3".
            if (fourPtzNo >= 1 && fourPtzNo <= 4)
            {
                _args[0] += "&AREA=" + fourPtzNo.ToString();
            }
            _cgiName = "Zoom_Wide_Cgi"; //NON_LOCALIZABLE
            TimerStart();
        }

        public virtual void Tele(int chNo, int fourPtzNo)
        {
            APLog.Print("Nx400", APLog.LogLevel.DEBUG, "CameraZoomComponent.Tele()"); //NON_LOCALIZABLE

            FW.Common.ICommand command;
            if (this.CheckDirectCamera(chNo, out command))
            {
                if (command != null)
                {
                    ((ICameraZoom)command).Tele(chNo, fourPtzNo);
                }
                return;
            }
            if (this.CheckFourStreamMode(chNo))
            {
                return;
            }
            StopTimer();
            _args = new string[1];
            _args[0] = chNo.ToString(CultureInfo.CurrentCulture);
            if (fourPtzNo >= 1 && fourPtzNo <= 4)
            {
                _args[0] += "&AREA=" + fourPtzNo.ToString();
            }
            _cgiName = "Zoom_Tele_Cgi"; //NON_LOCALIZABLE
            TimerStart();
        }

        public virtual void End(int chNo)
        {
            APLog.Print("Nx400", APLog.LogLevel.DEBUG, "CameraZoomComponent.End()"); //NON_LOCALIZABLE

            FW.Common.ICommand command;
            if (this.CheckDirectCamera(chNo, out command))
            {
                if (command != null)
                {
                    ((ICameraZoom)command).End(chNo);
                }
                return;
            }
            // End does not check four-stream mode. With no zoom running it returns at once;
            // otherwise StopTimer halts the reposting. No CGI is posted here.
            if (_timer == null) return;
            StopTimer();
        }

        public virtual void Reset(int chNo, int fourPtzNo)
        {
            // ログ追加
            APLog.Print("Nx400", APLog.LogLevel.DEBUG, "CameraZoomComponent.Reset()"); //NON_LOCALIZABLE

            FW.Common.ICommand command;
            if (this.CheckDirectCamera(chNo, out command))
            {
                if (command != null)
                {
                    ((ICameraZoom)command).Reset(chNo, fourPtzNo);
                }
                return;
            }
            if (this.CheckFourStreamMode(chNo))
            {
                return;
            }
            // Reset also cancels a running wide or tele zoom before making its single post.
            StopTimer();
            _args = new string[1];
            _args[0] = chNo.ToString(CultureInfo.CurrentCulture);
            if (fourPtzNo >= 1 && fourPtzNo <= 4)
            {
                _args[0] += "&AREA=" + fourPtzNo.ToString();
            }
            // The reset CGI name is passed directly, so _cgiName keeps the name set by the last
            // Wide or Tele call.
            ControlCgiSender.PostEquipmentCgi(_equipment.HostName, _equipment.HttpPort, _equipment.UserName, _equipment.Password,
                                              _equipment.ProxySetting, _equipment.ProxyName, _equipment.ProxyPort,
                                              _equipment.HealthCheckResult, "Zoom_Reset_Cgi", _equipment.Uid, _args, _equipment.SslFlag, _equipment.Authentication); //NON_LOCALIZABLE
        }

        private void TimerStart()
        {
            APLog.Print("Nx400", APLog.LogLevel.DEBUG, "CameraZoomComponent.TimerStart() cgi=" + _cgiName); //NON_LOCALIZABLE
            // The first request is sent at once; the timer then sends the next one after
            // _interval, which is 1000 ms unless changed.
            ControlCgiSender.PostEquipmentCgi(_equipment.HostName, _equipment.HttpPort, _equipment.UserName, _equipment.Password,
                                              _equipment.ProxySetting, _equipment.ProxyName, _equipment.ProxyPort,
                                              _equipment.HealthCheckResult, _cgiName, _equipment.Uid, _args, _equipment.SslFlag, _equipment.Authentication);

            _timer = new Timer();
            _timer.Elapsed += new ElapsedEventHandler(ZoomClock);
            _timer.Interval = _interval; // Don't Localize
            _timer.AutoReset = false; //１秒ごとの実行を１回のみの実行に切り替える（Windows.Forms.Timerに無いプロパティ）
            _timer.Enabled = true;
        }

        private void ZoomClock(System.Object sender, ElapsedEventArgs e)
        {
            // Locks the same object as StopTimer, so a handler that fires after the timer was
            // stopped sees _timer as null and posts nothing.
            lock (this)
            {
                if (_timer != null)
                {
                    APLog.Print("Nx400", APLog.LogLevel.DEBUG, "CameraZoomComponent.ZoomClock() cgi=" + _cgiName); //NON_LOCALIZABLE
                    ControlCgiSender.PostEquipmentCgi(_equipment.HostName, _equipment.HttpPort, _equipment.UserName,
                                                      _equipment.Password,
                                                      _equipment.ProxySetting, _equipment.ProxyName, _equipment.ProxyPort,
                                                      _equipment.HealthCheckResult, _cgiName, _equipment.Uid, _args,
                                                      _equipment.SslFlag, _equipment.Authentication);
                    // Because AutoReset is off, re-enabling here starts the next interval only
                    // after this post returns. The effect is one post per interval for as long as
                    // the timer exists.
                    _timer.Enabled = true;
                }
            }
        }

        /// <summary>
        /// 引数chNoが 直結カメラとして設定されているか確認し、そのカメラが管理されているiPower ユニットを返す。
        /// </summary>
        /// <param name="chNo">ch番号</param>
        /// <param name="command">直結カメラの管理ユニットの ICommand オブジェクト。その他の場合は null を返す。</param>
        /// <returns>直結の場合は true。ただし ICommand オブジェクトが null の場合があり得る。
        /// 直結でない場合は false。</returns>
        private bool CheckDirectCamera(int chNo, out FW.Common.ICommand command)
        {
            bool result = false;
            command = null;

            // The first model that matches the channel and has GetTarget equal to
            // Nx400Component.CameraOrMicDelivery wins. Its CameraId is used to query
            // EquipmentManager for the "CameraZoom" command.
            foreach (CameraModel model in _cameraModels)
            {
                if (model.ChannelId == chNo && model.GetTarget == Nx400Component.CameraOrMicDelivery)
                {
                    FW.Common.CommandInfo commandInfo =
                        EquipmentManager.Instance.QueryCommand(model.CameraId, COMMAND_NAME, null);
                    command = commandInfo.Command;
                    result = true;
                    break;
                }
            }
            return result;
        }

        /// <summary>
        /// 引数chNoが四分割使用として設定されているか確認する
        /// </summary>
        /// <param name="chNo">ch番号</param>
        /// <returns>四分割使用の場合は true。</returns>
        private bool CheckFourStreamMode(int chNo)
        {
            bool result = false;

            foreach (CameraModel model in _cameraModels)
            {
                // Both branches break, so only the first model with a matching channel is tested.
                // If no model matches, the result stays false.
                if (model.ChannelId == chNo)
                {
                    if (model.FourStreamMode == 1)
                    {
                        result = true;
                        break;
                    }
                    else
                    {
                        result = false;
                        break;
                    }
                }

            }
            return result;
        }

        private void StopTimer()
        {
            // Disposing and clearing the field under the lock lets End detect a running zoom by
            // null, and lets a pending ZoomClock skip its post.
            lock (this)
            {
                if (_timer != null)
                {
                    _timer.Dispose();
                    _timer = null;
                }
            }
        }
    }
}
