/*
 * Drives camera pan and tilt for the channels of an Nx400 equipment by posting named control CGIs
 * through ControlCgiSender. Each public call first looks up its channel in the camera list loaded
 * by the constructor. A camera flagged for direct delivery has the call forwarded to its own
 * CameraPanTilt command, and a channel in four-stream mode ignores movement. Otherwise a direction
 * or pad move stores its CGI name and argument array in shared fields, posts the CGI once, and
 * starts a one-shot timer whose handler reposts the same CGI every second and re-arms itself until
 * End, PtPadEnd or another move calls StopTimer. Screen taps and drag-zoom post a single CGI and
 * start no timer.
 */
using System;
using System.Collections.ObjectModel;
using System.Drawing;
using System.Globalization;
using System.Timers;

using Lorvolin.Bus.Asx.FW.APLogLib;
using Lorvolin.Bus.Asx.FW.Common;
using Lorvolin.Bus.Asx.FW.Equipments;
using Lorvolin.Bus.Asx.Logic.Equipments.Common;
using Lorvolin.Bus.Asx.Logic.DataModel.OperationDataModel;
using Lorvolin.Bus.Asx.Logic.ASDBRemoteObject;
using System.Security;
using Lorvolin.Bus.Asx.FW.CgiLib;

namespace Lorvolin.Bus.Asx.Logic.Equipments.Nx400
{
    /// <summary>
    /// 機器パン・チルトコンポーネント
    /// </summary>
    public class CameraPanTiltComponent : ICameraPanTilt, ICommand
    {
        #region "メンバ変数"

        /// <summary>ログ名</summary>
        private const string LOGNAME = "Nx400";

        /// <summary>4画面モード時の表示領域番号</summary>
        private int _fourPtzNo;

        /// <summary>パン・チルトCGI引数(チャンネル番号、x座標、y座標)</summary>
        private string[] _args;

        /// <summary>タイマーインスタンス</summary>
        private System.Timers.Timer _timer;
        /// <summary>機器インスタンス</summary>
        private Nx400Component _equipment;
        /// <summary>コマンド名</summary>
        private const string COMMAND_NAME = "CameraPanTilt";

        /// <summary>処理間隔(ms)</summary>
        private int _interval = 1000;

        /// <summary>固定CGI名</summary>
        private string _cgiName = "Pt_End_Cgi";

        /// <summary>カメラモデルコレクション</summary>
        private Collection<CameraModel> _cameraModels = new Collection<CameraModel>();
        #endregion

        /// <summary>
        /// コンストラクタ
        /// </summary>
        /// <param name="equipment">機器インスタンス</param>
        public CameraPanTiltComponent(IEquipment equipment)
        {
            // The cast requires the passed equipment to be an Nx400Component, or an
            // InvalidCastException is thrown. The camera list is then read once from the ASDB
            // remote object for this equipment id, and every channel lookup below searches only
            // this collection.
            APLog.Print(LOGNAME, APLog.LogLevel.MethodTrace, "CameraPanTiltComponent.CameraPanTiltComponent()");
            // 引数を得る
            this._equipment = (Nx400Component)equipment;

            ASDBRemoteObjectManager.Instance.ASDB.GetCameraList(_equipment.EquipmentId, ref _cameraModels);
        }

        #region "メソッド"

        #region "PUBLIC"
        /// <summary>
        /// カメラをパンチルトする（指定位置へ）
        /// </summary>
        /// <param name="chNo">チャンネル番号</param>
        /// <param name="coordinatesX">X座標</param>
        /// <param name="coordinatesY">Y座標</param>       
        /// <param name="fourPtzNo">座標を取得した表示領域番号（非4画面モードもしくは非表示の場合は0）</param>
        public virtual void Start(int chNo, int coordinatesX, int coordinatesY, int fourPtzNo)
        {
            // Pad move toward a point. The order of steps matters: forward check, four-stream
            // check, stop the old timer, and only then overwrite _args and _cgiName. This keeps a
            // running tick from posting a half-updated name and argument pair.
            APLog.Print(LOGNAME, APLog.LogLevel.MethodTrace, "CameraPanTiltComponent.Start()");

            ICommand cmd;
            // When the channel's camera is delivered directly, the call is passed to that camera's
            // own command and nothing is posted from here. If the returned command is null, the
            // call is dropped.
            if (CheckDirectCamera(chNo, out cmd))
            {
                if (cmd != null) ((ICameraPanTilt)cmd).Start(chNo, coordinatesX, coordinatesY, fourPtzNo);
                return;
            }

            // Four-stream channels take no pad movement. The first camera model matching the
            // channel decides, through CheckFourStreamMode.
            if (CheckFourStreamMode(chNo)) return;
            StopTimer();
            _args = new string[3];
            _args[0] = Convert.ToString(chNo, null);
            // X and Y become signed steps via Change16Param. For example, X 10 gives 16 - 10 = 6,
            // X 0 gives 16, and X 40 gives -24, which is clamped to -16.
            _args[1] = Convert.ToString(ChangeCoordinatesPan(coordinatesX), null);
            _args[2] = Convert.ToString(ChangeCoordinatesTilt(coordinatesY), null);

            // The AREA suffix is appended to the last argument only for display areas 1 to 4. Zero
            // or any other value leaves the three arguments unchanged.
            if ((fourPtzNo >= 1) && (fourPtzNo <= 4))
            {
                // 引数を設定する
                _args[2] += "&AREA=" + fourPtzNo.ToString();
            }

            // The area is kept so that PtPadEnd can send the same AREA value when the pad press is
            // released.
            this._fourPtzNo = fourPtzNo;  //保持

            // 固定CGI名
            _cgiName = "Pt_Pad_Cgi";

            // Posts Pt_Pad_Cgi immediately, then arms the timer that reposts it every second while
            // the press lasts.
            TimerStart();
        }

