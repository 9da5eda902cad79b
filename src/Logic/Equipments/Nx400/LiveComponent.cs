/*
 * Starts and stops live video for an Nx400Component on one or more viewer panels. Each panel
 * either goes to the camera's own Live command or has an AxWebMedia control set up to pull the
 * stream from the recorder. The overloads that take a shared-memory name and a Mutex log on
 * through RecorderLogOnWithInfoShare, which records which area slots use which recorder UID.
 * StopLive undoes that per panel through RecorderLogOffWithInfoShare. For recorder panels, a
 * per-format setter builds the CGI start and stop URLs and the transport. StartLive then sets
 * decode size, buffering, audio, SSL, encryption and PTZ options and calls the control's
 * StartLive, which sets HealthCheckResult to SessionAuthorized; StopLive later reads that value to
 * choose a graceful or forced stop.
 */
using System;
using Lorvolin.Bus.Asx.FW.Equipments;
using Lorvolin.Bus.Asx.FW.Exceptions;
using Lorvolin.Bus.Asx.FW.Common;
using Lorvolin.Bus.Asx.FW.APLogLib;
using Lorvolin.Bus.Asx.FW.CgiLib;
using Lorvolin.Bus.Asx.FW.Account;
using Lorvolin.Bus.Asx.Logic.Equipments.Common;
using System.Threading;
using Lorvolin.Bus.Asx.Logic.Equipments.NetworkMic;
using Lorvolin.Bus.Asx.Logic.ASDBRemoteObject;
using Lorvolin.Bus.Asx.Logic.DataModel.OperationDataModel;
using Lorvolin.Bus.Asx.Logic.RegistryRemoteObject;
using AxWEBMEDIALib;


namespace Lorvolin.Bus.Asx.Logic.Equipments.Nx400
{
    /// <summary>
    ///ライブコンポーネントクラス
    ///</summary>
    public class LiveComponent : Lorvolin.Bus.Asx.FW.Common.ICommand, ILive
    {
        /// <summary>
        /// Port label written to MyPortString and AudioMyPortString by the MPEG-4, H.264 and H.265
        /// setters; the JPEG setter does not use it.
        /// </summary>
        private const string PORT_RECORDER = "PORT";
        private const int SLEEP_INTERVAL = 50;
        /// <summary>
        /// Command category passed to PermissionController.QueryCommandCategory; only when that
        /// returns true does a single-panel start reach the pan/tilt and drag-zoom setup.
        /// </summary>
        private const string CATEGORY_TYPE_CONTROL = "control";
        /// <summary>
        /// The equipment this component drives, held as Nx400Component; most members cast it again
        /// to IndependEquipment to reach host, port, proxy, SSL and health-check properties.
        /// </summary>
        private Nx400Component _equipment;
        /// <summary>
        /// The cast throws InvalidCastException for any IEquipment that is not an Nx400Component,
        /// so a wrong equipment type is rejected here rather than at the first call.
        /// </summary>
        public LiveComponent(IEquipment equipment)
        {
            this._equipment = (Nx400Component)equipment;
        }

        /// <summary>
        /// Maps an area number to a local network number from 0 to 3. Below 32 it gives 0 or 1, and
        /// at 32 and above it gives 2 or 3; in each half, a remainder of 0–3 when divided by 8
        /// picks the lower value. Example: area 13 has 13 % 8 = 5 and is below 32, so it returns 1;
        /// area 37 has remainder 5 and is at least 32, so it returns 3. RecorderLogOnWithInfoShare
        /// passes the result to areaNoToShareMemAreaNo as procNo.
        /// </summary>
        int infoShareLocalProcCheck(int areaNo)
        {
            int retNetNo = 0;
            // The remainder test alternates in blocks of four: areas 0–3 give 0, 4–7 give 1, 8–11
            // give 0 again. A negative area number has a remainder below 4 and so returns 0.
            if (areaNo < 32) {
                if (areaNo % 8 < 4) {
                    retNetNo = 0;
                }
                else {
                    retNetNo = 1;
                }
            }
            else {
                if (areaNo % 8 < 4) {
                    retNetNo = 2;
                }
                else {
                    retNetNo = 3;
                }
            }
            return retNetNo;
        }

        /// <summary>
        /// Holds memMutex while it decides whether this start needs a fresh recorder log-on, can
        /// adopt a UID already registered in shared memory, or needs no UID. It then writes the
        /// equipment's UID into every panel's global area slot. The result is a RecorderLogOn
        /// result, LogOnNoConnectCheck or NoNeedUId, and the six-argument StartLive branches on
        /// which one it gets.
        /// </summary>
        private LogOnResult RecorderLogOnWithInfoShare(SharedMemoryName shareMemName, int areaNo, Mutex memMutex, IVideoActiveX[] activeXList)
        {

            // Stays LogOnError only if the catch block runs and ExceptionManager.ThrowException
            // returns instead of throwing.
            LogOnResult logOnResult = LogOnResult.LogOnError;
            bool mutexOwned = false;

            try
            {
                // mutexOwned is set even when WaitMutex returns false. A WaitOne that throws
                // AbandonedMutexException still gives ownership to this thread, so a later release
                // is balanced; with a null mutex, ReleaseMutex does nothing, so the flag has no
                // effect.
                WaitMutex(memMutex);
                mutexOwned = true;

                int rtc = 0;
                // noMulti ends true when the shared-memory name is not one of the four session
                // names, or when any panel shows recorder images. The loop stops at the first such
                // panel. It stays false only if every panel shows camera images under a session
                // name, and also when activeXList is empty. Example: panels [camera, recorder]
                // under SESSION_2 give false, then true and break.
                bool noMulti = false;
                //  パネル分割が1パネルしかない場合、 COMMON_MEMORY_AREA_SESSION_1 or 2 or 3 or 4 を使用する。
                for (int i = 0; i < activeXList.Length; i++) {
                    APLog.Print("Nx400", APLog.LogLevel.Informational, "LiveComponent.StartLive() Ch=" + activeXList[i].ChannelNo + ", LiveImageSorce=" + (_equipment.DisplayImage[activeXList[i].CameraId] == (int)LiveImageSourceType.CameraImage ? "Camera" : "Recorder"));
                    // Only these four names let an all-camera set keep noMulti false; any other
                    // name sets noMulti true at the first panel and ends the loop.
                    if (shareMemName == SharedMemoryName.COMMON_MEMORY_AREA_SESSION_1
                        || shareMemName == SharedMemoryName.COMMON_MEMORY_AREA_SESSION_2
                        || shareMemName == SharedMemoryName.COMMON_MEMORY_AREA_SESSION_3
                        || shareMemName == SharedMemoryName.COMMON_MEMORY_AREA_SESSION_4) {
                        if (_equipment.DisplayImage[activeXList[i].CameraId] == (int)LiveImageSourceType.CameraImage) {
                            noMulti = false;
                        }
                        else {
                            noMulti = true;
                            break;
                        }
                    }
                    else {
                        noMulti = true;
                        break;
                    }
                }

                // rtc asks shared memory for a UID registered to this equipment; the third
                // argument, !noMulti, selects the search variant. rtcOneSelf uses the two-argument
                // overload, which RecorderLogOffWithInfoShare reads as a count of areas. Both
                // results are treated as "not registered" when zero or below.
                rtc = SharedMemoryComponent.EquipmentIDSearch(shareMemName, ((IndependEquipment)_equipment).EquipmentId, !noMulti);
                int rtcOneSelf = SharedMemoryComponent.EquipmentIDSearch(shareMemName, ((IndependEquipment)_equipment).EquipmentId);

                // The left clause reduces to rtc <= 0 || rtcOneSelf <= 0. A fresh log-on happens
                // when that holds and either recorder images are needed (noMulti) or the recorder
                // link is alive with UIDs in use. Example: rtc = 5, rtcOneSelf = 0, noMulti = true
                // gives a fresh log-on. With noMulti false and the link not alive or UIDs unused,
                // NoNeedUId is returned whatever rtc holds.
                if ((rtc <= 0 || (rtc > 0 && rtcOneSelf <= 0)) //IDが未登録
                    && (noMulti || (_equipment.IsAlive && _equipment.IsNoUseUID == false))) {
                    // UID is set to 0 before RecorderLogOn; whatever the log-on leaves in UID is
                    // what the loop below writes to shared memory.
                    _equipment.UID = 0;
                    logOnResult = _equipment.RecorderLogOn(LogOnCondition.LogOn);
                }
                else if (noMulti == false && (_equipment.IsAlive == false || _equipment.IsNoUseUID == true)) {
                    //カメラ切り替えを行う場合にすでにレコーダーとの通信がない場合は新規に開始とし、ＵＩＤ未使用と通知
                    logOnResult = LogOnResult.NoNeedUId; //レコーダＵＩＤ未使用;
                }
                else {
                    // Reached only when rtc and rtcOneSelf are both positive and either noMulti is
                    // true or the link is alive with UIDs in use. The registered UID is adopted
                    // without calling RecorderLogOn, and LogOnNoConnectCheck is passed on by
                    // StartLive to StartStatus.
                    _equipment.UID = rtc;
                    logOnResult = LogOnResult.LogOnNoConnectCheck; //カメラ切り替えの場合
                }

                //プロセスを追加
                int localNetNo = infoShareLocalProcCheck(areaNo);
                // Each panel's Tag, cast to int, is offset by the local network number into a
                // global slot, and the current UID is written there. Example: areaNo 13 gives
                // local number 1, so a panel with Tag 2 is written to slot 6. On the NoNeedUId
                // path, the UID written is the value that was there before this call.
                foreach (IVideoActiveX activeX in activeXList) {
                    //グローバルを算出
                    int globalNo = areaNoToShareMemAreaNo(localNetNo, (int)activeX.Tag);
                    //プロセスを追加
                    SharedMemoryComponent.EquipmentIDProcPartSet(shareMemName, ((IndependEquipment)_equipment).EquipmentId, globalNo, _equipment.UID);
                }

                // Released on the normal path before returning; clearing mutexOwned stops the
                // catch block from releasing a second time.
                ReleaseMutex(memMutex);
                mutexOwned = false;

            }
            catch (Exception ex)
            {
                // Releases only when the wait has run and the normal release has not.
                // Mutex.ReleaseMutex throws ApplicationException when the calling thread does not
                // own the mutex.
                if (mutexOwned)
                {
                    ReleaseMutex(memMutex);
                }
                APLog.Print("Nx400", APLog.LogLevel.Informational, "LiveComponent.RecorderLogOnWithInfoShare() ★Exception ex=" + ex.ToString());
                // The exception is logged and handed to ExceptionManager instead of being rethrown
                // here; if ThrowException returns, the method returns the result reached so far.
                ExceptionManager.Instance.ThrowException(ex);
            }

            return logOnResult;
        }

        /// <summary>
        /// Undoes one panel's shared-memory registration; areaNo here is a global slot number. For
        /// MonitorDisconnect, LogonError, ExtAppTerminate and SwitchChange it never logs off the
        /// recorder; it writes 0 to the slot only when more than one registration remains. For
        /// every other status, including NoError, it writes 0 to the slot, counts what remains, and
        /// then calls RecorderLogOff or RecorderLogOffNotReleaseUId.
        /// </summary>
        private void RecorderLogOffWithInfoShare(NetworkErrorStatus networkErrorStatus, SharedMemoryName shareMemName, int areaNo, Mutex memMutex)
        {
            int proc = 0;
            bool mutexOwned = false;
            try
            {
                //切り替え時のログオフ処理なので、これ以外の場合はログオフ処理のみ実施
                bool logOffOnly = false;
                // Only the four listed statuses set logOffOnly; any other NetworkErrorStatus value
                // takes the default branch and the full path below.
                switch (networkErrorStatus) {
                    case NetworkErrorStatus.MonitorDisconnect:
                    case NetworkErrorStatus.LogonError:
                    case NetworkErrorStatus.ExtAppTerminate:
                    case NetworkErrorStatus.SwitchChange:
                        logOffOnly = true;
                        break;
                    default:
                        break;
                }

                // Full path: under the mutex, the slot is set to 0, then the two-argument
                // EquipmentIDSearch is read as the number of areas still registered for this
                // equipment.
                if (!logOffOnly) {
                    WaitMutex(memMutex);
                    mutexOwned = true;
                    //プロセスをクリア
                    SharedMemoryComponent.EquipmentIDProcPartSet(shareMemName, ((IndependEquipment)_equipment).EquipmentId, areaNo, proc);
                    //エリア件数取得
                    int areaCnt = SharedMemoryComponent.EquipmentIDSearch(shareMemName, ((IndependEquipment)_equipment).EquipmentId);
                    // The mutex is released before the log-off call, so RecorderLogOff and
                    // RecorderLogOffNotReleaseUId run without holding it.
                    ReleaseMutex(memMutex);
                    mutexOwned = false;
                    // A count of zero or less calls RecorderLogOff; a positive count calls
                    // RecorderLogOffNotReleaseUId. Example: two panels registered and one stops,
                    // so the search returns 1 after the slot is zeroed and the second call is
                    // made.
                    if (areaCnt <= 0) {
                        _equipment.RecorderLogOff(networkErrorStatus);
                    }
                    else {
                        _equipment.RecorderLogOffNotReleaseUId(networkErrorStatus);
                    }
                }
                else {
                    //他に使用中のエリアがある場合のみプロセスをクリア
                    WaitMutex(memMutex);
                    mutexOwned = true;
                    // A separate count; with one registration or none, the slot is left as it is,
                    // so the last remaining area keeps its entry.
                    int count = SharedMemoryComponent.EquipmentIDSearchCount(shareMemName, ((IndependEquipment)_equipment).EquipmentId);
                    if (count > 1) {
                        proc = 0;
                        SharedMemoryComponent.EquipmentIDProcPartSet(shareMemName, ((IndependEquipment)_equipment).EquipmentId, areaNo, proc);
                    }
                    ReleaseMutex(memMutex);
                    mutexOwned = false;
                }
            }
            catch (Exception ex)
            {
                // Same guarded release as in RecorderLogOnWithInfoShare. On the logOffOnly path
                // the lock covers both shared-memory calls, so a failure in either still releases
                // it here.
                if (mutexOwned)
                {
                    ReleaseMutex(memMutex);
                }
                APLog.Print("Nx400", APLog.LogLevel.Informational, "LiveComponent.RecorderLogOffWithInfoShare() ★Exception ex=" + ex.ToString());
                ExceptionManager.Instance.ThrowException(ex);
            }


        }

        /// <summary>
        /// Returns WaitOne's result, or false when mutex is null or the wait ends with
        /// AbandonedMutexException. In the abandoned case this thread already owns the mutex, so
        /// the callers' later release stays balanced. WaitOne with no timeout blocks until the
        /// mutex is free.
        /// </summary>
        private static bool WaitMutex(Mutex mutex)
        {
            try
            {
                if (mutex != null)
                {
                    return mutex.WaitOne();
                }
            }
            catch (AbandonedMutexException ex)
            {
                APLog.Print("Program.WaitMutex", APLog.LogLevel.Informational, ex.ToString());
            }
            // Reached with a null mutex or after an abandoned-mutex exception; no caller in this
            // class uses the returned value.
            return false;
        }

        /// <summary>
        /// Releases only a non-null mutex. Only AbandonedMutexException is caught here; an
        /// ApplicationException from releasing an unowned mutex goes on to the caller's catch
        /// block.
        /// </summary>
        private static void ReleaseMutex(Mutex mutex)
        {
            try
            {
                if (mutex != null)
                {
                    mutex.ReleaseMutex();
                }
            }
            catch (AbandonedMutexException ex)
            {
                APLog.Print("Program.ReleaseMutex", APLog.LogLevel.Informational, ex.ToString());
            }
        }



        /// <summary>
        /// Shared-memory start. The order is: mark panels PlayBegin, log on through
        /// RecorderLogOnWithInfoShare, report with StartStatus, then set up and start each panel.
        /// Returns false when the log-on result is not LogOnSuccess, LogOnNoConnectCheck or
        /// NoNeedUId; otherwise returns true after the panel loop. notStartSST adds the
        /// StartLiveWaitTime delay before each recorder panel starts.
        /// </summary>
        public bool StartLive(IVideoActiveX[] activeX, int screenNumber,
            SharedMemoryName shareMemName, int areaNo, Mutex memMutex, bool notStartSST)
        {
            _equipment.IsStopPlay = true;
            // time holds Environment.TickCount in milliseconds. Later subtractions give the
            // elapsed time even across the counter's wrap, as long as int arithmetic is unchecked.
            int time = Environment.TickCount;
            APLog.Print("Nx400", APLog.LogLevel.Informational, "LiveComponent.StartLive() Start ip=" + ((IndependEquipment)_equipment).HostName);
            if (activeX == null)
            {
                throw new ArgumentNullException("activeX");
            }

            // Every panel is set to PlayBegin before the log-on, so a failed log-on returns with
            // all panels still in that state.
            for (int num = 0; num < activeX.Length; num++)
            {
                activeX[num].Status = VideoActiveXStatus.PlayBegin;
            }
            // Both Status and Status.Data are null-checked before Sleep is cleared.
            if (_equipment.Status != null && _equipment.Status.Data != null) {
                _equipment.Status.Data.Sleep = false;
            }
            // areaNo is the caller's area number; inside the log-on it becomes a local network
            // number. StopLive later receives that local number directly as procNo.
            LogOnResult retLogOnResult = RecorderLogOnWithInfoShare(shareMemName, areaNo, memMutex, activeX);
            // A fresh log-on and an adopted UID both start status reporting, with the last
            // argument false.
            if (retLogOnResult == LogOnResult.LogOnSuccess || retLogOnResult == LogOnResult.LogOnNoConnectCheck) {
            	_equipment.StartStatus(retLogOnResult, shareMemName, areaNo, memMutex, false);
            }
            else if (retLogOnResult == LogOnResult.NoNeedUId){//レコーダＵＩＤ未使用
                // NoNeedUId means every panel is camera-sourced under a session name and the
                // recorder link is not alive or not using UIDs. The registration is undone with
                // NoError, which takes the full path and writes 0 to slot areaNo as passed.
                // StartStatus is then called with true.
                APLog.Print("Nx400", APLog.LogLevel.Informational, "LiveComponent.StartLive() レコーダＵＩＤ未使用");
            	RecorderLogOffWithInfoShare(NetworkErrorStatus.NoError, shareMemName, areaNo, memMutex);
				_equipment.StartStatus(retLogOnResult, shareMemName, areaNo, memMutex, true);         	
            }
            else
            {       //ログオン失敗
                // Log-on failure: the elapsed time is only logged, the network-error event fires
                // before StartStatus, and no panel is set up.
                time = Environment.TickCount - time;
                APLog.Print("Nx400", APLog.LogLevel.Informational, "LiveComponent.StartLive() ★ログイン失敗=" + retLogOnResult);
                //共通代替画像表示制御を追加
                _equipment.FireNetworkErrorEvent(NetworkErrorStatus.LogonError, retLogOnResult);
                //SST通知----->
                _equipment.StartStatus(retLogOnResult, shareMemName, areaNo, memMutex, false);
                APLog.Print("Nx400", APLog.LogLevel.Informational, "LiveComponent.StartLive() End ip=" + ((IndependEquipment)_equipment).HostName + ", time=" + time);
				return false;
            }

            // The recorder live rate for this layout is computed once; only JPEG panels use it,
            // divided by 10.
            int m_iFrameRate = FrameRateCalculation.GetRecorderLiveRate(screenNumber, ((IndependEquipment)_equipment).AllFrameRate);

            for (int num = 0; num < activeX.Length; num++)
            {
                // A panel that belongs to other equipment throws in the middle of the loop; panels
                // earlier in the array have already been started and keep running.
                if (((IndependEquipment)_equipment).EquipmentId != activeX[num].EquipmentId)
                {
                    throw new ArgumentException("機器IDと一致しないActiveXが渡されました。");
                }

                APLog.Print("Nx400", APLog.LogLevel.Informational, "LiveComponent.StartLive() Ch=" + activeX[num].ChannelNo + ", LiveImageSorce=" + (_equipment.DisplayImage[activeX[num].CameraId] == (int)LiveImageSourceType.CameraImage ? "Camera" : "Recorder"));
                // Camera-sourced panels go to the camera's own Live command one at a time, with
                // notStartSST false. If that command is not Available, the panel is skipped
                // without error and the method still returns true.
                if (
                _equipment.DisplayImage[activeX[num].CameraId] == (int)LiveImageSourceType.CameraImage)
                {
                    // 表示画像がカメラ情報の場合
                    CommandInfo cameraComponentInfo = EquipmentManager.Instance.QueryCommand(activeX[num].CameraId, "Live", null);
                    if (cameraComponentInfo.CommandStatus == CommandStatus.Available)
                    {
                        (cameraComponentInfo.Command as ILive).StartLive(new IVideoActiveX[1] { activeX[num] }, screenNumber, shareMemName, areaNo, memMutex,
                            false);
                    }
                }
                else
                {

                    // The panel's AxHost must be an AxWebMedia; the cast throws otherwise.
                    AxWebMedia activeXCtrl = (AxWebMedia)activeX[num].AxHost;
                    short channelNo = activeX[num].ChannelNo;
                    int imageFormat = _equipment.ImageFormat[activeX[num].CameraId];

                    // The camera's image format picks the setter that fills URLs, ports and
                    // transport. Any other format throws ArgumentException("CompressType") after
                    // the log-on has already succeeded.
                    switch (imageFormat)
                    {
                        case (int)ImageFormat.Format_JPEG:
                            // Integer division: a live rate of 75 gives 7, and any rate below 10
                            // gives 0.
                            webVideoJpegSet(channelNo, activeXCtrl, m_iFrameRate / 10);
                            break;
                        case (int)ImageFormat.Format_MPEG4:
                            webVideoMpegSet(channelNo, activeXCtrl);
                            break;
                        case (int)ImageFormat.Format_H264:
                            webVideoH264Set(channelNo, activeXCtrl, screenNumber);
                            break;
						case (int)ImageFormat.Format_H265:
                            webVideoH265Set(channelNo, activeXCtrl, screenNumber);
                            break;
                        default:
                            throw new System.ArgumentException("CompressType");
                    }

                    //魚眼補正
                    if (activeX[num].FishEyeDecodeEnabled == 1) {
                        //保護処理　フィットしていない場合は「16：9マックス幅調整」に変更
                        if (activeX[num].ImageFitToControl == 0) {
                            activeX[num].ImageFitToControl = 2;
                        }
                        // The fit value is corrected before SetFishEyeCrop runs, so the crop uses
                        // the adjusted setting. Panels without fisheye decoding clear the fisheye
                        // max rate instead; the graceful StopLive path also clears it.
                        _equipment.SetFishEyeCrop((WebMediaActiveX)activeX[num], false, true);
                    }
                    else {
                        //通常の場合は、魚眼補正用MAX値をクリアする。
                        ((WebMediaActiveX)activeX[num]).ClearFishEyeDecodeMaxRate();
                    }
                    

                    //デコードモード
                    if (!activeX[0].PcMorEnable)
                    {
                        // Decode mode reads PcMorEnable and Monitor from the first panel for every
                        // panel, but LayoutType and QuoridorType from the current one.
                        activeXCtrl.MPEG4DecMode = FrameRateCalculation.GetMpeg4DecModeForRecorder(screenNumber, activeX[0].Monitor, activeX[num].LayoutType, activeX[num].QuoridorType);
                    }
                    else
                    {
                        int pcMorFrameRate = PCMORComponent.Instance.PcMorFrameRate;
                        // With PC MOR enabled, the layout is ignored: a PcMorFrameRate of 1
                        // selects Full30fpsAll, and any other value selects Quad15fpsAll.
                        if (pcMorFrameRate == 1)
                        {
                            activeXCtrl.MPEG4DecMode = (int)FrameRateCalculation.Mpeg4DecMode.Full30fpsAll;
                        }
                        else
                        {
                            activeXCtrl.MPEG4DecMode = (int)FrameRateCalculation.Mpeg4DecMode.Quad15fpsAll;
                        }
                    }

					// Dot-by-dot applies when the first panel has it on and screenNumber is at
					// most the DotByDot_PanelNumber constant; with a constant of 4, screenNumber
					// values up to 4 qualify. The decode size then comes from
					// DecodeSizeCalculation, using the H.265 overload for H.265 streams, and
					// DotByDotView is switched on.
					int DecWidth;
                    int DecHeight;
                    //1ドット対応
                    if (activeX[0].DotByDotMode == (int)DecodeSizeCalculation.DotByDot.On
                            && ConstantManager.Instance.GetAsInt("DotByDot_PanelNumber") >= screenNumber) {

                        if (imageFormat == (int)ImageFormat.Format_H265) {
                            DecWidth = DecodeSizeCalculation.GetDecWidth(screenNumber, DecodeSizeCalculation.DotByDot.On, activeX[num].LayoutType, activeX[num].QuoridorType, DecodeSizeCalculation.ImageFormat.H265);
                            DecHeight = DecodeSizeCalculation.GetDecHeight(screenNumber, DecodeSizeCalculation.DotByDot.On, activeX[num].LayoutType, activeX[num].QuoridorType, DecodeSizeCalculation.ImageFormat.H265);
                        }
                        else {
                            DecWidth = DecodeSizeCalculation.GetDecWidth(screenNumber, DecodeSizeCalculation.DotByDot.On, activeX[num].LayoutType, activeX[num].QuoridorType );
                            DecHeight = DecodeSizeCalculation.GetDecHeight(screenNumber, DecodeSizeCalculation.DotByDot.On, activeX[num].LayoutType, activeX[num].QuoridorType );
                        }
                        
                        activeXCtrl.MPEG4DecWidth = DecWidth;
                        activeXCtrl.MPEG4DecHeight = DecHeight;
                        activeXCtrl.DotByDotView((int)DecodeSizeCalculation.DotByDot.On);
                    }
                    else {

                        // Fixed sizes when dot-by-dot is off. The single-panel case, and the
                        // three-panel layout for a Half area without a quoridor, start at 2992 ×
                        // 2992. They are raised to 4000 × 3000 only if every check below passes.
                        if ((screenNumber == (int)DecodeSizeCalculation.PanelCount.OneScreen)
                            || (screenNumber == (int)DecodeSizeCalculation.PanelCount.Trio && activeX[num].LayoutType == AreaLayoutType.Half && activeX[num].QuoridorType != AreaQuoridorType.Exist)) {

                            //１画面４Ｋ対応【通常モード】
                            activeXCtrl.MPEG4DecWidth = 2992;
                            activeXCtrl.MPEG4DecHeight = 2992;
                            // All four must hold: the registry DecodeMode equals Quality, the
                            // OS-version check returns at least 1, the OS is 64-bit, and the
                            // memory check against EnhancedModeEnableMemory returns at least 1.
                            // The && operator short-circuits, so later checks run only while
                            // earlier ones pass. If any check fails, the size stays 2992 × 2992.
                            if (RegistryRemoteObjectManager.Instance.ASDB.GetIntRegistry("ASM300_Setting", "DecodeMode") == (int)DecodeSizeCalculation.DecodeMode.Quality
                                && ConstantManager.Instance.CheckOSVersion(ConstantManager.Instance.GetAsString("QSVEnableVersion")) >= 1
                                && System.Environment.Is64BitOperatingSystem
                                && ConstantManager.Instance.CheckTotalVisibleMemorySize(
                                        ConstantManager.Instance.GetAsString("EnhancedModeEnableMemory")) >= 1) {

                                activeXCtrl.MPEG4DecWidth = 4000;
                                activeXCtrl.MPEG4DecHeight = 3000;

                            }

                        }
                        else {
                            // Every other layout starts at 1280 × 960. The branches below are
                            // tested in order and override it; a layout none of them matches keeps
                            // 1280 × 960.
                            activeXCtrl.MPEG4DecWidth = 1280;
                            activeXCtrl.MPEG4DecHeight = 960;
                            // Twin is matched first, so a two-panel layout never reaches the
                            // quoridor or Half branches.
                            if (screenNumber == (int)DecodeSizeCalculation.PanelCount.Twin) {
                                //２画面
                                activeXCtrl.MPEG4DecWidth = 2048;
                                activeXCtrl.MPEG4DecHeight = 2048;
                            }
							else if ((screenNumber == (int)DecodeSizeCalculation.PanelCount.Trio
                                || screenNumber == (int)DecodeSizeCalculation.PanelCount.Quad
                                || screenNumber == (int)DecodeSizeCalculation.PanelCount.Five
                                || screenNumber == (int)DecodeSizeCalculation.PanelCount.Seven
                                || screenNumber == (int)DecodeSizeCalculation.PanelCount.Nine)
                                && activeX[num].QuoridorType == AreaQuoridorType.Exist) {
                                // +quadrant 3点・4点・5点・7点・9点（前後左右異なるサイズ）
                                activeXCtrl.MPEG4DecWidth = 1280;
                                // Quoridor layouts with 3, 4, 5, 7 or 9 panels get 1280 × 1920.
                                // Because this branch comes first, a Quad layout with a quoridor
                                // gets this size and not the 1920 × 1280 below.
                                activeXCtrl.MPEG4DecHeight = 1920;
                            }
                            else if (
                                ((screenNumber == (int)DecodeSizeCalculation.PanelCount.Quad)
                                || (screenNumber == (int)DecodeSizeCalculation.PanelCount.Nine && activeX[num].LayoutType == AreaLayoutType.Half && activeX[num].QuoridorType != AreaQuoridorType.Exist)
                                || (screenNumber == (int)DecodeSizeCalculation.PanelCount.Sixteen && activeX[num].LayoutType == AreaLayoutType.Half )
                                || (screenNumber == (int)DecodeSizeCalculation.PanelCount.Twenty_nine && activeX[num].LayoutType == AreaLayoutType.Half ))) {
                                //ハーフモード注意                   
                                activeXCtrl.MPEG4DecWidth = 1920;
                                // Reached by Quad without a quoridor, Nine with Half and no
                                // quoridor, and Sixteen or Twenty_nine with Half.
                                activeXCtrl.MPEG4DecHeight = 1280;
                            }
                            else if (screenNumber >= (int)DecodeSizeCalculation.PanelCount.E_Mode) {
                                activeXCtrl.MPEG4DecWidth = 320;
                                activeXCtrl.MPEG4DecHeight = 320;
                            }
                        }

                        // Electronic zoom is switched on only on this non-dot-by-dot path; in
                        // dot-by-dot, EleZoom keeps whatever value the control already had.
                        activeXCtrl.DotByDotView((int)DecodeSizeCalculation.DotByDot.Off);
                        activeXCtrl.EleZoom = (int)EleZoom.On;
                    }

           			// Audio starts off. It is switched on only when the panel can play audio and
           			// the equipment's audio setting is on; bit rate and interval come from
           			// per-camera tables keyed by CameraId.
           			activeXCtrl.AudioMode = (int)AudioMode.Off;
                    activeXCtrl.RecorderType = (int)RecorderType.RecorderType;
                    
                    if (activeX[num].AudioPossibleScreen && _equipment.AudioSetting)
                    {
                        activeXCtrl.AudioMode = (int)AudioMode.On;
                        activeXCtrl.Mute = activeX[num].MuteLevel;
                        activeXCtrl.Volume = activeX[num].VolumeLevel;
                        activeXCtrl.VoiceBitRate = _equipment.AudioBitrate[activeX[num].CameraId];
                        activeXCtrl.VoiceInterval = _equipment.AudioInterval[activeX[num].CameraId];
                        activeXCtrl.VoiceFormat = (int)VoiceFormat.ADPCM;
                        activeXCtrl.VoiceBuffer = (int)VoiceBuffer.Buffer500;
                    }

                    //デコーダ利用モード かならず DecodeBufferCount の前にやること
				    activeXCtrl.H264DecoderType = DecodeSizeCalculation.GetH264DecoderType(
                            _equipment.CameraDispCatalogName[activeX[num].CameraId], 
                            screenNumber, 
                            activeX[num].LayoutType);
                    // The HEVC decoder type depends only on the camera's display catalog name,
                    // while the H.264 type also depends on screen count and layout. Both are set
                    // before DecodeBufferCount, which reads H264DecoderType back from the control.
                    activeXCtrl.HEVCDecoderType = DecodeSizeCalculation.GetH265DecoderType(_equipment.CameraDispCatalogName[activeX[num].CameraId]);

                    // H.265 streams use the ImageFormat.H265 overload of GetDecodeBufferCount, and
                    // every other format uses the four-argument form. MPEG4FluctionCtrl is read
                    // back from the control and is not set in this method.
                    if (imageFormat == (int)ImageFormat.Format_H265) {
                        activeXCtrl.DecodeBufferCount = DecodeSizeCalculation.GetDecodeBufferCount(
                        screenNumber, activeXCtrl.MPEG4FluctionCtrl, activeXCtrl.H264DecoderType, _equipment.InternetModeSetting, DecodeSizeCalculation.ImageFormat.H265);
                    
                    }
                    else {
                        activeXCtrl.DecodeBufferCount = DecodeSizeCalculation.GetDecodeBufferCount(
                            screenNumber, activeXCtrl.MPEG4FluctionCtrl, activeXCtrl.H264DecoderType, _equipment.InternetModeSetting);
                    }

                    // Outside internet mode, 4K2K and multisensor cameras (matched on
                    // CameraCatalogName) take fixed buffering times from constants. Every other
                    // case, including any camera in internet mode, uses the computed
                    // GetReceiveWaitTime.
                    if (!this._equipment.InternetModeSetting
                        && _equipment.CameraCatalogName[activeX[num].CameraId] == Common.CameraType.CAMERA_4K2K.ToString()) {
                        //4K2K対応用のバッファリング時間を読み込む
                        activeXCtrl.ReceiveWaitTime = ConstantManager.Instance.GetAsInt("4K2KCameraReceiveBufferTime");
                    }

                    else if (!this._equipment.InternetModeSetting
                        && _equipment.CameraCatalogName[activeX[num].CameraId] == Common.CameraType.MULTISENSOR_CAMERA.ToString()) {
                        //マルチセンサーカメラ対応用のバッファリング時間を読み込む
                        activeXCtrl.ReceiveWaitTime = ConstantManager.Instance.GetAsInt("MultiSensorCameraReceiveBufferTime");
                    }
                    else {
                        activeXCtrl.ReceiveWaitTime = DecodeSizeCalculation.GetReceiveWaitTime(
                                screenNumber, activeXCtrl.MPEG4FluctionCtrl, activeXCtrl.H264DecoderType, this._equipment.InternetModeSetting);
                    }

                    // Logs the values the control now holds, after the decoder type, buffer count
                    // and wait time have been applied.
                    APLog.Print("Nx400", APLog.LogLevel.Informational, "LiveComponent.StartLive() 画面数：" + screenNumber +
                        ", H264DecoderType = " + activeXCtrl.H264DecoderType.ToString() +
                        ", MPEG4FluctionCtrl=" + activeXCtrl.MPEG4FluctionCtrl);
                    APLog.Print("Nx400", APLog.LogLevel.Informational, "LiveComponent.StartLive() DecodeBufferCount = " + activeXCtrl.DecodeBufferCount);
                    APLog.Print("Nx400", APLog.LogLevel.Informational, "LiveComponent.StartLive() ReceiveWaitTime = " + activeXCtrl.ReceiveWaitTime);

                    // The pull and health-check URLs are blanked after the format setter has run.
                    // The setters do not write these five properties, so only the URLs they did
                    // build stay on the control.
                    activeXCtrl.H264PullUrl = "";
                    activeXCtrl.HTTPPullUrl = "";
                    activeXCtrl.MPEG4PullUrl = "";
                    activeXCtrl.AudioHealthCheckUrl = "";
                    activeXCtrl.HealthCheckUrl = "";

                    // G2waySuprk3 ネットワークマイク連携カメラの場合は単方向の音声ストリームを停止して
                    // ネットマイク用の音声ストリームを開始する
                    if (_equipment.AudioSetting && ((WebMediaActiveX)activeXCtrl).AudioPossibleScreen
                            && _equipment.MicInfo[activeX[num].CameraId].CheckNetworkMicLinkageCamera()
                            && _equipment.ImageFormat[activeX[num].CameraId] != (int)ImageFormat.Format_JPEG) {
                        // Requires equipment audio on, an audio-capable panel (read through the
                        // WebMediaActiveX cast), a mic-linked camera and a non-JPEG stream. The
                        // linkage properties are set first; then the panel's extraction audio is
                        // cleared and its previous noise reduction is restored.
                        activeX[num].UsedNetworkMic = true;  // 音声デコード同期が取れるまでマルチパネルで同期取りしない

                        // ネットマイク連携構成の場合の連携プロパティ
                        _equipment.MicInfo[activeX[num].CameraId].SetNetworkMicCommon(activeXCtrl);

                        // トーク取得・配信設定の初期化
                        ExtractionAudioManager.Instance.ClearExtractionAudio(activeX[num]);
                        ExtractionAudioManager.Instance.SetPrevNoiseReduction(activeX[num], activeX[num].CameraId);
                    }
				
                    // Interpolation follows the first panel's HalfTone for every panel: Medium
                    // when it is on, Off otherwise.
                    if (activeX[0].HalfTone == (int)HalfTone.On)
                    {
                           activeXCtrl.InterpolationMode = (int)InterpolationMode.Medium;
                    }
                    else
                    {
                        activeXCtrl.InterpolationMode = (int)InterpolationMode.Off;
                    }

                    // SleepChkTime is set to 0 only in this overload. OutputWebMediaProperty runs
                    // before the SSL, SD and encryption properties below are assigned.
                    activeXCtrl.SleepChkTime = 0;
                    ((WebMediaActiveX)activeXCtrl).OutputWebMediaProperty();

                    // Taken once per panel just before the learning check and compared with
                    // LastTimePlay.Gmt; StopLive stores LastTimePlay from FrameDate.
                    DateTime timeOfInvokeNow = DateTime.UtcNow;

                    // Learning can restart only for panels in Continuance mode with PC MOR enabled
                    // and a stored LastTimePlay; any other panel keeps its current learning state.
                    if (activeX[num].MORInitialLearnMode == (int)PCMORComponent.MORInitialLearningMode.Continuance
                            && activeX[num].PcMorEnable == true
                            && activeX[num].LastTimePlay != null) {
                        // Restarts when now lies outside LastTimePlay ±
                        // PC_MOR_CONTINUATION_LEARN_TIME minutes. Example with a value of 10 and
                        // last play at minute 0: now at minute 5 keeps learning, while now at
                        // minute 11, or at minute −11 after the clock was set back, restarts it.
                        if (timeOfInvokeNow > activeX[num].LastTimePlay.Gmt.AddMinutes(PCMORComponent.Instance.PC_MOR_CONTINUATION_LEARN_TIME)
                        || timeOfInvokeNow < activeX[num].LastTimePlay.Gmt.AddMinutes(PCMORComponent.Instance.PC_MOR_CONTINUATION_LEARN_TIME * -1)) {
                            // 学習継続がONかつ、最終再生時間 +10分 を過ぎていれば 学習を初期化
                            // 学習継続がONかつ、最終再生時間 -10分 を未来だったら 学習を初期化
                            activeX[num].StartMORInitialLearn();

                            // The raw image size at restart is stored as the learning's reference
                            // size.
                            activeX[num].prevMorLearnImageWidth = activeX[num].RawImageWidth;
                            activeX[num].prevMorLearnImageHeight = activeX[num].RawImageHeight;

                        }
                    }
                        // SSLの場合の、プロパティ設定
                    if (((IndependEquipment)_equipment).ChildType == "Camera") {
                        // For camera-type equipment, SSL is chosen per camera; a camera missing
                        // from SslList leaves the scheme properties unchanged. In both branches
                        // IgnoreSSLError is set to Security.Valid; only the video and audio RTSP
                        // scheme changes, between Tls and Rtsp.
                        if (_equipment.SslList.ContainsKey(activeX[num].CameraId)) { 
                            if (_equipment.SslList[activeX[num].CameraId]) {
                                ((WebMediaActiveX)activeXCtrl).IgnoreSSLError = (int)Security.Valid;
                                ((WebMediaActiveX)activeXCtrl).RTSPScheme = (int)IndependEquipment.Protocol.Tls;
                                ((WebMediaActiveX)activeXCtrl).RTSPSchemeAudio = (int)IndependEquipment.Protocol.Tls;
                            }
                            else {
                                ((WebMediaActiveX)activeXCtrl).IgnoreSSLError = (int)Security.Valid;
                                ((WebMediaActiveX)activeXCtrl).RTSPScheme = (int)IndependEquipment.Protocol.Rtsp;
                                ((WebMediaActiveX)activeXCtrl).RTSPSchemeAudio = (int)IndependEquipment.Protocol.Rtsp;
                            }
                        }
                    }
                    else {

                        // Non-camera equipment uses its single SslFlag for every panel, with the
                        // same two property sets as above.
                        if (((IndependEquipment)_equipment).SslFlag) {
                            ((WebMediaActiveX)activeXCtrl).IgnoreSSLError = (int)Security.Valid;
                            ((WebMediaActiveX)activeXCtrl).RTSPScheme = (int)IndependEquipment.Protocol.Tls;
                            ((WebMediaActiveX)activeXCtrl).RTSPSchemeAudio = (int)IndependEquipment.Protocol.Tls;
                        }
                        else {
                            ((WebMediaActiveX)activeXCtrl).IgnoreSSLError = (int)Security.Valid;
                            ((WebMediaActiveX)activeXCtrl).RTSPScheme = (int)IndependEquipment.Protocol.Rtsp;
                            ((WebMediaActiveX)activeXCtrl).RTSPSchemeAudio = (int)IndependEquipment.Protocol.Rtsp;
                        }
                    }

                    // SD録画モード
                    ((WebMediaActiveX)activeXCtrl).SDRecorderMode = (int)SDRecorderMode.Off;

                    // 動的暗号化対応
                    if (_equipment.CipherList.ContainsKey(activeX[num].CameraId)) {
                        // Encryption changes only for cameras listed in CipherList. If the entry
                        // is true, the key is applied when CipherKeyList has one, and nothing is
                        // set otherwise. If it is false, SetAESPassword receives an empty string.
                        // Cameras not in CipherList keep the control's current setting.
                        if (_equipment.CipherList[activeX[num].CameraId]) {
                            // 暗号化
                            if (_equipment.CipherKeyList.ContainsKey(activeX[num].CameraId)) {
                                ((WebMediaActiveX)activeXCtrl).SetAESPassword(_equipment.CipherKeyList[activeX[num].CameraId]);
                            }
                        }
                        else {
                            // 暗号化条件が、解除かつ、Prvateキーがない場合は解除する。
                            ((WebMediaActiveX)activeXCtrl).SetAESPassword("");
                        }
                    }

                    APLog.Print("Nx400", APLog.LogLevel.Informational, "LiveComponent.StartLive() axWebMedia.StartLive() Start");
                    int StartLiveTime = Environment.TickCount;
                    //--------------------ライブ再生開始--------------------
                    int beforePort = activeXCtrl.UDPPort;
                    //待機時間を置いて起動する
                    int waitTime = ConstantManager.Instance.GetAsInt("StartLiveWaitTime");
                    // The delay runs once per recorder panel, so it adds up: with
                    // StartLiveWaitTime 200 and three recorder panels, the method sleeps 600 ms in
                    // total. A zero or negative constant skips it.
                    if (notStartSST && waitTime > 0){ //未起動分のみ
                        System.Threading.Thread.Sleep(waitTime);
                    }
                    // The control can end up on a different UDP port after starting; when the port
                    // changes, RandomUdpPort is told which port is now in use. The JPEG setter
                    // never assigns UDPPort, so for JPEG the comparison uses whatever the control
                    // already held.
                    activeXCtrl.StartLive();
                    int afterPort = activeXCtrl.UDPPort;
                    if (beforePort != afterPort) {
                        RandomUdpPort.SetCurPort(afterPort);
                    }

                    int EndLiveTime = Environment.TickCount;
                    EndLiveTime = EndLiveTime - StartLiveTime;
                    // After this log, HealthCheckResult becomes SessionAuthorized. StopLive checks
                    // that value, together with a non-empty Uid, to choose StopLive over
                    // StopLiveCompel.
                    APLog.Print("Nx400", APLog.LogLevel.Informational, "LiveComponent.StartLive() axWebMedia.StartLive() End time=" + EndLiveTime);

                    ((IndependEquipment)_equipment).HealthCheckResult = HealthCheckStatus.SessionAuthorized;

                    //レイアウトモードによって表示画像を切り替えたときに動的にパン・チルトのボタンを使えなくする。
                    //SST_EQPTID_NO_ERROR 以外のエラー時はパン・チルトなどのボタン操作不可
                    if (screenNumber == (int)DecodeSizeCalculation.PanelCount.OneScreen //1画面のみ
                        && PermissionController.Instance.QueryCommandCategory(CATEGORY_TYPE_CONTROL) == true //カメラ操作権があり
                        && activeX[0].DotByDotMode != (int)DecodeSizeCalculation.DotByDot.On)
                    {
                        // This setup runs only for a single-panel layout, with control permission
                        // and dot-by-dot off. controllable needs three things: the panel is on the
                        // viewer monitor or LiveMonitorPTZEnable is not Disable; the panel is not
                        // in a sequence; and one of the two lineup conditions holds. The second
                        // lineup also needs its PTZ-enable constant to be non-zero.
                        bool controllable = false;
                        if (activeX[num].Monitor == (int)IndependEquipment.MonitorSetting.SetToViewer
                        || ConstantManager.Instance.GetAsInt("LiveMonitorPTZEnable") != (int)IndependEquipment.MonitorDispPTZEnable.Disable)
                        {
                            if (!activeX[num].Sequence)
                            {
                                if (ConstantManager.Lineup == ConstantManager.ProductLineType.NX300
                                    || (ConstantManager.Lineup == ConstantManager.ProductLineType.NX290 && ConstantManager.Instance.GetAsInt("ASM20PTZEnable") != 0)) {
                                    controllable = true;
                                }
                            }
                        }

                        if (controllable) {
                            // 操作許可
                            APLog.Print("Nd400", APLog.LogLevel.Informational, "LiveComponent.StartLive() カメラ操作可能");

                            CameraModel cameraModel = null;
                            // Camera info is fetched by reference, and a null model disables drag
                            // zoom. Drag zoom is enabled when the model supports it (or fixed
                            // electronic zoom is on with the first lineup) and the model is not
                            // fisheye.
                            ASDBRemoteObjectManager.Instance.ASDB.GetCameraInfo(activeX[num].CameraId, ref cameraModel);
                            //カメラ機器情報があり、ドラッグズーム可能で魚眼機種でない場合
                            if (cameraModel != null
                                && (CapabilityInfoCommon.CheckDragZoomFunction(cameraModel.DispCatalogName, cameraModel.VersionNo)
                                    || (activeX[num].FixedEleZoomEnable && ConstantManager.Lineup == ConstantManager.ProductLineType.NX300))
                                && !CapabilityInfoCommon.CheckFishEyeFunction(cameraModel.DispCatalogName, cameraModel.VersionNo)) {
                                activeX[num].DragZoomEnable = true;
                                activeXCtrl.VmdEnable = (int)WebMediaActiveX.VmdDetectionMode.Enable;
                                // The VMD area limit is 2 for the second lineup and 1 otherwise.
                                if (ConstantManager.Lineup == ConstantManager.ProductLineType.NX290) {
                                    activeXCtrl.VMDAreaMax = 2;
                                }
                                else {
                                    activeXCtrl.VMDAreaMax = 1;
                                }
                            }
                            else {
                                // Without drag zoom, both the VMD mode and the area limit are
                                // cleared.
                                activeX[num].DragZoomEnable = false;
                                activeXCtrl.VmdEnable = (int)WebMediaActiveX.VmdDetectionMode.Disable;
                                activeXCtrl.VMDAreaMax = 0;
                            }
                        }
                        else {
                            // 操作不可
                            APLog.Print("Nd400", APLog.LogLevel.Informational, "LiveComponent.StartLive() カメラ操作不可");
                            // Without control rights, VMD is switched off but VMDAreaMax keeps its
                            // previous value.
                            activeXCtrl.VmdEnable = (int)DecodeSizeCalculation.VmdDetect.Off;
                            activeX[num].DragZoomEnable = false;
                        }
                        // The same area pattern is applied to every single-panel case that reaches
                        // here, whether controllable or not.
                        activeXCtrl.SetVMDAreaPattern((int)DecodeSizeCalculation.VmdDetectArea.TopRight,
                            (int)DecodeSizeCalculation.VmdDetectSensitivity.Low,
                            (int)DecodeSizeCalculation.VmdDetectMaskArea.Off,
                            (int)DecodeSizeCalculation.VmdDetectMaskReso.Middle);
                    }
                }
            }
            // Returns true even when some camera-sourced panels were skipped because their Live
            // command was not Available.
            time = Environment.TickCount - time;
            APLog.Print("Nx400", APLog.LogLevel.Informational, "LiveComponent.StartLive() End ip=" + ((IndependEquipment)_equipment).HostName + ", time=" + time);
            return true;

        }