        /// <summary>
        /// カメラを下へパンチルトする
        /// </summary>
        /// <param name="chNo">チャンネル番号</param>
        /// <param name="fourPtzNo">座標を取得した表示領域番号（非4画面モードもしくは非表示の場合は0）</param>
        public virtual void Down(int chNo, int fourPtzNo)
        {
            // Same check, stop, build and start sequence as Start, but the only argument is the
            // channel number and the CGI name is fixed. Left, LeftDown, RightDown, Right, Up,
            // LeftUp and RightUp repeat this shape and differ only in the CGI name.
            APLog.Print(LOGNAME, APLog.LogLevel.MethodTrace, "CameraPanTiltComponent.Down()");

            ICommand cmd;
            if (CheckDirectCamera(chNo, out cmd))
            {
                if (cmd != null) ((ICameraPanTilt)cmd).Down(chNo, fourPtzNo);
                return;
            }

            if (CheckFourStreamMode(chNo)) return;
            // Stopping comes before the field writes because the timer handler reads _args and
            // _cgiName. They are replaced only once no tick can run.
            StopTimer();
            _args = new string[1];
            // 引数を設定する
            _args[0] = chNo.ToString(CultureInfo.CurrentCulture);

            // With an area from 1 to 4, the single argument becomes, for channel 3 and area 2, the
            // string "3&AREA=2".
            if ((fourPtzNo >= 1) && (fourPtzNo <= 4))
            {
                // 引数を設定する
                _args[0] += "&AREA=" + fourPtzNo.ToString();
            }

            this._fourPtzNo = fourPtzNo;  //保持

            // 固定CGI名
            _cgiName = "Pt_Down_Cgi";
            // Posts Pt_Down_Cgi now and keeps reposting it every second until End, PtPadEnd or
            // another move stops the timer.
            TimerStart();
        }

        /// <summary>
        /// カメラを左へパンチルトする
        /// </summary>
        /// <param name="chNo">チャンネル番号</param>
        /// <param name="fourPtzNo">座標を取得した表示領域番号（非4画面モードもしくは非表示の場合は0）</param>
        public virtual void Left(int chNo, int fourPtzNo)
        {
            // Left move: posts Pt_Left_Cgi with the channel argument, following the same order as
            // Down.
            APLog.Print(LOGNAME, APLog.LogLevel.MethodTrace, "CameraPanTiltComponent.Left()");

            ICommand cmd;
            if (CheckDirectCamera(chNo, out cmd))
            {
                if (cmd != null) ((ICameraPanTilt)cmd).Left(chNo, fourPtzNo);
                return;
            }

            if (CheckFourStreamMode(chNo)) return;
            StopTimer();
            _args = new string[1];

            // 引数を設定する
            _args[0] = chNo.ToString(CultureInfo.CurrentCulture);

            // The area test is the same inclusive 1 to 4 range used by every direction method.
            if ((fourPtzNo >= 1) && (fourPtzNo <= 4))
            {
                // 引数を設定する
                _args[0] += "&AREA=" + fourPtzNo.ToString();
            }

            this._fourPtzNo = fourPtzNo;  //保持

            // 固定CGI名
            _cgiName = "Pt_Left_Cgi";
            // Posts Pt_Left_Cgi once and arms the repeating timer.
            TimerStart();
        }

        /// <summary>
        /// カメラを左へパンチルトする(斜め:左下)
        /// </summary>
        /// <param name="chNo">チャンネル番号</param>
        /// <param name="fourPtzNo">座標を取得した表示領域番号（非4画面モードもしくは非表示の場合は0）</param>
        public virtual void LeftDown(int chNo, int fourPtzNo)
        {
            // Diagonal down-left: posts Pt_Ld_Cgi with the channel argument and repeats it until
            // stopped.
            APLog.Print(LOGNAME, APLog.LogLevel.MethodTrace, "CameraPanTiltComponent.LeftDown()");

            ICommand cmd;
            if (CheckDirectCamera(chNo, out cmd))
            {
                if (cmd != null) ((ICameraPanTilt)cmd).LeftDown(chNo, fourPtzNo);
                return;
            }

            if (CheckFourStreamMode(chNo)) return;
            StopTimer();
            _args = new string[1];

            // 引数を設定する
            _args[0] = chNo.ToString(CultureInfo.CurrentCulture);

            if ((fourPtzNo >= 1) && (fourPtzNo <= 4))
            {
                // 引数を設定する
                _args[0] += "&AREA=" + fourPtzNo.ToString();
            }

            this._fourPtzNo = fourPtzNo;  //保持

            // 固定CGI名
            _cgiName = "Pt_Ld_Cgi";
            TimerStart();
        }