        /// <summary>
        /// Start without shared memory. Recorder log-on is attempted only if at least one panel
        /// shows recorder images. An all-camera set skips the log-on, calls RecorderLogOff(NoError)
        /// and does not call StartStatus. Recorder panels get a simpler setup: decode size always
        /// comes from DecodeSizeCalculation with dot-by-dot off, and there is no fisheye handling,
        /// HEVC decoder type, MOR learning or start delay.
        /// </summary>
        public bool StartLive(IVideoActiveX[] activeX, int screenNumber)
        {
            _equipment.IsStopPlay = true;
            int time = Environment.TickCount;
            APLog.Print("Nx400", APLog.LogLevel.Informational, "LiveComponent.StartLive() Start ip=" + ((IndependEquipment)_equipment).HostName);
            if (activeX == null)
            {
                throw new ArgumentNullException("activeX");
            }
            if (_equipment.Status != null && _equipment.Status.Data != null) {
                _equipment.Status.Data.Sleep = false;
            }
            // flag becomes true at the first recorder panel and stays true; the loop still visits
            // every panel to set PlayBegin.
            bool flag = false;
            for (int num = 0; num < activeX.Length; num++)
            {
                IVideoActiveX axURL2 = activeX[num];
                axURL2.Status = VideoActiveXStatus.PlayBegin;

                //ライブ表示出力のパタンが混在する状態の場合、レコーダーへの接続は開始する
                if (_equipment.DisplayImage[axURL2.CameraId] == (int)LiveImageSourceType.RecorderImage) {
                    flag = true;
                } 
            }

            LogOnResult retLogOnResult = LogOnResult.LogOnError;
            if (flag) {
                retLogOnResult = _equipment.RecorderLogOn(LogOnCondition.LogOn);
            }
            else {
                retLogOnResult = LogOnResult.NoNeedUId; //レコーダＵＩＤ未使用;
            }

            // Same three-way branch as the shared overload, but StartStatus is called without
            // shared-memory arguments.
            if (retLogOnResult == LogOnResult.LogOnSuccess || retLogOnResult == LogOnResult.LogOnNoConnectCheck) {
                _equipment.StartStatus(retLogOnResult);
            }
            else if (retLogOnResult == LogOnResult.NoNeedUId)
            {//レコーダＵＩＤ未使用
                APLog.Print("Nx400", APLog.LogLevel.Informational, "LiveComponent.StartLive() レコーダＵＩＤ未使用");
                _equipment.RecorderLogOff(NetworkErrorStatus.NoError);
            }
            else
            {       //ログオン失敗
                // Log-on failure: the network-error event fires, StartStatus is called, and false
                // is returned before any panel is set up.
                time = Environment.TickCount - time;
                APLog.Print("Nx400", APLog.LogLevel.Informational, "LiveComponent.StartLive() ★ログイン失敗=" + retLogOnResult);
                //共通代替画像表示制御を追加
                _equipment.FireNetworkErrorEvent(NetworkErrorStatus.LogonError, retLogOnResult);
                //SST通知----->
                _equipment.StartStatus(retLogOnResult);
                APLog.Print("Nx400", APLog.LogLevel.Informational, "LiveComponent.StartLive() End ip=" + ((IndependEquipment)_equipment).HostName + ", time=" + time);
                return false;
            }

            // Used only by JPEG panels, divided by 10 as in the shared overload.
            int m_iFrameRate = FrameRateCalculation.GetRecorderLiveRate(screenNumber, ((IndependEquipment)_equipment).AllFrameRate);

            for (int num = 0; num < activeX.Length; num++)
            {
                if (((IndependEquipment)_equipment).EquipmentId != activeX[num].EquipmentId)
                {
                    throw new ArgumentException("機器IDと一致しないActiveXが渡されました。");
                }
                APLog.Print("Nx400", APLog.LogLevel.Informational, "LiveComponent.StartLive() Ch=" + activeX[num].ChannelNo + ", LiveImageSorce=" + (_equipment.DisplayImage[activeX[num].CameraId] == (int)LiveImageSourceType.CameraImage ? "Camera" : "Recorder"));
                // Camera-sourced panels are forwarded to the camera's two-argument StartLive; a
                // command that is not Available is skipped.
                if (_equipment.DisplayImage[activeX[num].CameraId] == (int)LiveImageSourceType.CameraImage)
                {//カメラモードなら
                    // 表示画像がカメラ情報の場合
                    CommandInfo cameraComponentInfo = EquipmentManager.Instance.QueryCommand(activeX[num].CameraId, "Live", null);
                    if (cameraComponentInfo.CommandStatus == CommandStatus.Available)
                    {
                        (cameraComponentInfo.Command as ILive).StartLive(new IVideoActiveX[1] { activeX[num] }, screenNumber);
                    }
                }
                else
                {

                    AxWebMedia activeXCtrl = (AxWebMedia)activeX[num].AxHost;
                    short channelNo = activeX[num].ChannelNo;
                    int imageFormat = _equipment.ImageFormat[activeX[num].CameraId];

                    switch (imageFormat)
                    {
                        case (int)ImageFormat.Format_JPEG:
                            webVideoJpegSet(channelNo, activeXCtrl, m_iFrameRate / 10);
                            break;
                        case (int)ImageFormat.Format_MPEG4:
                            webVideoMpegSet(channelNo, activeXCtrl);
                            break;
                        case (int)ImageFormat.Format_H264:
                            webVideoH264Set(channelNo, activeXCtrl, screenNumber);
                            break;
                        case (int)ImageFormat.Format_H265:
                            webVideoH265Set(channelNo, activeXCtrl, screenNumber);
                            break;
                        default:
                            throw new System.ArgumentException("CompressType");
                    }
                    // Dot-by-dot is always passed as Off here, whatever the panel's DotByDotMode,
                    // and DotByDotView is not called.
                    int decWidth = DecodeSizeCalculation.GetDecWidth(screenNumber, DecodeSizeCalculation.DotByDot.Off, activeX[num].LayoutType, activeX[num].QuoridorType);
                    int decHeight = DecodeSizeCalculation.GetDecHeight(screenNumber, DecodeSizeCalculation.DotByDot.Off, activeX[num].LayoutType, activeX[num].QuoridorType);

                    activeXCtrl.MPEG4DecWidth = decWidth;
                    activeXCtrl.MPEG4DecHeight = decHeight;
                    //デコードモード
                    if (!activeX[0].PcMorEnable)
                    {
                        // As in the shared overload, PcMorEnable and Monitor come from the first
                        // panel for every panel.
                        activeXCtrl.MPEG4DecMode = FrameRateCalculation.GetMpeg4DecModeForRecorder(screenNumber, activeX[0].Monitor, activeX[num].LayoutType, activeX[num].QuoridorType);
                    }
                    else
                    {
                        int pcMorFrameRate = PCMORComponent.Instance.PcMorFrameRate;
                        if (pcMorFrameRate == 1)
                        {
                            activeXCtrl.MPEG4DecMode = (int)FrameRateCalculation.Mpeg4DecMode.Full30fpsAll;
                        }
                        else
                        {
                            activeXCtrl.MPEG4DecMode = (int)FrameRateCalculation.Mpeg4DecMode.Quad15fpsAll;
                        }
                    }
                    // Electronic zoom is switched on for every recorder panel in this overload.
                    activeXCtrl.EleZoom = (int)EleZoom.On;


                    activeXCtrl.AudioMode = (int)AudioMode.Off;
                    activeXCtrl.RecorderType = (int)RecorderType.RecorderType;
                    if (activeX[num].AudioPossibleScreen && _equipment.AudioSetting)
                    {
                        activeXCtrl.AudioMode = (int)AudioMode.On;
                        activeXCtrl.Mute = activeX[num].MuteLevel;
                        activeXCtrl.Volume = activeX[num].VolumeLevel;
                        activeXCtrl.VoiceBitRate = _equipment.AudioBitrate[activeX[num].CameraId];
                        activeXCtrl.VoiceInterval = _equipment.AudioInterval[activeX[num].CameraId];
                        activeXCtrl.VoiceFormat = (int)VoiceFormat.ADPCM;
                        activeXCtrl.VoiceBuffer = (int)VoiceBuffer.Buffer500;
                    }
                    // Only H264DecoderType is assigned here; it is still set before
                    // DecodeBufferCount, which reads it back.
                    activeXCtrl.H264DecoderType = DecodeSizeCalculation.GetH264DecoderType(
                                _equipment.CameraDispCatalogName[activeX[num].CameraId],
                                screenNumber,
                                activeX[num].LayoutType);
                    if (imageFormat == (int)ImageFormat.Format_H265)
                    {
                        activeXCtrl.DecodeBufferCount = DecodeSizeCalculation.GetDecodeBufferCount(
                            screenNumber, activeXCtrl.MPEG4FluctionCtrl, activeXCtrl.H264DecoderType, this._equipment.InternetModeSetting, DecodeSizeCalculation.ImageFormat.H265);

                    }
                    else
                    {
                        activeXCtrl.DecodeBufferCount = DecodeSizeCalculation.GetDecodeBufferCount(
                            screenNumber, activeXCtrl.MPEG4FluctionCtrl, activeXCtrl.H264DecoderType, this._equipment.InternetModeSetting);
                    }

                    // Here the 4K2K test compares CameraDispCatalogName, while the multisensor
                    // test below compares CameraCatalogName.
                    if (!this._equipment.InternetModeSetting
                        && _equipment.CameraDispCatalogName[activeX[num].CameraId] == Common.CameraType.CAMERA_4K2K.ToString())
                    {
                        //4K2K対応用のバッファリング時間を読み込む
                        activeXCtrl.ReceiveWaitTime = ConstantManager.Instance.GetAsInt("4K2KCameraReceiveBufferTime");
                    }
                    //マルチセンサーカメラ対応用のバッファリング時間を読み込む
                    else if (!this._equipment.InternetModeSetting
                        && _equipment.CameraCatalogName[activeX[num].CameraId] == Common.CameraType.MULTISENSOR_CAMERA.ToString())
                    {
                        activeXCtrl.ReceiveWaitTime = ConstantManager.Instance.GetAsInt("MultiSensorCameraReceiveBufferTime");
                    }
                    else
                    {
                        activeXCtrl.ReceiveWaitTime = DecodeSizeCalculation.GetReceiveWaitTime(
                                screenNumber, activeXCtrl.MPEG4FluctionCtrl, activeXCtrl.H264DecoderType, this._equipment.InternetModeSetting);
                    }

                    // Blanked after the format setter, as in the shared overload.
                    activeXCtrl.H264PullUrl = "";
                    activeXCtrl.HTTPPullUrl = "";
                    activeXCtrl.MPEG4PullUrl = "";
                    activeXCtrl.AudioHealthCheckUrl = "";
                    activeXCtrl.HealthCheckUrl = "";

                    // G2waySuprk3 ネットワークマイク連携カメラの場合は単方向の音声ストリームを停止して
                    // ネットマイク用の音声ストリームを開始する
                    if (_equipment.AudioSetting && ((WebMediaActiveX)activeXCtrl).AudioPossibleScreen
                            && _equipment.MicInfo[activeX[num].CameraId].CheckNetworkMicLinkageCamera()
                            && _equipment.ImageFormat[activeX[num].CameraId] != (int)ImageFormat.Format_JPEG)
                    {
                        // Same network-mic conditions and steps as the shared overload.
                        activeX[num].UsedNetworkMic = true;  // 音声デコード同期が取れるまでマルチパネルで同期取りしない

                        // ネットマイク連携構成の場合の連携プロパティ
                        _equipment.MicInfo[activeX[num].CameraId].SetNetworkMicCommon(activeXCtrl);

                        // トーク取得・配信設定の初期化
                        ExtractionAudioManager.Instance.ClearExtractionAudio(activeX[num]);
                        ExtractionAudioManager.Instance.SetPrevNoiseReduction(activeX[num], activeX[num].CameraId);
                    }

                    if (activeX[0].HalfTone == (int)HalfTone.On)
                    {
                        activeXCtrl.InterpolationMode = (int)InterpolationMode.Medium;
                    }
                    else
                    {
                        activeXCtrl.InterpolationMode = (int)InterpolationMode.Off;
                    }
                    ((WebMediaActiveX)activeXCtrl).OutputWebMediaProperty();

                    // SSLの場合の、プロパティ設定
                    if (((IndependEquipment)_equipment).ChildType == "Camera") {
                        // Same per-camera or equipment-wide SSL choice as the shared overload,
                        // written through the AxWebMedia reference.
                        if (_equipment.SslList.ContainsKey(activeX[num].CameraId)) {
                            if (_equipment.SslList[activeX[num].CameraId]) {
                                activeXCtrl.IgnoreSSLError = (int)Security.Valid;
                                activeXCtrl.RTSPScheme = (int)IndependEquipment.Protocol.Tls;
                                activeXCtrl.RTSPSchemeAudio = (int)IndependEquipment.Protocol.Tls;
                            }
                            else {
                                activeXCtrl.IgnoreSSLError = (int)Security.Valid;
                                activeXCtrl.RTSPScheme = (int)IndependEquipment.Protocol.Rtsp;
                                activeXCtrl.RTSPSchemeAudio = (int)IndependEquipment.Protocol.Rtsp;
                            }
                        }
                    }
                    else {
                        if (((IndependEquipment)_equipment).SslFlag) {
                            activeXCtrl.IgnoreSSLError = (int)Security.Valid;
                            activeXCtrl.RTSPScheme = (int)IndependEquipment.Protocol.Tls;
                            activeXCtrl.RTSPSchemeAudio = (int)IndependEquipment.Protocol.Tls;
                        }
                        else {
                            activeXCtrl.IgnoreSSLError = (int)Security.Valid;
                            activeXCtrl.RTSPScheme = (int)IndependEquipment.Protocol.Rtsp;
                            activeXCtrl.RTSPSchemeAudio = (int)IndependEquipment.Protocol.Rtsp;
                        }
                    }
                    // SD録画モード
                    ((WebMediaActiveX)activeXCtrl).SDRecorderMode = (int)SDRecorderMode.Off;

                    // 動的暗号化対応
                    if (_equipment.CipherList.ContainsKey(activeX[num].CameraId)) {
                        // Same rule as the shared overload: only cameras listed in CipherList are
                        // changed.
                        if (_equipment.CipherList[activeX[num].CameraId]) {
                            // 暗号化
                            if (_equipment.CipherKeyList.ContainsKey(activeX[num].CameraId)) {
                                ((WebMediaActiveX)activeXCtrl).SetAESPassword(_equipment.CipherKeyList[activeX[num].CameraId]);
                            }
                        }
                        else {
                            // 暗号化条件が、解除かつ、Prvateキーがない場合は解除する。
                            ((WebMediaActiveX)activeXCtrl).SetAESPassword("");
                        }
                    }
                    APLog.Print("Nx400", APLog.LogLevel.Informational, "LiveComponent.StartLive() axWebMedia.StartLive() Start");
                    int StartLiveTime = Environment.TickCount;
                    //--------------------ライブ再生開始--------------------
                    int beforePort = activeXCtrl.UDPPort;
                    // This overload has no start delay; the port follow-up is the same.
                    activeXCtrl.StartLive();
                    int afterPort = activeXCtrl.UDPPort;
                    if (beforePort != afterPort) {
                        RandomUdpPort.SetCurPort(afterPort);
                    }

                    int EndLiveTime = Environment.TickCount;
                    EndLiveTime = EndLiveTime - StartLiveTime;
                    APLog.Print("Nx400", APLog.LogLevel.Informational, "LiveComponent.StartLive() axWebMedia.StartLive() End time=" + EndLiveTime);

                    ((IndependEquipment)_equipment).HealthCheckResult = HealthCheckStatus.SessionAuthorized;

                    //レイアウトモードによって表示画像を切り替えたときに動的にパン・チルトのボタンを使えなくする。
                    //SST_EQPTID_NO_ERROR 以外のエラー時はパン・チルトなどのボタン操作不可
                    if (screenNumber == (int)DecodeSizeCalculation.PanelCount.OneScreen //1画面のみ
                        && PermissionController.Instance.QueryCommandCategory(CATEGORY_TYPE_CONTROL) == true)
                    {
                        // Unlike the shared overload, dot-by-dot is not part of this gate.
                        bool controllable = false;
                        if (activeX[num].Monitor == (int)IndependEquipment.MonitorSetting.SetToViewer
                        || ConstantManager.Instance.GetAsInt("LiveMonitorPTZEnable") != (int)IndependEquipment.MonitorDispPTZEnable.Disable)
                        {
                            if (!activeX[num].Sequence)
                            {
                                if (ConstantManager.Lineup == ConstantManager.ProductLineType.NX300
                                    || (ConstantManager.Lineup == ConstantManager.ProductLineType.NX290 && ConstantManager.Instance.GetAsInt("ASM20PTZEnable") != 0))
                                {
                                    controllable = true;
                                }
                            }
                        }

                        if (controllable)
                        {
                            // 操作許可
                            APLog.Print("Nd400", APLog.LogLevel.Informational, "LiveComponent.StartLive() カメラ操作可能");
                            // Drag zoom here depends only on FixedEleZoomEnable together with the
                            // first lineup; camera capability info is not looked up.
                            if (activeX[num].FixedEleZoomEnable && ConstantManager.Lineup == ConstantManager.ProductLineType.NX300)
                            {
                                activeX[num].DragZoomEnable = true;
                                activeXCtrl.VmdEnable = (int)WebMediaActiveX.VmdDetectionMode.Enable;

                                if (ConstantManager.Lineup == ConstantManager.ProductLineType.NX290) {
                                    activeXCtrl.VMDAreaMax = 2;
                                }
                                else {
                                    activeXCtrl.VMDAreaMax = 1;
                                }
                            }
                            else
                            {
                                activeX[num].DragZoomEnable = false;
                                activeXCtrl.VmdEnable = (int)WebMediaActiveX.VmdDetectionMode.Disable;
                                activeXCtrl.VMDAreaMax = 0;
                            }
                        }
                        else
                        {
                            // 操作不可
                            APLog.Print("Nd400", APLog.LogLevel.Informational, "LiveComponent.StartLive() カメラ操作不可");
                            // VMD is switched off; VMDAreaMax keeps its previous value.
                            activeXCtrl.VmdEnable = (int)DecodeSizeCalculation.VmdDetect.Off;
                            activeX[num].DragZoomEnable = false;
                        }
                        activeXCtrl.SetVMDAreaPattern((int)DecodeSizeCalculation.VmdDetectArea.TopRight,
                            (int)DecodeSizeCalculation.VmdDetectSensitivity.Low,
                            (int)DecodeSizeCalculation.VmdDetectMaskArea.Off,
                            (int)DecodeSizeCalculation.VmdDetectMaskReso.Middle);
                    }

                }
            }
            // Elapsed time covers the log-on and every panel's setup and start.
            time = Environment.TickCount - time;
            APLog.Print("Nx400", APLog.LogLevel.Informational, "LiveComponent.StartLive() End ip=" + ((IndependEquipment)_equipment).HostName + ", time=" + time);
            return true;

        }