        /// <summary>
        /// カメラを右へパンチルトする(斜め:右下)
        /// </summary>
        /// <param name="chNo">チャンネル番号</param>
        /// <param name="fourPtzNo">座標を取得した表示領域番号（非4画面モードもしくは非表示の場合は0）</param>
        public virtual void RightDown(int chNo, int fourPtzNo)
        {
            // Diagonal down-right: posts Pt_Rd_Cgi with the channel argument and repeats it until
            // stopped.
            APLog.Print(LOGNAME, APLog.LogLevel.MethodTrace, "CameraPanTiltComponent.RightDown()");

            ICommand cmd;
            if (CheckDirectCamera(chNo, out cmd))
            {
                if (cmd != null) ((ICameraPanTilt)cmd).RightDown(chNo, fourPtzNo);
                return;
            }

            if (CheckFourStreamMode(chNo)) return;
            StopTimer();
            _args = new string[1];

            // 引数を設定する
            _args[0] = chNo.ToString(CultureInfo.CurrentCulture);

            if ((fourPtzNo >= 1) && (fourPtzNo <= 4))
            {
                // 引数を設定する
                _args[0] += "&AREA=" + fourPtzNo.ToString();
            }

            this._fourPtzNo = fourPtzNo;  //保持

            // 固定CGI名
            _cgiName = "Pt_Rd_Cgi";
            TimerStart();
        }

        /// <summary>
        /// カメラを右へパンチルトする
        /// </summary>
        /// <param name="chNo">チャンネル番号</param>
        /// <param name="fourPtzNo">座標を取得した表示領域番号（非4画面モードもしくは非表示の場合は0）</param>
        public virtual void Right(int chNo, int fourPtzNo)
        {
            // Right move: posts Pt_Right_Cgi with the channel argument and repeats it until
            // stopped.
            APLog.Print(LOGNAME, APLog.LogLevel.MethodTrace, "CameraPanTiltComponent.Right()");

            ICommand cmd;
            if (CheckDirectCamera(chNo, out cmd))
            {
                if (cmd != null) ((ICameraPanTilt)cmd).Right(chNo, fourPtzNo);
                return;
            }

            if (CheckFourStreamMode(chNo)) return;
            StopTimer();
            _args = new string[1];

            // 引数を設定する
            _args[0] = chNo.ToString(CultureInfo.CurrentCulture);

            if ((fourPtzNo >= 1) && (fourPtzNo <= 4))
            {
                // 引数を設定する
                _args[0] += "&AREA=" + fourPtzNo.ToString();
            }

            this._fourPtzNo = fourPtzNo;  //保持

            // 固定CGI名
            _cgiName = "Pt_Right_Cgi";
            TimerStart();
        }

        /// <summary>
        /// カメラを上へパンチルトする
        /// </summary>
        /// <param name="chNo">チャンネル番号</param>
        /// <param name="fourPtzNo">座標を取得した表示領域番号（非4画面モードもしくは非表示の場合は0）</param>
        public virtual void Up(int chNo, int fourPtzNo)
        {
            // Up move: posts Pt_Up_Cgi with the channel argument and repeats it until stopped.
            APLog.Print(LOGNAME, APLog.LogLevel.MethodTrace, "CameraPanTiltComponent.Up()");

            ICommand cmd;
            if (CheckDirectCamera(chNo, out cmd))
            {
                if (cmd != null) ((ICameraPanTilt)cmd).Up(chNo, fourPtzNo);
                return;
            }

            if (CheckFourStreamMode(chNo)) return;
            StopTimer();
            _args = new string[1];

            // 引数を設定する
            _args[0] = chNo.ToString(CultureInfo.CurrentCulture);

            if ((fourPtzNo >= 1) && (fourPtzNo <= 4))
            {
                // 引数を設定する
                _args[0] += "&AREA=" + fourPtzNo.ToString();
            }

            this._fourPtzNo = fourPtzNo;  //保持

            // 固定CGI名
            _cgiName = "Pt_Up_Cgi";
            TimerStart();
        }

        /// <summary>
        /// カメラを左へパンチルトする(斜め：左上)
        /// </summary>
        /// <param name="chNo">チャンネル番号</param>
        /// <param name="fourPtzNo">座標を取得した表示領域番号（非4画面モードもしくは非表示の場合は0）</param>
        public virtual void LeftUp(int chNo, int fourPtzNo)
        {
            // Diagonal up-left: posts Pt_Lu_Cgi with the channel argument and repeats it until
            // stopped.
            APLog.Print(LOGNAME, APLog.LogLevel.MethodTrace, "CameraPanTiltComponent.LeftUp()");

            ICommand cmd;
            if (CheckDirectCamera(chNo, out cmd))
            {
                if (cmd != null) ((ICameraPanTilt)cmd).LeftUp(chNo, fourPtzNo);
                return;
            }

            if (CheckFourStreamMode(chNo)) return;
            StopTimer();
            _args = new string[1];

            // 引数を設定する
            _args[0] = chNo.ToString(CultureInfo.CurrentCulture);

            if ((fourPtzNo >= 1) && (fourPtzNo <= 4))
            {
                // 引数を設定する
                _args[0] += "&AREA=" + fourPtzNo.ToString();
            }

            this._fourPtzNo = fourPtzNo;  //保持

            // 固定CGI名
            _cgiName = "Pt_Lu_Cgi";
            TimerStart();
        }

        /// <summary>
        /// カメラを右へパンチルトする(斜め:右上)
        /// </summary>
        /// <param name="chNo">チャンネル番号</param>
        /// <param name="fourPtzNo">座標を取得した表示領域番号（非4画面モードもしくは非表示の場合は0）</param>
        public virtual void RightUp(int chNo, int fourPtzNo)
        {
            // Diagonal up-right: posts Pt_Ru_Cgi with the channel argument and repeats it until
            // stopped.
            APLog.Print(LOGNAME, APLog.LogLevel.MethodTrace, "CameraPanTiltComponent.RightUp()");

            ICommand cmd;
            if (CheckDirectCamera(chNo, out cmd))
            {
                if (cmd != null) ((ICameraPanTilt)cmd).RightUp(chNo, fourPtzNo);
                return;
            }

            if (CheckFourStreamMode(chNo)) return;
            StopTimer();
            _args = new string[1];

            // 引数を設定する
            _args[0] = chNo.ToString(CultureInfo.CurrentCulture);

            if ((fourPtzNo >= 1) && (fourPtzNo <= 4))
            {
                // 引数を設定する
                _args[0] += "&AREA=" + fourPtzNo.ToString();
            }

            this._fourPtzNo = fourPtzNo;  //保持

            // 固定CGI名
            _cgiName = "Pt_Ru_Cgi";
            TimerStart();
        }

        /// <summary>
        /// カメラのパンチルトを終了する
        /// </summary>
        /// <param name="chNo">チャンネル番号</param>
        public virtual void End(int chNo)
        {
            // Ends a direction move. The direct-camera check still runs first, so a forwarded
            // camera receives its own End call.
            APLog.Print(LOGNAME, APLog.LogLevel.MethodTrace, "CameraPanTiltComponent.End()");

            ICommand cmd;
            if (CheckDirectCamera(chNo, out cmd))
            {
                if (cmd != null) ((ICameraPanTilt)cmd).End(chNo);
                return;
            }

            // パンチルト中（4画面モードの場合は、パッドボタン押下中）でない場合
            if (_timer == null) return;

            // Only the repeat timer is stopped and no CGI is posted here. The camera therefore
            // receives nothing further from this component after the last posted move.
            StopTimer();

        }