        /// <summary>
        /// WebMedia OCX へ映像取得方法、検索アドレス等を設定する（JPEG）
        /// </summary>
        /// <param name="camCh"></param>
        /// <param name="webVideoCtrl"></param>
        /// <param name="viewRate"></param>
        private void webVideoJpegSet(short camCh, AxWEBMEDIALib.AxWebMedia webVideoCtrl, int viewRate)
        {
            // Sets up a JPEG stream with HTTP or proxy access, unlimited retries and the
            // TenSecLater retry wait. It builds the pull, push start/stop and audio push URLs from
            // SSLString, ConvertedHostName, Uid and the channel. Uid must already be set by the
            // log-on, or the URLs carry an empty UID.
            APLog.Print("Nx400", APLog.LogLevel.Informational, "LiveComponent.webVideoJpegSet() Start");
            webVideoCtrl.RateEstimateMode = (int)RateEstimateMode.On;
            webVideoCtrl.ImageFormat = (int)WebMediaActiveX.VideoFormat.Jpeg;
            webVideoCtrl.HttpPort = ((IndependEquipment)_equipment).HttpPort;
            // Proxy name and port are written only when ProxySetting is on; otherwise any proxy
            // values already on the control stay.
            if (!((IndependEquipment)_equipment).ProxySetting) {
                webVideoCtrl.AccessType = (int)AccessType.Http;
            }
            else {
                webVideoCtrl.AccessType = (int)AccessType.Proxy;
                webVideoCtrl.ProxyName = ((IndependEquipment)_equipment).ConvertedProxyName;
                webVideoCtrl.ProxyPort = ((IndependEquipment)_equipment).ProxyPort;
            }
            webVideoCtrl.RetryCount = (int)DecodeSizeCalculation.RetryCount.InFiniteTime;
            webVideoCtrl.RetryTime = (int)DecodeSizeCalculation.WaitLiveRetry.TenSecLater;
            webVideoCtrl.TransMethod = (int)Protocol.Auto;
            webVideoCtrl.ShowMode = (int)DecodeSizeCalculation.DataFrameType.Full;

            // viewRate (the live rate divided by 10) caps the view rate, unless the host check at
            // the end turns the cap off.
            webVideoCtrl.MaxViewRate = viewRate;

            HsSecurity Escape_char = new HsSecurity();
            // Each URL is assembled first and then replaced with GetParamUri's output, so the
            // property briefly holds the unescaped form.
            webVideoCtrl.JPEGPullUrl = ((IndependEquipment)_equipment).SSLString 
                                        + "://" + ((IndependEquipment)_equipment).ConvertedHostName 
                                        + "/cgi-bin/pull.cgi?UID=" + _equipment.Uid + "&CAM=" + camCh;
            webVideoCtrl.JPEGPullUrl = Escape_char.GetParamUri(webVideoCtrl.JPEGPullUrl);

            webVideoCtrl.JPEGPushUrl = ((IndependEquipment)_equipment).SSLString
                                        + "://" + ((IndependEquipment)_equipment).ConvertedHostName 
                                        + "/cgi-bin/push.cgi?UID=" + _equipment.Uid + "&CAM=" + camCh + "&CMD=START&COMP=JPEG";
            webVideoCtrl.JPEGPushUrl = Escape_char.GetParamUri(webVideoCtrl.JPEGPushUrl);

            webVideoCtrl.JPEGPushStopUrl = ((IndependEquipment)_equipment).SSLString 
                                            + "://" + ((IndependEquipment)_equipment).ConvertedHostName 
                                            + "/cgi-bin/push.cgi?UID=" + _equipment.Uid + "&CAM=" + camCh + "&CMD=STOP&COMP=JPEG";
            webVideoCtrl.JPEGPushStopUrl = Escape_char.GetParamUri(webVideoCtrl.JPEGPushStopUrl);

            // The frame-rate CGI carries no UID or channel and is the one URL not passed through
            // GetParamUri.
            webVideoCtrl.GetLiveFrameRateCgi = ((IndependEquipment)_equipment).SSLString 
                                                + "://" + ((IndependEquipment)_equipment).ConvertedHostName 
                                                + "/cgi-bin/hdrinfo.cgi";

            webVideoCtrl.HTTPPushUrl = ((IndependEquipment)_equipment).SSLString 
                                        + "://" + ((IndependEquipment)_equipment).ConvertedHostName 
                                        + "/cgi-bin/push.cgi?UID=" + _equipment.Uid + "&CAM=" + camCh + "&CMD=START&COMP=AUDIO";
            webVideoCtrl.HTTPPushUrl = Escape_char.GetParamUri(webVideoCtrl.HTTPPushUrl);

            webVideoCtrl.HTTPPushStopUrl = ((IndependEquipment)_equipment).SSLString 
                                            + "://" + ((IndependEquipment)_equipment).ConvertedHostName 
                                            + "/cgi-bin/push.cgi?UID=" + _equipment.Uid + "&CAM=" + camCh + "&CMD=STOP&COMP=AUDIO";
            webVideoCtrl.HTTPPushStopUrl = Escape_char.GetParamUri(webVideoCtrl.HTTPPushStopUrl);

            // JPEG audio always uses HTTP push, whatever the internet-mode setting.
            webVideoCtrl.AudioTransMethod = (int)AudioTransMethod.HttpPush;

            //暗号化対応
            Uri ipAddress = new Uri(((IndependEquipment)_equipment).SSLString + "://" + ((IndependEquipment)_equipment).ConvertedHostName);
            // new Uri throws UriFormatException if SSLString and ConvertedHostName do not form a
            // valid absolute URI. When IsEnCrypt reports the host, the view cap and frame-rate CGI
            // set above are overridden.
            if (Escape_char.IsEnCrypt(ipAddress.Host)) {
                webVideoCtrl.MaxViewRate = (int)WebMediaActiveX.ViewLimit.Off;
                webVideoCtrl.GetLiveFrameRateCgi = String.Empty;
            }
            APLog.Print("Nx400", APLog.LogLevel.Informational, "LiveComponent.webVideoJpegSet() End");
        }