        /// <summary>
        /// パッドボタンの左クリック解除処理
        /// </summary>
        /// <param name="chNo">チャンネル番号</param>
        public void PtPadEnd(int chNo)
        {
            // Releases a pad press started by Start. A null _timer means no press is active, and
            // the method then returns without posting.
            APLog.Print(LOGNAME, APLog.LogLevel.MethodTrace, "CameraPanTiltComponent.PtPadEnd()");

            ICommand cmd;
            if (CheckDirectCamera(chNo, out cmd))
            {
                if (cmd != null) ((ICameraPanTilt)cmd).PtPadEnd(chNo);
                return;
            }

            // パンチルト中（4画面モードの場合は、パッドボタン押下中）でない場合
            if (_timer == null) return;

            // The timer is stopped before the release is posted, so no late tick can repeat the
            // pad move after it.
            StopTimer();

            // The release is Pt_Pad_Cgi with the channel and both offsets set to 0. For channel 2
            // in area 4, the arguments are "2", "0" and "0&AREA=4".
            string[] args = new string[3];

            // 引数を設定する
            args[0] = Convert.ToString(chNo, null);
            // パッドボタン左クリック解除ならば0を指定
            args[1] = Convert.ToString(0, null);
            args[2] = Convert.ToString(0, null);

            // Uses the area stored by the last move, not a parameter, so the release targets the
            // same area as the press.
            if ((_fourPtzNo >= 1) && (_fourPtzNo <= 4))
            {
                // 引数を設定する
                args[2] += "&AREA=" + _fourPtzNo.ToString();
            }

            // Pt_Pad_Cgi呼び出し
            //Embeded
            ControlCgiSender.PostEquipmentCgi(_equipment.HostName,
                 _equipment.HttpPort,
                 _equipment.UserName,
                 _equipment.Password,
                 _equipment.ProxySetting,
                 _equipment.ProxyName,
                 _equipment.ProxyPort,
                 _equipment.HealthCheckResult,
                 "Pt_Pad_Cgi",
                 _equipment.Uid,
                 args,
                 _equipment.SslFlag,
                 _equipment.Authentication);
        }
        //=====================================================
        /// <summary>
        /// 画面タップ制御
        /// </summary>
        /// <param name="chNo">チャンネル番号</param>
        /// <param name="coordinatesX">X座標</param>
        /// <param name="coordinatesY">Y座標</param>
        /// <param name="fourPtzNo">座標を取得した表示領域番号（非4画面モードもしくは非表示の場合は0）</param>
        public void ScreenPt(int chNo, int coordinatesX, int coordinatesY, int coordinatesX_org, int coordinatesY_org, int fourPtzNo)
        {
            // Tap on the video: makes one Pt_Start_Cgi post with the tapped position and starts no
            // timer. The _org coordinates are only passed on to a forwarded camera.
            APLog.Print(LOGNAME, APLog.LogLevel.MethodTrace, "CameraPanTiltComponent.ScreenPt()");

            ICommand cmd;
            if (CheckDirectCamera(chNo, out cmd))
            {
                if (cmd != null) ((ICameraPanTilt)cmd).ScreenPt(chNo, coordinatesX, coordinatesY, coordinatesX_org, coordinatesY_org, fourPtzNo);
                return;
            }

            if (CheckFourStreamMode(chNo)) return;
            // A running direction repeat is stopped so it does not keep moving the camera after
            // the tap.
            StopTimer();

            string[] args = new string[3];

            // 引数を設定する
            if (fourPtzNo != 0)
            {
                //FishEye4画面の場合
                Point changePos = ChangePosForFishEyeCropFour(coordinatesX, coordinatesY);
                // Any nonzero area, not only 1 to 4, takes this branch. The point is mapped from
                // its quadrant of the four-area grid into single-area coordinates, so (20, 5)
                // becomes (8, 10).
                coordinatesX = changePos.X;
                coordinatesY = changePos.Y;

                //画面タップの場合は、4画面の表示領域番号も指定
                args[0] = Convert.ToString(chNo, null) + "&AREA=" + fourPtzNo;
            }
            else
            {
                // Without an area, the channel alone goes first. The coordinates are sent as
                // given, without the Change16Param conversion used by Start.
                args[0] = Convert.ToString(chNo, null);
            }

            args[1] = coordinatesX.ToString(CultureInfo.CurrentCulture);
            args[2] = coordinatesY.ToString(CultureInfo.CurrentCulture);

            // 画面タップCGIにパン/チルト機能を合併
            // パン/チルトCGI引数（耐障害性抑止対応）
            // Embeded
            ControlCgiSender.PostEquipmentCgi(_equipment.HostName,
                 _equipment.HttpPort,
                 _equipment.UserName,
                 _equipment.Password,
                 _equipment.ProxySetting,
                 _equipment.ProxyName,
                 _equipment.ProxyPort,
                 _equipment.HealthCheckResult,
                 "Pt_Start_Cgi",
                 _equipment.Uid,
                 args,
                 _equipment.SslFlag,
                 _equipment.Authentication);
        }

        #region DragAndZoom
        /// <summary>
        /// Zoom from a start point (sx, sy) to an end point (ex, ey). The target address and the
        /// CGI both depend on whether the parent equipment's catalog name is NX100.
        /// </summary>
        public void DragAndZoom(int chNo, int sx, int sy, int ex, int ey)
        {
            ICommand cmd;

            // Forwarding to a direct-delivery camera comes before any lookup, exactly as in the
            // movement methods.
            if (CheckDirectCamera(chNo, out cmd))
            {
                if (cmd != null)
                {
                    ((ICameraPanTilt)cmd).DragAndZoom(chNo, sx, sy, ex, ey);
                }
                return;
            }

            // CGIパス
            string cgiPath = "";

            // For NX100, the CGI goes straight to the camera's own IP address and HTTP port with
            // the camera's login. Other catalogs route it through the equipment host on a
            // per-channel port.
            if (_equipment.EquipmentType.CatalogName == "NX100")
            {
                CameraModel camera = null;
                foreach (CameraModel model in this._cameraModels)
                {
                    if (model.ChannelId == chNo)
                    {
                        camera = model;
                        break;
                    }
                }
                // With no camera on this channel, the method returns with nothing sent and the
                // timer left as it was.
                if (camera == null) return;

                // The timer stops before _args is replaced, since the handler posts whatever _args
                // holds. After that, NS202A is accepted without a capability check, while any
                // other camera needs CheckDragZoomFunction to pass for its display catalog name
                // and version; otherwise nothing is sent.
                StopTimer();

                // 2カメラ非対応
                if ((camera.CatalogName != "NS202A")
                    && (CapabilityInfoCommon.CheckDragZoomFunction(camera.DispCatalogName, camera.VersionNo) == false)) return;

                cgiPath = "";
                // Argument layout: start x, start y, end x, end y, the fixed value 640 in slot 4,
                // and slot 5 set to "on" only on the RS485 path.
                _args = new string[6];
                _args[0] = Convert.ToString(sx, null);
                _args[1] = Convert.ToString(sy, null);
                _args[2] = Convert.ToString(ex, null);
                _args[3] = Convert.ToString(ey, null);
                _args[4] = Convert.ToString(640, null);

                // The CGI name is chosen from the camera catalog name. The three capability-type
                // catalogs share one case and split on RS485 support for the same display name and
                // version.
                switch (camera.CatalogName)
                {
                    case "CAMERA_4K2K":
                        cgiPath = "Drag_Zoom_Cgi_Camera4K2K";
                        break;
                    case "H265_CAMERA":
                    case "CAPABILITY_CAMERA":
                    case "MULTISENSOR_CAMERA":
                        if (CapabilityInfoCommon.CheckRS485Function(camera.DispCatalogName, camera.VersionNo))
                        {
                            _args[5] = "on";
                            cgiPath = "Drag_Zoom_Cgi_CapabilityCamera_RS485";
                        }
                        else
                        {
                            cgiPath = "Drag_Zoom_Cgi_CapabilityCamera";
                        }
                        break;
                    case "FISHEYE_CAMERA":
                        cgiPath = "Drag_Zoom_Cgi_FishEyeCamera";
                        break;
                    case "NS202A":
                        cgiPath = "Drag_Zoom_Cgi_Ns202a";
                        break;
                    default:
                        break;
                }
                // This post uses no proxy and no Uid argument. It uses the camera's SSL flag (1
                // means true), the camera's authentication type, and the password converted by
                // SecureStringConverter.Encode.
                ControlCgiSender.PostEquipmentCgi(camera.IPAddress,
                                                  camera.HttpPortNo,
                                                  camera.CameraLogId,
                                                  SecureStringConverter.Encode(camera.CameraLogPass),
                                                  false,                //プロキシ設定不要
                                                  null,
                                                  0,
                                                  _equipment.HealthCheckResult,
                                                  cgiPath,
                                                  _args,
                                                  camera.Ssl == 1 ? true : false,
                                                  camera.Authentication);
            }
            else
            {
                // カメラの取得
                string catalogName = null;
                string dispNickName = null;
                string versionNo = null;
                string cameraLogId = null;
                SecureString cameraLogPass = null;
                AuthenticationType authentication = 0;
                // Copies the matched camera's fields into locals. A catalogName still null after
                // the loop signals that no camera was found.
                foreach (CameraModel camera in this._cameraModels)
                {
                    if (camera.ChannelId == chNo)
                    {
                        catalogName = camera.CatalogName;
                        dispNickName = camera.DispCatalogName;
                        versionNo = camera.VersionNo;
                        cameraLogId = camera.CameraLogId;
                        cameraLogPass = SecureStringConverter.Encode(camera.CameraLogPass);
                        authentication = camera.Authentication;
                        break;
                    }
                }
                if (catalogName == null) return;

                // As in the NX100 branch, the timer stops only after a camera is found and before
                // _args is rebuilt.
                StopTimer();

                // 2カメラ非対応
                if ((catalogName != "NS202A")
                    && (CapabilityInfoCommon.CheckDragZoomFunction(dispNickName, versionNo) == false)) return;

                cgiPath = "";
                // Same six-slot layout as the NX100 branch, including the fixed 640 and the RS485
                // "on" flag.
                _args = new string[6];
                _args[0] = Convert.ToString(sx, null);
                _args[1] = Convert.ToString(sy, null);
                _args[2] = Convert.ToString(ex, null);
                _args[3] = Convert.ToString(ey, null);
                _args[4] = Convert.ToString(640, null);

                // Same catalog-to-CGI table as the NX100 branch, applied to the copied catalog and
                // version values.
                switch (catalogName)
                {
                    case "CAMERA_4K2K":
                        cgiPath = "Drag_Zoom_Cgi_Camera4K2K";
                        break;
                    case "H265_CAMERA":
                    case "CAPABILITY_CAMERA":
                    case "MULTISENSOR_CAMERA":
                        if (CapabilityInfoCommon.CheckRS485Function(dispNickName, versionNo))
                        {
                            _args[5] = "on";
                            cgiPath = "Drag_Zoom_Cgi_CapabilityCamera_RS485";
                        }
                        else
                        {
                            cgiPath = "Drag_Zoom_Cgi_CapabilityCamera";
                        }
                        break;
                    case "FISHEYE_CAMERA":
                        cgiPath = "Drag_Zoom_Cgi_FishEyeCamera";
                        break;
                    case "NS202A":
                        cgiPath = "Drag_Zoom_Cgi_Ns202a";
                        break;
                    default:
                        break;
                }

                // Each channel is reached on the equipment host at port 60000 plus the channel
                // number, so channel 3 uses port 60003. Proxy, SSL and health data come from the
                // equipment, while login and authentication come from the camera.
                int httpPort = 60000 + chNo;
                ControlCgiSender.PostEquipmentCgi(_equipment.HostName,
                                                  httpPort,
                                                  cameraLogId,
                                                  cameraLogPass,
                                                  _equipment.ProxySetting,
                                                  _equipment.ProxyName,
                                                  _equipment.ProxyPort,
                                                  _equipment.HealthCheckResult,
                                                  cgiPath,
                                                  _args,
                                                  _equipment.SslFlag,
                                                  authentication);
            }
        }