        /// <summary>
        /// Sets up an MPEG-4 stream. It picks transport by internet mode, takes a fresh UDP port,
        /// and builds start/stop URLs. Outside internet mode, audio uses RTP URLs; in internet mode
        /// it uses HTTP push URLs with INTERNETMODE=ON.
        /// </summary>
        private void webVideoMpegSet(short camCh, AxWEBMEDIALib.AxWebMedia webVideoCtrl)
        {
            APLog.Print("Nx400", APLog.LogLevel.Informational, "LiveComponent.webVideoMpegSet() Start");
            webVideoCtrl.RateEstimateMode = (int)RateEstimateMode.On;
            webVideoCtrl.ImageFormat = (int)WebMediaActiveX.VideoFormat.Mpeg4;
            webVideoCtrl.HttpPort = ((IndependEquipment)_equipment).HttpPort;
            if (!((IndependEquipment)_equipment).ProxySetting) {
                webVideoCtrl.AccessType = (int)AccessType.Http;
            }
            else {
                webVideoCtrl.AccessType = (int)AccessType.Proxy;
                webVideoCtrl.ProxyName = ((IndependEquipment)_equipment).ConvertedProxyName;
                webVideoCtrl.ProxyPort = ((IndependEquipment)_equipment).ProxyPort;
            }
            webVideoCtrl.RetryCount = (int)DecodeSizeCalculation.RetryCount.InFiniteTime;
            webVideoCtrl.RetryTime = (int)DecodeSizeCalculation.WaitLiveRetry.TenSecLater;
            // Internet mode forces HTTP transport; otherwise the transport is Auto.
            if (!((IndependEquipment)_equipment).InternetModeSetting) {
                webVideoCtrl.TransMethod = (int)Protocol.Auto;
            }
            else {
                webVideoCtrl.TransMethod = (int)Protocol.Http;
            }
            webVideoCtrl.ShowMode = (int)DecodeSizeCalculation.DataFrameType.Full;
            webVideoCtrl.MultiCastMode = (int)MultiCastMode.Off;

            // Each call takes the next port from RandomUdpPort; StartLive reports back if the
            // control later lands on a different port.
            int port = RandomUdpPort.NextPortNumber();
            webVideoCtrl.UDPPort = port;

            webVideoCtrl.MyPortString = PORT_RECORDER;
            webVideoCtrl.FixUDPPort = (int)DecodeSizeCalculation.FixedUdpPort.Automatic;
            webVideoCtrl.MaxViewRate = (int)WebMediaActiveX.ViewLimit.Off;
            webVideoCtrl.MPEG4ViewMode = (int)WebMediaActiveX.Mpeg4ViewMode.Full;

            HsSecurity Escape_char = new HsSecurity();

            // In internet mode the start URL adds INTERNETMODE=ON; the stop URL is the same in
            // both modes.
            if (!((IndependEquipment)_equipment).InternetModeSetting) {
                webVideoCtrl.MPEG4Url = ((IndependEquipment)_equipment).SSLString
                        + "://" + ((IndependEquipment)_equipment).ConvertedHostName
                        + "/cgi-bin/push.cgi?UID="
                        + _equipment.Uid + "&CAM=" + camCh + "&CMD=START&COMP=MPEG4";
            }
            else {
                webVideoCtrl.MPEG4Url = ((IndependEquipment)_equipment).SSLString
                        + "://" + ((IndependEquipment)_equipment).ConvertedHostName
                        + "/cgi-bin/push.cgi?UID="
                        + _equipment.Uid + "&CAM=" + camCh + "&CMD=START&INTERNETMODE=ON&COMP=MPEG4";
            }
            webVideoCtrl.MPEG4Url = Escape_char.GetParamUri(webVideoCtrl.MPEG4Url);

            webVideoCtrl.MPEG4StopUrl = ((IndependEquipment)_equipment).SSLString
                    + "://" + ((IndependEquipment)_equipment).ConvertedHostName
                    + "/cgi-bin/push.cgi?UID="
                    + _equipment.Uid + "&CAM=" + camCh + "&CMD=STOP&COMP=MPEG4";
            webVideoCtrl.MPEG4StopUrl = Escape_char.GetParamUri(webVideoCtrl.MPEG4StopUrl);

            webVideoCtrl.AudioMyPortString = PORT_RECORDER;//PORT
            // Audio port = video port + (MPEG4Port_MaxValue − MPEG4Port_MinValue). Example: with
            // min 10000, max 10999 and video port 10020, the audio port is 11019, one range-width
            // above the video port.
            webVideoCtrl.AudioUDPPort = port + ConstantManager.Instance.GetAsInt("MPEG4Port_MaxValue") - ConstantManager.Instance.GetAsInt("MPEG4Port_MinValue");
            webVideoCtrl.ErrorConcealment = (int)DecodeSizeCalculation.ErrorConcealment.Enable;

            // Outside internet mode, audio goes over RTSP/RTP using the RTP start and stop URLs;
            // the HTTP push audio URLs are not set on this path.
            if (!((IndependEquipment)_equipment).InternetModeSetting) {
                webVideoCtrl.AudioTransMethod = (int)AudioTransMethod.RtspRtp;

                //rtp対応
                webVideoCtrl.RTPUrl = ((IndependEquipment)_equipment).SSLString
                                        + "://" + ((IndependEquipment)_equipment).ConvertedHostName
                                        + "/cgi-bin/push.cgi?UID="
                                        + _equipment.Uid + "&CAM=" + camCh + "&CMD=START&COMP=AUDIO";
                webVideoCtrl.RTPUrl = Escape_char.GetParamUri(webVideoCtrl.RTPUrl);

                webVideoCtrl.RTPStopUrl = ((IndependEquipment)_equipment).SSLString
                                            + "://" + ((IndependEquipment)_equipment).ConvertedHostName
                                            + "/cgi-bin/push.cgi?UID="
                                            + _equipment.Uid + "&CAM=" + camCh + "&CMD=STOP&COMP=AUDIO";
                webVideoCtrl.RTPStopUrl = Escape_char.GetParamUri(webVideoCtrl.RTPStopUrl);
            }
            else {
                // In internet mode, audio uses HTTP push. Only the start URL has INTERNETMODE=ON,
                // and the RTP URLs are left unchanged.
                webVideoCtrl.AudioTransMethod = (int)AudioTransMethod.HttpPush;

                webVideoCtrl.HTTPPushUrl = ((IndependEquipment)_equipment).SSLString
                        + "://" + ((IndependEquipment)_equipment).ConvertedHostName
                        + "/cgi-bin/push.cgi?UID="
                        + _equipment.Uid + "&CAM=" + camCh + "&CMD=START&INTERNETMODE=ON&COMP=AUDIO";
                webVideoCtrl.HTTPPushUrl = Escape_char.GetParamUri(webVideoCtrl.HTTPPushUrl);

                webVideoCtrl.HTTPPushStopUrl = ((IndependEquipment)_equipment).SSLString
                        + "://" + ((IndependEquipment)_equipment).ConvertedHostName
                        + "/cgi-bin/push.cgi?UID="
                        + _equipment.Uid + "&CAM=" + camCh + "&CMD=STOP&COMP=AUDIO";
                webVideoCtrl.HTTPPushStopUrl = Escape_char.GetParamUri(webVideoCtrl.HTTPPushStopUrl);
            }
            APLog.Print("Nx400", APLog.LogLevel.Informational, "LiveComponent.webVideoMpegSet() End");

        }