        #endregion
        // (イベント通知用)パン/チルトCGIを発行
        private void TimerStart()
        {
            // Posts the current _cgiName with _args once right away, then creates the timer. The
            // first repeat therefore comes one interval, 1000 ms by default, after the first post.
            APLog.Print(LOGNAME, APLog.LogLevel.MethodTrace, "CameraPanTiltComponent.TimerStart()");
            // パン/チルトCGI引数（耐障害性抑止対応）
            // Embeded
            ControlCgiSender.PostEquipmentCgi(_equipment.HostName,
                 _equipment.HttpPort,
                 _equipment.UserName,
                 _equipment.Password,
                 _equipment.ProxySetting,
                 _equipment.ProxyName,
                 _equipment.ProxyPort,
                 _equipment.HealthCheckResult,
                 _cgiName,
                 _equipment.Uid,
                 _args,
                 _equipment.SslFlag,
                 _equipment.Authentication);

            // A fresh timer is created on each start. Every caller has already disposed the
            // previous one through StopTimer.
            _timer = new System.Timers.Timer();
            _timer.Elapsed += new ElapsedEventHandler(PanTiltClock);
            _timer.Interval = _interval;
            // With AutoReset off, each tick fires only once, and PanTiltClock re-enables the timer
            // after its post. Reposts from this timer therefore never overlap, even when one post
            // takes longer than the interval.
            _timer.AutoReset = false;
            _timer.Enabled = true;
        }

        //↑処理間隔秒経過するごとにパン/チルトCGIを発行
        private void PanTiltClock(object sender, ElapsedEventArgs e)
        {
            // Locks on the same object as StopTimer. A tick either sees _timer as null and does
            // nothing, or finishes its post and re-arm before the timer can be disposed.
            lock (this)
            {
                if (_timer != null)
                {
                    APLog.Print(LOGNAME, APLog.LogLevel.MethodTrace, "CameraPanTiltComponent.PanTiltClock() cgi=" + _cgiName);

                    //web-API対応 GotoCameraTo② / Embeded
                    ControlCgiSender.PostEquipmentCgi(_equipment.HostName,
                         _equipment.HttpPort,
                         _equipment.UserName,
                         _equipment.Password,
                         _equipment.ProxySetting,
                         _equipment.ProxyName,
                         _equipment.ProxyPort,
                         _equipment.HealthCheckResult,
                         _cgiName,
                         _equipment.Uid,
                         _args,
                         _equipment.SslFlag,
                         _equipment.Authentication);

                    // Re-enabling the one-shot timer schedules the next repost one interval after
                    // this post finishes.
                    _timer.Enabled = true;
                }
            }
        }

        /// <summary>
        /// パン座標の設定値を変換する
        /// </summary>
        /// <param name="coordinates">x,y座標</param>
        /// <returns>変換した値(x,y座標)</returns>
        private static int ChangeCoordinatesPan(int coordinates)
        {
            // Pan delegates to Change16Param, so an X value is mapped exactly as a Y value is.
            int res = 0;

            res = Change16Param(coordinates);

            return res;
        }

        /// <summary>
        /// チルト座標の設定値を変換する
        /// </summary>
        /// <param name="coordinates">x,y座標</param>
        /// <returns>変換した値(x,y座標)</returns>
        private static int ChangeCoordinatesTilt(int coordinates)
        {
            // Applies the same Change16Param mapping to the Y value.
            int res = 0;

            res = Change16Param(coordinates);

            return res;
        }

        /// <summary>
        /// 座標の設定値を変換する
        /// 16から引いた値とする。
        /// </summary>
        /// <param name="coordinates">x,y座標</param>
        /// <returns>変換した座標の設定値(x,y座標)</returns>
        private static int Change16Param(int coordinates)
        {
            //16から引いた値とする。
            int value = 16 - coordinates;
            //ただし、16を超える場合は16、-16未満の場合は-16とする。
            if (value >= 16)
            {
                // The result always lies in -16 to 16. Input 0 gives 16, input 16 gives 0, input
                // 32 gives -16, and input -5 gives 21, which is clamped to 16.
                value = 16;
            }
            else if (value <= -16)
            {
                // Inputs of 32 or more land here, since 16 minus them is -16 or lower.
                value = -16;
            }
            return value;
        }

        /// <summary>
        /// Returns true when some camera model on this channel has GetTarget equal to
        /// Nx400Component.CameraOrMicDelivery. Models on the channel with another target are
        /// skipped, and the search continues past them.
        /// </summary>
        private bool CheckDirectCamera(int chNo, out ICommand command)
        {
            bool isExist = false;
            command = null;

            foreach (CameraModel model in this._cameraModels)
            {
                if (model.ChannelId == chNo)
                {
                    if (model.GetTarget == Nx400Component.CameraOrMicDelivery)
                    {
                        // The command is looked up by CameraId under COMMAND_NAME and may be null.
                        // Callers cast a non-null result to ICameraPanTilt.
                        CommandInfo res = EquipmentManager.Instance.QueryCommand(model.CameraId, COMMAND_NAME, null);
                        command = res.Command;
                        isExist = true;
                        break;
                    }
                }
            }

            return isExist;
        }

        // 4ストリーム
        private bool CheckFourStreamMode(int chNo)
        {
            // Only the first model with a matching ChannelId counts: the result is true when its
            // FourStreamMode is 1 and false otherwise. A channel with no model also gives false.
            bool isExist = false;

            foreach (CameraModel model in this._cameraModels)
            {
                if (model.ChannelId == chNo)
                {
                    if (model.FourStreamMode == 1)
                    {
                        isExist = true;
                        break;
                    }
                    else
                    {
                        isExist = false;
                        break;
                    }
                }
            }

            return isExist;
        }

        /// <summary>FishEye4画面対応時の座標パラメータ変換
        /// FishEye１画面の座標パラメータからFishEye４画面の座標に変換します。
        /// </summary>
        /// <param name="pos">座標パラメータ</param>
        /// <returns>４画面の座標パラメータ</returns>
        private Point ChangePosForFishEyeCropFour(int posX, int posY)
        {
            // Treats the input as a grid split at 16 in each axis into four areas. It subtracts
            // the area origin and doubles the offset, so each 16-unit area spreads to 0 to 30; for
            // example, (17, 31) gives (2, 30). Every input falls into exactly one of the four
            // branches.
            Point res = new Point();
            /**************************************
             * ４画面構成
             *  |0   |
             * 0＋－－＋16px
             *  | 16 |
             **************************************/

            //第二象限の領域(16,16～31,31)の場合
            if ((posX >= 16) && (posY >= 16))
            {
                //(16,16)を(0,0)に
                posX = (posX - 16) * 2;
                posY = (posY - 16) * 2;
            }
            //第一象限の領域(0,16～15,31)の場合
            else if ((posX < 16) && (posY >= 16))
            {
                posX = posX * 2;
                posY = (posY - 16) * 2;
            }
            //第四象限の領域(16,0～31,15)の場合
            else if ((posX >= 16) && (posY < 16))
            {
                posX = (posX - 16) * 2;
                posY = posY * 2;
            }
            //第三象限の領域(0,0～15,15)の場合
            else if ((posX < 16) && (posY < 16))
            {
                // Negative inputs also land here and stay negative after doubling.
                posX = posX * 2;
                posY = posY * 2;
            }

            res.X = posX;
            res.Y = posY;

            return res;
        }

        /// <summary>
        /// Disposes and clears the timer under the lock shared with PanTiltClock. A null _timer is
        /// how End and PtPadEnd tell that no move is running, and calling this with no timer does
        /// nothing.
        /// </summary>
        private void StopTimer()
        {
            lock (this)
            {
                if (_timer != null)
                {
                    _timer.Dispose();
                    _timer = null;
                }
            }
        }
        #endregion

        #region "PRIVATE"

        // パンチルト開始機能（Asr500用）
        public virtual void Asr500PanTiltStandby(int chNo) { }
        // パンチルト終了機能（Asr500用）
        public virtual void Asr500PanTiltStandbyEnd() { }
        // パンチルト可否判定機能（Asr500用）
        public virtual bool Asr500PanTiltOpenCheck() { return false; }
        // 直接パンチルト(ダミー処理)
        public virtual void ASR500DirectStart(int chNo, int pan, int tilt, int zoom, string direct, int fourPtzNo) { }
        // プリセット登録(ダミー処理)
        public virtual void ASR500PresetRegRequest(uint chNo, int presetNo, string presetName) { }
        // プリセット設定(ダミー処理)
        public virtual void ASR500PresetSetRequest(uint chNo, uint presetNo) { }
        // プリセット削除(ダミー処理)
        public virtual void ASR500PresetDelRequest(uint chNo, uint presetNo) { }

        #endregion

        #endregion
    }
}