        /// <summary>
        /// Sets up an H.264 stream. Transport, UDP port, audio port and audio URLs are the same as
        /// in the MPEG-4 setter; the start and stop URLs depend on the ChangeResolution stream mode
        /// and on internet mode.
        /// </summary>
        private void webVideoH264Set(short camCh, AxWEBMEDIALib.AxWebMedia webVideoCtrl, int screenNumber)
        {
            APLog.Print("Nx400", APLog.LogLevel.Informational, "LiveComponent.webVideoH264Set() Start");
            webVideoCtrl.RateEstimateMode = (int)RateEstimateMode.On;
            webVideoCtrl.ImageFormat = (int)WebMediaActiveX.VideoFormat.H264;
            webVideoCtrl.HttpPort = ((IndependEquipment)_equipment).HttpPort;
            if (!((IndependEquipment)_equipment).ProxySetting) {
                webVideoCtrl.AccessType = (int)AccessType.Http;
            }
            else {
                webVideoCtrl.AccessType = (int)AccessType.Proxy;
                webVideoCtrl.ProxyName = ((IndependEquipment)_equipment).ConvertedProxyName;
                webVideoCtrl.ProxyPort = ((IndependEquipment)_equipment).ProxyPort;
            }
            webVideoCtrl.RetryCount = (int)DecodeSizeCalculation.RetryCount.InFiniteTime;
            webVideoCtrl.RetryTime = (int)DecodeSizeCalculation.WaitLiveRetry.TenSecLater;
            if (!((IndependEquipment)_equipment).InternetModeSetting) {
                webVideoCtrl.TransMethod = (int)Protocol.Auto;
            }
            else {
                webVideoCtrl.TransMethod = (int)Protocol.Http;
            }
            webVideoCtrl.ShowMode = (int)DecodeSizeCalculation.DataFrameType.Full;
            webVideoCtrl.MultiCastMode = (int)MultiCastMode.Off;

            int port = RandomUdpPort.NextPortNumber();
            webVideoCtrl.UDPPort = port;

            webVideoCtrl.MyPortString = PORT_RECORDER;
            webVideoCtrl.FixUDPPort = (int)DecodeSizeCalculation.FixedUdpPort.Automatic;
            webVideoCtrl.MaxViewRate = (int)WebMediaActiveX.ViewLimit.Off;
            webVideoCtrl.MPEG4ViewMode = (int)WebMediaActiveX.Mpeg4ViewMode.Full;

            // ChangeResolution is read on every call. HMode and PMode use camlive.cgi with
            // RESOLUTION and BITRATE, and PMode adds FRAMERATE; any other value uses push.cgi with
            // COMP=H264.
            int iStreamMode = ConstantManager.Instance.GetAsInt("ChangeResolution");
            //imageに対する初期設定・デフォルト設定
            int bitRate = 4096;
            // These defaults are passed by ref to GetStreamMode, which can replace them based on
            // screenNumber. Example: HMode on channel 3 with the defaults builds
            // camlive.cgi?UID=…&CAM=3&CMD=START&RESOLUTION=1280&BITRATE=4096.
            int resolution = 1280;
            string quality = "fine";
            int frameRate = 30;
            StreamModeCalculation.GetStreamMode(screenNumber, ref bitRate, ref resolution, ref quality, ref frameRate);

            HsSecurity Escape_char = new HsSecurity();
            // The internet-mode branch builds the same three URL shapes with INTERNETMODE=ON
            // placed right after CMD=START.
            if (!((IndependEquipment)_equipment).InternetModeSetting) {
                switch (iStreamMode) {
                    case (int)DecodeSizeCalculation.IStreamMode.HMode:
                        webVideoCtrl.H264StartUrl = ((IndependEquipment)_equipment).SSLString
                        + "://" + ((IndependEquipment)_equipment).ConvertedHostName
                        + "/cgi-bin/camlive.cgi?UID="
                        + _equipment.Uid + "&CAM=" + camCh + "&CMD=START&RESOLUTION=" + resolution + "&BITRATE=" + bitRate;
                        break;
                    case (int)DecodeSizeCalculation.IStreamMode.PMode:
                        webVideoCtrl.H264StartUrl = ((IndependEquipment)_equipment).SSLString
                        + "://" + ((IndependEquipment)_equipment).ConvertedHostName
                        + "/cgi-bin/camlive.cgi?UID="
                        + _equipment.Uid + "&CAM=" + camCh + "&CMD=START&RESOLUTION=" + resolution + "&FRAMERATE=" + frameRate + "&BITRATE=" + bitRate;
                        break;
                    default:
                        webVideoCtrl.H264StartUrl = ((IndependEquipment)_equipment).SSLString
                        + "://" + ((IndependEquipment)_equipment).ConvertedHostName
                        + "/cgi-bin/push.cgi?UID="
                        + _equipment.Uid + "&CAM=" + camCh + "&CMD=START&COMP=H264";
                        break;
                }
                webVideoCtrl.H264StartUrl = Escape_char.GetParamUri(webVideoCtrl.H264StartUrl);
            }
            else {
                switch (iStreamMode) {
                    case (int)DecodeSizeCalculation.IStreamMode.HMode:
                        webVideoCtrl.H264StartUrl = ((IndependEquipment)_equipment).SSLString
                        + "://" + ((IndependEquipment)_equipment).ConvertedHostName
                        + "/cgi-bin/camlive.cgi?UID="
                        + _equipment.Uid + "&CAM=" + camCh + "&CMD=START&INTERNETMODE=ON&RESOLUTION=" + resolution + "&BITRATE=" + bitRate;

                        break;
                    case (int)DecodeSizeCalculation.IStreamMode.PMode:
                        webVideoCtrl.H264StartUrl = ((IndependEquipment)_equipment).SSLString
                        + "://" + ((IndependEquipment)_equipment).ConvertedHostName
                        + "/cgi-bin/camlive.cgi?UID="
                        + _equipment.Uid + "&CAM=" + camCh + "&CMD=START&INTERNETMODE=ON&RESOLUTION=" + resolution + "&FRAMERATE=" + frameRate + "&BITRATE=" + bitRate;
                        break;
                    default:
                        webVideoCtrl.H264StartUrl = ((IndependEquipment)_equipment).SSLString
                        + "://" + ((IndependEquipment)_equipment).ConvertedHostName
                        + "/cgi-bin/push.cgi?UID="
                        + _equipment.Uid + "&CAM=" + camCh + "&CMD=START&INTERNETMODE=ON&COMP=H264";
                        break;
                }
                webVideoCtrl.H264StartUrl = Escape_char.GetParamUri(webVideoCtrl.H264StartUrl);
            }
            // The stop URL matches the start CGI: camlive.cgi STOP with no COMP for HMode and
            // PMode, and push.cgi STOP with COMP=H264 otherwise. In neither mode does it carry
            // INTERNETMODE.
            if (iStreamMode == (int)DecodeSizeCalculation.IStreamMode.HMode || iStreamMode == (int)DecodeSizeCalculation.IStreamMode.PMode) {
                webVideoCtrl.H264StopUrl = ((IndependEquipment)_equipment).SSLString
                        + "://" + ((IndependEquipment)_equipment).ConvertedHostName
                        + "/cgi-bin/camlive.cgi?UID="
                        + _equipment.Uid + "&CAM=" + camCh + "&CMD=STOP";
            }
            else {
                webVideoCtrl.H264StopUrl = ((IndependEquipment)_equipment).SSLString
                        + "://" + ((IndependEquipment)_equipment).ConvertedHostName
                        + "/cgi-bin/push.cgi?UID="
                        + _equipment.Uid + "&CAM=" + camCh + "&CMD=STOP&COMP=H264";
            }
            webVideoCtrl.H264StopUrl = Escape_char.GetParamUri(webVideoCtrl.H264StopUrl);

            webVideoCtrl.AudioMyPortString = PORT_RECORDER;//PORT
            // Same audio-port offset as the MPEG-4 setter: video port plus the width of the
            // configured port range.
            webVideoCtrl.AudioUDPPort = port + ConstantManager.Instance.GetAsInt("MPEG4Port_MaxValue") - ConstantManager.Instance.GetAsInt("MPEG4Port_MinValue");
            webVideoCtrl.ErrorConcealment = (int)DecodeSizeCalculation.ErrorConcealment.Enable;//1
            // Same audio split as the MPEG-4 setter: RTP URLs outside internet mode, HTTP push
            // URLs with INTERNETMODE=ON inside it.
            if (!((IndependEquipment)_equipment).InternetModeSetting) {
                webVideoCtrl.AudioTransMethod = (int)AudioTransMethod.RtspRtp;

                //rtp対応
                webVideoCtrl.RTPUrl = ((IndependEquipment)_equipment).SSLString
                        + "://" + ((IndependEquipment)_equipment).ConvertedHostName
                        + "/cgi-bin/push.cgi?UID="
                        + _equipment.Uid + "&CAM=" + camCh + "&CMD=START&COMP=AUDIO";
                webVideoCtrl.RTPUrl = Escape_char.GetParamUri(webVideoCtrl.RTPUrl);

                webVideoCtrl.RTPStopUrl = ((IndependEquipment)_equipment).SSLString
                        + "://" + ((IndependEquipment)_equipment).ConvertedHostName
                        + "/cgi-bin/push.cgi?UID="
                        + _equipment.Uid + "&CAM=" + camCh + "&CMD=STOP&COMP=AUDIO";

                webVideoCtrl.RTPStopUrl = Escape_char.GetParamUri(webVideoCtrl.RTPStopUrl);
            }
            else {
                webVideoCtrl.AudioTransMethod = (int)AudioTransMethod.HttpPush;

                webVideoCtrl.HTTPPushUrl = ((IndependEquipment)_equipment).SSLString
                        + "://" + ((IndependEquipment)_equipment).ConvertedHostName
                        + "/cgi-bin/push.cgi?UID="
                        + _equipment.Uid + "&CAM=" + camCh + "&CMD=START&INTERNETMODE=ON&COMP=AUDIO";

                webVideoCtrl.HTTPPushUrl = Escape_char.GetParamUri(webVideoCtrl.HTTPPushUrl);

                webVideoCtrl.HTTPPushStopUrl = ((IndependEquipment)_equipment).SSLString
                        + "://" + ((IndependEquipment)_equipment).ConvertedHostName
                        + "/cgi-bin/push.cgi?UID="
                        + _equipment.Uid + "&CAM=" + camCh + "&CMD=STOP&COMP=AUDIO";

                webVideoCtrl.HTTPPushStopUrl = Escape_char.GetParamUri(webVideoCtrl.HTTPPushStopUrl);
            }
            APLog.Print("Nx400", APLog.LogLevel.Informational, "LiveComponent.webVideoH264Set() End");
        }

        /// <summary>
        /// Sets up an H.265 stream in the same way as the H.264 setter. The differences are
        /// ImageFormat H265 and COMP=H265 in the push.cgi URLs. The start and stop URLs still go
        /// into the control's H264StartUrl and H264StopUrl properties.
        /// </summary>
        private void webVideoH265Set(short camCh, AxWEBMEDIALib.AxWebMedia webVideoCtrl, int screenNumber)
        {
            APLog.Print("Nx400", APLog.LogLevel.Informational, "LiveComponent.webVideoH264Set() Start");
            webVideoCtrl.RateEstimateMode = (int)RateEstimateMode.On;
            webVideoCtrl.ImageFormat = (int)WebMediaActiveX.VideoFormat.H265;
            webVideoCtrl.HttpPort = ((IndependEquipment)_equipment).HttpPort;
            if (!((IndependEquipment)_equipment).ProxySetting) {
                webVideoCtrl.AccessType = (int)AccessType.Http;
            }
            else {
                webVideoCtrl.AccessType = (int)AccessType.Proxy;
                webVideoCtrl.ProxyName = ((IndependEquipment)_equipment).ConvertedProxyName;
                webVideoCtrl.ProxyPort = ((IndependEquipment)_equipment).ProxyPort;
            }
            webVideoCtrl.RetryCount = (int)DecodeSizeCalculation.RetryCount.InFiniteTime;
            webVideoCtrl.RetryTime = (int)DecodeSizeCalculation.WaitLiveRetry.TenSecLater;
            if (!((IndependEquipment)_equipment).InternetModeSetting) {
                webVideoCtrl.TransMethod = (int)Protocol.Auto;
            }
            else {
                webVideoCtrl.TransMethod = (int)Protocol.Http;
            }
            webVideoCtrl.ShowMode = (int)DecodeSizeCalculation.DataFrameType.Full;
            webVideoCtrl.MultiCastMode = (int)MultiCastMode.Off;

            int port = RandomUdpPort.NextPortNumber();
            webVideoCtrl.UDPPort = port;

            webVideoCtrl.MyPortString = PORT_RECORDER;
            webVideoCtrl.FixUDPPort = (int)DecodeSizeCalculation.FixedUdpPort.Automatic;
            webVideoCtrl.MaxViewRate = (int)WebMediaActiveX.ViewLimit.Off;
            webVideoCtrl.MPEG4ViewMode = (int)WebMediaActiveX.Mpeg4ViewMode.Full;

            // Same stream-mode choice as the H.264 setter; the camlive.cgi URLs for HMode and
            // PMode are the same as the H.264 ones.
            int iStreamMode = ConstantManager.Instance.GetAsInt("ChangeResolution");
            //imageに対する初期設定・デフォルト設定
            int bitRate = 4096;
            int resolution = 1280;
            string quality = "fine";
            int frameRate = 30;
            StreamModeCalculation.GetStreamMode(screenNumber, ref bitRate, ref resolution, ref quality, ref frameRate);

            HsSecurity Escape_char = new HsSecurity();
            if (!((IndependEquipment)_equipment).InternetModeSetting) {
                switch (iStreamMode) {
                    case (int)DecodeSizeCalculation.IStreamMode.HMode:
                        webVideoCtrl.H264StartUrl = ((IndependEquipment)_equipment).SSLString
                        + "://" + ((IndependEquipment)_equipment).ConvertedHostName
                        + "/cgi-bin/camlive.cgi?UID="
                        + _equipment.Uid + "&CAM=" + camCh + "&CMD=START&RESOLUTION=" + resolution + "&BITRATE=" + bitRate;
                        break;
                    case (int)DecodeSizeCalculation.IStreamMode.PMode:
                        webVideoCtrl.H264StartUrl = ((IndependEquipment)_equipment).SSLString
                        + "://" + ((IndependEquipment)_equipment).ConvertedHostName
                        + "/cgi-bin/camlive.cgi?UID="
                        + _equipment.Uid + "&CAM=" + camCh + "&CMD=START&RESOLUTION=" + resolution + "&FRAMERATE=" + frameRate + "&BITRATE=" + bitRate;
                        break;
                    default:
                        webVideoCtrl.H264StartUrl = ((IndependEquipment)_equipment).SSLString
                        + "://" + ((IndependEquipment)_equipment).ConvertedHostName
                        + "/cgi-bin/push.cgi?UID="
                        + _equipment.Uid + "&CAM=" + camCh + "&CMD=START&COMP=H265";
                        break;
                }
                webVideoCtrl.H264StartUrl = Escape_char.GetParamUri(webVideoCtrl.H264StartUrl);
            }
            else {
                switch (iStreamMode) {
                    case (int)DecodeSizeCalculation.IStreamMode.HMode:
                        webVideoCtrl.H264StartUrl = ((IndependEquipment)_equipment).SSLString
                        + "://" + ((IndependEquipment)_equipment).ConvertedHostName
                        + "/cgi-bin/camlive.cgi?UID="
                        + _equipment.Uid + "&CAM=" + camCh + "&CMD=START&INTERNETMODE=ON&RESOLUTION=" + resolution + "&BITRATE=" + bitRate;

                        break;
                    case (int)DecodeSizeCalculation.IStreamMode.PMode:
                        webVideoCtrl.H264StartUrl = ((IndependEquipment)_equipment).SSLString
                        + "://" + ((IndependEquipment)_equipment).ConvertedHostName
                        + "/cgi-bin/camlive.cgi?UID="
                        + _equipment.Uid + "&CAM=" + camCh + "&CMD=START&INTERNETMODE=ON&RESOLUTION=" + resolution + "&FRAMERATE=" + frameRate + "&BITRATE=" + bitRate;
                        break;
                    default:
                        webVideoCtrl.H264StartUrl = ((IndependEquipment)_equipment).SSLString
                        + "://" + ((IndependEquipment)_equipment).ConvertedHostName
                        + "/cgi-bin/push.cgi?UID="
                        + _equipment.Uid + "&CAM=" + camCh + "&CMD=START&INTERNETMODE=ON&COMP=H265";
                        break;
                }
                webVideoCtrl.H264StartUrl = Escape_char.GetParamUri(webVideoCtrl.H264StartUrl);
            }
            // camlive.cgi STOP for HMode and PMode, otherwise push.cgi STOP with COMP=H265.
            if (iStreamMode == (int)DecodeSizeCalculation.IStreamMode.HMode || iStreamMode == (int)DecodeSizeCalculation.IStreamMode.PMode) {
                webVideoCtrl.H264StopUrl = ((IndependEquipment)_equipment).SSLString
                        + "://" + ((IndependEquipment)_equipment).ConvertedHostName
                        + "/cgi-bin/camlive.cgi?UID="
                        + _equipment.Uid + "&CAM=" + camCh + "&CMD=STOP";
            }
            else {
                webVideoCtrl.H264StopUrl = ((IndependEquipment)_equipment).SSLString
                        + "://" + ((IndependEquipment)_equipment).ConvertedHostName
                        + "/cgi-bin/push.cgi?UID="
                        + _equipment.Uid + "&CAM=" + camCh + "&CMD=STOP&COMP=H265";
            }
            webVideoCtrl.H264StopUrl = Escape_char.GetParamUri(webVideoCtrl.H264StopUrl);

            webVideoCtrl.AudioMyPortString = PORT_RECORDER;//PORT
            // Same audio-port offset as the other stream setters.
            webVideoCtrl.AudioUDPPort = port + ConstantManager.Instance.GetAsInt("MPEG4Port_MaxValue") - ConstantManager.Instance.GetAsInt("MPEG4Port_MinValue");
            webVideoCtrl.ErrorConcealment = (int)DecodeSizeCalculation.ErrorConcealment.Enable;//1
            if (!((IndependEquipment)_equipment).InternetModeSetting) {
                webVideoCtrl.AudioTransMethod = (int)AudioTransMethod.RtspRtp;

                //rtp対応
                webVideoCtrl.RTPUrl = ((IndependEquipment)_equipment).SSLString
                        + "://" + ((IndependEquipment)_equipment).ConvertedHostName
                        + "/cgi-bin/push.cgi?UID="
                        + _equipment.Uid + "&CAM=" + camCh + "&CMD=START&COMP=AUDIO";
                webVideoCtrl.RTPUrl = Escape_char.GetParamUri(webVideoCtrl.RTPUrl);

                webVideoCtrl.RTPStopUrl = ((IndependEquipment)_equipment).SSLString
                        + "://" + ((IndependEquipment)_equipment).ConvertedHostName
                        + "/cgi-bin/push.cgi?UID="
                        + _equipment.Uid + "&CAM=" + camCh + "&CMD=STOP&COMP=AUDIO";

                webVideoCtrl.RTPStopUrl = Escape_char.GetParamUri(webVideoCtrl.RTPStopUrl);
            }
            else {
                webVideoCtrl.AudioTransMethod = (int)AudioTransMethod.HttpPush;

                webVideoCtrl.HTTPPushUrl = ((IndependEquipment)_equipment).SSLString
                        + "://" + ((IndependEquipment)_equipment).ConvertedHostName
                        + "/cgi-bin/push.cgi?UID="
                        + _equipment.Uid + "&CAM=" + camCh + "&CMD=START&INTERNETMODE=ON&COMP=AUDIO";

                webVideoCtrl.HTTPPushUrl = Escape_char.GetParamUri(webVideoCtrl.HTTPPushUrl);

                webVideoCtrl.HTTPPushStopUrl = ((IndependEquipment)_equipment).SSLString
                        + "://" + ((IndependEquipment)_equipment).ConvertedHostName
                        + "/cgi-bin/push.cgi?UID="
                        + _equipment.Uid + "&CAM=" + camCh + "&CMD=STOP&COMP=AUDIO";

                webVideoCtrl.HTTPPushStopUrl = Escape_char.GetParamUri(webVideoCtrl.HTTPPushStopUrl);
            }
            APLog.Print("Nx400", APLog.LogLevel.Informational, "LiveComponent.webVideoH264Set() End");
        }

        /// <summary>
        /// Shared-memory stop. A graceful StopLive is used when the session is authorized and Uid
        /// is non-empty; otherwise StopLiveCompel. Each panel, camera or recorder, has slot
        /// areaNoToShareMemAreaNo(procNo, Tag) released through RecorderLogOffWithInfoShare. That
        /// slot is the one written at start only when procNo equals the value
        /// infoShareLocalProcCheck gave for the area.
        /// </summary>
        public bool StopLive(IVideoActiveX[] activeX, NetworkErrorStatus networkErrorStatus, SharedMemoryName shareMemName, int procNo, Mutex memMutex, bool statusReset)
        {
            _equipment.IsStopPlay = true;
            int time = Environment.TickCount;
            int retNo = 0;
            APLog.Print("Nx400", APLog.LogLevel.Informational, "LiveComponent.StopLive() Start ip=" + ((IndependEquipment)_equipment).HostName + ", NetworkErrorStatus=" + networkErrorStatus.ToString());
            if (activeX == null)
            {
                throw new ArgumentNullException("activeX");
            }
            // Both conditions must hold for a graceful stop; a start that never reached the
            // control's StartLive leaves HealthCheckResult unset by this class, so those panels
            // are force-stopped.
            if (((IndependEquipment)_equipment).HealthCheckResult == HealthCheckStatus.SessionAuthorized && !string.IsNullOrEmpty(_equipment.Uid))
            {
                for (int num = 0; num < activeX.Length; num++)
                {
                    if (((IndependEquipment)_equipment).EquipmentId != activeX[num].EquipmentId)
                    {
                        throw new ArgumentException("機器IDと一致しないActiveXが渡されました。");
                    }
                    APLog.Print("Nx400", APLog.LogLevel.Informational, "LiveComponent.StopLive() Ch=" + activeX[num].ChannelNo + ", LiveImageSorce=" + (_equipment.DisplayImage[activeX[num].CameraId] == (int)LiveImageSourceType.CameraImage ? "Camera" : "Recorder"));
                    if (_equipment.DisplayImage[activeX[num].CameraId] == (int)LiveImageSourceType.CameraImage)
                    {
                        // 表示画像がカメラ情報の場合
                        CommandInfo cameraComponentInfo = EquipmentManager.Instance.QueryCommand(activeX[num].CameraId, "Live", null);
                        // The camera command receives statusReset false, so only this call's
                        // statusReset decides whether status data is replaced.
                        if (cameraComponentInfo.CommandStatus == CommandStatus.Available)
                        {
                            (cameraComponentInfo.Command as ILive).StopLive(new IVideoActiveX[1] { activeX[num] }, networkErrorStatus, shareMemName, procNo, memMutex,
                            false);
                        }
                        //情報を削除
                        retNo = areaNoToShareMemAreaNo( procNo,(int)activeX[num].Tag);
                        // Camera panels also have their recorder registration removed, because the
                        // log-on wrote a slot for every panel.
                        RecorderLogOffWithInfoShare(networkErrorStatus, shareMemName, retNo, memMutex);
                    }
                    else
                    {

                        // On this path FrameDate is copied into LastTimePlay without a null check,
                        // for StartLive's MOR learning check.
                        AxWebMedia axURL = (AxWebMedia)activeX[num].AxHost;
                        //ディスプレイ学習情報を最終再生時刻として保持
                        activeX[num].LastTimePlay = activeX[num].FrameDate;

                        // Logs the start of the control's StopLive; the time taken is logged after
                        // it returns.
                        APLog.Print("Nx400", APLog.LogLevel.Informational, "LiveComponent.StopLive() webVideoCtrl.StopLive() Start");
                        int time2 = Environment.TickCount;
                        //--------------------ライブ停止--------------------
                        axURL.StopLive();
                        int time3 = Environment.TickCount;
                        time3 -= time2;
                        APLog.Print("Nx400", APLog.LogLevel.Informational, "LiveComponent.StopLive() webVideoCtrl.StopLive() End time=" + time3);

                        //デコードバッファクリア
                        if (axURL.H264DecoderType == (int)VideoViewer.H264DecorderType.HDMode)
                        {
                            // An HDMode decoder is switched back to AccelerationOn after stopping;
                            // other decoder types are left as they are.
                            axURL.H264DecoderType = (int)VideoViewer.H264DecorderType.AccelerationOn;
                        }

                        //魚眼クリア
                        ((WebMediaActiveX)axURL).ClearFishEyeDecodeMaxRate();

                        // The panel is reset to Default before its registration is released.
                        activeX[num].Status = VideoActiveXStatus.Default;
                        //情報を削除
                        retNo = areaNoToShareMemAreaNo( procNo,(int)activeX[num].Tag);
                        // Runs once per panel; each call sees the registration count left by the
                        // previous panel's call.
                        RecorderLogOffWithInfoShare(networkErrorStatus, shareMemName, retNo, memMutex);

                        // VMD is switched off and the image is cleared after the log-off.
                        axURL.VmdEnable = (int)DecodeSizeCalculation.VmdDetect.Off;
                        axURL.ClearImage();
                    }
                }
            }
            else
            {
                for (int num = 0; num < activeX.Length; num++)
                {
                    if (((IndependEquipment)_equipment).EquipmentId != activeX[num].EquipmentId)
                    {
                        throw new ArgumentException("機器IDと一致しないActiveXが渡されました。");
                    }
                    APLog.Print("Nx400", APLog.LogLevel.Informational, "LiveComponent.StopLive() Ch=" + activeX[num].ChannelNo + ", LiveImageSorce=" + (_equipment.DisplayImage[activeX[num].CameraId] == (int)LiveImageSourceType.CameraImage ? "Camera" : "Recorder"));
                    if (_equipment.DisplayImage[activeX[num].CameraId] == (int)LiveImageSourceType.CameraImage)
                    {
                        // 表示画像がカメラ情報の場合
                        CommandInfo cameraComponentInfo = EquipmentManager.Instance.QueryCommand(activeX[num].CameraId, "Live", null);
                        if (cameraComponentInfo.CommandStatus == CommandStatus.Available)
                        {
                            (cameraComponentInfo.Command as ILive).StopLive(new IVideoActiveX[1] { activeX[num] }, networkErrorStatus, shareMemName, procNo, memMutex,
                            false);
                        }
                        //情報を削除
                        retNo = areaNoToShareMemAreaNo(procNo, (int)activeX[num].Tag);
                        RecorderLogOffWithInfoShare(networkErrorStatus, shareMemName, retNo, memMutex);
                    }
                    else
                    {
                        AxWebMedia axURL = (AxWebMedia)activeX[num].AxHost;
                        // The forced path copies FrameDate only when it is not null and does not
                        // reset the decoder type or fisheye rate.
                        if (activeX[num].FrameDate != null) {
                            activeX[num].LastTimePlay = activeX[num].FrameDate;
                        }

                        APLog.Print("Nx400", APLog.LogLevel.Informational, "LiveComponent.StopLive() webVideoCtrl.StopLiveCompel() Start");
                        int time2 = Environment.TickCount;
                        // StopLiveCompel is used when the session is not authorized or Uid is
                        // empty.
                        axURL.StopLiveCompel();
                        int time3 = Environment.TickCount;
                        time3 -= time2;
                        APLog.Print("Nx400", APLog.LogLevel.Informational, "LiveComponent.StopLive() webVideoCtrl.StopLiveCompel() End time=" + time3);
                        activeX[num].Status = VideoActiveXStatus.Default;
                        //情報を削除
                        retNo = areaNoToShareMemAreaNo( procNo,(int)activeX[num].Tag);
                        // Same per-panel registration release as the graceful path.
                        RecorderLogOffWithInfoShare(networkErrorStatus, shareMemName, retNo, memMutex);
                        axURL.VmdEnable = (int)DecodeSizeCalculation.VmdDetect.Off;
                        axURL.ClearImage();
                    }
                }
            }

            // Status data is replaced with a fresh StatusInfoData once, after all panels have
            // stopped.
            if (statusReset){
                _equipment.Status.Data = new StatusInfoData();
            }
            time = Environment.TickCount - time;
            APLog.Print("Nx400", APLog.LogLevel.Informational, "LiveComponent.StopLive() End ip=" + ((IndependEquipment)_equipment).HostName + ", time=" + time);
            return true;
        }

        /// <summary>
        /// Plain stop without shared memory. Camera panels are forwarded and recorder panels are
        /// stopped, gracefully or by force under the same test. RecorderLogOff is then called once
        /// for the whole set, even when every panel was camera-sourced. LastTimePlay, the decoder
        /// type and the fisheye rate are not touched here.
        /// </summary>
        public bool StopLive(IVideoActiveX[] activeX, NetworkErrorStatus networkErrorStatus)
        {
            _equipment.IsStopPlay = true;
            int time = Environment.TickCount;
            APLog.Print("Nx400", APLog.LogLevel.Informational, "LiveComponent.StopLive() Start ip=" + ((IndependEquipment)_equipment).HostName + ", NetworkErrorStatus=" + networkErrorStatus.ToString());
            if (activeX == null)
            {
                throw new ArgumentNullException("activeX");
            }
            // Same graceful-or-forced test as the shared-memory overload.
            if (((IndependEquipment)_equipment).HealthCheckResult == HealthCheckStatus.SessionAuthorized && !string.IsNullOrEmpty(_equipment.Uid))
            {
                for (int num = 0; num < activeX.Length; num++)
                {
                    if (((IndependEquipment)_equipment).EquipmentId != activeX[num].EquipmentId)
                    {
                        throw new ArgumentException("機器IDと一致しないActiveXが渡されました。");
                    }
                    APLog.Print("Nx400", APLog.LogLevel.Informational, "LiveComponent.StopLive() Ch=" + activeX[num].ChannelNo + ", LiveImageSorce=" + (_equipment.DisplayImage[activeX[num].CameraId] == (int)LiveImageSourceType.CameraImage ? "Camera" : "Recorder"));
                    if (_equipment.DisplayImage[activeX[num].CameraId] == (int)LiveImageSourceType.CameraImage)
                    {
                        // 表示画像がカメラ情報の場合
                        CommandInfo cameraComponentInfo = EquipmentManager.Instance.QueryCommand(activeX[num].CameraId, "Live", null);
                        // Forwarded to the camera's two-argument StopLive.
                        if (cameraComponentInfo.CommandStatus == CommandStatus.Available)
                        {
                            (cameraComponentInfo.Command as ILive).StopLive(new IVideoActiveX[1] { activeX[num] }, networkErrorStatus);
                        }
                    }
                    else
                    {

                        AxWebMedia axURL = (AxWebMedia)activeX[num].AxHost;
                        APLog.Print("Nx400", APLog.LogLevel.Informational, "LiveComponent.StopLive() webVideoCtrl.StopLive() Start");
                        int time2 = Environment.TickCount;
                        //--------------------ライブ停止--------------------
                        axURL.StopLive();
                        int time3 = Environment.TickCount;
                        time3 -= time2;
                        APLog.Print("Nx400", APLog.LogLevel.Informational, "LiveComponent.StopLive() webVideoCtrl.StopLive() End time=" + time3);
                        activeX[num].Status = VideoActiveXStatus.Default;
                        axURL.VmdEnable = (int)DecodeSizeCalculation.VmdDetect.Off;
                        axURL.ClearImage();
                    }
                }
            }
            else
            {
                for (int num = 0; num < activeX.Length; num++)
                {
                    if (((IndependEquipment)_equipment).EquipmentId != activeX[num].EquipmentId)
                    {
                        throw new ArgumentException("機器IDと一致しないActiveXが渡されました。");
                    }
                    APLog.Print("Nx400", APLog.LogLevel.Informational, "LiveComponent.StopLive() Ch=" + activeX[num].ChannelNo + ", LiveImageSorce=" + (_equipment.DisplayImage[activeX[num].CameraId] == (int)LiveImageSourceType.CameraImage ? "Camera" : "Recorder"));
                    if (_equipment.DisplayImage[activeX[num].CameraId] == (int)LiveImageSourceType.CameraImage)
                    {
                        // 表示画像がカメラ情報の場合
                        CommandInfo cameraComponentInfo = EquipmentManager.Instance.QueryCommand(activeX[num].CameraId, "Live", null);
                        if (cameraComponentInfo.CommandStatus == CommandStatus.Available)
                        {
                            (cameraComponentInfo.Command as ILive).StopLive(new IVideoActiveX[1] { activeX[num] }, networkErrorStatus);
                        }
                    }
                    else
                    {
                        AxWebMedia axURL = (AxWebMedia)activeX[num].AxHost;
                        APLog.Print("Nx400", APLog.LogLevel.Informational, "LiveComponent.StopLive() webVideoCtrl.StopLiveCompel() Start");
                        int time2 = Environment.TickCount;
                        // The forced stop is followed by the same status, VMD and image reset as
                        // the graceful path.
                        axURL.StopLiveCompel();
                        int time3 = Environment.TickCount;
                        time3 -= time2;
                        APLog.Print("Nx400", APLog.LogLevel.Informational, "LiveComponent.StopLive() webVideoCtrl.StopLiveCompel() End time=" + time3);
                        activeX[num].Status = VideoActiveXStatus.Default;
                        axURL.VmdEnable = (int)DecodeSizeCalculation.VmdDetect.Off;
                        axURL.ClearImage();
                    }
                }
            }
            // Runs after the panel loop whatever branch was taken; with an empty array it is the
            // only action.
            _equipment.RecorderLogOff(networkErrorStatus);

            time = Environment.TickCount - time;
            APLog.Print("Nx400", APLog.LogLevel.Informational, "LiveComponent.StopLive() End ip=" + ((IndependEquipment)_equipment).HostName + ", time=" + time);
            return true;
        }


        /// <summary>
        /// Turns a local network number and a panel area into a global slot, using offsets 0, 4, 32
        /// and 36 for procNo 0 to 3. Example: procNo 3 and areaNo 2 give 38. Any other procNo
        /// returns 0 whatever areaNo is.
        /// </summary>
        public int areaNoToShareMemAreaNo(int procNo, int areaNo)
        {
            int retNo = 0;
            // Offsets 32 and 36 line up with the upper bank that infoShareLocalProcCheck uses for
            // areas at 32 and above.
            switch (procNo) {
                case 0:
                    retNo = areaNo;
                    break;
                case 1:
                    retNo = areaNo + 4;
                    break;
                case 2:
                    retNo = areaNo + 32;
                    break;
                case 3:
                    retNo = areaNo + 36;
                    break;
                default:
                    break;
            }
            return retNo;
        }


        /// <summary>
        /// Overwrites HealthCheckResult, which both StopLive overloads read to choose a graceful or
        /// forced stop.
        /// </summary>
        public void HealthCheckStatusSet(HealthCheckStatus HealthCheckResult)
        {
            APLog.Print("Nx400", APLog.LogLevel.Informational, "LiveComponent.HealthCheckStatusSet()");
            ((IndependEquipment)_equipment).HealthCheckResult = HealthCheckResult;
        }

        /// <summary>
        /// Returns 0 without using WindowHandle.
        /// </summary>
        public int setASR500CurrentMonitor(IntPtr WindowHandle)
        {
            return 0;
        }

        /// <summary>
        /// Returns null; callers get no panel from this component.
        /// </summary>
        public IVideoActiveX getASR500MultiLiveUC()
        {
            return null;
        }

        /// <summary>暗号化キーの設定
        /// </summary>
        /// <param name="activeX"></param>
        /// <param name="cameraId"></param>
        /// <param name="cipherKey"></param>
        public void setCipherKey(IVideoActiveX[] activeX, int cameraId, string cipherKey)
        {
            // A null array throws; an equipment ID mismatch throws mid-loop, after earlier panels
            // have been handled.
            if (activeX == null) {
                throw new ArgumentNullException("activeX");
            }
            int num = 0;
            for (num = 0; num < activeX.Length; num++) {
                if (((IndependEquipment)_equipment).EquipmentId != activeX[num].EquipmentId) {
                    throw new ArgumentException("機器IDと一致しないActiveXが渡されました。");
                }
                APLog.Print("Nx400", APLog.LogLevel.Informational, "LiveComponent.StartLive() Ch=" + activeX[num].ChannelNo + ", LiveImageSorce=" + (_equipment.DisplayImage[activeX[num].CameraId] == (int)LiveImageSourceType.CameraImage ? "Camera" : "Recorder"));
                // Camera-sourced panels are forwarded with the same cameraId and key, whatever
                // their own CameraId. A recorder panel changes only when its CameraId equals
                // cameraId: SetAESPassword(cipherKey) is called first, then CancelAESPassword.
                // Panels that match neither case are left unchanged.
                if (_equipment.DisplayImage[activeX[num].CameraId] == (int)LiveImageSourceType.CameraImage) {
                    // 表示画像がカメラ情報の場合
                    CommandInfo cameraComponentInfo = EquipmentManager.Instance.QueryCommand(activeX[num].CameraId, "Live", null);
                    if (cameraComponentInfo.CommandStatus == CommandStatus.Available) {
                        (cameraComponentInfo.Command as ILive).setCipherKey(new IVideoActiveX[1] { activeX[num] }, cameraId, cipherKey);
                    }
                }
                else if (activeX[num].CameraId == cameraId) {
                    //////////輸送層での暗号化 設定
                    AxWebMedia axURL = (AxWebMedia)activeX[num].AxHost;
                    ((WebMediaActiveX)axURL).SetAESPassword(cipherKey);
                    //解除申請
                    ((WebMediaActiveX)axURL).CancelAESPassword();
                }
            }
        }

    }
}
