/*
 * Controls recorded-video playback for one recorder and the video controls bound to it. Each
 * public request (play, pause, skip, jump, seek or stop) builds a PlayInfo, pauses the controls to
 * capture their current frame time, sends the matching playback CGI, and then starts, steps or
 * stops the controls according to the mode and speed the recorder reports back. Overloads that
 * take a shared-memory name share logon and logoff with other holders of the same equipment
 * through a mutex-guarded table, and most of them queue their work behind _playSemaphore; the
 * other overloads block until done. _equipment.IsStopPlay cancels queued or retrying work, and
 * _clearBuffer and _streamParam carry state from one command to the next.
 */
using Lorvolin.Bus.Asx.FW.Account;
using Lorvolin.Bus.Asx.FW.APLogLib;
using Lorvolin.Bus.Asx.FW.CgiLib;
using Lorvolin.Bus.Asx.FW.Common;
using Lorvolin.Bus.Asx.FW.DateLib;
using Lorvolin.Bus.Asx.FW.Equipments;
using Lorvolin.Bus.Asx.FW.Exceptions;
using Lorvolin.Bus.Asx.Logic.Equipments.Common;
using Lorvolin.Bus.Asx.Logic.Equipments.NetworkMic;
using Lorvolin.Bus.Asx.Logic.RegistryRemoteObject;
using System;
using System.Collections.Generic;
using System.Net;
using System.Threading;
using System.Threading.Tasks;

namespace Lorvolin.Bus.Asx.Logic.Equipments.Nx400
{
    #region クラス PlayComponent

    /// <summary> 再生コンポーネントクラス </summary>
    public class PlayComponent : IPlay, ICommand
    {
        #region プライベート変数

        /// <summary> 親クラス </summary>
        private Nx400Component _equipment;
        
        /// <summary> 黒バッファ消去フラグ </summary>
        private bool _clearBuffer;

        #endregion

        #region プライベート定数

        /// <summary> PLAY 成功戻り値 </summary>
        private const int PLAY_RET_OK = 0;
        
        /// <summary> PLAY 失敗戻り値 </summary>
        private const int PLAY_RET_NG = -1;

        /// <summary>録画日時のデフォルト値(年2桁+月2桁+日2桁+時2桁+分2桁+秒2桁+ミリ秒2桁)</summary>
        private const string DEFAULT_TIMEF = "AS60_UNKNOWN";

        /// <summary> 最大チャンネル数 </summary>
        private const int MAX_CH = 128;
        /// <summary>NX200の最大チャンネル数</summary>
        private const int MAX_CH_NX200 = 32;
        /// <summary>NX300の最大チャンネル数</summary>
        private const int MAX_CH_NX300 = 32;
        /// <summary>NX100の最大チャンネル数</summary>
        private const int MAX_CH_NX100 = 32;

        /// <summary> 録画再生時の配信ﾓｰﾄﾞ：停止 </summary>
        private const int REC_MODE_STOP   = 0;
        /// <summary> 録画再生時の配信ﾓｰﾄﾞ：順再生 </summary>
        private const int REC_MODE_PLAY = 1;
        /// <summary> 録画再生時の配信ﾓｰﾄﾞ：逆再生 </summary>
        private const int REC_MODE_BPLAY = 2;
        /// <summary> 録画再生時の配信ﾓｰﾄﾞ：早送り </summary>
        private const int REC_MODE_FF     = 3;
        /// <summary> 録画再生時の配信ﾓｰﾄﾞ： 巻き戻し </summary>
        private const int REC_MODE_REW    = 4;
        /// <summary> 録画再生時の配信ﾓｰﾄﾞ：一時停止 </summary>
        private const int REC_MODE_PAUSE  = 5;

        /// <summary> ﾒｯｾｰｼﾞ組み立て用コマンド：順再生 </summary>
        private const string PLAY_CMD_PLAY = "PLAY";
        /// <summary> ﾒｯｾｰｼﾞ組み立て用コマンド：逆再生 </summary>
        private const string PLAY_CMD_BPLAY = "BPLAY";
        /// <summary> ﾒｯｾｰｼﾞ組み立て用コマンド：早送り </summary>
        private const string PLAY_CMD_FF = "FF";
        /// <summary> ﾒｯｾｰｼﾞ組み立て用コマンド：巻き戻し </summary>
        private const string PLAY_CMD_REW = "REW";
        /// <summary> ﾒｯｾｰｼﾞ組み立て用コマンド：8ｺﾏｰｽｷｯﾌﾟ </summary>
        private const string PLAY_CMD_NEXTSKIP = "NEXTSKIP";
        /// <summary> ﾒｯｾｰｼﾞ組み立て用コマンド：8ｺﾏ逆ｽｷｯﾌﾟ </summary>
        private const string PLAY_CMD_PREVSKIP = "PREVSKIP";
        /// <summary> ﾒｯｾｰｼﾞ組み立て用コマンド：ｺﾏｰｽｷｯﾌﾟ </summary>
        private const string PLAY_CMD_NEXTFRAME = "NEXTFRAME";
        /// <summary> ﾒｯｾｰｼﾞ組み立て用コマンド：ｺﾏ逆ｽｷｯﾌﾟ </summary>
        private const string PLAY_CMD_PREVFRAME = "PREVFRAME";
        /// <summary> ﾒｯｾｰｼﾞ組み立て用コマンド：ﾀｲﾑﾚｽｼｰｸ </summary>
        private const string PLAY_CMD_GOTODATE = "GOTODATE";
        /// <summary> ﾒｯｾｰｼﾞ組み立て用コマンド：GoToLast </summary>
        private const string PLAY_CMD_GOTOLAST = "GOTOLAST";
        /// <summary> ﾒｯｾｰｼﾞ組み立て用コマンド：一時停止 </summary>
        private const string PLAY_CMD_PAUSE = "PAUSE";
        /// <summary> ﾒｯｾｰｼﾞ組み立て用コマンド：停止 </summary>
        private const string PLAY_CMD_STOP = "STOP";
        /// <summary> ﾒｯｾｰｼﾞ組み立て用コマンド：Jump </summary>
        private const string PLAY_CMD_JUMP = "JUMP";
        /// <summary> ﾒｯｾｰｼﾞ組み立て用コマンド：BJump </summary>
        private const string PLAY_CMD_BJUMP = "BJUMP";
        /// <summary> ﾒｯｾｰｼﾞ組み立て用コマンド：DirectFF </summary>
        private const string PLAY_CMD_DIRECT_FF = "DIRECT_FF";
        /// <summary> ﾒｯｾｰｼﾞ組み立て用コマンド：DirectREW </summary>
        private const string PLAY_CMD_DIRECT_REW = "DIRECT_REW";

        /// <summary>ｶﾒﾗｱｸｾｽ探索間隔</summary>
        private const int SLEEP_INTERVAL = 50;        

        /// <summary> Webｽﾄﾘｰﾑ利用のﾎﾟｰﾄ番号 </summary>
        private const string PORT_RECORDER = "PORT";

        /// <summary>
        /// カテゴリー種別 ：操作系
        /// </summary>
        private const string CATEGORY_TYPE_CONTROL = "control";

        /// <summary>高速再生の滑らか再生モード OFF</summary>
        private const int SMOOTH_FAST_PLAY_MODE_OFF = 0;

        /// <summary>高速再生の滑らか再生モード ON</summary>
        private const int SMOOTH_FAST_PLAY_MODE_ON = 1;

        /// <summary>滑らか再生　ON</summary>
        private const string SMOOTH_MODE_ON = "ON";

        /// <summary>滑らか再生　OFF</summary>
        private const string SMOOTH_MODE_OFF = "OFF";


        #endregion

        #region パブリック変数

        /// <summary> NX400のマスクパターン </summary>
        public const string DefaultMask = "00000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000";

        /// <summary>マスクパターン</summary>
        public const string DefaultMask_NX200 = "00000000000000000000000000000000";

        /// <summary>NX300のマスクパターン</summary>
        public const string DefaultMask_NX300 = "00000000000000000000000000000000";

        /// <summary>NX100のマスクパターン</summary>
        public const string DefaultMask_NX100 = "00000000000000000000000000000000";

        /// <summary> HDD Sleep 待機ﾓｰﾄﾞ指定 </summary>
        private const string HDD_SLEEP_RESPONSE_MODE = "&NOTIME=ON";

        #endregion

        #region セマフォ

        /// <summary> GOTODATE用 滑らか再生モード  </summary>
        private string _streamParam = SMOOTH_MODE_OFF;

        /// <summary> 再生処理（順次実行を担保するセマフォ） </summary>
        private SemaphoreSlim _playSemaphore = new SemaphoreSlim(1, 1);

        #endregion

        #region ロック

        /// <summary>
        /// Guards the whole send-and-retry loop in SendPlayCgi. Only one playback CGI sequence,
        /// including its one-second HDD-sleep waits, runs at a time for this component. The queued
        /// paths run that loop on thread-pool threads through Task.Run, and the synchronous paths
        /// run it on the caller's thread. Any call that arrives while a sequence is still waiting
        /// blocks here until that sequence ends.
        /// </summary>
        private Object _hdrctlLock = new Object();

        #endregion

        #region Construnctor

        /// <summary>再生コンポーネントクラスのコンストラクタ</summary>
        /// <param name="equipment">親クラス</param>
        public PlayComponent(IEquipment equipment)
        {
            if (null == equipment)
            {
                throw new ArgumentNullException("equipment");
            }

            // The parent is cast directly, so an IEquipment of any other concrete type fails here
            // with InvalidCastException. Every later member reads its host, port, proxy, UID,
            // health-check state and per-camera tables from this one parent object, so the
            // component is tied to that equipment for its whole lifetime.
            _equipment = (Nx400Component)equipment;
        }

        #endregion

        #region プライベートメソッド

        /// <summary>
        /// 各型番モードによるマスクパターン
        /// </summary>
        /// <param name="catalogName">機種</param>
        /// <returns>マスクパターン</returns>
        private string GetDefaultMask(string catalogName)
        {
            // Picks the channel mask by exact, case-sensitive catalog name. A null or unrecognised
            // name falls through to the last default. SetMaskPattern writes position ChannelNo-1
            // of this string, and channel numbers are first checked against GetMaxCH for the same
            // name. So for every name, the mask returned here must be at least as long as the
            // channel count GetMaxCH returns, or String.Insert throws.
            if (catalogName == "NX400")
            {
                return DefaultMask;
            }
            
            if (catalogName == "NX300")
            {
                return DefaultMask_NX300;
            }

            if (catalogName == "NX200")
            {
                return DefaultMask_NX200;
            }

            if (catalogName == "NX100")
            {
                return DefaultMask_NX100;
            }

            return DefaultMask_NX100;
        }

        /// <summary>
        /// 各型番モードによる最大チャンネル数
        /// </summary>
        /// <param name="catalogName">機種</param>
        /// <returns>最大チャンネル数</returns>
        private int GetMaxCH(string catalogName)
        {
            // Same lookup order and fallback as GetDefaultMask, so channel validation and mask
            // building agree for any name. The first name allows 128 channels and the other three
            // allow 32. An unknown or null catalog name is also limited to 32, so channels above
            // 32 on such equipment are rejected as invalid.
            if (catalogName == "NX400")
            {
                return MAX_CH;
            }

            if (catalogName == "NX300")
            {
                return MAX_CH_NX300;
            }

            if (catalogName == "NX200")
            {
                return MAX_CH_NX200;
            }

            if (catalogName == "NX100")
            {
                return MAX_CH_NX100;
            }

            return MAX_CH_NX100;
        }


        #region 再生制御メソッド


        /// <summary>
        /// 再生開始（共有メモリ対応版）
        /// </summary>
        /// <param name="activeX">ActiveX</param>
        /// <param name="screenNumber">画面数</param>
        /// <param name="shareMemName">共有メモリ名称</param>
        /// <param name="areaNo">共有メモリ上でのエリア番号</param>
        /// <param name="memMutex">Mutex</param>
        /// <param name="sdStream">SD取得元設定</param>
        /// <param name="sdDstType">SD取得種別</param>
        /// <param name="st2">滑らか再生ストリームフラグ(LPT-UX)</param>
        /// <returns>処理結果</returns>
        public bool StartPlay(IVideoActiveX[] activeX, int screenNumber, SharedMemoryName shareMemName, int areaNo, Mutex memMutex, int sdStream, int sdDstType, bool st2 = false)
        {
            APLog.Print(Nx400LogType.logType, APLog.LogLevel.FUNCTION, "PlayComponentNx400.StartPlay()");
            if (null == activeX)
            {
                throw new ArgumentNullException("activeX");
            }

            // The full PlayInfo constructor also derives AxViewWidth, AxViewHeight and
            // AxMpeg4DecMode from the split count and from the first control's monitor, layout and
            // quoridor settings. AxStatusDecide only uses those values when it sets up a control
            // that is not yet playing. activeX[0] is read here, so an empty array throws
            // IndexOutOfRangeException before anything is queued.
            PlayInfo playInfo = new PlayInfo(PLAY_CMD_PLAY, 
                FrameRateCalculation.GetPlayRate(screenNumber, _equipment.AllFrameRate),
                screenNumber,
                activeX[0].Monitor,
                activeX[0].LayoutType,
                activeX[0].QuoridorType);
            // The flag is cleared before queuing so that the queued work passes its cancellation
            // check, which runs after the semaphore is acquired. If StopPlay raises the flag again
            // before this start gets the semaphore, the start is dropped with a "Canceled." log
            // and nothing is sent.
            _equipment.IsStopPlay = false;

            // AsyncInitializeDecideOperation is async void, so the true returned below only means
            // the request was queued. The real outcome shows up later as control state or
            // network-error events. Exceptions raised inside it, such as the ArgumentException for
            // a bad channel, are not seen by this caller.
            AsyncInitializeDecideOperation(activeX, playInfo, shareMemName, areaNo, memMutex, screenNumber, st2);
            return true;
        }

        /// <summary>
        /// 再生開始
        /// </summary>
        /// <param name="activeX">ActiveX</param>
        /// <param name="screenNumber">画面数</param>
        /// <returns>処理結果</returns>
        public bool StartPlay(IVideoActiveX[] activeX, int screenNumber)
        {
            APLog.Print(Nx400LogType.logType, APLog.LogLevel.FUNCTION, "PlayComponentNx400.StartPlay()");
            if (null == activeX)
            {
                throw new ArgumentNullException("activeX");
            }

            PlayInfo playInfo = new PlayInfo(PLAY_CMD_PLAY,
                FrameRateCalculation.GetPlayRate(screenNumber, _equipment.AllFrameRate),
                screenNumber,
                activeX[0].Monitor,
                activeX[0].LayoutType,
                activeX[0].QuoridorType);

            _equipment.IsStopPlay = false;
            // Blocks on .Result until logon, the mask CGI, the play CGI and the control update
            // have finished. IsHddSleepResponse stays false on this path, so SendPlayCgi runs its
            // body inline on the calling thread and sends no HDD-sleep wait parameter. The
            // HDD-sleep retry loop still applies if the recorder reports sleep.
            return InitializeDecideOperation(activeX, playInfo, screenNumber).Result;
        }

        /// <summary>
        /// 逆再生開始（共有メモリ対応版）
        /// </summary>
        /// <param name="activeX">ActiveX</param>
        /// <param name="shareMemName">共有メモリ名称</param>
        /// <param name="areaNo">共有メモリ上でのエリア番号</param>
        /// <param name="memMutex">Mutex</param>
        /// <param name="screenNumber">画面数</param>
        /// <returns>処理結果</returns>
        public bool BackPlay(IVideoActiveX[] activeX, SharedMemoryName shareMemName, int areaNo, Mutex memMutex, int screenNumber)
        {
            APLog.Print(Nx400LogType.logType, APLog.LogLevel.FUNCTION, "PlayComponentNx400.BackPlay()");
            PlayInfo playInfo = new PlayInfo(PLAY_CMD_BPLAY);
            // Only the command is set here. FrameDate is filled in later by AxPause from the
            // controls' current frame, before the CGI is sent. The return value is true as soon as
            // the work is queued behind _playSemaphore, whatever the recorder answers.
            return DecideOperation(activeX, playInfo, shareMemName, areaNo, memMutex, screenNumber);
        }

        /// <summary>
        /// 逆再生開始
        /// </summary>
        /// <param name="activeX">ActiveX</param>
        /// <param name="screenNumber">画面数</param>
        /// <returns>処理結果</returns>
        public bool BackPlay(IVideoActiveX[] activeX, int screenNumber)
        {
            APLog.Print(Nx400LogType.logType, APLog.LogLevel.FUNCTION, "PlayComponentNx400.BackPlay()");
            PlayInfo playInfo = new PlayInfo(PLAY_CMD_BPLAY);
            // The plain overload runs to completion on the calling thread. It returns whether the
            // play CGI succeeded and the controls were updated, and false when the health check is
            // NG, no UID exists, or the CGI fails.
            return DecideOperation(activeX, playInfo, screenNumber);
        }

        /// <summary>
        /// 再生停止（共有メモリ対応版）
        /// </summary>
        /// <param name="activeX">ActiveX</param>
        /// <param name="networkErrorStatus">NWｴﾗｰ状態（ログアウトCGIの送信先制御で使用）</param>
        /// <param name="shareMemName">共有メモリ名称</param>
        /// <param name="procNo">機器配置番目</param>
        /// <param name="memMutex">Mutex</param>
        /// <param name="screenNumber">画面数</param>
        /// <returns>処理結果</returns>
        public bool StopPlay(IVideoActiveX[] activeX, NetworkErrorStatus networkErrorStatus, 
            SharedMemoryName shareMemName, int procNo, Mutex memMutex, int screenNumber)
        {
            APLog.Print(Nx400LogType.logType, APLog.LogLevel.FUNCTION, "PlayComponentNx400.StopPlay()");
            PlayInfo playInfo = new PlayInfo(PLAY_CMD_STOP);

            // IsStopPlay is raised before anything is sent. Queued starts and commands that have
            // not yet passed their cancellation check are dropped. SendPlayCgi loops for other
            // commands give up at their next check point. STOP itself is exempt from those checks,
            // so the stop request is still sent.
            _equipment.IsStopPlay = true;

            // Calls the shared-memory worker directly instead of the queued wrapper. The stop is
            // therefore not serialised behind _playSemaphore and does not wait for queued work. On
            // success only NetworkErrorStatus.NORMAL triggers logoff through the shared table.
            // When the health check is NG, or every control was disposed, the logoff runs for
            // whatever status was passed.
            return DecideOperation(activeX, playInfo, networkErrorStatus, shareMemName, procNo, memMutex, screenNumber).Result;
            
        }

        /// <summary>
        /// 再生停止
        /// </summary>
        /// <param name="activeX">ActiveX</param>
        /// <param name="networkErrorStatus">NWｴﾗｰ状態（ログアウトCGIの送信先制御で使用）</param>
        /// <param name="screenNumber">画面数</param>
        /// <returns>処理結果</returns>
        public bool StopPlay(IVideoActiveX[] activeX, NetworkErrorStatus networkErrorStatus, int screenNumber)
        {
            APLog.Print(Nx400LogType.logType, APLog.LogLevel.FUNCTION, "PlayComponentNx400.StopPlay()");
            PlayInfo playInfo = new PlayInfo(PLAY_CMD_STOP);

            _equipment.IsStopPlay = true;

            // The plain overload skips the shared table. Logoff goes straight to
            // _equipment.RecorderLogOff, with the same rules: NORMAL on success, or any status
            // when the health check is NG.
            return DecideOperation(activeX, playInfo, networkErrorStatus, screenNumber).Result;

        }

        /// <summary>
        /// 一時停止（共有メモリ対応版）
        /// </summary>
        /// <param name="activeX">ActiveX</param>
        /// <param name="screenNumber">画面数</param>
        /// <param name="shareMemName">共有メモリ名称</param>
        /// <param name="areaNo">共有メモリ上でのエリア番号</param>
        /// <param name="memMutex">Mutex</param>
        /// <returns>処理結果</returns>
        public bool Pause(IVideoActiveX[] activeX, int screenNumber, SharedMemoryName shareMemName, int areaNo, Mutex memMutex)
        {
            APLog.Print(Nx400LogType.logType, APLog.LogLevel.FUNCTION, "PlayComponentNx400.Suspend()");
            // PAUSE is sent through the fast CGI together with the smooth-mode flag. If the
            // recorder answers with pause mode for this PAUSE command, AxStatusDecide sets
            // _clearBuffer. The next AxPause then clears every control's buffer.
            PlayInfo playInfo = new PlayInfo(PLAY_CMD_PAUSE);

            return DecideOperation(activeX, playInfo, shareMemName, areaNo, memMutex, screenNumber);
        }

        /// <summary>
        /// 一時停止
        /// </summary>
        /// <param name="activeX">ActiveX</param>
        /// <param name="screenNumber">画面数</param>
        /// <returns>処理結果</returns>
        public bool Pause(IVideoActiveX[] activeX, int screenNumber)
        {
            APLog.Print(Nx400LogType.logType, APLog.LogLevel.FUNCTION, "PlayComponentNx400.Suspend()");
            PlayInfo playInfo = new PlayInfo(PLAY_CMD_PAUSE);

            return DecideOperation(activeX, playInfo, screenNumber);
        }

        /// <summary>
        /// 順早送り再生開始（共有メモリ対応版）
        /// </summary>
        /// <param name="activeX">ActiveX</param>
        /// <param name="screenNumber">画面数</param>
        /// <param name="shareMemName">共有メモリ名称</param>
        /// <param name="areaNo">共有メモリ上でのエリア番号</param>
        /// <param name="memMutex">Mutex</param>
        /// <param name="sdStream">SD取得元設定</param>
        /// <param name="sdDstType">SD取得種別</param>
        /// <returns>処理結果</returns>
        public bool FastPlay(IVideoActiveX[] activeX, int screenNumber, SharedMemoryName shareMemName, int areaNo, Mutex memMutex, int sdStream, int sdDstType)
        {
            APLog.Print(Nx400LogType.logType, APLog.LogLevel.FUNCTION, "PlayComponentNx400.FastPlay()");
            // FF goes through the fast CGI. The speed index the recorder returns as Step becomes a
            // frame-skip value through the PlayInfo.AxStep setter. That setter uses the smooth
            // table only when SendPlayCgi set SmoothMode to ON for this request.
            PlayInfo playInfo = new PlayInfo(PLAY_CMD_FF);

            return DecideOperation(activeX, playInfo, shareMemName, areaNo, memMutex, screenNumber);
        }

        /// <summary>
        /// 順早送り再生開始
        /// </summary>
        /// <param name="activeX">ActiveX</param>
        /// <param name="screenNumber">画面数</param>
        /// <param name="sdStream">SD取得元設定</param>
        /// <param name="sdDstType">SD取得種別</param>
        /// <returns>処理結果</returns>
        public bool FastPlay(IVideoActiveX[] activeX, int screenNumber, int sdStream, int sdDstType)
        {
            APLog.Print(Nx400LogType.logType, APLog.LogLevel.FUNCTION, "PlayComponentNx400.FastPlay()");
            PlayInfo playInfo = new PlayInfo(PLAY_CMD_FF);

            return DecideOperation(activeX, playInfo, screenNumber);
        }

        /// <summary>
        /// 逆早送り再生開始（共有メモリ対応版）
        /// </summary>
        /// <param name="activeX">ActiveX</param>
        /// <param name="screenNumber">画面数</param>
        /// <param name="shareMemName">共有メモリ名称</param>
        /// <param name="areaNo">共有メモリ上でのエリア番号</param>
        /// <param name="memMutex">Mutex</param>
        /// <returns>処理結果</returns>
        public bool BackFastPlay(IVideoActiveX[] activeX, int screenNumber, SharedMemoryName shareMemName, int areaNo, Mutex memMutex)
        {
            APLog.Print(Nx400LogType.logType, APLog.LogLevel.FUNCTION, "PlayComponentNx400.BackFastPlay()");
            // REW uses the same fast CGI as FF. When the recorder reports rewind mode,
            // AxStatusDecide switches each control to backward show mode and enables smooth fast
            // play per control, from that control's SmoothFastPlayModeReg and the split count.
            PlayInfo playInfo = new PlayInfo(PLAY_CMD_REW);

            return DecideOperation(activeX, playInfo, shareMemName, areaNo, memMutex, screenNumber);
        }

        /// <summary>
        /// 逆早送り再生開始
        /// </summary>
        /// <param name="activeX">ActiveX</param>
        /// <param name="screenNumber">画面数</param>
        /// <returns>処理結果</returns>
        public bool BackFastPlay(IVideoActiveX[] activeX, int screenNumber)
        {
            APLog.Print(Nx400LogType.logType, APLog.LogLevel.FUNCTION, "PlayComponentNx400.BackFastPlay()");
            PlayInfo playInfo = new PlayInfo(PLAY_CMD_REW);

            return DecideOperation(activeX, playInfo, screenNumber);
        }

        /// <summary>
        /// 一コマ再生（共有メモリ対応版）
        /// </summary>
        /// <param name="activeX">ActiveX</param>
        /// <param name="shareMemName">共有メモリ名称</param>
        /// <param name="areaNo">共有メモリ上でのエリア番号</param>
        /// <param name="memMutex">Mutex</param>
        /// <param name="screenNumber">画面数</param>
        /// <returns>処理結果</returns>
        public bool FramePlay(IVideoActiveX[] activeX, SharedMemoryName shareMemName, int areaNo, Mutex memMutex, int screenNumber)
        {
            APLog.Print(Nx400LogType.logType, APLog.LogLevel.FUNCTION, "PlayComponentNx400.FramePlay()");
            // NEXTFRAME is not in SendPlayCgi's exclusion list, so it goes through the generic
            // play CGI. When the recorder answers with pause mode, AxStatusDecide sets forward
            // show mode and AxShowImage decodes and shows just the next image on each control
            // whose next frame matches.
            PlayInfo playInfo = new PlayInfo(PLAY_CMD_NEXTFRAME);
            
            return DecideOperation(activeX, playInfo, shareMemName, areaNo, memMutex, screenNumber);
        }

        /// <summary>
        /// 一コマ再生
        /// </summary>
        /// <param name="activeX">ActiveX</param>
        /// <param name="screenNumber">画面数</param>
        /// <returns>処理結果</returns>
        public bool FramePlay(IVideoActiveX[] activeX, int screenNumber)
        {
            APLog.Print(Nx400LogType.logType, APLog.LogLevel.FUNCTION, "PlayComponentNx400.FramePlay()");
            PlayInfo playInfo = new PlayInfo(PLAY_CMD_NEXTFRAME);

            return DecideOperation(activeX, playInfo, screenNumber);
        }

        /// <summary>
        /// 一コマ逆再生（共有メモリ対応版）
        /// </summary>
        /// <param name="activeX">ActiveX</param>
        /// <param name="shareMemName">共有メモリ名称</param>
        /// <param name="areaNo">共有メモリ上でのエリア番号</param>
        /// <param name="memMutex">Mutex</param>
        /// <param name="screenNumber">画面数</param>
        /// <returns>処理結果</returns>
        public bool BackFramePlay(IVideoActiveX[] activeX, SharedMemoryName shareMemName, int areaNo, Mutex memMutex, int screenNumber)
        {
            APLog.Print(Nx400LogType.logType, APLog.LogLevel.FUNCTION, "PlayComponentNx400.BackFramePlay()");
            // PREVFRAME mirrors NEXTFRAME with backward show mode. In AxPause a PREVFRAME on a
            // control already in backward mode at normal speed keeps the decode buffer instead of
            // clearing it.
            PlayInfo playInfo = new PlayInfo(PLAY_CMD_PREVFRAME);

            return DecideOperation(activeX, playInfo, shareMemName, areaNo, memMutex, screenNumber);
        }

        /// <summary>
        /// 一コマ逆再生
        /// </summary>
        /// <param name="activeX">ActiveX</param>
        /// <param name="screenNumber">画面数</param>
        /// <returns>処理結果</returns>
        public bool BackFramePlay(IVideoActiveX[] activeX, int screenNumber)
        {
            APLog.Print(Nx400LogType.logType, APLog.LogLevel.FUNCTION, "PlayComponentNx400.BackFramePlay()");
            PlayInfo playInfo = new PlayInfo(PLAY_CMD_PREVFRAME);

            return DecideOperation(activeX, playInfo, screenNumber);
        }

        /// <summary>
        /// 8コマ順送り再生（共有メモリ対応版）
        /// </summary>
        /// <param name="activeX">ActiveX</param>
        /// <param name="screenNumber">画面数</param>
        /// <param name="shareMemName">共有メモリ名称</param>
        /// <param name="areaNo">共有メモリ上でのエリア番号</param>
        /// <param name="memMutex">Mutex</param>
        /// <returns>処理結果</returns>
        public bool Skip(IVideoActiveX[] activeX, int screenNumber, SharedMemoryName shareMemName, int areaNo, Mutex memMutex)
        {
            APLog.Print(Nx400LogType.logType, APLog.LogLevel.FUNCTION, "PlayComponentNx400.Skip()");
            // NEXTSKIP goes through the fast CGI. AxPause clears the displayed image for skip
            // commands, so the old frame is not shown while the recorder moves to the new
            // position.
            PlayInfo playInfo = new PlayInfo(PLAY_CMD_NEXTSKIP);

            return DecideOperation(activeX, playInfo, shareMemName, areaNo, memMutex, screenNumber);
        }

        /// <summary>
        /// 8コマ順送り再生
        /// </summary>
        /// <param name="activeX">ActiveX</param>
        /// <param name="screenNumber">画面数</param>
        /// <returns>処理結果</returns>
        public bool Skip(IVideoActiveX[] activeX, int screenNumber)
        {
            APLog.Print(Nx400LogType.logType, APLog.LogLevel.FUNCTION, "PlayComponentNx400.Skip()");
            PlayInfo playInfo = new PlayInfo(PLAY_CMD_NEXTSKIP);

            return DecideOperation(activeX, playInfo, screenNumber);
        }

        /// <summary>
        /// 8コマ逆再生（共有メモリ対応版）
        /// </summary>
        /// <param name="activeX">ActiveX</param>
        /// <param name="screenNumber">画面数</param>
        /// <param name="shareMemName">共有メモリ名称</param>
        /// <param name="areaNo">共有メモリ上でのエリア番号</param>
        /// <param name="memMutex">Mutex</param>
        /// <returns>処理結果</returns>
        public bool BackSkip(IVideoActiveX[] activeX, int screenNumber, SharedMemoryName shareMemName, int areaNo, Mutex memMutex)
        {
            APLog.Print(Nx400LogType.logType, APLog.LogLevel.FUNCTION, "PlayComponentNx400.BackSkip()");
            // PREVSKIP follows the same route as NEXTSKIP, through the fast CGI, with images
            // cleared in AxPause.
            PlayInfo playInfo = new PlayInfo(PLAY_CMD_PREVSKIP);

            return DecideOperation(activeX, playInfo, shareMemName, areaNo, memMutex, screenNumber);
        }

        /// <summary>
        /// 8コマ逆再生
        /// </summary>
        /// <param name="activeX">ActiveX</param>
        /// <param name="screenNumber">画面数</param>
        /// <returns>処理結果</returns>
        public bool BackSkip(IVideoActiveX[] activeX, int screenNumber)
        {
            APLog.Print(Nx400LogType.logType, APLog.LogLevel.FUNCTION, "PlayComponentNx400.BackSkip()");
            PlayInfo playInfo = new PlayInfo(PLAY_CMD_PREVSKIP);

            return DecideOperation(activeX, playInfo, screenNumber);
        }

        /// <summary>
        /// 順ジャンプ再生（共有メモリ対応版）
        /// </summary>
        /// <param name="activeX">ActiveX</param>
        /// <param name="interval">インターバル（時分秒）</param>
        /// <param name="sdSearch">SD画像探索傾向</param>
        /// <param name="shareMemName">共有メモリ名称</param>
        /// <param name="areaNo">共有メモリ上でのエリア番号</param>
        /// <param name="memMutex">Mutex</param>
        /// <param name="screenNumber">画面数</param>
        /// <param name="sdStream">SD取得元設定</param>
        /// <param name="sdDstType">SD取得種別</param>
        /// <param name="st2">滑らか再生ストリームフラグ(LPT-UX)</param>
        /// <returns>処理結果</returns>
        public bool Jump(IVideoActiveX[] activeX, TimeSpan interval, SdSearchStatus sdSearch, SharedMemoryName shareMemName,
            int areaNo, Mutex memMutex, int screenNumber, int sdStream, int sdDstType, bool st2)
        {
            APLog.Print(Nx400LogType.logType, APLog.LogLevel.FUNCTION, "PlayComponentNx400.Jump()");
            PlayInfo playInfo = new PlayInfo(PLAY_CMD_JUMP, interval, sdSearch);
            // The search mode is stored on the first control before sending. If the command leaves
            // the recorder in stop mode and this status is Normal, DecideOperation sends the SD
            // clear CGI once and sets it to Quit.
            activeX[0].SDStatus = (Int32)sdSearch;
            // JUMP is in SendPlayCgi's exclusion list and is not a fast command, so it is sent
            // through the go-to-date CGI. GetFrameDate adds the interval to the captured frame
            // time to build the target. For a frame at 10:15:20 with a 30-second interval, the
            // target time is 10:15:50.
            return DecideOperation(activeX, playInfo, shareMemName, areaNo, memMutex, screenNumber, st2);
        }

        /// <summary>
        /// 順ジャンプ再生
        /// </summary>
        /// <param name="activeX">ActiveX</param>
        /// <param name="interval">インターバル（時分秒）</param>
        /// <param name="sdSearch">SD画像探索傾向</param>
        /// <param name="screenNumber">画面数</param>
        /// <param name="sdStream">SD取得元設定</param>
        /// <param name="sdDstType">SD取得種別</param>
        /// <returns>処理結果</returns>
        public bool Jump(IVideoActiveX[] activeX, TimeSpan interval, SdSearchStatus sdSearch, int screenNumber, int sdStream, int sdDstType)
        {
            APLog.Print(Nx400LogType.logType, APLog.LogLevel.FUNCTION, "PlayComponentNx400.Jump()");
            PlayInfo playInfo = new PlayInfo(PLAY_CMD_JUMP, interval, sdSearch);
            activeX[0].SDStatus = (Int32)sdSearch;
            // This plain overload does not pass st2, so the go-to-date branch of SendPlayCgi sets
            // _streamParam to OFF. Later commands that reuse _streamParam then send OFF until the
            // next PLAY or go-to-date command.
            return DecideOperation(activeX, playInfo, screenNumber);
        }

        /// <summary>
        /// 逆ジャンプ再生（共有メモリ対応版）
        /// </summary>
        /// <param name="activeX">ActiveX</param>
        /// <param name="interval">インターバル（時分秒）</param>
        /// <param name="sdSearch">SD画像探索傾向</param>
        /// <param name="shareMemName">共有メモリ名称</param>
        /// <param name="areaNo">共有メモリ上でのエリア番号</param>
        /// <param name="memMutex">Mutex</param>
        /// <param name="screenNumber">画面数</param>
        /// <param name="sdStream">SD取得元設定</param>
        /// <param name="sdDstType">SD取得種別</param>
        /// <param name="st2">滑らか再生ストリームフラグ(LPT-UX)</param>
        /// <returns>処理結果</returns>
        public bool BackJump(IVideoActiveX[] activeX, TimeSpan interval, SdSearchStatus sdSearch, SharedMemoryName shareMemName,
            int areaNo, Mutex memMutex, int screenNumber, int sdStream, int sdDstType, bool st2)
        {
            APLog.Print(Nx400LogType.logType, APLog.LogLevel.FUNCTION, "PlayComponentNx400.BackJump()");
            PlayInfo playInfo = new PlayInfo(PLAY_CMD_BJUMP, interval, sdSearch);
            activeX[0].SDStatus = (Int32)sdSearch;
            // BJUMP mirrors Jump, except that GetFrameDate subtracts the interval. After a
            // successful BJUMP, a control that was already in backward show mode gets a follow-up
            // BPLAY.
            return DecideOperation(activeX, playInfo, shareMemName, areaNo, memMutex, screenNumber, st2);
        }

        /// <summary>
        /// 逆ジャンプ再生
        /// </summary>
        /// <param name="activeX">ActiveX</param>
        /// <param name="interval">インターバル（時分秒）</param>
        /// <param name="sdSearch">SD画像探索傾向</param>
        /// <param name="screenNumber">画面数</param>
        /// <param name="sdStream">SD取得元設定</param>
        /// <param name="sdDstType">SD取得種別</param>
        /// <returns>処理結果</returns>
        public bool BackJump(IVideoActiveX[] activeX, TimeSpan interval, SdSearchStatus sdSearch, int screenNumber, int sdStream, int sdDstType)
        {
            APLog.Print(Nx400LogType.logType, APLog.LogLevel.FUNCTION, "PlayComponentNx400.BackJump()");
            PlayInfo playInfo = new PlayInfo(PLAY_CMD_BJUMP, interval, sdSearch);
            activeX[0].SDStatus = (Int32)sdSearch;
            return DecideOperation(activeX, playInfo, screenNumber);
        }

        /// <summary>
        /// 指定時刻再生（共有メモリ対応版）
        /// </summary>
        /// <param name="activeX">ActiveX</param>
        /// <param name="asDateTime">指定時刻</param>
        /// <param name="sdSearch">SD画像探索傾向</param>
        /// <param name="screenNumber">画面数</param>
        /// <param name="shareMemName">共有メモリ名称</param>
        /// <param name="areaNo">共有メモリ上でのエリア番号</param>
        /// <param name="memMutex">Mutex</param>
        /// <param name="sdStream">SD取得元設定</param>
        /// <param name="sdDstType">SD取得種別</param>
        /// <param name="st2">滑らか再生ストリームフラグ(LPT-UX)</param>
        /// <returns>処理結果</returns>
        public bool GoToDate(IVideoActiveX[] activeX, AsDateTime asDateTime, SdSearchStatus sdSearch, int screenNumber, SharedMemoryName shareMemName, int areaNo, Mutex memMutex, int sdStream, int sdDstType, bool st2 = false)
        {
            APLog.Print(Nx400LogType.logType, APLog.LogLevel.FUNCTION, "PlayComponentNx400.GoToDate()");
            // asDateTime is checked before it is logged, because the log line reads
            // asDateTime.Gmt. activeX is checked only afterwards.
            if (null == asDateTime)
            {
                throw new ArgumentNullException("asDateTime");
            }
            APLog.Print(Nx400LogType.logType, APLog.LogLevel.FUNCTION, "PlayComponentNx400 GOTODATE = " + asDateTime.Gmt);

            if (null == activeX)
            {
                throw new ArgumentNullException("activeX");
            }

            // This constructor formats the GMT target into FrameDate with a fixed "00" millisecond
            // part. The FrameDate setter ignores writes for GOTODATE, so the frame time that
            // AxPause captures later does not replace this target.
            PlayInfo playInfo = new PlayInfo(PLAY_CMD_GOTODATE, asDateTime.Gmt, sdSearch,
                FrameRateCalculation.GetPlayRate(screenNumber, _equipment.AllFrameRate),
                screenNumber,
                activeX[0].Monitor,
                activeX[0].LayoutType,
                activeX[0].QuoridorType);
            // SDStatus is set before queuing so that the post-command stop check in
            // DecideOperation sees this request's search mode.
            activeX[0].SDStatus = (Int32)sdSearch;
            _equipment.IsStopPlay = false;
            // Queued like StartPlay: true only means the request was accepted. st2 picks
            // ALL_STREAM_2 or ALL_STREAM_1 for every control and decides the smooth stream flag
            // sent with the go-to-date CGI.
            AsyncInitializeDecideOperation(activeX, playInfo, shareMemName, areaNo, memMutex, screenNumber, st2);
            return true;
        }

        /// <summary>
        /// 指定時刻再生
        /// </summary>
        /// <param name="activeX">ActiveX</param>
        /// <param name="asDateTime">指定時刻</param>
        /// <param name="sdSearch">SD画像探索傾向</param>
        /// <param name="screenNumber">画面数</param>
        /// <param name="sdStream">SD取得元設定</param>
        /// <param name="sdDstType">SD取得種別</param>
        /// <returns>処理結果</returns>
        public bool GoToDate(IVideoActiveX[] activeX, AsDateTime asDateTime, SdSearchStatus sdSearch, int screenNumber, int sdStream, int sdDstType)
        {
            APLog.Print(Nx400LogType.logType, APLog.LogLevel.FUNCTION, "PlayComponentNx400.GoToDate()");
            if (null == asDateTime)
            {
                throw new ArgumentNullException("asDateTime");
            }
            APLog.Print(Nx400LogType.logType, APLog.LogLevel.FUNCTION, "PlayComponentNx400 GOTODATE = " + asDateTime.Gmt);

            if (null == activeX)
            {
                throw new ArgumentNullException("activeX");
            }

            PlayInfo playInfo = new PlayInfo(PLAY_CMD_GOTODATE, asDateTime.Gmt, sdSearch, 
                FrameRateCalculation.GetPlayRate(screenNumber, _equipment.AllFrameRate),
                screenNumber,
                activeX[0].Monitor,
                activeX[0].LayoutType,
                activeX[0].QuoridorType);
            activeX[0].SDStatus = (Int32)sdSearch;
            _equipment.IsStopPlay = false;
            // The synchronous variant blocks until the go-to-date CGI and the control update
            // finish, without the HDD-sleep wait parameter. The result says whether the controls
            // were started.
            return InitializeDecideOperation(activeX, playInfo, screenNumber).Result;
        }

        /// <summary>
        /// GoToLast（共有メモリ対応版）
        /// </summary>
        /// <param name="activeX">ActiveX</param>
        /// <param name="screenNumber">画面数</param>
        /// <param name="shareMemName">共有メモリ名称</param>
        /// <param name="areaNo">共有メモリ上でのエリア番号</param>
        /// <param name="memMutex">Mutex</param>
        /// <returns>処理結果</returns>
        public bool GoToLast(IVideoActiveX[] activeX, int screenNumber, SharedMemoryName shareMemName, int areaNo, Mutex memMutex)
        {
            APLog.Print(Nx400LogType.logType, APLog.LogLevel.FUNCTION, "PlayComponentNx400.GoToLast()");
            if (null == activeX)
            {
                throw new ArgumentNullException("activeX");
            }

            // GOTOLAST goes through the generic play CGI. Its FrameDate stays at DEFAULT_TIMEF,
            // because the setter ignores AxPause's capture for GOTOLAST. AxPause clears the
            // controls' images first.
            PlayInfo playInfo = new PlayInfo(PLAY_CMD_GOTOLAST,
                FrameRateCalculation.GetPlayRate(screenNumber, _equipment.AllFrameRate),
                screenNumber,
                activeX[0].Monitor,
                activeX[0].LayoutType,
                activeX[0].QuoridorType);
            _equipment.IsStopPlay = false;
            // No st2 is passed, so every control gets ALL_STREAM_1. GOTOLAST is neither PLAY nor a
            // go-to-date command, so SendPlayCgi sends whatever _streamParam the last such command
            // left.
            AsyncInitializeDecideOperation(activeX, playInfo, shareMemName, areaNo, memMutex, screenNumber);
            return true;
        }

        /// <summary>
        /// GoToLast
        /// </summary>
        /// <param name="activeX">ActiveX</param>
        /// <param name="screenNumber">画面数</param>
        /// <returns>処理結果</returns>
        public bool GoToLast(IVideoActiveX[] activeX, int screenNumber)
        {
            APLog.Print(Nx400LogType.logType, APLog.LogLevel.FUNCTION, "PlayComponentNx400.GoToLast()");
            if (null == activeX)
            {
                throw new ArgumentNullException("activeX");
            }

            PlayInfo playInfo = new PlayInfo(PLAY_CMD_GOTOLAST,
                FrameRateCalculation.GetPlayRate(screenNumber, _equipment.AllFrameRate),
                screenNumber,
                activeX[0].Monitor,
                activeX[0].LayoutType,
                activeX[0].QuoridorType);

            _equipment.IsStopPlay = false;
            // Blocking counterpart of the queued GoToLast. It returns false if logon fails, the
            // mask CGI fails, or the play CGI fails.
            return InitializeDecideOperation(activeX, playInfo, screenNumber).Result;
        }

        #endregion

        #region 再生制御メソッド特殊版
        #region 共有メモリ利用版
        /// <summary>
        /// 機器の排他処理下で機器Dが存在するか調べ、存在しない場合はログオン処理を行う（共有メモリ利用版）
        /// </summary>
        /// <param name="shareMemName">共有メモリ名称</param>
        /// <param name="areaNo">共有メモリ上でのエリア番号</param>
        /// <param name="memMutex">Mutex</param>
        /// <param name="activeXList">activeXList</param>
        /// <returns>処理結果</returns>
        private LogOnResult RecorderLogOnWithInfoShare(SharedMemoryName shareMemName, int areaNo, Mutex memMutex, IVideoActiveX[] activeXList)
        {
            // exuid receives a UID that another holder of this equipment already registered in the
            // shared table. 0 or less means none was found.
            int exuid = 0;
            LogOnResult result = 0;
            bool mutexOwned = false;
            try
            {
                // Takes the cross-process lock on the shared equipment table. WaitMutex returns
                // false for a null mutex, and the code then runs without locking. If the previous
                // owner abandoned the mutex, .NET still grants ownership to this thread, and
                // WaitMutex only logs.
                WaitMutex(memMutex);
                mutexOwned = true;

                // Searches once per control and stops at the first positive UID. The lookup flag
                // depends on whether that camera's display image comes directly from the camera
                // (CameraOrMicDelivery) or from the recorder, so different controls can match
                // different kinds of existing sessions.
                for (int i = 0; i < activeXList.Length; i++)
                {
                    APLog.Print(Nx400LogType.logType, APLog.LogLevel.FUNCTION, "LiveComponent.StartLive() Ch=" + activeXList[i].ChannelNo + ", LiveImageSorce=" + ((_equipment.DisplayImage[activeXList[i].CameraId] == Nx400Component.CameraOrMicDelivery) ? "Camera" : "Recorder"));
                    exuid = SharedMemoryComponent.EquipmentIDSearchNew(shareMemName, _equipment.EquipmentId, (_equipment.DisplayImage[activeXList[i].CameraId] == Nx400Component.CameraOrMicDelivery) ? true : false);
                    if (0 < exuid)
                    {
                        break;
                    }
                }

                // With no existing UID, _equipment.UID is cleared and a normal logon is made. A
                // found UID is adopted as-is and reported as SUCCESS_NOT_NEED, which
                // InitializeDecideOperation accepts as success without a new logon.
                if (exuid <= 0)
                {
                    _equipment.UID = 0;
                    result = _equipment.RecorderLogOn(LogOnCondition.NORMAL);
                }
                else
                {
                    _equipment.UID = exuid;
                    result = LogOnResult.SUCCESS_NOT_NEED;
                }
                // This area's slot gets _equipment.UID while the mutex is still held. The write
                // also happens when logon failed, so the slot then holds whatever UID the failed
                // attempt left.
                SharedMemoryComponent.EquipmentIDProcPartSet(shareMemName, _equipment.EquipmentId, areaNo, _equipment.UID);
                ReleaseMutex(memMutex);
                mutexOwned = false;
            }
            catch (Exception ex)
            {
                // The mutex is released only if the wait had completed. The exception is then
                // logged and handed to ExceptionManager. If that does not rethrow, result is
                // returned, and it is still 0 when the logon never ran.
                if (mutexOwned)
                {
                    ReleaseMutex(memMutex);
                }
                APLog.Print(Nx400LogType.logType, APLog.LogLevel.FUNCTION, "PlayComponentNx400.RecorderLogOnWithInfoShare() ★Exception ex=" + ex.ToString());
                ExceptionManager.Instance.ThrowException(ex);
            }
            return result;
        }

        /// <summary>
        /// 機器の排他処理下で機器Dが存在するか調べ、存在した場合はログアウトしない（共有メモリ利用版）
        /// </summary>
        /// <param name="networkErrorStatus">NWｴﾗｰ状態（ログアウトCGIの送信先制御で使用）</param>
        /// <param name="shareMemName">共有メモリ名称</param>
        /// <param name="areaNo">共有メモリ上でのエリア番号</param>
        /// <param name="memMutex">Mutex</param>
        private void RecorderLogOffWithInfoShare(NetworkErrorStatus networkErrorStatus, SharedMemoryName shareMemName, int areaNo, Mutex memMutex)
        {
            int exuid = 0;
            bool mutexOwned = false;
            try
            {
                // Stream-start errors never log off. They only clear this area's slot, and only
                // when more than one slot holds this equipment. Every other status clears the slot
                // first, then logs off, either fully or keeping the UID, depending on whether
                // other holders remain.
                switch (networkErrorStatus)
                {
                    case NetworkErrorStatus.STREAM_START_TIMEOUT:
                    case NetworkErrorStatus.STREAM_START_CONNECTION_ONLY:
                    case NetworkErrorStatus.STREAM_START_CONNECTION_SOCKET:
                    case NetworkErrorStatus.STREAM_START_CONNECTION_OTHER:
                        WaitMutex(memMutex);
                        mutexOwned = true;
                        // When the count is 1 or less the slot is left untouched, so the table
                        // still shows this area as a holder after a stream-start error.
                        if (SharedMemoryComponent.EquipmentIDSearchCount(shareMemName, _equipment.EquipmentId) > 1)
                        {
                            exuid = 0;
                            SharedMemoryComponent.EquipmentIDProcPartSet(shareMemName, _equipment.EquipmentId, areaNo, exuid);
                        }
                        ReleaseMutex(memMutex);
                        mutexOwned = false;
                        break;
                    default:
                        WaitMutex(memMutex);
                        mutexOwned = true;
                        SharedMemoryComponent.EquipmentIDProcPartSet(shareMemName, _equipment.EquipmentId, areaNo, exuid);
                        // The search runs after this area's slot was zeroed, so this area's own
                        // entry does not count toward the result. A positive result means another
                        // area still uses the session, and the logoff below keeps the UID for it.
                        int searchCount = SharedMemoryComponent.EquipmentIDSearch(shareMemName, _equipment.EquipmentId);
                        // The mutex is released before the logoff request, so the shared table is
                        // not locked while that network call runs.
                        ReleaseMutex(memMutex);
                        mutexOwned = false;

                        if (searchCount <= 0)
                        {
                            _equipment.RecorderLogOff(networkErrorStatus);
                        }
                        else
                        {
                            _equipment.RecorderLogOffNotReleaseUId(networkErrorStatus);
                        }
                        break;
                }
            }
            catch (Exception ex)
            {
                // Same cleanup as the logon path: the mutex is released only if still owned, then
                // the exception is logged and passed to ExceptionManager.
                if (mutexOwned)
                {
                    ReleaseMutex(memMutex);
                }
                APLog.Print(Nx400LogType.logType, APLog.LogLevel.FUNCTION, "PlayComponentNx400.RecorderLogOffWithInfoShare() ★Exception ex=" + ex.ToString());
                ExceptionManager.Instance.ThrowException(ex);
            }
        }

        /// <summary>
        /// MutexのWaitOne()メソッドを呼び出し、AbandonedMutexExceptionによる例外を回避する
        /// </summary>
        /// <param name="mutex">Mutex</param>
        /// <returns>AbandonedMutexExceptionによる例外を回避出来たかどうか</returns>
        private static bool WaitMutex(Mutex mutex)
        {
            try
            {
                if (null != mutex)
                {
                    // A null mutex returns false and the caller proceeds without locking. No
                    // callers in this class check the return value.
                    return mutex.WaitOne();
                }
            }
            catch (AbandonedMutexException ex)
            {
                APLog.Print("Program.WaitMutex", APLog.LogLevel.FUNCTION, ex.ToString());
            }
            // Reached for a null mutex and for an abandoned one. In the abandoned case the thread
            // does own the mutex, so false here does not mean the lock is free.
            return false;
        }

        /// <summary>
        /// MutexのReleaseMutex()メソッドを呼び出し、AbandonedMutexExceptionによる例外を回避する
        /// </summary>
        /// <param name="mutex">Mutex</param>
        private static void ReleaseMutex(Mutex mutex)
        {
            try
            {
                if (null != mutex)
                {
                    // Only AbandonedMutexException is caught. Mutex.ReleaseMutex throws
                    // ApplicationException when the calling thread does not own the mutex, and
                    // that exception propagates to the caller's catch block.
                    mutex.ReleaseMutex();
                }
            }
            catch (AbandonedMutexException ex)
            {
                APLog.Print("Program.ReleaseMutex", APLog.LogLevel.FUNCTION, ex.ToString());
            }
        }
        #endregion
        #endregion

        #region 再生制御メソッド統合版

        private async void AsyncInitializeDecideOperation(IVideoActiveX[] activeX, PlayInfo playInfo, SharedMemoryName shareMemName, int areaNo, Mutex memMutex, 
            int screenNumber, bool st2 = false)
        {
            APLog.Print(Nx400LogType.logType, APLog.LogLevel.FUNCTION, "CMD=" + playInfo.Cmd);

            try
            {
                // Single-slot semaphore: queued starts, GoToDate, GoToLast and the queued commands
                // from DecideOperation run one at a time. SemaphoreSlim gives no ordering
                // guarantee among waiters.
                await _playSemaphore.WaitAsync();

                // Checked only after the slot is acquired. A StopPlay issued while this start was
                // waiting cancels it here, before logon or any CGI.
                if (_equipment.IsStopPlay)
                {
                    APLog.Print(Nx400LogType.logType, APLog.LogLevel.FUNCTION, "Canceled.");
                    return;
                }
                // Only queued paths set this flag. It makes SendPlayCgi append the HDD-sleep wait
                // parameter and run its retry loop on the thread pool, so long sleep waits do not
                // block the caller.
                playInfo.IsHddSleepResponse = true;
                await InitializeDecideOperation(activeX, playInfo, shareMemName, areaNo, memMutex, screenNumber, st2);
            }
            finally
            {
                // A return inside try still runs finally, so the "Canceled." early exit releases
                // the slot too, and the next queued request can proceed.
                _playSemaphore.Release();
            }
        }

        /// <summary>
        /// 再生初動処理（共有メモリ利用版）
        /// </summary>
        /// <param name="activeX">ActiveX</param>
        /// <param name="playInfo">再生情報</param>
        /// <param name="shareMemName">共有メモリ名称</param>
        /// <param name="areaNo">共有メモリ上でのエリア番号</param>
        /// <param name="memMutex">Mutex</param>
        /// <param name="screenNumber">画面数</param>
        /// <param name="st2">滑らか再生ストリームフラグ(LPT-UX)</param>
        /// <returns>処理結果</returns>
        private async Task<bool> InitializeDecideOperation(IVideoActiveX[] activeX, PlayInfo playInfo, SharedMemoryName shareMemName, 
            int areaNo, Mutex memMutex, int screenNumber, bool st2 = false)
        {
            // Controls whose host is already disposed are dropped. The result can be empty, which
            // the Length checks below handle. A new array is built, so the caller's array is not
            // changed.
            activeX = GetNotDisposedActiveX(activeX);

            #region パラメータチェック
            // Every remaining control must belong to this equipment and use a channel from 1 to
            // GetMaxCH. For a 32-channel catalog name, channel 0 or 33 throws ArgumentException
            // and nothing is sent.
            for (int i = 0; i < activeX.Length; i++)
            {
                if (!_equipment.EquipmentId.Equals(activeX[i].EquipmentId))
                {
                    throw new ArgumentException("機器IDと一致しないActiveXが渡されました。");
                }
                if (activeX[i].ChannelNo <= 0 || activeX[i].ChannelNo > GetMaxCH(_equipment.EquipmentType.CatalogName))
                {
                    throw new ArgumentException("ActiveX[" + i + "]のチャンネル番号が" + activeX[i].ChannelNo + "で不正な値です。");
                }

                // The stream type is written per control inside the check loop. If a later control
                // fails the check, earlier controls keep the new stream type.
                if (!st2)
                {
                    activeX[i].ExecStreamType = (int)StreamType.ALL_STREAM_1;
                }
                else
                {
                    activeX[i].ExecStreamType = (int)StreamType.ALL_STREAM_2;
                }
            }
            #endregion

            // Used only on logon failure, to log how many milliseconds the failed logon took.
            int startTime = System.Environment.TickCount;
            if (_equipment.HealthCheckResult != HealthCheckStatus.HealthCheck_NG)
            {
                // A control that is still playing is paused first. This records LastTimePlay and
                // captures FrameDate (plus the JUMP or BJUMP interval) into playInfo before the
                // new command is sent. GOTODATE and GOTOLAST ignore that capture.
                if (activeX.Length > 0 && activeX[0].Status == VideoActiveXStatus.PLAY)
                {
                    AxPause(activeX, playInfo);
                }

                // Logon goes through the shared table, so a session already opened for this
                // equipment by another area is reused instead of logging on again.
                LogOnResult logOnRet = RecorderLogOnWithInfoShare(shareMemName, areaNo, memMutex, activeX);
                if (logOnRet == LogOnResult.SUCCESS || logOnRet == LogOnResult.SUCCESS_NOT_NEED)
                {
                    _equipment.StartStatus(logOnRet, shareMemName, areaNo, memMutex, false);

                    // A control that is not yet playing first needs the channel mask CGI. The play
                    // CGI is only sent when the mask CGI reports success. The mode and step from
                    // the mask reply are overwritten by the play reply.
                    if (activeX.Length > 0 && activeX[0].Status != VideoActiveXStatus.PLAY)
                    {
                        playInfo.Mask = SetMaskPattern(activeX);
                        SendMaskCgi(playInfo);
                        if (playInfo.CgiRet)
                        {
                            await SendPlayCgi(playInfo, st2, activeX[0].SmoothFastPlayModeReg, screenNumber);
                            // Filtered again after the await, because controls can be disposed
                            // while the CGI and its HDD-sleep waits are running. If none remain,
                            // the method ends at the final stop check and returns false.
                            activeX = GetNotDisposedActiveX(activeX);
                            if (activeX.Length > 0 && playInfo.CgiRet)
                            {
                                AxStatusDecide(activeX, playInfo, screenNumber);

                                // Dot-by-dot is enabled for every control only when the first
                                // control's DotByDotMode is 1 and the split count does not exceed
                                // the configured DotByDot_PanelNumber. With a configured value of
                                // 4, a 9-split view clears DotByDot on every control that had it
                                // set.
                                if ((activeX[0].DotByDotMode == 1) && (ConstantManager.Instance.GetAsInt("DotByDot_PanelNumber") >= screenNumber))
                                {
                                    for (int ch = 0; ch < activeX.Length; ch++)
                                    {
                                        activeX[ch].DotByDot = 1;
                                    }
                                }
                                else
                                {
                                    for (int ch = 0; ch < activeX.Length; ch++)
                                    {
                                        if (activeX[ch].DotByDot == 1)
                                        {
                                            activeX[ch].DotByDot = 0;
                                        }
                                    }
                                }

                                // The first control's HalfTone decides the interpolation for all
                                // controls: bilinear with halftone when it is 1, plain bilinear
                                // otherwise. Each AxHost is cast to AxWebMedia, so a control
                                // hosting another type would throw here.
                                for (int ch = 0; ch < activeX.Length; ch++)
                                {
                                    AxWEBMEDIALib.AxWebMedia webMedia = (AxWEBMEDIALib.AxWebMedia)activeX[ch].AxHost;

                                    if (activeX[0].HalfTone == 1)
                                    {
                                        webMedia.InterpolationMode = (int)Lorvolin.Bus.Asx.FW.Common.ApiConst.InterpolationMode.BILINEAR_FILTERING_WITH_HALFTONE;
                                    }
                                    else
                                    {
                                        webMedia.InterpolationMode = (int)Lorvolin.Bus.Asx.FW.Common.ApiConst.InterpolationMode.BILINEAR_FILTERING;
                                    }
                                }
                                return true;
                            }
                        }
                    }
                    else if (activeX.Length > 0)
                    {
                        // Already playing: no mask CGI is sent. The running stream keeps its
                        // channel selection, and only the play command is sent.
                        await SendPlayCgi(playInfo, st2, activeX[0].SmoothFastPlayModeReg, screenNumber);
                        activeX = GetNotDisposedActiveX(activeX);
                        if (activeX.Length > 0 && playInfo.CgiRet)
                        {
                            AxStatusDecide(activeX, playInfo, screenNumber);

                            if ((activeX[0].DotByDotMode == 1) && (ConstantManager.Instance.GetAsInt("DotByDot_PanelNumber") >= screenNumber))
                            {
                                for (int ch = 0; ch < activeX.Length; ch++)
                                {
                                    activeX[ch].DotByDot = 1;
                                }
                            }
                            else
                            {
                                for (int ch = 0; ch < activeX.Length; ch++)
                                {
                                    if (activeX[ch].DotByDot == 1)
                                    {
                                        activeX[ch].DotByDot = 0;
                                    }
                                }
                            }

                            for (int ch = 0; ch < activeX.Length; ch++)
                            {
                                AxWEBMEDIALib.AxWebMedia webMedia = (AxWEBMEDIALib.AxWebMedia)activeX[ch].AxHost;

                                if (activeX[0].HalfTone == 1)
                                {
                                    webMedia.InterpolationMode = (int)Lorvolin.Bus.Asx.FW.Common.ApiConst.InterpolationMode.BILINEAR_FILTERING_WITH_HALFTONE;
                                }
                                else
                                {
                                    webMedia.InterpolationMode = (int)Lorvolin.Bus.Asx.FW.Common.ApiConst.InterpolationMode.BILINEAR_FILTERING;
                                }
                            }
                            return true;
                        }
                    }
                }
                else
                {
                    // Logon failed: the elapsed time is stored back into startTime for the log. A
                    // start at tick 1000 and an end at tick 4500 log 3500. A network error event
                    // is then raised, and the status is updated with the failed result.
                    int endTime = System.Environment.TickCount;
                    startTime = endTime - startTime;
                    APLog.Print(Nx400LogType.logType, APLog.LogLevel.FUNCTION, "PlayComponentNx400 ★StartRetryUId Nx400StartPlay EndTime=" + startTime);
                    // The event always reports STREAM_START_CONNECTION_ONLY together with the
                    // actual logon result, whichever way the logon failed.
                    _equipment.FireNetworkErrorEvent(NetworkErrorStatus.STREAM_START_CONNECTION_ONLY, logOnRet);
                    _equipment.StartStatus(logOnRet, shareMemName, areaNo, memMutex, false);
                }

            }

            // Every path that did not return true ends here. A control still marked PLAY, for
            // example one paused above, is stopped and cleared, so it does not stay in PLAY after
            // a failed command.
            if (activeX.Length > 0 && activeX[0].Status == VideoActiveXStatus.PLAY)
            {
                AxStopPlay(activeX);
            }

            return false;
        }

        /// <summary>
        /// 再生初動処理
        /// </summary>
        /// <param name="activeX">ActiveX</param>
        /// <param name="playInfo">再生情報</param>
        /// <param name="screenNumber">画面数</param>
        /// <param name="st2">滑らか再生ストリームフラグ(LPT-UX)</param>
        /// <returns>処理結果</returns>
        private async Task<bool> InitializeDecideOperation(IVideoActiveX[] activeX, PlayInfo playInfo, int screenNumber, bool st2 = false)
        {
            #region パラメータチェック
            // Same ownership and channel-range checks as the shared variant. This path does not
            // filter disposed controls and does not set the stream type. It reads activeX[0]
            // directly, so an empty array throws IndexOutOfRangeException.
            for (int i = 0; i < activeX.Length; i++)
            {
                if (!_equipment.EquipmentId.Equals(activeX[i].EquipmentId))
                {
                    throw new ArgumentException("機器IDと一致しないActiveXが渡されました。");
                }
                if (activeX[i].ChannelNo <= 0 || activeX[i].ChannelNo > GetMaxCH(_equipment.EquipmentType.CatalogName))
                {
                    throw new ArgumentException("ActiveX[" + i + "]のチャンネル番号が" + activeX[i].ChannelNo + "で不正な値です。");
                }
            }
            #endregion

            int startTime = System.Environment.TickCount;

            // Unlike the shared variant, a successful start here does not change dot-by-dot or
            // interpolation settings. The controls keep whatever values they already had.
            if (_equipment.HealthCheckResult != HealthCheckStatus.HealthCheck_NG)
            {
                //PAUSE処理
                if (activeX[0].Status == VideoActiveXStatus.PLAY)
                {
                    AxPause(activeX, playInfo);
                }

                // Always attempts a normal logon. Whether an existing session is reused is left to
                // RecorderLogOn, and a SUCCESS_NOT_NEED result is treated as success.
                LogOnResult logOnRet = _equipment.RecorderLogOn(LogOnCondition.NORMAL);
                if (logOnRet == LogOnResult.SUCCESS || logOnRet == LogOnResult.SUCCESS_NOT_NEED)
                {
                    _equipment.StartStatus(logOnRet);

                    // The branch structure matches the shared variant: the mask CGI runs only for
                    // a control that is not playing, and the play CGI only after the mask CGI
                    // succeeds.
                    if (activeX[0].Status != VideoActiveXStatus.PLAY)
                    {
                        playInfo.Mask = SetMaskPattern(activeX);
                        SendMaskCgi(playInfo);
                        if (playInfo.CgiRet)
                        {
                            await SendPlayCgi(playInfo, st2, activeX[0].SmoothFastPlayModeReg, screenNumber);
                            if (playInfo.CgiRet)
                            {
                                AxStatusDecide(activeX, playInfo, screenNumber);
                                return true;
                            }
                        }
                    }
                    else
                    {
                        await SendPlayCgi(playInfo, st2, activeX[0].SmoothFastPlayModeReg, screenNumber);
                        if (playInfo.CgiRet)
                        {
                            AxStatusDecide(activeX, playInfo, screenNumber);
                            return true;
                        }
                    }
                }
                else
                {
                    int endTime = System.Environment.TickCount;
                    startTime = endTime - startTime;
                    APLog.Print(Nx400LogType.logType, APLog.LogLevel.FUNCTION, "PlayComponentNx400 ★StartRetryUId Nx400StartPlay EndTime=" + startTime);
                    _equipment.FireNetworkErrorEvent(NetworkErrorStatus.STREAM_START_CONNECTION_ONLY, logOnRet);
                    _equipment.StartStatus(logOnRet);
                }
            }

            // Failure cleanup as in the shared variant: a control left in PLAY is stopped, its
            // image is cleared, and its status becomes NORMAL.
            if (activeX[0].Status == VideoActiveXStatus.PLAY)
            {
                AxStopPlay(activeX);
            }

            return false;
        }

        #region 共有メモリ利用版
        /// <summary>
        /// 再生制御判定（共有メモリ利用版）
        /// </summary>
        /// <param name="activeX">ActiveX</param>
        /// <param name="playInfo">再生情報</param>
        /// <param name="shareMemName">共有メモリ名称</param>
        /// <param name="areaNo">共有メモリ上でのエリア番号</param>
        /// <param name="memMutex">Mutex</param>
        /// <param name="screenNumber">画面数</param>
        /// <param name="st2">滑らか再生ストリームフラグ(LPT-UX)</param>
        /// <returns>処理結果</returns>
        private bool DecideOperation(IVideoActiveX[] activeX, PlayInfo playInfo, SharedMemoryName shareMemName, int areaNo, Mutex memMutex, 
            int screenNumber, bool st2 = false)
        {
            // Each queued command clears IsStopPlay. After this reset, earlier queued work that
            // has not yet passed its cancellation check will also run.
            _equipment.IsStopPlay = false;

            // An async lambda stored in an Action behaves like async void. act() returns at the
            // first await, the method returns true at once, and exceptions from the worker do not
            // reach this caller.
            Action act = async () =>
            {
                try
                {
                    await _playSemaphore.WaitAsync();

                    if (_equipment.IsStopPlay)
                    {
                        APLog.Print(Nx400LogType.logType, APLog.LogLevel.FUNCTION, "PlayComponentNx400.DecideOperation() Canceled.");
                        return;
                    }
                    playInfo.IsHddSleepResponse = true;
                    // The caller's areaNo is passed into the worker's procNo parameter.
                    // NetworkErrorStatus.NONE means no logoff on success. None of this file's
                    // callers of this wrapper pass STOP, so the NG-branch logoff does not run on
                    // this path either.
                    await DecideOperation(activeX, playInfo, NetworkErrorStatus.NONE, shareMemName, areaNo, memMutex, screenNumber, st2);
                }
                finally
                {
                    _playSemaphore.Release();
                }
            };
            // Starts the lambda on the current thread. It runs synchronously only up to WaitAsync,
            // and everything after that continues asynchronously.
            act();

            return true;
        }

        /// <summary>
        /// 再生制御判定
        /// </summary>
        /// <param name="activeX">ActiveX</param>
        /// <param name="playInfo">再生情報</param>
        /// <param name="screenNumber">画面数</param>
        /// <returns>処理結果</returns>
        private bool DecideOperation(IVideoActiveX[] activeX, PlayInfo playInfo, int screenNumber)
        {
            _equipment.IsStopPlay = false;
            // The plain wrapper also resets IsStopPlay, then blocks on the worker's Task. The
            // HDD-sleep flag stays false, so the CGI is sent without the wait parameter on the
            // caller's thread.
            return DecideOperation(activeX, playInfo, NetworkErrorStatus.NONE, screenNumber).Result;
        }


        /// <summary>
        /// 共有メモリ対応した再生制御判定
        /// </summary>
        /// <param name="activeX">ActiveX</param>
        /// <param name="playInfo">再生情報</param>
        /// <param name="networkErrorStatus">NWｴﾗｰ状態（ログアウトCGIの送信先制御で使用）</param>
        /// <param name="shareMemName">共有メモリ名称</param>
        /// <param name="procNo">機器配置番目</param>
        /// <param name="memMutex">Mutex</param>
        /// <param name="screenNumber">画面数</param>
        /// <param name="st2">滑らか再生ストリームフラグ(LPT-UX)</param>
        /// <returns>処理結果</returns>
        private async Task<bool> DecideOperation(IVideoActiveX[] activeX, PlayInfo playInfo, NetworkErrorStatus networkErrorStatus, SharedMemoryName shareMemName, int procNo, Mutex memMutex,
            int screenNumber, bool st2 = false)
        {
            // Controls closed before or while queued are dropped. If none remain, only a STOP
            // still does anything, through the else branch below.
            activeX = GetNotDisposedActiveX(activeX);

            int areaNo = 0;
            // Commands run only when controls remain and the health check is not NG. Otherwise
            // only STOP acts, by logging off each remaining control's shared-table slot with the
            // caller's network status.
            if (activeX.Length > 0 && _equipment.HealthCheckResult != HealthCheckStatus.HealthCheck_NG)
            {
                // Unlike the initial path, every command pauses first, even if the control is not
                // playing. This captures FrameDate, decides whether to clear buffers, and clears
                // images for skip, jump and seek commands.
                AxPause(activeX, playInfo);

                //モニタリング中の場合
                if (!string.IsNullOrEmpty(_equipment.Uid))
                {
                    // Sent only while a UID exists. Without a session the controls stay paused and
                    // are then stopped at the end, and false is returned.
                    await SendPlayCgi(playInfo, st2, activeX[0].SmoothFastPlayModeReg, screenNumber);
                    activeX = GetNotDisposedActiveX(activeX);
                    if (activeX.Length > 0 && playInfo.CgiRet)
                    {
                        // After a successful JUMP or BJUMP, sent as a go-to-date CGI, a control
                        // already in backward show mode gets a follow-up BPLAY, so playback
                        // continues backwards from the new position. Cmd is overwritten, so
                        // AxStatusDecide and the logs see BPLAY afterwards.
                        if (playInfo.Cmd == PLAY_CMD_JUMP || playInfo.Cmd == PLAY_CMD_BJUMP)
                        {
                            if (((AxWEBMEDIALib.AxWebMedia)activeX[0].AxHost).ShowMode == (int)AxShowModeValue.BACK)
                            {
                                playInfo.Cmd = PLAY_CMD_BPLAY;
                                await SendPlayCgi(playInfo, st2, activeX[0].SmoothFastPlayModeReg, screenNumber);
                                activeX = GetNotDisposedActiveX(activeX);
                            }                                                        
                        }
                        if (activeX.Length > 0 && playInfo.CgiRet)
                        {
                            AxStatusDecide(activeX, playInfo, screenNumber);

                            // A reply of stop mode while the first control's SD search status is
                            // Normal triggers the SD clear CGI. The status is then set to Quit, so
                            // the clear request is not repeated on later stops.
                            if (playInfo.Mode == REC_MODE_STOP && activeX[0].SDStatus == (Int32)SdSearchStatus.Normal)
                            {
                                SendSdClearCgi();
                                activeX[0].SDStatus = (Int32)SdSearchStatus.Quit;
                            }

                            // Only NORMAL logs off on the success path. The stream-start error
                            // statuses handled in RecorderLogOffWithInfoShare therefore come only
                            // through the NG branch below.
                            if (networkErrorStatus == NetworkErrorStatus.NORMAL)
                            {
                                for (int i = 0; i < activeX.Length; i++)
                                {
                                    // Each control's Tag must hold a boxed int, its placement area
                                    // number. areaNoToShareMemAreaNo offsets that number by procNo
                                    // to find the shared-table slot for this control.
                                    areaNo = areaNoToShareMemAreaNo(procNo, (int)activeX[i].Tag);
                                    RecorderLogOffWithInfoShare(networkErrorStatus, shareMemName, areaNo, memMutex);
                                }
                            }
                            return true;
                        }
                    }
                }

            }
            else
            {
                // With health NG, or with every control disposed, only STOP acts. The loop then
                // covers only the controls that remain, so an empty array releases no slots.
                if (playInfo.Cmd == PLAY_CMD_STOP)
                {
                    for (int i = 0; i < activeX.Length; i++)
                    {
                        areaNo = areaNoToShareMemAreaNo(procNo, (int)activeX[i].Tag);
                        RecorderLogOffWithInfoShare(networkErrorStatus, shareMemName, areaNo, memMutex);
                    }
                }
            }

            // Failure cleanup: paused controls still marked PLAY are stopped and cleared. STOP
            // requests that succeed have already returned true above.
            if (activeX.Length > 0 && activeX[0].Status == VideoActiveXStatus.PLAY)
            {
                AxStopPlay(activeX);
            }

            return false;
        }
        #endregion

        /// <summary>
        /// 再生制御判定
        /// </summary>
        /// <param name="activeX">ActiveX</param>
        /// <param name="playInfo">再生情報</param>
        /// <param name="networkErrorStatus">NWｴﾗｰ状態（ログアウトCGIの送信先制御で使用）</param>
        /// <param name="screenNumber">画面数</param>
        /// <param name="st2">滑らか再生ストリームフラグ(LPT-UX)</param>
        /// <returns>処理結果</returns>
        private async Task<bool> DecideOperation(IVideoActiveX[] activeX, PlayInfo playInfo, NetworkErrorStatus networkErrorStatus, int screenNumber, bool st2 = false)
        {
            // Same flow as the shared worker, without the disposal filtering. activeX[0] is read
            // unconditionally, so this variant needs at least one control.
            if (_equipment.HealthCheckResult != HealthCheckStatus.HealthCheck_NG)
            {
                // Pauses every control and captures FrameDate before the CGI, the same as the
                // shared worker.
                AxPause(activeX, playInfo);

                //モニタリング中の場合
                if (!string.IsNullOrEmpty(_equipment.Uid))
                {
                    // The UID check stands for an existing session. Without one nothing is sent,
                    // and the paused controls are stopped below.
                    await SendPlayCgi(playInfo, st2, activeX[0].SmoothFastPlayModeReg, screenNumber);
                    if (playInfo.CgiRet)
                    {
                        if (playInfo.Cmd == PLAY_CMD_JUMP || playInfo.Cmd == PLAY_CMD_BJUMP)
                        {
                            if (((AxWEBMEDIALib.AxWebMedia)activeX[0].AxHost).ShowMode == (int)AxShowModeValue.BACK)
                            {
                                playInfo.Cmd = PLAY_CMD_BPLAY;
                                await SendPlayCgi(playInfo, st2, activeX[0].SmoothFastPlayModeReg, screenNumber);
                            }
                        }
                        if (playInfo.CgiRet)
                        {
                            AxStatusDecide(activeX, playInfo, screenNumber);

                            if (playInfo.Mode == REC_MODE_STOP && activeX[0].SDStatus == (Int32)SdSearchStatus.Normal)
                            {
                                SendSdClearCgi();
                                activeX[0].SDStatus = (Int32)SdSearchStatus.Quit;
                            }

                            // NORMAL logs off the whole equipment directly. There is no shared
                            // table on this path, so no other holders are considered.
                            if (networkErrorStatus == NetworkErrorStatus.NORMAL)
                            {
                                _equipment.RecorderLogOff(networkErrorStatus);
                            }
                            return true;
                        }
                    }
                }

            }
            else
            {
                // Health check NG: STOP still logs off with the caller's status, and every other
                // command falls through to the stop cleanup.
                if (playInfo.Cmd == PLAY_CMD_STOP)
                {
                    _equipment.RecorderLogOff(networkErrorStatus);
                }
            }

            if (activeX[0].Status == VideoActiveXStatus.PLAY)
            {
                AxStopPlay(activeX);
            }

            return false;
        }
        #endregion

        /// <summary>
        /// EquipmentTableのの配置番号（0～3を配置エリアから取得してEquipmentTableのプロセス管理上の配置番号に加算する。
        /// </summary>
        /// <param name="procNo">EquipmentTableのプロセス管理上の配置番号</param>
        /// <param name="areaNo">配置エリア（配置モード上の配置番号）</param>
        /// <returns></returns>
        public int areaNoToShareMemAreaNo(int procNo, int areaNo)
        {
            int result = 0;
            // Slot offset by process position, where O is OVERLAY_INIT_AREA_NUM and E is
            // EQUIPMENT_AREA_NUM. procNo 0 gives areaNo, 1 gives areaNo+O, 2 gives areaNo+E×O, and
            // 3 gives areaNo+E×O+O. If O were 4 and E were 2, procNo 3 with areaNo 1 gives 1+8+4 =
            // 13. Any other procNo returns 0.
            switch (procNo)
            {
                case 0:
                    result = areaNo;
                    break;
                case 1:
                    result = areaNo + SizeConstants.OVERLAY_INIT_AREA_NUM;
                    break;
                case 2:
                    result = areaNo + SizeConstants.EQUIPMENT_AREA_NUM * SizeConstants.OVERLAY_INIT_AREA_NUM;
                    break;
                case 3:
                    result = areaNo + SizeConstants.EQUIPMENT_AREA_NUM * SizeConstants.OVERLAY_INIT_AREA_NUM + SizeConstants.OVERLAY_INIT_AREA_NUM;
                    break;
            }

            return result;
        }

        /// <summary>マスクパターン作成</summary>
        /// <param name="activeX">ActiveX</param>
        /// <returns>マスクパターン</returns>
        private string SetMaskPattern(IVideoActiveX[] activeX)
        {
            // Starts from the catalog's mask constant each call, so only the channels of the
            // controls passed in are marked, and marks from earlier requests do not carry over.
            string mask = GetDefaultMask(this._equipment.EquipmentType.CatalogName); 

            for (int i = 0; i < activeX.Length; i++)
            {
                // Insert followed by Remove replaces exactly one character. Inserting '1' at
                // ChannelNo-1 shifts the old character to index ChannelNo, and Remove deletes it,
                // so the length stays the same. Channel 3 sets index 2. A duplicate channel just
                // sets the same position again.
                mask = mask.Insert((activeX[i].ChannelNo - 1), "1");
                mask = mask.Remove((activeX[i].ChannelNo), 1);
            }
            return mask;
        }

        /// <summary>
        /// 画像配信CGIの送信(分割)
        /// </summary>
        /// <param name="playInfo">再生情報</param>
        private void SendMaskCgi(PlayInfo playInfo)
        {
            PlayCgiRet cgiRet = new PlayCgiRet();

            // With the health check NG nothing is sent, and playInfo.CgiRet keeps its constructed
            // value of false, so the caller skips the play CGI.
            if (this._equipment.HealthCheckResult != HealthCheckStatus.HealthCheck_NG)
            {
                try
                {
                    Lorvolin.Bus.Asx.FW.CgiLib.HttpConnection httpConnection = new Lorvolin.Bus.Asx.FW.CgiLib.HttpConnection(
                        _equipment.HostName, _equipment.HttpPort, _equipment.ProxyName, _equipment.ProxyPort, _equipment.ProxySetting, _equipment.SslFlag);

                    // Sends the UID, the channel mask, the frame date (the captured frame time,
                    // the GOTODATE target, or DEFAULT_TIMEF for GOTOLAST) and the value from
                    // CgiSender.GetRandomValue. The CGI name selects CgiSender's request template.
                    cgiRet = (PlayCgiRet)CgiSender.Instance.CallCgi(
                                                    httpConnection,
                                                    "NX400_SendMask_Cgi",
                                                    new string[]
                                                        {
                                                            _equipment.Uid,
                                                            playInfo.Mask,
                                                            playInfo.FrameDate,
                                                            CgiSender.GetRandomValue
                                                        });

                    if (null != cgiRet)
                    {
                        playInfo.CgiRet = cgiRet.CgiRet;
                        // SmoothMode is still unset before the mask CGI, so the AxStep setter uses
                        // the normal speed table here. The play CGI sent afterwards overwrites
                        // CgiRet, Mode and AxStep anyway.
                        playInfo.Mode = cgiRet.PlayMode;
                        playInfo.AxStep = cgiRet.Step;
                    }
                    else
                    {
                        //接続NGは既にメッセージ出力していてここでは何も出力しない。
                        playInfo.CgiRet = false;
                        // A null reply is treated as a connection failure, which CgiSender has
                        // already reported. Mode becomes -1, which AxStatusDecide would treat as
                        // stop. AxStep's setter maps -1 to FRAME_NONE_SKIP through its default
                        // case.
                        playInfo.Mode = PLAY_RET_NG;
                        playInfo.AxStep = PLAY_RET_NG;
                    }

                }
                catch (WebException ex)
                {
                    // Only WebException is caught and turned into a failed result. Any other
                    // exception from the connection or CgiSender propagates to the caller.
                    APLog.Print(Nx400LogType.logType, APLog.LogLevel.INFO, "PlayComponentNx400.SendMaskCgi() ★WebException ex=" + ex.Message);
                    playInfo.CgiRet = false;
                    playInfo.Mode = PLAY_RET_NG;
                    playInfo.AxStep = PLAY_RET_NG;
                }
            }
        }

        /// <summary>
        /// 再生CGIの送信
        /// </summary>
        /// <param name="playInfo">再生情報</param>
        /// <param name="st2">滑らか再生ストリームフラグ(LPT-UX)</param>
        /// <param name="smoothFastPlayModeReg">高速再生の滑らか再生モードレジストリ</param>
        /// <param name="screenNumber">画面数</param>
        private async Task SendPlayCgi(PlayInfo playInfo, bool st2, int smoothFastPlayModeReg, int screenNumber)
        {

            // The work is wrapped in an Action so it can run inline or on the thread pool
            // depending on IsHddSleepResponse. It reports only through the fields of playInfo.
            Action act = () =>
            {
                APLog.Print(Nx400LogType.logType, APLog.LogLevel.FUNCTION, "SendPlayCgi() CMD=" + playInfo.Cmd);

                PlayCgiRet cgiRet = new PlayCgiRet();
                HttpConnection httpConnection;
                //***** 高速再生の滑らか再生モード起動判定 *****
                int smoothFastPlayCount = this._equipment.SmoothFastPlayCount;      // 高速再生の滑らか再生機能最大再生台数取得
                // Smooth mode is ON when the control's registry value is non-zero and the split
                // count is within SmoothFastPlayCount. With a count of 4, a 9-split view sends
                // OFF. The value affects the fast, direct-step and AxStep mappings.
                if (0 != smoothFastPlayModeReg && screenNumber <= smoothFastPlayCount)
                {
                    // 高速再生の滑らか再生モードレジストリが1:有効
                    playInfo.SmoothMode = SMOOTH_MODE_ON;
                }
                else
                {
                    // 高速再生の滑らか再生モードレジストリが0:無効
                    playInfo.SmoothMode = SMOOTH_MODE_OFF;
                }
                
                // The result is reset to failure first, so every early exit (health NG,
                // cancellation, connection error, retries used up) reports failure.
                playInfo.CgiRet = false;
                playInfo.Mode = PLAY_RET_NG;
                playInfo.AxStep = PLAY_RET_NG;

                if (_equipment.HealthCheckResult != HealthCheckStatus.HealthCheck_NG)
                {
                    try
                    {
                        bool isSuccess = false;
                        string hddSleepResponse = string.Empty;

                        // The wait-mode suffix is added only on queued paths. Synchronous calls
                        // send the CGI without it, but still retry if the recorder reports that
                        // its HDD is asleep.
                        if (playInfo.IsHddSleepResponse)
                        {
                            // HDD Sleep待機モードを指定
                            hddSleepResponse = HDD_SLEEP_RESPONSE_MODE;
                        }

                        //メソッド実行中に画面が閉じた場合、HDD Sleepでないのにリトライしてしまうのを防止
                        //ここでWaitをかけ、1つずつ送る
                        lock (_hdrctlLock)
                        {
                            // Each pass sends one request. The loop ends on a normal reply,
                            // cancellation, or a connection error. Only a sleep reply moves on to
                            // the next pass. If HddSleep_Retry is 0 or less, nothing is sent and
                            // the call fails.
                            for (int i = 0; i < ConstantManager.Instance.GetAsInt("HddSleep_Retry"); i++)
                            {
                                // Cancellation point A: a stop request cancels any command except
                                // STOP before the next send.
                                if (playInfo.Cmd != PLAY_CMD_STOP && _equipment.IsStopPlay)
                                {
                                    APLog.Print(Nx400LogType.logType, APLog.LogLevel.FUNCTION, "PlayComponentNx400.SendPlayCgi() Canceled.(Point A)");
                                    isSuccess = false;
                                    break;
                                }

                                // A fresh HttpConnection is built on every pass, from the
                                // equipment's current host, port, proxy and SSL settings.
                                httpConnection = new HttpConnection(_equipment.HostName, _equipment.HttpPort, _equipment.ProxyName, _equipment.ProxyPort, _equipment.ProxySetting, _equipment.SslFlag);

                                //滑らか再生ストリーム1(ﾗｲﾌﾞ用ストリーム)であっても高速再生可能とするため、
                                //通常と同様に、Play時のみ、滑らか再生ストリームパラメータを送信させます。
                                if (playInfo.Cmd == PLAY_CMD_PLAY)
                                {
                                    // PLAY sets _streamParam from st2, and the go-to-date branch
                                    // below does the same. Because _streamParam is an instance
                                    // field, every other command resends the value left by the
                                    // last such command.
                                    if (st2)
                                    {
                                        _streamParam = SMOOTH_MODE_ON;
                                    }
                                    else
                                    {
                                        _streamParam = SMOOTH_MODE_OFF;
                                    }
                                }

                                // Routing by command. PLAY, BPLAY, STOP, NEXTFRAME, PREVFRAME and
                                // GOTOLAST use the generic play CGI. DIRECT_FF and DIRECT_REW use
                                // the direct-step CGI. FF, REW, PAUSE, NEXTSKIP and PREVSKIP use
                                // the fast CGI with SmoothMode. GOTODATE, JUMP and BJUMP use the
                                // go-to-date CGI.
                                if (playInfo.Cmd != PLAY_CMD_GOTODATE &&
                                    playInfo.Cmd != PLAY_CMD_JUMP &&
                                    playInfo.Cmd != PLAY_CMD_BJUMP &&
                                    playInfo.Cmd != PLAY_CMD_DIRECT_FF &&
                                    playInfo.Cmd != PLAY_CMD_DIRECT_REW &&
                                    playInfo.Cmd != PLAY_CMD_FF &&
                                    playInfo.Cmd != PLAY_CMD_REW &&
                                    playInfo.Cmd != PLAY_CMD_PAUSE &&
                                    playInfo.Cmd != PLAY_CMD_NEXTSKIP &&
                                    playInfo.Cmd != PLAY_CMD_PREVSKIP)
                                {
                                    // The HDD-sleep suffix is concatenated onto the last argument,
                                    // so it is sent as part of that value's text.
                                    cgiRet = (PlayCgiRet)CgiSender.Instance.CallCgi(
                                                        httpConnection,
                                                        "NX400_PlayCmd_Cgi",
                                                        new string[]
                                                            {
                                                                _equipment.Uid,
                                                                playInfo.Cmd,
                                                                _streamParam,
                                                                playInfo.FrameDate,
                                                                CgiSender.GetRandomValue + hddSleepResponse
                                                            });
                                }
                                else if (playInfo.Cmd == PLAY_CMD_DIRECT_FF || playInfo.Cmd == PLAY_CMD_DIRECT_REW)
                                {
                                    // The direct commands are sent under the FF or REW command
                                    // name. The requested speed travels as DirectStep, which its
                                    // setter has already clamped into the allowed range.
                                    string command = PLAY_CMD_FF;

                                    if (playInfo.Cmd == PLAY_CMD_DIRECT_REW)
                                    {
                                        command = PLAY_CMD_REW;
                                    }

                                    cgiRet = (PlayCgiRet)CgiSender.Instance.CallCgi(
                                                        httpConnection,
                                                        "NX400_PlayCmd_DirectStepCgi",
                                                        new string[]
                                                            {
                                                                _equipment.Uid,
                                                                command,
                                                                _streamParam,
                                                                Convert.ToString(playInfo.DirectStep),
                                                                playInfo.FrameDate,
                                                                playInfo.SmoothMode,
                                                                CgiSender.GetRandomValue + hddSleepResponse
                                                            });
                                }
                                else if (playInfo.Cmd == PLAY_CMD_FF ||
                                         playInfo.Cmd == PLAY_CMD_REW ||
                                         playInfo.Cmd == PLAY_CMD_PAUSE ||
                                         playInfo.Cmd == PLAY_CMD_NEXTSKIP ||
                                         playInfo.Cmd == PLAY_CMD_PREVSKIP)
                                {
                                    cgiRet = (PlayCgiRet)CgiSender.Instance.CallCgi(
                                                        httpConnection,
                                                        "NX400_PlayCmd_FastCgi",
                                                        new string[]
                                                            {
                                                                _equipment.Uid,
                                                                playInfo.Cmd,
                                                                _streamParam,
                                                                playInfo.FrameDate,
                                                                playInfo.SmoothMode,
                                                                CgiSender.GetRandomValue + hddSleepResponse
                                                            });
                                }
                                else
                                {
                                    // Go-to-date branch: _streamParam is set from st2 here as
                                    // well. Instead of a command name, the request carries
                                    // FrameDate (the target time or the jump-adjusted frame) and
                                    // the SD search mode as an integer.
                                    if (st2)
                                    {
                                        _streamParam = SMOOTH_MODE_ON;
                                    }
                                    else
                                    {
                                        _streamParam = SMOOTH_MODE_OFF;
                                    }

                                    cgiRet = (PlayCgiRet)CgiSender.Instance.CallCgi(
                                                        httpConnection,
                                                        "NX400_GoToDateCmd_Cgi",
                                                        new string[]
                                                            {
                                                                _equipment.Uid,
                                                                _streamParam,
                                                                playInfo.FrameDate,
                                                                Convert.ToString((int)playInfo.SdData),
                                                                CgiSender.GetRandomValue + hddSleepResponse
                                                            });
                                }

                                // isOk true means "retry". Each outcome below sets it to false to
                                // end the loop, except a sleep reply whose wait finished without
                                // cancellation.
                                bool isOk = true;
                                if (null != cgiRet)
                                {
                                    // Cancellation point B: a stop that arrived while the request
                                    // was in flight discards the reply for any command other than
                                    // STOP.
                                    if (playInfo.Cmd != PLAY_CMD_STOP && _equipment.IsStopPlay)
                                    {
                                        APLog.Print(Nx400LogType.logType, APLog.LogLevel.FUNCTION, "PlayComponentNx400.SendPlayCgi() Canceled.(Point B)");
                                        isOk = false;
                                    }
                                    else if (1 == cgiRet.Sleep)
                                    {
                                        APLog.Print(Nx400LogType.logType, APLog.LogLevel.FUNCTION, "PlayComponentNx400.SendPlayCgi() HDD sleep.");
                                        // A sleep reply marks the equipment as sleeping and raises
                                        // CNX_SLEEP_PROGRESS, so listeners can show progress while
                                        // the loop waits and resends.
                                        _equipment.Status.Data.Sleep = true;
                                        _equipment.FireNetworkErrorEvent(NetworkErrorStatus.CNX_SLEEP_PROGRESS, LogOnResult.SUCCESS, 0, false);

                                        // The wait grows with the attempt: HddSleep_WaitOnce after
                                        // the first reply, HddSleep_WaitTwice after the second,
                                        // HddSleep_WaitThreeTimesLater afterwards. The loop runs
                                        // waitCount+1 times, so a configured value of 5 waits
                                        // about six seconds.
                                        int waitCount = 1;
                                        if (i == 0)
                                        {
                                            waitCount = ConstantManager.Instance.GetAsInt("HddSleep_WaitOnce");
                                        }
                                        else if (i == 1)
                                        {
                                            waitCount = ConstantManager.Instance.GetAsInt("HddSleep_WaitTwice");
                                        }
                                        else
                                        {
                                            waitCount = ConstantManager.Instance.GetAsInt("HddSleep_WaitThreeTimesLater");
                                        }

                                        // Thread.Sleep blocks the current thread while _hdrctlLock
                                        // is held. On the synchronous path that is the caller's
                                        // thread. After each second the stop flag is checked
                                        // (point C), so a stop ends the wait early.
                                        for (int wait = 0; wait <= waitCount; wait++)
                                        {
                                            System.Threading.Thread.Sleep(1000);

                                            if (playInfo.Cmd != PLAY_CMD_STOP && _equipment.IsStopPlay)
                                            {
                                                APLog.Print(Nx400LogType.logType, APLog.LogLevel.FUNCTION, "PlayComponentNx400.SendPlayCgi() Canceled.(Point C)");
                                                isOk = false;
                                                break;
                                            }
                                        }
                                    }
                                    else
                                    {
                                        // A normal reply: isOk is cleared only to leave the loop,
                                        // and isSuccess lets the reply's values be copied below.
                                        APLog.Print(Nx400LogType.logType, APLog.LogLevel.FUNCTION, "PlayComponentNx400.SendPlayCgi() HDD ok.");
                                        isOk = false;
                                        isSuccess = true;
                                    }
                                }
                                else
                                {
                                    // A null reply ends the loop at once without retrying.
                                    // CgiSender has already reported the connection error.
                                    APLog.Print(Nx400LogType.logType, APLog.LogLevel.FUNCTION, "PlayComponentNx400.SendPlayCgi() Connectinon error.");
                                    isOk = false;
                                }

                                if (!isOk)
                                {
                                    break;
                                }
                            }
                        }

                        // Values are copied only after success. The AxStep setter uses the
                        // SmoothMode chosen above. If the loop ran out while the HDD was still
                        // asleep, the request fails.
                        if (isSuccess)
                        {
                            playInfo.CgiRet = cgiRet.CgiRet;
                            playInfo.Mode = cgiRet.PlayMode;
                            playInfo.AxStep = cgiRet.Step;
                        }
                        else
                        {
                            //接続NGは既にメッセージ出力していてここでは何も出力しない。
                            playInfo.CgiRet = false;
                            playInfo.Mode = PLAY_RET_NG;
                            playInfo.AxStep = PLAY_RET_NG;
                        }

                    }
                    catch (WebException ex)
                    {
                        APLog.Print(Nx400LogType.logType, APLog.LogLevel.INFO, "PlayComponentNx400.SendPlayCgi() ★WebException ex=" + ex.Message);
                        playInfo.CgiRet = false;
                        playInfo.Mode = PLAY_RET_NG;
                        playInfo.AxStep = PLAY_RET_NG;
                    }

                    // The sleep flag is cleared and CNX_SLEEP_END is raised after every sequence
                    // that ran under a healthy check, including ones where no sleep reply
                    // occurred.
                    _equipment.Status.Data.Sleep = false;
                    _equipment.FireNetworkErrorEvent(NetworkErrorStatus.CNX_SLEEP_END, LogOnResult.SUCCESS, 0, false);
                }
            };

            // Queued paths run the loop on the thread pool, so the sleep waits do not block the
            // caller. Synchronous paths run it inline.
            if (playInfo.IsHddSleepResponse)
            {
                APLog.Print(Nx400LogType.logType, APLog.LogLevel.FUNCTION, "SendPlayCgi() Async");
                await Task.Run(act); //Taskとして実行させている

                // Cancellation point D: a stop that arrived during the awaited work turns even a
                // successful reply into failure for any command other than STOP.
                if (playInfo.Cmd != PLAY_CMD_STOP && _equipment.IsStopPlay)
                {
                    APLog.Print(Nx400LogType.logType, APLog.LogLevel.FUNCTION, "PlayComponentNx400.SendPlayCgi() Canceled.(Point D)");
                    playInfo.CgiRet = false;
                    playInfo.Mode = PLAY_RET_NG;
                    playInfo.AxStep = PLAY_RET_NG;
                }
            }
            else
            {
                APLog.Print(Nx400LogType.logType, APLog.LogLevel.FUNCTION, "SendPlayCgi() Sync");
                // Inline execution: the calling thread is blocked for the whole retry loop,
                // including any HDD-sleep waits.
                act();
            }
            
        }

        /// <summary>
        /// 再生モードに応じてActiveXの状態を決定する
        /// </summary>
        /// <param name="activeX">ActiveX</param>
        /// <param name="playInfo">再生情報</param>
        /// <param name="screenNumber">分割数</param>
        private void AxStatusDecide(IVideoActiveX[] activeX, PlayInfo playInfo, int screenNumber)
        {
            // _clearBuffer is true only when a PAUSE command was answered with pause mode. The
            // next AxPause reads it and clears every control's buffer, whatever command comes
            // next.
            if ((REC_MODE_PAUSE == playInfo.Mode) && (PLAY_CMD_PAUSE == playInfo.Cmd))
            {
                _clearBuffer = true;
            }
            else
            {
                _clearBuffer = false;
            }

            //***** 高速再生の滑らか再生モード起動判定 *****
            int smoothFastPlayCount = this._equipment.SmoothFastPlayCount;      // 高速再生の滑らか再生機能最大再生台数取得

            // Driven by the mode the recorder reported, not by the command sent. For example,
            // FRAMEPLAY answered with pause mode takes the pause case below.
            switch (playInfo.Mode)
            {
                case REC_MODE_STOP:                                             //録画再生 停止
                    {
                        AxStopPlay(activeX);
                        break;
                    }
                case REC_MODE_PLAY:                                             //録画再生 順再生
                    {
                        // A control that is not yet playing gets the full property setup from
                        // PlayInfo's view size and decode mode. A control that is already playing
                        // only changes direction, speed, smooth skip and decode mode. Both then
                        // start through AxStartPlay.
                        if (activeX[0].Status != VideoActiveXStatus.PLAY)
                        {
                            AxPlayPropertySet(activeX, playInfo.AxViewWidth, playInfo.AxViewHeight, playInfo.AxMpeg4DecMode, screenNumber);
                        }
                        else
                        {
                            for (int ch = 0; ch < activeX.Length; ch++)
                            {
                                AxWEBMEDIALib.AxWebMedia webMedia = (AxWEBMEDIALib.AxWebMedia)activeX[ch].AxHost;
                                webMedia.ShowMode = (int)AxShowModeValue.FORWARD;
                                webMedia.FastPlay = playInfo.AxStep;
                                // The smooth skip is derived from the new step and the control's
                                // current SmoothFastPlay. A non-zero skip forces quad-VGA
                                // decoding, and otherwise the decode mode follows the split count,
                                // monitor and layout.
                                webMedia.SmoothFastPlaySkip = this._equipment.GetSmoothFastPlaySkip((Int32)webMedia.FastPlay, webMedia.SmoothFastPlay);
                                webMedia.MPEG4DecMode = (webMedia.SmoothFastPlaySkip != 0) ? (int)Lorvolin.Bus.Asx.FW.Common.ApiConst.Mpeg4DecodeMode.MPEG4_DECODE_QUAD_VGA :
                                    FrameRateCalculation.GetMpeg4DecModeForRecorder(screenNumber, activeX[ch].Monitor, activeX[ch].LayoutType, activeX[ch].QuoridorType);
                            }
                        }
                        AxStartPlay(activeX, playInfo, screenNumber);
                        break;
                    }

                case REC_MODE_BPLAY:                                            //録画再生 逆再生
                    {
                        // Backward play: each control switches to backward show mode with the
                        // returned step. SmoothFastPlay is left as it was, and only FF and REW
                        // change it.
                        for (int ch = 0; ch < activeX.Length; ch++)
                        {
                            AxWEBMEDIALib.AxWebMedia webMedia = (AxWEBMEDIALib.AxWebMedia)activeX[ch].AxHost;
                            webMedia.ShowMode = (int)AxShowModeValue.BACK;
                            webMedia.FastPlay = playInfo.AxStep;
                            webMedia.SmoothFastPlaySkip = this._equipment.GetSmoothFastPlaySkip((Int32)webMedia.FastPlay, webMedia.SmoothFastPlay);
                            webMedia.MPEG4DecMode = (webMedia.SmoothFastPlaySkip != 0) ? (int)Lorvolin.Bus.Asx.FW.Common.ApiConst.Mpeg4DecodeMode.MPEG4_DECODE_QUAD_VGA :
                                FrameRateCalculation.GetMpeg4DecModeForRecorder(screenNumber, activeX[ch].Monitor, activeX[ch].LayoutType, activeX[ch].QuoridorType);

                        }
                        AxStartPlay(activeX, playInfo, screenNumber);
                        break;
                    }
                case REC_MODE_FF:                                               //録画再生 早送り
                    {
                        for (int ch = 0; ch < activeX.Length; ch++)
                        {
                            AxWEBMEDIALib.AxWebMedia webMedia = (AxWEBMEDIALib.AxWebMedia)activeX[ch].AxHost;
                            webMedia.ShowMode = (int)AxShowModeValue.FORWARD;
                            webMedia.FastPlay = playInfo.AxStep;
                            // Fast modes decide smooth fast play per control: its own registry
                            // value must be non-zero and the split count must be within
                            // SmoothFastPlayCount. Otherwise it is turned off.
                            if ((0 != activeX[ch].SmoothFastPlayModeReg) && (screenNumber <= smoothFastPlayCount))
                            {
                                webMedia.SmoothFastPlay = (int)Lorvolin.Bus.Asx.FW.Common.ApiConst.SmoothFastPlay.ON;
                            }
                            else
                            {
                                webMedia.SmoothFastPlay = (int)Lorvolin.Bus.Asx.FW.Common.ApiConst.SmoothFastPlay.OFF;
                            }

                            webMedia.SmoothFastPlaySkip = this._equipment.GetSmoothFastPlaySkip((Int32)webMedia.FastPlay, webMedia.SmoothFastPlay);
                            webMedia.MPEG4DecMode = (webMedia.SmoothFastPlaySkip != 0) ? (int)Lorvolin.Bus.Asx.FW.Common.ApiConst.Mpeg4DecodeMode.MPEG4_DECODE_QUAD_VGA :
                                FrameRateCalculation.GetMpeg4DecModeForRecorder(screenNumber, activeX[ch].Monitor, activeX[ch].LayoutType, activeX[ch].QuoridorType);
                        }
                        AxStartPlay(activeX, playInfo, screenNumber);
                        break;
                    }
                case REC_MODE_REW:                                              //録画再生 巻き戻し
                    {
                        for (int ch = 0; ch < activeX.Length; ch++)
                        {
                            AxWEBMEDIALib.AxWebMedia webMedia = (AxWEBMEDIALib.AxWebMedia)activeX[ch].AxHost;
                            webMedia.ShowMode = (int)AxShowModeValue.BACK;
                            webMedia.FastPlay = playInfo.AxStep;
                            if ((0 != activeX[ch].SmoothFastPlayModeReg) && (screenNumber <= smoothFastPlayCount))
                            {
                                webMedia.SmoothFastPlay = (int)Lorvolin.Bus.Asx.FW.Common.ApiConst.SmoothFastPlay.ON;
                            }
                            else
                            {
                                webMedia.SmoothFastPlay = (int)Lorvolin.Bus.Asx.FW.Common.ApiConst.SmoothFastPlay.OFF;
                            }
                            webMedia.SmoothFastPlaySkip = this._equipment.GetSmoothFastPlaySkip((Int32)webMedia.FastPlay, webMedia.SmoothFastPlay);
                            webMedia.MPEG4DecMode = (webMedia.SmoothFastPlaySkip != 0) ? (int)Lorvolin.Bus.Asx.FW.Common.ApiConst.Mpeg4DecodeMode.MPEG4_DECODE_QUAD_VGA :
                                FrameRateCalculation.GetMpeg4DecModeForRecorder(screenNumber, activeX[ch].Monitor, activeX[ch].LayoutType, activeX[ch].QuoridorType);
                        }

                        AxStartPlay(activeX, playInfo, screenNumber);
                        break;
                    }
                case REC_MODE_PAUSE:                                            //録画再生 一時停止
                    {
                        // Pause mode changes the controls only for single-frame commands. A PAUSE
                        // reply leaves them as AxPause paused them, apart from the _clearBuffer
                        // flag set above.
                        if (PLAY_CMD_NEXTFRAME == playInfo.Cmd || PLAY_CMD_PREVFRAME == playInfo.Cmd)
                        {
                            for (int ch = 0; ch < activeX.Length; ch++)
                            {
                                AxWEBMEDIALib.AxWebMedia webMedia = (AxWEBMEDIALib.AxWebMedia)activeX[ch].AxHost;
                                webMedia.FastPlay = playInfo.AxStep;

                                if (PLAY_CMD_NEXTFRAME == playInfo.Cmd)
                                {
                                    webMedia.ShowMode = (int)AxShowModeValue.FORWARD;
                                }
                                else
                                {
                                    webMedia.ShowMode = (int)AxShowModeValue.BACK;
                                }
                                webMedia.SmoothFastPlaySkip = this._equipment.GetSmoothFastPlaySkip((Int32)webMedia.FastPlay, webMedia.SmoothFastPlay);
                                webMedia.MPEG4DecMode = (webMedia.SmoothFastPlaySkip != 0) ? (int)Lorvolin.Bus.Asx.FW.Common.ApiConst.Mpeg4DecodeMode.MPEG4_DECODE_QUAD_VGA :
                                    FrameRateCalculation.GetMpeg4DecModeForRecorder(screenNumber, activeX[ch].Monitor, activeX[ch].LayoutType, activeX[ch].QuoridorType);
                            }
                            // Shows the stepped frame only on controls whose next frame matches
                            // the common next-frame time, so split panels stay in step.
                            AxShowImage(activeX, playInfo);
                        }
                        break;
                    }
                default:
                    {
                        // Any unknown mode, including -1, stops and clears every control.
                        AxStopPlay(activeX);
                        break;
                    }
            }
        }

        #region WebMediaActiveX再生専用プロパティ設定メソッド

        /// <summary>WebMediaActiveXの再生に関するプロパティを設定する</summary>
        /// <param name="activeX">OCXの配列</param>
        /// <param name="axViewWidth">ActiveXに設定する画像表示時の幅</param>
        /// <param name="axViewHeight">ActiveXに設定する画像表示時の高さ</param>
        /// <param name="axMpeg4DecMode">ActiveXに設定するデコードモード画像サイズ指定</param>
        /// <param name="screenNumber">実行している画面数</param>
        private void AxPlayPropertySet(IVideoActiveX[] activeX, int axViewWidth, int axViewHeight, int axMpeg4DecMode, Int32 screenNumber)
        {
            for (int ch = 0; ch < activeX.Length; ch++)
            {
                #region WebMediaActiveX設定
                AxWEBMEDIALib.AxWebMedia webMedia = (AxWEBMEDIALib.AxWebMedia)activeX[ch].AxHost;

                // The recorder's format for this camera selects the receive format. An unlisted
                // format throws ArgumentException, which aborts setup for this control and every
                // control after it in the array.
                int cf = _equipment.ImageFormat[activeX[ch].CameraId];

                switch (cf)
                {
                    case (int)LiveImageFormat.MPEG4_200_KBPS:
                        webMedia.ImageFormat = (int)Lorvolin.Bus.Asx.FW.Common.ApiConst.VideoRecvFormat.MP4_MPEG4_200;
                        break;
                    case (int)LiveImageFormat.MPEG4_500_KBPS:
                        webMedia.ImageFormat = (int)Lorvolin.Bus.Asx.FW.Common.ApiConst.VideoRecvFormat.MP4;
                        break;
                    case (int)LiveImageFormat.H264_500_KBPS:
                        webMedia.ImageFormat = (int)Lorvolin.Bus.Asx.FW.Common.ApiConst.VideoRecvFormat.H264_500;
                        break;
                    case (int)LiveImageFormat.H265_500_KBPS:
                        webMedia.ImageFormat = (int)Lorvolin.Bus.Asx.FW.Common.ApiConst.VideoRecvFormat.H265_500;
                        break;
                    default:
                        throw new System.ArgumentException("CompressType");
                }

                webMedia.RateEstimateMode = (int)Lorvolin.Bus.Asx.FW.Common.ApiConst.RateEstimateMode.RATE_ESTIMATE;
                short channo = activeX[ch].ChannelNo;


                // Audio starts OFF. It is switched on with a pull URL carrying the UID and
                // channel, passed through HsSecurity.GetParamUri, only when the control allows
                // audio and the equipment's audio setting is on.
                webMedia.AudioMode = (int)Lorvolin.Bus.Asx.FW.Common.ApiConst.AudioMode.SOUND_SC_OFF;
                HsSecurity hsSecurity = new HsSecurity();
                if (activeX[ch].AudioPossibleScreen && _equipment.AudioSetting)
                {
                    webMedia.AudioMode = (int)Lorvolin.Bus.Asx.FW.Common.ApiConst.AudioMode.SOUND_SC_J;
                    webMedia.HTTPPullUrl = _equipment.SSLString + "://" + _equipment.ConvertedHostName + "/cgi-bin/playaudio.cgi?UID=" + _equipment.Uid + "&CAM=" + channo;
                    webMedia.HTTPPullUrl = hsSecurity.GetParamUri(webMedia.HTTPPullUrl);
                    webMedia.Mute = activeX[ch].MuteLevel;
                    webMedia.Volume = activeX[ch].VolumeLevel;
                    webMedia.VoiceBitRate = (int)Lorvolin.Bus.Asx.FW.Common.ApiConst.VoiceBitRate.VOICE_BIT_RATE_32k;
                }
                // A stream suffix is appended to the existing RTSP path: stream_2 only for the 30
                // fps half-full-HD type, and stream_1 for every other non-zero type. A type of 0
                // leaves the path unchanged.
                if (activeX[ch].StreamType != 0)
                {
                    switch (activeX[ch].StreamType)
                    {
                        case (int)LiveStreamType.FULL_HD_STREAMING:
                            webMedia.RTSPPathName = webMedia.RTSPPathName + "/stream_1";
                            break;
                        case (int)LiveStreamType.HALF_FULL_HD_STREAMING_30FPS:
                            webMedia.RTSPPathName = webMedia.RTSPPathName + "/stream_2";
                            break;
                        default:
                            webMedia.RTSPPathName = webMedia.RTSPPathName + "/stream_1";
                            break;
                    }
                }
                webMedia.HttpPort = _equipment.HttpPort;
                // Without a proxy the control connects directly. With a proxy it uses the
                // converted proxy name and port from the equipment.
                if (!_equipment.ProxySetting)
                {
                    webMedia.AccessType = (int)Lorvolin.Bus.Asx.FW.Common.ApiConst.AccessType.DEFAULT_ACCESS;
                }
                else
                {
                    webMedia.AccessType = (int)Lorvolin.Bus.Asx.FW.Common.ApiConst.AccessType.PROXY_ACCESS;
                    webMedia.ProxyName = _equipment.ConvertedProxyName;
                    webMedia.ProxyPort = _equipment.ProxyPort;
                }

                webMedia.RetryCount = -1;
                webMedia.RetryTime = 10;
                webMedia.TransMethod = (int)Lorvolin.Bus.Asx.FW.Common.ApiConst.TransMethods.TCP_PROTOCOL;
                // New controls start forward at normal speed. AxStatusDecide relies on this when
                // it sets up a control that was not playing.
                webMedia.ShowMode = (int)AxShowModeValue.FORWARD;
                webMedia.FastPlay = (int)PlayRepFps.FRAME_NONE_SKIP;
                webMedia.SmoothFastPlaySkip = this._equipment.GetSmoothFastPlaySkip((Int32)webMedia.FastPlay, webMedia.SmoothFastPlay);

                #region JPEGプッシュ設定
                // The JPEG, MPEG4 and H264 pull URLs are built the same way from the UID and
                // channel and passed through GetParamUri. A null IFormatProvider means the current
                // culture formats the values.
                webMedia.JPEGPullUrl = string.Format((IFormatProvider)null, _equipment.SSLString + "://{0}/cgi-bin/camera.cgi?UID={1}&CAM={2}", (object)_equipment.ConvertedHostName, (object)this._equipment.Uid, (object)Convert.ToInt32(activeX[ch].ChannelNo));
                webMedia.JPEGPullUrl = hsSecurity.GetParamUri(webMedia.JPEGPullUrl);
                #endregion

                #region MPEG4プッシュ設定
                webMedia.MPEG4PullUrl = string.Format((IFormatProvider)null, _equipment.SSLString + "://{0}/cgi-bin/camera.cgi?UID={1}&CAM={2}", (object)_equipment.ConvertedHostName, (object)this._equipment.Uid, (object)Convert.ToInt32(activeX[ch].ChannelNo));
                webMedia.MPEG4PullUrl = hsSecurity.GetParamUri(webMedia.MPEG4PullUrl);
                #endregion

                #region H264プッシュ設定
                webMedia.H264PullUrl = string.Format((IFormatProvider)null, _equipment.SSLString + "://{0}/cgi-bin/camera.cgi?UID={1}&CAM={2}", (object)_equipment.ConvertedHostName, (object)this._equipment.Uid, (object)Convert.ToInt32(activeX[ch].ChannelNo));
                webMedia.H264PullUrl = hsSecurity.GetParamUri(webMedia.H264PullUrl);
                #endregion

                //ここだけ分割時のレコーダタイプがNC300cとは違う
                webMedia.RecorderType = (int)Lorvolin.Bus.Asx.FW.Common.ApiConst.RecorderType.RECORDER_AS_AREMOS;
                webMedia.MaxViewRate = 0;
                webMedia.MPEG4DecMode = (int)Lorvolin.Bus.Asx.FW.Common.ApiConst.Mpeg4DecodeMode.MPEG4_DECODE_NORMAL;
                webMedia.MPEG4ViewMode = (int)Lorvolin.Bus.Asx.FW.Common.ApiConst.Mpeg4ViewMode.MPEG4_VIEW_SCALE_Y;
                webMedia.RecordGapTime = 10000;
                webMedia.UseRecordGapEvent = 1;

                // ドットバイドット再生
                // ドットバイドット設定が有効でない場合は電子ズームを有効にする
                if (activeX[ch].DotByDotMode != (int)Lorvolin.Bus.Asx.FW.Common.ApiConst.DotByDot.ON)
                {
                    // Electronic zoom is turned on whenever dot-by-dot is not ON. It is never
                    // turned off here, so a control keeps it from an earlier setup.
                    webMedia.EleZoom = (int)Lorvolin.Bus.Asx.FW.Common.ApiConst.EleZoom.ON;
                }

                // Decode size with dot-by-dot: the size comes from DecodeSizeCalculation when the
                // first control's mode is ON and the split count is within DotByDot_PanelNumber.
                // Otherwise the split count and layout decide it below.
                if ((activeX[0].DotByDotMode == (int)Lorvolin.Bus.Asx.FW.Common.ApiConst.DotByDot.ON) && (ConstantManager.Instance.GetAsInt("DotByDot_PanelNumber") >= screenNumber))
                {
                    webMedia.MPEG4DecWidth = DecodeSizeCalculation.GetDecWidth(screenNumber, DecodeSizeCalculation.DotByDot.DOT_BY_DOT_ON, activeX[ch].LayoutType, activeX[ch].QuoridorType);
                    webMedia.MPEG4DecHeight = DecodeSizeCalculation.GetDecHeight(screenNumber, DecodeSizeCalculation.DotByDot.DOT_BY_DOT_ON, activeX[ch].LayoutType, activeX[ch].QuoridorType);
                }
                else
                {
                    // Single screen, or 3 screens on a VSCAN_4K layout that is not standing on
                    // end, use the 2992 decode size. The enhanced size below can replace it.
                    if ((screenNumber == 1) ||
                        ((screenNumber == 3) && ((activeX[ch].LayoutType == AreaLayoutType.VSCAN_4K) && (activeX[ch].QuoridorType != AreaQuoridorType.STAND_ON_END)))) // 4画面4K分割
                    {
                        webMedia.MPEG4DecWidth = (int)Lorvolin.Bus.Asx.FW.Common.ApiConst.Mpeg4DecodeSize.MPEG4_DECODE_2992X2992;
                        webMedia.MPEG4DecHeight = (int)Lorvolin.Bus.Asx.FW.Common.ApiConst.Mpeg4DecodeSize.MPEG4_DECODE_2992X2992;
                        // The enhanced size needs all four conditions: the registry DecodeMode is
                        // 1, the OS version check passes, the OS is 64-bit, and the memory check
                        // passes.
                        if ((RegistryRemoteObjectManager.Instance.ASDB.GetIntRegistry("ASM300_Setting", "DecodeMode") == 1) &&
                                ((ConstantManager.Instance.CheckOSVersion(ConstantManager.Instance.GetAsString("QSVEnableVersion")) >= 1) && (Environment.Is64BitOperatingSystem == true) && (ConstantManager.Instance.CheckTotalVisibleMemorySize(ConstantManager.Instance.GetAsString("EnhancedModeEnableMemory")) >= 1)))
                        {
                            webMedia.MPEG4DecWidth = 4000;
                            webMedia.MPEG4DecHeight = 3000;
                        }
                    }
                    else
                    {
                        webMedia.MPEG4DecWidth = 1280;
                        webMedia.MPEG4DecHeight = 960;

                        // Starting from 1280×960: 2 screens use 2048. Screens 3 to 7 with a
                        // standing-on-end layout use VGA_Y×QUAD_VGA_X. 4 screens, or 7/10/13 on 4K
                        // layouts, use QUAD_VGA_X×VGA_Y. Five non-standing screens keep 1280×960.
                        if (screenNumber == 2)
                        {
                            webMedia.MPEG4DecWidth = (int)Lorvolin.Bus.Asx.FW.Common.ApiConst.Mpeg4DecodeSize.MPEG4_DECODE_2048X2048;
                            webMedia.MPEG4DecHeight = (int)Lorvolin.Bus.Asx.FW.Common.ApiConst.Mpeg4DecodeSize.MPEG4_DECODE_2048X2048;
                        }
                        else
                        {
                            // The standing-on-end test comes first, so 4 screens standing on end
                            // take the swapped size and not the 4-screen size.
                            if (((screenNumber == 3) ||
                                (screenNumber == 4) ||
                                (screenNumber == 5) ||
                                (screenNumber == 6) ||
                                (screenNumber == 7)) &&
                                (activeX[ch].QuoridorType == AreaQuoridorType.STAND_ON_END))
                            {
                                webMedia.MPEG4DecWidth   = (int)Lorvolin.Bus.Asx.FW.Common.ApiConst.Mpeg4DecodeSize.MPEG4_DECODE_VGA_Y;
                                webMedia.MPEG4DecHeight  = (int)Lorvolin.Bus.Asx.FW.Common.ApiConst.Mpeg4DecodeSize.MPEG4_DECODE_QUAD_VGA_X;
                            }
                            else if ((screenNumber == 4) ||
                                ((screenNumber == 7) && ((activeX[ch].LayoutType == AreaLayoutType.VSCAN_4K) && (activeX[ch].QuoridorType != AreaQuoridorType.STAND_ON_END))) ||
                                ((screenNumber == 10) && (activeX[ch].LayoutType == AreaLayoutType.VSCAN_4K)) ||// 10画面及び13画面の4K分割追加
                                ((screenNumber == 13) && (activeX[ch].LayoutType == AreaLayoutType.VSCAN_4K)))   // 10画面及び13画面の4K分割追加
                            {
                                webMedia.MPEG4DecWidth  = (int)Lorvolin.Bus.Asx.FW.Common.ApiConst.Mpeg4DecodeSize.MPEG4_DECODE_QUAD_VGA_X;
                                webMedia.MPEG4DecHeight = (int)Lorvolin.Bus.Asx.FW.Common.ApiConst.Mpeg4DecodeSize.MPEG4_DECODE_VGA_Y;
                            }
                        }
                    }
                }

                // The layout-based decode mode set here is the final value. It replaces the NORMAL
                // mode assigned above.
                webMedia.MPEG4DecMode = FrameRateCalculation.GetMpeg4DecModeForRecorder(screenNumber, activeX[ch].Monitor, activeX[ch].LayoutType, activeX[ch].QuoridorType);

                // Health-check, RTP and destination URLs are cleared, and both port strings use
                // PORT_RECORDER, so the control relies on the pull URLs set above for recorded
                // playback.
                webMedia.AudioHealthCheckUrl = "";
                webMedia.HealthCheckUrl = "";
                webMedia.SendHealthCheckUrl = "";
                webMedia.DstHost = "";
                webMedia.RTPStartSendUrl = "";
                webMedia.RTPStopSendUrl = "";
                webMedia.RTPStopUrl = "";
                webMedia.RTPUrl = "";
                webMedia.MyPortString = PORT_RECORDER;
                webMedia.AudioMyPortString = PORT_RECORDER;

                //NetworkMicの設定
                if (this._equipment.AudioSetting && ((Lorvolin.Bus.Asx.Logic.Equipments.Common.WebMediaActiveX)webMedia).AudioPossibleScreen)
                {
                    // Network mic setup runs once per control, guarded by UsedNetworkMic, and only
                    // for a linked camera that is not at MPEG4 200 kbps. Before the new extraction
                    // settings are applied, leftover audio-extraction information for that control
                    // is cleared.
                    if (this._equipment.MicInfo[activeX[ch].CameraId].CheckNetworkMicLinkageCamera() &&
                        this._equipment.ImageFormat[activeX[ch].CameraId] != (int)LiveImageFormat.MPEG4_200_KBPS &&
                        !activeX[ch].UsedNetworkMic)
                    {
                        activeX[ch].UsedNetworkMic = true;
                        this._equipment.MicInfo[activeX[ch].CameraId].SetNetworkMicCommon(webMedia);

                        //EquipmentID_Ch_CameraIDの音声抽出関連情報クリア(INIファイルが残っていた時のための対応)
                        ExtractionAudioManager.Instance.ClearExtractionAudio(activeX[ch]);

                        //音声抽出関連情報に設定する
                        ExtractionAudioManager.Instance.SetPrevNoiseReduction(activeX[ch], activeX[ch].CameraId);
                    }
                }
                ((Lorvolin.Bus.Asx.Logic.Equipments.Common.WebMediaActiveX)webMedia).ClearFishEyeDecodeMaxRate();

                // The decoder types follow the camera's display catalog name. The buffer count
                // follows the split count, fluctuation control, decoder type and internet mode.
                webMedia.H264DecoderType = Lorvolin.Bus.Asx.Logic.Equipments.Common.DecodeSizeCalculation.GetH264DecoderType(this._equipment.CameraDispCatalogName[activeX[ch].CameraId], screenNumber, activeX[ch].LayoutType);
                webMedia.HEVCDecoderType = Lorvolin.Bus.Asx.Logic.Equipments.Common.DecodeSizeCalculation.GetH265DecoderType(this._equipment.CameraDispCatalogName[activeX[ch].CameraId]);
                webMedia.DecodeBufferCount = Lorvolin.Bus.Asx.Logic.Equipments.Common.DecodeSizeCalculation.GetDecodeBufferCount(screenNumber, webMedia.MPEG4FluctionCtrl, webMedia.H264DecoderType, _equipment.InternetModeSetting);
                // Outside internet mode, the two named camera kinds use configured receive wait
                // times. Every other case uses the calculated value.
                if(!_equipment.InternetModeSetting && this._equipment.CameraDispCatalogName[activeX[ch].CameraId] == "CAMERA_4K2K")
                {
                    webMedia.ReceiveWaitTime = ConstantManager.Instance.GetAsInt("4K2KCameraReceiveBufferTime");
                }
                else if (!_equipment.InternetModeSetting && this._equipment.CameraDispCatalogName[activeX[ch].CameraId] == "MULTISENSOR_CAMERA")
                {
                    webMedia.ReceiveWaitTime = ConstantManager.Instance.GetAsInt("MultiSensorCameraReceiveBufferTime");
                }
                else
                {
                    webMedia.ReceiveWaitTime = Lorvolin.Bus.Asx.Logic.Equipments.Common.DecodeSizeCalculation.GetReceiveWaitTime(screenNumber, webMedia.MPEG4FluctionCtrl, webMedia.H264DecoderType, _equipment.InternetModeSetting);
                }

                APLog.Print(Nx400LogType.logType, APLog.LogLevel.FUNCTION, "PlayComponentNx400.AxPlayPropertySet() 画面数：" + screenNumber + ", H264DecoderType = " + webMedia.H264DecoderType + ", MPEG4FluctionCtrl=" + webMedia.MPEG4FluctionCtrl);
                APLog.Print(Nx400LogType.logType, APLog.LogLevel.FUNCTION, "PlayComponentNx400.AxPlayPropertySet() DecodeBufferCount = " + webMedia.DecodeBufferCount);
                APLog.Print(Nx400LogType.logType, APLog.LogLevel.FUNCTION, "PlayComponentNx400.AxPlayPropertySet() ReceiveWaitTime = " + webMedia.ReceiveWaitTime);

                #endregion
            }
        }
        #endregion

        /// <summary>ActiveXの再生開始処理(再生状態判定を踏まえて実行)</summary>
        /// <param name="activeX">ActiveXの配列</param>
        /// <param name="playInfo">パラメータ</param>
        /// <param name="screenNumber">分割数</param>
        private void AxStartPlay(IVideoActiveX[] activeX, PlayInfo playInfo, int screenNumber)
        {
            string nextFrameDate;

            // Per control: sleep checking is disabled and fisheye fit is set. SSL schemes and the
            // AES password are set only for PLAY, GOTODATE and GOTOLAST, which are the commands
            // that start a new stream. NextImageSync runs for every command.
            for (int i = 0; i < activeX.Length; i++)
            {
                //ブロック追加off
                ((AxWEBMEDIALib.AxWebMedia)((Lorvolin.Bus.Asx.Logic.Equipments.Common.WebMediaActiveX)activeX[i])).SleepChkTime = 0;

                // A fisheye control with DEFAULT fit is switched to ZOOMING_SHOW before the stream
                // starts. Any other fit the user chose is kept.
                if (activeX[i].FishEyeDecodeEnabled == 1)
                {
                    if (activeX[i].ImageFitToControl == (int)AxViewRepShowCtrlType.DEFAULT)
                    {
                        activeX[i].ImageFitToControl = (int)AxViewRepShowCtrlType.ZOOMING_SHOW;
                    }
                }

                int startTime = System.Environment.TickCount;
                APLog.Print(Nx400LogType.logType, APLog.LogLevel.FUNCTION, "PlayComponentNx400 ActiveX NextImageSync Start!");
                //SSL対応
                if (playInfo.Cmd == PLAY_CMD_PLAY || playInfo.Cmd == PLAY_CMD_GOTODATE || playInfo.Cmd == PLAY_CMD_GOTOLAST)
                {
                    // カメラの場合はカメラ単位で設定されているSSLのフラグを見る（ちなみにカメラはレコーダのSSL設定は関係なし）
                    if (_equipment.ChildType == "Camera")
                    {
                        // Camera children use their own entry in SslList. A camera with no entry
                        // keeps its existing RTSP schemes. Recorder children follow the recorder's
                        // SslFlag for every camera. IgnoreSSLError is set to 0 in every branch
                        // that changes the schemes.
                        if (_equipment.SslList.ContainsKey(activeX[i].CameraId))
                        {
                            // SSL対応カメラの場合はSSLを投げる
                            if (_equipment.SslList[activeX[i].CameraId])
                            {
                                ((AxWEBMEDIALib.AxWebMedia)((Lorvolin.Bus.Asx.Logic.Equipments.Common.WebMediaActiveX)activeX[i])).IgnoreSSLError = 0;
                                ((AxWEBMEDIALib.AxWebMedia)((Lorvolin.Bus.Asx.Logic.Equipments.Common.WebMediaActiveX)activeX[i])).RTSPScheme = 1;
                                ((AxWEBMEDIALib.AxWebMedia)((Lorvolin.Bus.Asx.Logic.Equipments.Common.WebMediaActiveX)activeX[i])).RTSPSchemeAudio = 1;
                            }
                            // カメラの画像のSSL設定が無効になっていたらSSLを投げない
                            else
                            {
                                ((AxWEBMEDIALib.AxWebMedia)((Lorvolin.Bus.Asx.Logic.Equipments.Common.WebMediaActiveX)activeX[i])).IgnoreSSLError = 0;
                                ((AxWEBMEDIALib.AxWebMedia)((Lorvolin.Bus.Asx.Logic.Equipments.Common.WebMediaActiveX)activeX[i])).RTSPScheme = 0;
                                ((AxWEBMEDIALib.AxWebMedia)((Lorvolin.Bus.Asx.Logic.Equipments.Common.WebMediaActiveX)activeX[i])).RTSPSchemeAudio = 0;
                            }
                        }
                    }
                    else
                    {
                        // レコーダ配下のカメラ取得は全てレコーダのSSL設定値に準拠
                        if (_equipment.SslFlag)
                        {
                            // レコーダのSSL設定が有効な場合はSSLを投げる
                            ((AxWEBMEDIALib.AxWebMedia)((Lorvolin.Bus.Asx.Logic.Equipments.Common.WebMediaActiveX)activeX[i])).IgnoreSSLError = 0;
                            ((AxWEBMEDIALib.AxWebMedia)((Lorvolin.Bus.Asx.Logic.Equipments.Common.WebMediaActiveX)activeX[i])).RTSPScheme = 1;
                            ((AxWEBMEDIALib.AxWebMedia)((Lorvolin.Bus.Asx.Logic.Equipments.Common.WebMediaActiveX)activeX[i])).RTSPSchemeAudio = 1;
                        }
                        else
                        {
                            // レコーダのSSL設定が無効な場合はSSLを投げない
                            ((AxWEBMEDIALib.AxWebMedia)((Lorvolin.Bus.Asx.Logic.Equipments.Common.WebMediaActiveX)activeX[i])).IgnoreSSLError = 0;
                            ((AxWEBMEDIALib.AxWebMedia)((Lorvolin.Bus.Asx.Logic.Equipments.Common.WebMediaActiveX)activeX[i])).RTSPScheme = 0;
                            ((AxWEBMEDIALib.AxWebMedia)((Lorvolin.Bus.Asx.Logic.Equipments.Common.WebMediaActiveX)activeX[i])).RTSPSchemeAudio = 0;
                        }
                    }

                    ((AxWEBMEDIALib.AxWebMedia)((Lorvolin.Bus.Asx.Logic.Equipments.Common.WebMediaActiveX)activeX[i])).SDRecorderMode = 0;

                    //暗号化設定
                    if (_equipment.CipherList.ContainsKey(activeX[i].CameraId))
                    {
                        // カメラの個別設定がオンになっていたら暗号化する
                        if (_equipment.CipherList[activeX[i].CameraId])
                        {
                            // 暗号化キーがセットされていたら暗号キーをセットする
                            if (_equipment.CipherKeyList.ContainsKey(activeX[i].CameraId))
                            {
                                ((AxWEBMEDIALib.AxWebMedia)((Lorvolin.Bus.Asx.Logic.Equipments.Common.WebMediaActiveX)activeX[i])).SetAESPassword(_equipment.CipherKeyList[activeX[i].CameraId]);
                            }
                        }
                        // 　カメラの個別設定がオフだったら暗号化キーを削除し、暗号化を切る
                        else
                        {
                            ((AxWEBMEDIALib.AxWebMedia)((Lorvolin.Bus.Asx.Logic.Equipments.Common.WebMediaActiveX)activeX[i])).SetAESPassword("");
                        }
                    }
                }

                ((AxWEBMEDIALib.AxWebMedia)activeX[i].AxHost).NextImageSync();
                APLog.Print(Nx400LogType.logType, APLog.LogLevel.FUNCTION, "PlayComponentNx400 ActiveX NextImageSync End!");

                // Elapsed milliseconds of NextImageSync are logged per channel, so slow controls
                // can be spotted in the log.
                int endTime = System.Environment.TickCount;
                int lapsedTime = endTime - startTime;
                APLog.Print(Nx400LogType.logType, APLog.LogLevel.FUNCTION, "PlayComponentNx400 CH:" + activeX[i].ChannelNo + " 機器ID:" + activeX[i].EquipmentId + " NextImageSyncメソッド実行時間 " + lapsedTime + "msec");
            }

            //機器からのフレーム日時と表示レート判定
            nextFrameDate = GetNextFrameDate(activeX, playInfo);

            //playCgiが成功した場合のみ、画像をスタートさせる
            if (playInfo.CgiRet)
            {
                // Controls start only after a successful CGI, all from the same next-frame time
                // chosen by GetNextFrameDate: the earliest when playing forward, the latest when
                // playing backward. If no control had a next frame time, null is passed.
                for (int ch = 0; ch < activeX.Length; ch++)
                {
                    //魚眼機能が有効の場合、歪み補正を無効に戻す
                    if (activeX[ch].FishEyeDecodeEnabled == 1)
                    {
                        // Fisheye distortion correction is turned back off before restarting,
                        // matching what SkipBlackImage does.
                        _equipment.SetFishEyeCrop((Lorvolin.Bus.Asx.Logic.Equipments.Common.WebMediaActiveX)activeX[ch], false, false);
                    }
                    ((Lorvolin.Bus.Asx.Logic.Equipments.Common.WebMediaActiveX)activeX[ch]).IsRecordGap = Lorvolin.Bus.Asx.Logic.Equipments.Common.RecordStatus.NoneStatus;

                    //プロパティ出力処理
                    ((Lorvolin.Bus.Asx.Logic.Equipments.Common.WebMediaActiveX)activeX[ch]).OutputWebMediaProperty();

                    APLog.Print(Nx400LogType.logType, APLog.LogLevel.FUNCTION, "PlayComponentNx400.AxStartPlay() webvideo.StartPlay() Start");
                    ((AxWEBMEDIALib.AxWebMedia)((Lorvolin.Bus.Asx.Logic.Equipments.Common.WebMediaActiveX)activeX[ch]).AxHost).StartPlay(nextFrameDate);
                    APLog.Print(Nx400LogType.logType, APLog.LogLevel.FUNCTION, "PlayComponentNx400.AxStartPlay() webvideo.StartPlay() End");

                    // A successful start marks the health check OK and the control as playing.
                    // Later AxPause calls then record LastTimePlay for it.
                    _equipment.HealthCheckResult = HealthCheckStatus.HealthCheck_OK;
                    activeX[ch].Status = VideoActiveXStatus.PLAY;

                    //ドットバイドット対応
                    if (activeX[0].DotByDotMode == 1 &&
                            ConstantManager.Instance.GetAsInt("DotByDot_PanelNumber") >= screenNumber)
                    {
                        // Dot-by-dot follows the same first-control and panel-count rule as
                        // InitializeDecideOperation, so the flag is consistent after each start.
                        activeX[ch].DotByDot = 1;
                    }
                    else if (activeX[ch].DotByDot == 1)
                    {
                        activeX[ch].DotByDot = 0;
                    }

                    // Camera-operation features are set only for a single-screen view, with
                    // control-category permission, and with dot-by-dot off. Zoom and VMD are
                    // enabled when the monitor, sequence, product-line and fisheye-receive tests
                    // pass. Otherwise VMD and drag zoom are disabled only when fisheye decode is
                    // OFF. The VMD area pattern is set either way.
                    if (screenNumber == 1)
                    {
                        if (PermissionController.Instance.QueryCommandCategory(CATEGORY_TYPE_CONTROL))
                        {
                            if (activeX[0].DotByDotMode != 1)
                            {
                                if ((activeX[ch].Monitor == 0 || ConstantManager.Instance.GetAsInt("LiveMonitorPTZEnable") != 0) &&
                                    !activeX[ch].Sequence &&
                                    (ConstantManager.Lineup == ConstantManager.ProductLineType.NX300 ||
                                     (ConstantManager.Lineup == ConstantManager.ProductLineType.NX290 && ConstantManager.Instance.GetAsInt("ASM20PTZEnable") != 0)) &&
                                    activeX[ch].FishEyeReceiveMode < 0)   //FishEye的一覧かは関係なし
                                {
                                    APLog.Print("Nd400", APLog.LogLevel.FUNCTION, "LiveComponent.StartLive() カメラ操作可能");
                                    activeX[ch].FixedEleZoomEnable = true;
                                    activeX[ch].DragZoomEnable = true;
                                    ((AxWEBMEDIALib.AxWebMedia)((Lorvolin.Bus.Asx.Logic.Equipments.Common.WebMediaActiveX)activeX[ch]).AxHost).VmdEnable = 1;

                                    // The second product line tested above allows two VMD areas,
                                    // and every other line allows one.
                                    if (ConstantManager.Lineup == ConstantManager.ProductLineType.NX290)
                                    {
                                        //VMD検知エリア数をASM200は2に設定
                                        ((AxWEBMEDIALib.AxWebMedia)((Lorvolin.Bus.Asx.Logic.Equipments.Common.WebMediaActiveX)activeX[ch]).AxHost).VMDAreaMax = (int)Lorvolin.Bus.Asx.FW.Common.ApiConst.VmdArMax.TWO_VMD_AREA;
                                    }
                                    else
                                    {
                                        //VMD検知エリア数を1に設定
                                        ((AxWEBMEDIALib.AxWebMedia)((Lorvolin.Bus.Asx.Logic.Equipments.Common.WebMediaActiveX)activeX[ch]).AxHost).VMDAreaMax = (int)Lorvolin.Bus.Asx.FW.Common.ApiConst.VmdArMax.ONE_VMD_AREA;
                                    }
                                }
                                else
                                {
                                    APLog.Print("Nd400", APLog.LogLevel.FUNCTION, "LiveComponent.StartLive() カメラ操作不可");
                                    // Controls with fisheye decode on keep VMD and drag zoom, even
                                    // when camera operation is not allowed.
                                    if (activeX[ch].FishEyeDecodeMode == (int)FishEyeDecodeModeValue.OFF)
                                    {
                                        ((AxWEBMEDIALib.AxWebMedia)((Lorvolin.Bus.Asx.Logic.Equipments.Common.WebMediaActiveX)activeX[ch]).AxHost).VmdEnable = 0;
                                        activeX[ch].DragZoomEnable = false;
                                    }
                                }

                                ((AxWEBMEDIALib.AxWebMedia)((Lorvolin.Bus.Asx.Logic.Equipments.Common.WebMediaActiveX)activeX[ch]).AxHost).SetVMDAreaPattern(0, 1, 0, 0);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>ActiveXの画像再表示メソッドを実行</summary>
        /// <param name="activeX">ActiveXの配列</param>
        /// <param name="playInfo">パラメータ</param>
        private static void AxShowImage(IVideoActiveX[] activeX, PlayInfo playInfo)
        {
            string nextFrameDate;
            for (int i = 0; i < activeX.Length; i++)
            {
                // For NEXTFRAME the line step is temporarily replaced with the configured
                // SetNextFrameLineStep while NextImageSync runs, then restored, so the change does
                // not outlast the single step.
                int lineStepBu = 0;
                //FNCのNEXTFRAMEの場合は、信号線間ラインステップを取得のみのため、ここで変更
                if (playInfo.Cmd == PLAY_CMD_NEXTFRAME)
                {
                    lineStepBu = ((AxWEBMEDIALib.AxWebMedia)((Lorvolin.Bus.Asx.Logic.Equipments.Common.WebMediaActiveX)activeX[i])).PCMORLinestep;
                    ((AxWEBMEDIALib.AxWebMedia)((Lorvolin.Bus.Asx.Logic.Equipments.Common.WebMediaActiveX)activeX[i])).PCMORLinestep = PcMorInfoManager.Instance.GetValueToInt("SetNextFrameLineStep");
                }

                ((AxWEBMEDIALib.AxWebMedia)activeX[i].AxHost).NextImageSync();

                if (playInfo.Cmd == PLAY_CMD_NEXTFRAME)
                {
                    ((AxWEBMEDIALib.AxWebMedia)((Lorvolin.Bus.Asx.Logic.Equipments.Common.WebMediaActiveX)activeX[i])).PCMORLinestep = lineStepBu;
                }
            }

            //機器からのフレーム日時と表示レート判定
            nextFrameDate = GetNextFrameDate(activeX, playInfo);

            // ShowImage is called only where the control's next-frame time, converted to GMT and
            // formatted to the millisecond, equals the common time chosen above. Going forward,
            // panels at .100 and .133 show only the .100 one, and the other waits for a later
            // step.
            for (int i = 0; i < activeX.Length; i++)
            {
                AxWEBMEDIALib.AxWebMedia webMedia = (AxWEBMEDIALib.AxWebMedia)activeX[i].AxHost;
                if (!string.IsNullOrEmpty(webMedia.NextFrameDate))
                {
                    DateTime dt = AsDateTime.GetDateTimeFromString(webMedia.NextFrameDate, false);
                    dt = ChangeGMT(dt, webMedia.NextFrameTimeZone);

                    string nextFrameDateForCompare = string.Format("{0:D4}/{1:D2}/{2:D2} {3:D2}:{4:D2}:{5:D2}:{6:D3}", dt.Year, dt.Month, dt.Day, dt.Hour, dt.Minute, dt.Second, dt.Millisecond);
                    // Both strings use the same yyyy/MM/dd HH:mm:ss:fff layout as
                    // GetNextFrameDate, so a plain string equality test matches the same instant.
                    if (nextFrameDate == nextFrameDateForCompare)
                    {
                        webMedia.ShowImage();
                        APLog.Print(Nx400LogType.logType, APLog.LogLevel.FUNCTION, "PlayComponentNx400 ShowImage (CH:" + activeX[i].ChannelNo + " 機器ID:" + activeX[i].EquipmentId + ")");
                    }
                }
            }
        }

        /// <summary>ActiveXの再生停止処理(再生状態判定を踏まえて実行)</summary>
        /// <param name="activeX">ActiveXの配列</param>
        private static void AxStopPlay(IVideoActiveX[] activeX)
        {
            // Stops, clears the image, resets to NORMAL and clears any record-gap marker. The next
            // start is then not treated as a skip over a black gap.
            for (int i = 0; i < activeX.Length; i++)
            {
                AxWEBMEDIALib.AxWebMedia webMedia = (AxWEBMEDIALib.AxWebMedia)activeX[i].AxHost;
                APLog.Print(Nx400LogType.logType, APLog.LogLevel.FUNCTION, "PlayComponentNx400.AxStopPlay() axWebMedia.StopPlay() Start");
                webMedia.StopPlay();
                APLog.Print(Nx400LogType.logType, APLog.LogLevel.FUNCTION, "PlayComponentNx400.AxStopPlay() axWebMedia.StopPlay() End");
                webMedia.ClearImage();
                activeX[i].Status = VideoActiveXStatus.NORMAL;
                ((Lorvolin.Bus.Asx.Logic.Equipments.Common.WebMediaActiveX)activeX[i]).IsRecordGap = Lorvolin.Bus.Asx.Logic.Equipments.Common.RecordStatus.NoneStatus;
            }
        }

        /// <summary>ActiveXの一時停止処理(再生状態判定を踏まえて実行)</summary>
        /// <param name="activeX">ActiveXの配列</param>
        /// <param name="playInfo">パラメータ</param>
        private void AxPause(IVideoActiveX[] activeX, PlayInfo playInfo)
        {
            for (int i = 0; i < activeX.Length; i++)
            {
                AxWEBMEDIALib.AxWebMedia webMedia = (AxWEBMEDIALib.AxWebMedia)activeX[i].AxHost;
                int startTime = System.Environment.TickCount;
                APLog.Print(Nx400LogType.logType, APLog.LogLevel.FUNCTION, "PlayComponentNx400 ActiveX Pause Start!");
                // LastTimePlay is recorded only while the health check is OK and a session exists,
                // so a failing connection does not overwrite the last good position.
                if ((_equipment.HealthCheckResult == HealthCheckStatus.HealthCheck_OK) && !string.IsNullOrEmpty(_equipment.Uid))
                {
                    activeX[i].LastTimePlay = activeX[i].FrameDate;
                }

                webMedia.Pause();
                APLog.Print(Nx400LogType.logType, APLog.LogLevel.FUNCTION, "PlayComponentNx400 ActiveX Pause End!");

                int endTime = System.Environment.TickCount;
                int lapsedTime = endTime - startTime;
                APLog.Print(Nx400LogType.logType, APLog.LogLevel.FUNCTION, "PlayComponentNx400 CH:" + activeX[i].ChannelNo + " 機器ID:" + activeX[i].EquipmentId + " Pauseメソッド実行時間 " + lapsedTime + "msec");

                // The buffer is cleared when a pause was confirmed (_clearBuffer), or when the
                // command is none of: NEXTFRAME going forward at normal speed, PREVFRAME going
                // backward at normal speed, or PAUSE while the status is not already pause. Those
                // exceptions keep already decoded frames for a smooth step.
                if (_clearBuffer 
                     || (!(playInfo.Cmd == PLAY_CMD_NEXTFRAME && webMedia.ShowMode == (int)AxShowModeValue.FORWARD && webMedia.FastPlay == (int)PlayRepFps.FRAME_NONE_SKIP)
                         && !(playInfo.Cmd == PLAY_CMD_PREVFRAME && webMedia.ShowMode == (int)AxShowModeValue.BACK && webMedia.FastPlay == (int)PlayRepFps.FRAME_NONE_SKIP)
                         && !(playInfo.Cmd == PLAY_CMD_PAUSE && _equipment.Status.Data.PlayMode != REC_MODE_PAUSE))
                     )
                webMedia.ClearBuffer();
            }

            // The capture runs after all controls are paused. When every control sits in a record
            // gap, gap frames count too, so a frame time can still be captured. GOTODATE and
            // GOTOLAST ignore the assignment.
            playInfo.FrameDate = GetFrameDate(activeX, playInfo, IgnoreBlackImage(activeX));

            // Commands that move to a new position clear the displayed image, so the old frame is
            // not shown while waiting for the first new one.
            if (playInfo.Cmd == PLAY_CMD_NEXTSKIP || 
                playInfo.Cmd == PLAY_CMD_PREVSKIP ||
                playInfo.Cmd == PLAY_CMD_JUMP || 
                playInfo.Cmd == PLAY_CMD_BJUMP ||
                playInfo.Cmd == PLAY_CMD_GOTODATE || 
                playInfo.Cmd == PLAY_CMD_GOTOLAST)
            {
                for (int i = 0; i < activeX.Length; i++)
                {
                    ((AxWEBMEDIALib.AxWebMedia)activeX[i].AxHost).ClearImage();
                }
            }
        }

        #region 内部パラメータ設定メソッド
        /// <summary>ブラックイメージを無視するかどうか</summary>
        /// <param name="activeX">ActiveXの配列</param>
        /// <returns>無視するならtrue</returns>
        private static bool IgnoreBlackImage(IVideoActiveX[] activeX)
        {
            // True only when every control is in the Gap state. An empty array returns false, and
            // the first control not in Gap ends the scan with false.
            bool ret = false;
            for (int i = 0; i < activeX.Length; i++)
            {
                if (((Lorvolin.Bus.Asx.Logic.Equipments.Common.WebMediaActiveX)activeX[i]).IsRecordGap == Lorvolin.Bus.Asx.Logic.Equipments.Common.RecordStatus.Gap)
                {
                    ret = true;
                }
                else
                {
                    //一つでもブラックイメージでないものがあったらfalseを返す
                    ret = false;
                    break;
                }
            }
            return ret;
        }

        /// <summary>フレーム日時取得メソッド</summary>
        /// <param name="activeX">ActiveXの配列</param>
        /// <param name="playInfo">パラメータ</param>
        /// <param name="ignoreBlackImage">ブラックイメージを無視するかどうか</param>
        /// <returns>フレーム日時</returns>
        private static string GetFrameDate(IVideoActiveX[] activeX, PlayInfo playInfo, bool ignoreBlackImage)
        {
            // Builds one frame time from all controls. A control counts only if it has a FrameDate
            // and is either in NoneStatus or black images are being ignored.
            string frameDate = null;

            try
            {
                for (int i = 0; i < activeX.Length; i++)
                {
                    AxWEBMEDIALib.AxWebMedia webMedia = (AxWEBMEDIALib.AxWebMedia)activeX[i].AxHost;
                    APLog.Print(Nx400LogType.logType, APLog.LogLevel.FUNCTION, "PlayComponentNx400 CH:" + activeX[i].ChannelNo + " 機器ID:" + activeX[i].EquipmentId + " ActiveX FrameDate = " + webMedia.FrameDate + "(CMD:" + playInfo.Cmd + ")");

                    if (!string.IsNullOrEmpty(webMedia.FrameDate))
                    {
                        // When black images are not ignored, controls in any record state other
                        // than NoneStatus are skipped and only logged.
                        if (ignoreBlackImage || ((Lorvolin.Bus.Asx.Logic.Equipments.Common.WebMediaActiveX)activeX[i]).IsRecordGap == Lorvolin.Bus.Asx.Logic.Equipments.Common.RecordStatus.NoneStatus)
                        {
                            DateTime dt = AsDateTime.GetDateTimeFromString(webMedia.FrameDate, true);
                            dt = ChangeGMT(dt, webMedia.FrameTimeZone);

                            APLog.Print(Nx400LogType.logType, APLog.LogLevel.FUNCTION, "PlayComponentNx400 CH:" + activeX[i].ChannelNo + " 機器ID:" + activeX[i].EquipmentId + " ActiveX FrameDate(GMT) = " + dt + "(CMD:" + playInfo.Cmd + ")");

                            //JUMPなら、Interval分を足す
                            if (playInfo.Cmd == PLAY_CMD_JUMP)
                            {
                                // JUMP and BJUMP shift each candidate by the interval before
                                // comparison, so the chosen frame is already the jump target.
                                dt = dt.Add(playInfo.Interval);
                                APLog.Print(Nx400LogType.logType, APLog.LogLevel.FUNCTION, "PlayComponentNx400 JumpTime = " + dt + "(Interval = " + playInfo.Interval + ")");
                            }
                            else if (playInfo.Cmd == PLAY_CMD_BJUMP)
                            {
                                dt = dt.Subtract(playInfo.Interval);
                                APLog.Print(Nx400LogType.logType, APLog.LogLevel.FUNCTION, "PlayComponentNx400 BJumpTime = " + dt + "(Interval = " + playInfo.Interval + ")");
                            }

                            // Formats yyyyMMddHHmmss with GMT values. Removing the first two
                            // characters drops the century. For a frame at 10:15:20 with FrameMsec
                            // 7, the string ends in 10152007.
                            string tmpStr = string.Format("{0:D4}{1:D2}{2:D2}{3:D2}{4:D2}{5:D2}", dt.Year, dt.Month, dt.Day, dt.Hour, dt.Minute, dt.Second);
                            // Strings of the same length compare in time order, which
                            // CompareFrameDate relies on.
                            tmpStr = tmpStr.Remove(0, 2) + webMedia.FrameMsec.ToString("00");

                            if (string.IsNullOrEmpty(frameDate))
                            {
                                frameDate = tmpStr;
                            }
                            else
                            {
                                // The indicator is recomputed from each compared control's own
                                // show mode. Forward keeps the latest current frame among the
                                // panels, and backward keeps the earliest.
                                SetPlayIndicator("FrameDate", playInfo, webMedia.ShowMode);

                                //慣性インジケータに応じて判定を逆転
                                frameDate = CompareFrameDate(tmpStr, frameDate, playInfo);
                            }
                        }
                        else
                        {
                            APLog.Print(Nx400LogType.logType, APLog.LogLevel.FUNCTION, "PlayComponentNx400 CH:" + activeX[i].ChannelNo + " IsRecordGap = " + ((Lorvolin.Bus.Asx.Logic.Equipments.Common.WebMediaActiveX)activeX[i]).IsRecordGap);
                        }
                    }
                }

                // With no usable control the default frame time is sent, and on the go-to-date
                // path FrameDate is not updated here at all.
                if (string.IsNullOrEmpty(frameDate))
                {
                    frameDate = DEFAULT_TIMEF;
                }
            }
            catch (ArgumentException ex)
            {
                // Any ArgumentException while parsing or formatting discards the partial result
                // and falls back to the default frame time.
                APLog.Print(Nx400LogType.logType, APLog.LogLevel.INFO, "PlayComponentNx400.GetFrameDate() ★ArgumentException ex=" + ex.Message);
                frameDate = DEFAULT_TIMEF;
            }

            APLog.Print(Nx400LogType.logType, APLog.LogLevel.FUNCTION, "PlayComponentNx400 CGI送信用FrameDate = " + frameDate + "(CMD:" + playInfo.Cmd + " 機器ID:" + activeX[0].EquipmentId + ")");
            return frameDate;
        }

        /// <summary>次フレーム日時取得メソッド</summary>
        /// <param name="activeX">ActiveXの配列</param>
        /// <param name="playInfo">パラメータ</param>
        /// <returns>次フレーム日時</returns>
        private static string GetNextFrameDate(IVideoActiveX[] activeX, PlayInfo playInfo)
        {
            string nextFrameDate = null;

            try
            {
                for (int i = 0; i < activeX.Length; i++)
                {
                    AxWEBMEDIALib.AxWebMedia webMedia = (AxWEBMEDIALib.AxWebMedia)activeX[i].AxHost;
                    APLog.Print(Nx400LogType.logType, APLog.LogLevel.FUNCTION, "PlayComponentNx400 CH:" + activeX[i].ChannelNo + " 機器ID:" + activeX[i].EquipmentId + " ActiveX NextFrameDate = " + webMedia.NextFrameDate + "(CMD:" + playInfo.Cmd + ")");

                    // Controls without a next-frame time are skipped. The others are converted to
                    // GMT before comparison, because panels can report different time zones.
                    if (!string.IsNullOrEmpty(webMedia.NextFrameDate))
                    {
                        DateTime dt = AsDateTime.GetDateTimeFromString(webMedia.NextFrameDate, false);
                        dt = ChangeGMT(dt, webMedia.NextFrameTimeZone);

                        // The millisecond layout here matches what the control's StartPlay
                        // receives and what AxShowImage compares against.
                        string tmpStr = string.Format("{0:D4}/{1:D2}/{2:D2} {3:D2}:{4:D2}:{5:D2}:{6:D3}", dt.Year, dt.Month, dt.Day, dt.Hour, dt.Minute, dt.Second, dt.Millisecond);
                        APLog.Print(Nx400LogType.logType, APLog.LogLevel.FUNCTION, "PlayComponentNx400 CH:" + activeX[i].ChannelNo + " 機器ID:" + activeX[i].EquipmentId + " ActiveX NextFrameDate(GMT) = " + tmpStr + "(CMD:" + playInfo.Cmd + ")");

                        if (string.IsNullOrEmpty(nextFrameDate))
                        {
                            nextFrameDate = tmpStr;
                        }
                        else
                        {
                            // The indicator depends on the reported mode. Backward play, rewind
                            // and PREVFRAME keep the latest next frame, and every other mode keeps
                            // the earliest.
                            SetPlayIndicator("NextFrameDate", playInfo, webMedia.ShowMode);

                            //慣性インジケータに応じて判定を逆転
                            nextFrameDate = CompareFrameDate(tmpStr, nextFrameDate, playInfo);
                        }
                    }
                }

                if (string.IsNullOrEmpty(nextFrameDate))
                {
                    nextFrameDate = null;
                }
            }
            catch (ArgumentException ex)
            {
                APLog.Print(Nx400LogType.logType, APLog.LogLevel.INFO, "PlayComponentNx400.GetNextFrameDate() ★ArgumentException ex=" + ex.Message);
                nextFrameDate = null;
            }

            APLog.Print(Nx400LogType.logType, APLog.LogLevel.FUNCTION, "PlayComponentNx400 StartPlay用NextFrameDate = " + nextFrameDate + "(CMD:" + playInfo.Cmd + " 機器ID:" + activeX[0].EquipmentId + ")");
            return nextFrameDate;
        }

        /// <summary>フレーム日時のタイムゾーンをGMTに変換する</summary>
        /// <param name="frameDate">フレーム日時</param>
        /// <param name="timeZone">タイムゾーン</param>
        /// <returns>GMT時刻文字列</returns>
        private static DateTime ChangeGMT(DateTime frameDate, int timeZone)
        {
            // Converts a control's local frame time with its reported time-zone value to GMT
            // through AsDateTime, so frames from different panels can be compared.
            return AsDateTime.FromLocalTime(frameDate, timeZone, false).Gmt;
        }

        /// <summary>現フレーム日時or次フレーム日時から慣性インジケータ判定を設定する</summary>
        /// <param name="str">現フレーム日時or次フレーム日時</param>
        /// <param name="playInfo">パラメータ</param>
        /// <param name="showMode">順再生逆再生モード判定</param>
        private static void SetPlayIndicator(string str, PlayInfo playInfo, int showMode)
        {
            //現フレーム日時で判定している場合
            if (str == "FrameDate")
            {
                //逆再生時
                if (showMode == (int)AxShowModeValue.BACK)
                {
                    // For current frame times: backward show mode sets Indicator true, so the
                    // earlier value is kept. Forward sets false, so the later value is kept.
                    playInfo.Indicator = true;
                }
                else
                {
                    playInfo.Indicator = false;
                }
            }
            else
            {
                //逆再生中・巻き戻し中・PREVFRAMEによる一コマ逆再生中
                if (playInfo.Mode == REC_MODE_BPLAY ||
                    playInfo.Mode == REC_MODE_REW ||
                    (playInfo.Mode == REC_MODE_PAUSE && playInfo.Cmd == PLAY_CMD_PREVFRAME))
                {
                    // For next-frame times the mapping is reversed: backward modes keep the later
                    // value, and all others keep the earlier one.
                    playInfo.Indicator = false;
                }
                else
                {
                    playInfo.Indicator = true;
                }
            }
        }

        /// <summary>引数で与えられた2つのフレーム日時から、判別された方のフレーム日時を返す</summary>
        /// <param name="frameDate">計算に使用するフレーム日時</param>
        /// <param name="compareFrameDate">計算に使用するもう片方のフレーム日時</param>
        /// <param name="playInfo">パラメータ</param>
        /// <returns>今の時刻から遠い方を記録年月日時として返す</returns>
        private static string CompareFrameDate(string frameDate, string compareFrameDate, PlayInfo playInfo)
        {
            string frameDateValue = compareFrameDate;

            // Indicator true returns the smaller of the two strings, and false returns the larger.
            // When the strings are equal, compareFrameDate is returned unchanged.
            if (playInfo.Indicator == true)
            {
                //慣性インジケータがON(1)の場合                
                if (compareFrameDate.CompareTo(frameDate) > 0)
                {
                    frameDateValue = frameDate;
                }
            }
            else
            {
                //慣性インジケータがOFF(0)の場合               
                if (compareFrameDate.CompareTo(frameDate) < 0)
                {
                    frameDateValue = frameDate;
                }
            }

            return frameDateValue;
        }
        #endregion

        /// <summary>黒画スキップメソッド</summary>
        /// <param name="activeX">ActiveXの配列</param>
        public void SkipBlackImage(IVideoActiveX[] activeX)
        {
            APLog.Print(Nx400LogType.logType, APLog.LogLevel.FUNCTION, "PlayComponentNx400.SkipBlackImage()");
            if (null == activeX)
            {
                throw new ArgumentNullException("activeX");
            }

            for (int i = 0; i < activeX.Length; i++)
            {
                if (!_equipment.EquipmentId.Equals(activeX[i].EquipmentId))
                {
                    throw new ArgumentException("機器IDと一致しないActiveXが渡されました。");
                }
            }

            // new DateTime(1, 1, 1) equals DateTime.MinValue, so the first gap control's
            // next-frame time seeds the comparison in GetSkipBlackImageNextFrameDate.
            bool isSame = false;
            DateTime compareDt = new DateTime(1, 1, 1);
            string[] nextFrameDates = new string[activeX.Length];

            for (int i = 0; i < activeX.Length; i++)
            {
                AxWEBMEDIALib.AxWebMedia webMedia = (AxWEBMEDIALib.AxWebMedia)activeX[i].AxHost;
                nextFrameDates[i] = webMedia.NextFrameDate;
                // Controls without a next-frame time are ignored. The first control that has one
                // but is in NoneStatus cancels the skip. The skip runs only when every control
                // with a next frame is in a gap state and at least one exists.
                if (!string.IsNullOrEmpty(nextFrameDates[i]))
                {
                    if (((Lorvolin.Bus.Asx.Logic.Equipments.Common.WebMediaActiveX)activeX[i]).IsRecordGap != Lorvolin.Bus.Asx.Logic.Equipments.Common.RecordStatus.NoneStatus)
                    {
                        isSame = true;
                        compareDt = GetSkipBlackImageNextFrameDate(compareDt, nextFrameDates[i], webMedia.NextFrameTimeZone, webMedia.ShowMode);
                    }
                    else
                    {
                        isSame = false;
                        break;
                    }
                }
            }

            // All affected controls are paused, then restarted from one common GMT time, so split
            // panels leave the black gap together.
            if (isSame)
            {
                for (int i = 0; i < activeX.Length; i++)
                {
                    AxWEBMEDIALib.AxWebMedia webMedia = (AxWEBMEDIALib.AxWebMedia)activeX[i].AxHost;
                    if (!string.IsNullOrEmpty(nextFrameDates[i]))
                    {
                        webMedia.Pause();
                    }
                }

                // Formatted in the same yyyy/MM/dd HH:mm:ss:fff layout that AxStartPlay passes to
                // StartPlay.
                string frameDateGmt = string.Format("{0:D4}/{1:D2}/{2:D2} {3:D2}:{4:D2}:{5:D2}:{6:D3}", compareDt.Year, compareDt.Month, compareDt.Day, compareDt.Hour, compareDt.Minute, compareDt.Second, compareDt.Millisecond);

                for (int i = 0; i < activeX.Length; i++)
                {
                    Lorvolin.Bus.Asx.Logic.Equipments.Common.WebMediaActiveX webMedia = (Lorvolin.Bus.Asx.Logic.Equipments.Common.WebMediaActiveX)activeX[i];
                    if (!string.IsNullOrEmpty(nextFrameDates[i]))
                    {
                        //魚眼機能が有効の場合、歪み補正を無効に戻す
                        if (activeX[i].FishEyeDecodeEnabled == 1)
                        {
                            if (activeX[i].ImageFitToControl == (int)AxViewRepShowCtrlType.DEFAULT)
                            {
                                activeX[i].ImageFitToControl = (int)AxViewRepShowCtrlType.ZOOMING_SHOW;
                            }
                            // Fisheye controls get the same fit and distortion reset as in
                            // AxStartPlay before restarting.
                            _equipment.SetFishEyeCrop((Lorvolin.Bus.Asx.Logic.Equipments.Common.WebMediaActiveX)activeX[i], false, false);
                        }

                        webMedia.IsRecordGap = Lorvolin.Bus.Asx.Logic.Equipments.Common.RecordStatus.NoneStatus;
                        //プロパティ出力処理追加
                        webMedia.OutputWebMediaProperty();

                        APLog.Print(Nx400LogType.logType, APLog.LogLevel.FUNCTION, "PlayComponentNx400.SkipBlackImage() webvideo.StartPlay() Start");
                        ((AxWEBMEDIALib.AxWebMedia)webMedia).StartPlay(frameDateGmt);
                        APLog.Print(Nx400LogType.logType, APLog.LogLevel.FUNCTION, "PlayComponentNx400.SkipBlackImage() webvideo.StartPlay() End");
                        APLog.Print(Nx400LogType.logType, APLog.LogLevel.FUNCTION, "PlayComponentNx400 黒画スキップ用NextFrameDate = " + frameDateGmt + "(機器ID:" + activeX[i].EquipmentId + " CH:" + activeX[i].ChannelNo + ")");
                    }
                }
            }
        }

        /// <summary>黒画スキップ用次フレーム日時取得メソッド</summary>
        /// <param name="compareFrameDate">計算に使用するフレーム日時</param>
        /// <param name="nextFrameDate">次フレーム日時</param>
        /// <param name="timeZone">タイムゾーン</param>
        /// <param name="showMode">順再生or逆再生</param>
        /// <returns>フレーム日時</returns>
        private static DateTime GetSkipBlackImageNextFrameDate(DateTime compareFrameDate, string nextFrameDate, int timeZone, Int32 showMode)
        {
            DateTime dt = AsDateTime.GetDateTimeFromString(nextFrameDate, false);
            dt = ChangeGMT(dt, timeZone);

            // The first value seeds the result. After that, forward mode keeps the earlier time
            // and backward keeps the later one, each judged by the show mode passed for that
            // control. Forward at 10:00:05 and 10:00:02 gives 10:00:02.
            if (DateTime.MinValue == compareFrameDate)
            {
                compareFrameDate = dt;
            }
            else if (showMode != (int)AxShowModeValue.BACK)
            {
                if (compareFrameDate > dt)
                {
                    compareFrameDate = dt;
                }
            }
            else
            {
                if (compareFrameDate < dt)
                {
                    compareFrameDate = dt;
                }
            }

            return compareFrameDate;
        }

        #endregion

        /// <summary>SDクリア要求CGIを送信する</summary>
        private void SendSdClearCgi()
        {
            // Sent only while the health check is not NG and a UID exists. The reply is ignored,
            // and a WebException is only logged.
            if (_equipment.HealthCheckResult != HealthCheckStatus.HealthCheck_NG && !string.IsNullOrEmpty(_equipment.Uid))
            {
                try
                {
                    Lorvolin.Bus.Asx.FW.CgiLib.HttpConnection httpConnection = new Lorvolin.Bus.Asx.FW.CgiLib.HttpConnection(
                        _equipment.HostName, _equipment.HttpPort, _equipment.ProxyName, _equipment.ProxyPort, _equipment.ProxySetting, _equipment.SslFlag);

                    // Carries only the UID and the random value. DecideOperation resets SDStatus
                    // to Quit right after this call, whether or not the request succeeded.
                    CgiSender.Instance.CallCgi(httpConnection, "NX400_SDClear_Cgi",
                        new string[]
                                {
                                    _equipment.Uid,
                                    CgiSender.GetRandomValue
                                });
                }
                catch (WebException ex)
                {
                    APLog.Print(Nx400LogType.logType, APLog.LogLevel.INFO, "PlayComponentNx400 ex=" + ex.Message);
                }
            }
        }

        /// <summary>ダイレクト高速順再生開始（共有メモリ対応開始用）</summary>
        /// <param name="activeX">ActiveX</param>
        /// <param name="directStep">指定ステップ</param>
        /// <param name="screenNumber">画面数</param>
        /// <param name="shareMemName">共有メモリ名称</param>
        /// <param name="areaNo">共有メモリ上でのエリア番号</param>
        /// <param name="memMutex">Mutex</param>
        /// <param name="sdStream">SD取得元設定</param>
        /// <param name="sdDstType">SD取得種別</param>
        /// <returns>処理結果</returns>
        public bool DirectFastPlay(IVideoActiveX[] activeX, int directStep, int screenNumber, SharedMemoryName shareMemName, int areaNo, Mutex memMutex, int sdStream, int sdDstType)
        {
            APLog.Print(Nx400LogType.logType, APLog.LogLevel.FUNCTION, "PlayComponentNx400.DirectFastPlay()");
            PlayInfo playInfo = new PlayInfo(PLAY_CMD_DIRECT_FF);
            // The DirectStep setter clamps the requested step to the range bounded by NEXT_SKIP
            // and PREV_SKIP before SendPlayCgi sends it with the FF command name.
            playInfo.DirectStep = directStep;

            return DecideOperation(activeX, playInfo, shareMemName, areaNo, memMutex, screenNumber);
        }

        /// <summary>ダイレクト高速順再生開始</summary>
        /// <param name="activeX">ActiveX</param>
        /// <param name="directStep">指定ステップ</param>
        /// <param name="screenNumber">画面数</param>
        /// <param name="sdStream">SD取得元設定</param>
        /// <param name="sdDstType">SD取得種別</param>
        /// <returns>処理結果</returns>
        public bool DirectFastPlay(IVideoActiveX[] activeX, int directStep, int screenNumber, int sdStream, int sdDstType)
        {
            APLog.Print(Nx400LogType.logType, APLog.LogLevel.FUNCTION, "PlayComponentNx400.DirectFastPlay()");
            PlayInfo playInfo = new PlayInfo(PLAY_CMD_DIRECT_FF);
            playInfo.DirectStep = directStep;

            return DecideOperation(activeX, playInfo, screenNumber);
        }

        /// <summary>ダイレクト高速逆再生開始（共有メモリ開始用）</summary>
        /// <param name="activeX">ActiveX</param>
        /// <param name="directStep">指定ステップ</param>
        /// <param name="screenNumber">画面数</param>
        /// <param name="shareMemName">共有メモリ名称</param>
        /// <param name="areaNo">共有メモリ上でのエリア番号</param>
        /// <param name="memMutex">Mutex</param>
        /// <returns>処理結果</returns>
        public bool DirectBackFastPlay(IVideoActiveX[] activeX, int directStep, int screenNumber, SharedMemoryName shareMemName, int areaNo, Mutex memMutex)
        {
            APLog.Print(Nx400LogType.logType, APLog.LogLevel.FUNCTION, "PlayComponentNx400.DirectBackFastPlay()");
            PlayInfo playInfo = new PlayInfo(PLAY_CMD_DIRECT_REW);
            // Same clamping as DirectFastPlay. SendPlayCgi sends this under the REW command name
            // through the direct-step CGI.
            playInfo.DirectStep = directStep;

            return DecideOperation(activeX, playInfo, shareMemName, areaNo, memMutex, screenNumber);
        }

        /// <summary>ダイレクト高速逆再生開始</summary>
        /// <param name="activeX">ActiveX</param>
        /// <param name="directStep">指定ステップ</param>
        /// <param name="screenNumber">画面数</param>
        /// <returns>処理結果</returns>
        public bool DirectBackFastPlay(IVideoActiveX[] activeX, int directStep, int screenNumber)
        {
            APLog.Print(Nx400LogType.logType, APLog.LogLevel.FUNCTION, "PlayComponentNx400.DirectBackFastPlay()");
            PlayInfo playInfo = new PlayInfo(PLAY_CMD_DIRECT_REW);
            playInfo.DirectStep = directStep;

            return DecideOperation(activeX, playInfo, screenNumber);
        }

        /// <summary>指定ステップ上昇</summary>
        /// <returns></returns>
        public bool StepUp()
        {
            return false;
        }

        /// <summary>指定ステップ下降</summary>
        /// <returns></returns>
        public bool StepDown()
        {
            return false;
        }

        /// <summary>途中復帰再生開始</summary>
        /// <param name="activeX">ActiveX</param>
        /// <param name="screenNumber">画面数</param>
        /// <param name="shareMemName">共有メモリ名称</param>
        /// <param name="areaNo">共有メモリ上でのエリア番号</param>
        /// <param name="memMutex">Mutex</param>
        /// <param name="st2">滑らか再生ストリームフラグ(LPT-UX)</param>
        /// <returns>処理結果</returns>
        public bool StartRecoveryPlay(IVideoActiveX[] activeX, int screenNumber, SharedMemoryName shareMemName, int areaNo, Mutex memMutex, bool st2 = false)
        {
            // A recovery start is a queued StartPlay with zero SD settings, and it keeps the
            // caller's st2 stream choice.
            return StartPlay(activeX, screenNumber, shareMemName, areaNo, memMutex, 0, 0, st2);
        }

        /// <summary>破棄されていないActiveXの配列を取得する</summary>
        /// <param name="activeX">アクティブX</param>
        /// <returns>対象のX配列</returns>
        private IVideoActiveX[] GetNotDisposedActiveX(IVideoActiveX[] activeX)
        {
            // A new array is built, keeping the input order. The caller's array is not modified,
            // and callers reassign their local variable to the filtered result.
            List<IVideoActiveX> targetActiveXList = new List<IVideoActiveX>();

            foreach (var item in activeX)
            {
                if (!item.AxHost.IsDisposed)
                {
                    targetActiveXList.Add(item);
                }
            }

            return targetActiveXList.ToArray();
        }

        #region 再生情報管理クラス
        /// <summary>再生情報管理クラス</summary>
        private class PlayInfo
        {
            #region プライベート変数
            /// <summary>CGI戻り値</summary>
            private bool _cgiRet;

            /// <summary>再生モード</summary>
            private int _mode;

            /// <summary>倍速</summary>
            private int _step;

            /// <summary>慣性インジケータ</summary>
            private bool _indicator;

            /// <summary>コマンド</summary>
            private string _cmd;

            /// <summary>マスク</summary>
            private string _mask;

            /// <summary>フレーム日時</summary>
            private string _frameDate;

            /// <summary>インターバル(GOTODATEで使用)</summary>
            private TimeSpan _interval;

            /// <summary>検索方法(GOTODATEで使用)</summary>
            private SdSearchStatus _sdData;

            /// <summary>指定ステップ</summary>
            private int _directStep;

            /// <summary>ActiveXの幅</summary>
            private int _axViewWidth;

            /// <summary>ActiveXの高さ</summary>
            private int _axViewHeight;

            /// <summary>MPEG4のデコードモード</summary>
            private int _axMpeg4DecMode;
            /// <summary>分割数</summary>
            private int _screenNumber;

            /// <summary>滑らか再生モード（ON / OFF）</summary>
            private string _smoothMode;
            #endregion

            #region 内部定数
            /// <summary>VGA WIDTH</summary>
            private const int VGA_WIDTH = 640;

            /// <summary>VGA HEIGHT</summary>
            private const int VGA_HEIGHT = 480;

            /// <summary>QVGA WIDTH</summary>
            private const int QVGA_WIDTH = 320;

            /// <summary>QVGA HEIGHT</summary>
            private const int QVGA_HEIGHT = 240;

            /// <summary>QUAD VGA WIDTH</summary>
            private const int QUAD_VGA_WIDTH = 1280;

            /// <summary>QUAD VGA HEIGHT</summary>
            private const int QUAD_VGA_HEIGHT = 960;

            #endregion

            #region プロパティ

            /// <summary>コマンド</summary>
            public string Cmd
            {
                get { return this._cmd; }
                set { this._cmd = value; }
            }

            /// <summary>CGI戻り値</summary>
            public bool CgiRet
            {
                get { return this._cgiRet; }
                set { this._cgiRet = value; }
            }

            /// <summary>再生モード</summary>
            public int Mode
            {
                get { return this._mode; }
                set { this._mode = value; }
            }

            /// <summary>倍速</summary>
            public int AxStep
            {
                get { return this._step; }
                set 
                {
                    // Maps the recorder's speed index to a control frame-skip value. With
                    // SmoothMode ON, 2 to 7 map to 2, 4, 8, 16, 32 and 48 smooth; with it OFF, to
                    // 4, 8, 16, 32, 48 and 96. Index 1, -1 and unknown values give no skip. Index
                    // 3 gives 4-smooth in one table and 8-smooth in the other.
                    if (_smoothMode == SMOOTH_MODE_ON)
                    {
                        // 滑らか再生の機能による速度指定
                        switch(value)
                        {
                            case 1:
                                this._step = (Int32)PlayRepFps.FRAME_NONE_SKIP;
                                break;
                            case 2:
                                this._step = (Int32)PlayRepFps.FRAME_2_SMOOTH;
                                break;
                            case 3:
                                this._step = (Int32)PlayRepFps.FRAME_4_SMOOTH;
                                break;
                            case 4:
                                this._step = (Int32)PlayRepFps.FRAME_8_SMOOTH;
                                break;
                            case 5:
                                this._step = (Int32)PlayRepFps.FRAME_16_SMOOTH;
                                break;
                            case 6:
                                this._step = (Int32)PlayRepFps.FRAME_32_SMOOTH;
                                break;
                            case 7:
                                this._step = (Int32)PlayRepFps.FRAME_48_SMOOTH;
                                break;
                            default:
                                this._step = (Int32)PlayRepFps.FRAME_NONE_SKIP;
                                break;
                        }
                    }
                    else
                    {
                        // 通常ステップ
                        switch (value)
                        {
                            // The normal table starts one step higher than the smooth table, so
                            // the same index moves faster when smooth mode is off.
                            case 1:
                                this._step = (Int32)PlayRepFps.FRAME_NONE_SKIP;
                                break;
                            case 2:
                                this._step = (Int32)PlayRepFps.FRAME_4_SMOOTH;
                                break;
                            case 3:
                                this._step = (Int32)PlayRepFps.FRAME_8_SMOOTH;
                                break;
                            case 4:
                                this._step = (Int32)PlayRepFps.FRAME_16_SMOOTH;
                                break;
                            case 5:
                                this._step = (Int32)PlayRepFps.FRAME_32_SMOOTH;
                                break;
                            case 6:
                                this._step = (Int32)PlayRepFps.FRAME_48_SMOOTH;
                                break;
                            case 7:
                                this._step = (Int32)PlayRepFps.FRAME_96_SMOOTH;
                                break;
                            default:
                                this._step = (Int32)PlayRepFps.FRAME_NONE_SKIP;
                                break;
                        }
                    }
                }
            }

            /// <summary>慣性インジケータ</summary>
            public bool Indicator
            {
                get { return this._indicator; }
                set { this._indicator = value; }
            }

            /// <summary>インターバル(GOTODATEで使用)</summary>
            public TimeSpan Interval
            {
                get { return this._interval; }
            }

            /// <summary>検索方法(GOTODATEで使用)</summary>
            public SdSearchStatus SdData
            {
                get { return this._sdData; }
            }

            /// <summary>マスク</summary>
            public string Mask
            {
                get { return this._mask; }
                set { this._mask = value; }
            }

            /// <summary>フレーム日時</summary>
            public string FrameDate
            {
                get { return this._frameDate; }
                set 
                {
                    // Writes are ignored for GOTODATE and GOTOLAST, so the target set by the
                    // constructor (or DEFAULT_TIMEF) survives AxPause's capture.
                    if (_cmd != PLAY_CMD_GOTODATE && _cmd != PLAY_CMD_GOTOLAST)
                    {
                        this._frameDate = value;
                    }
                }
            }

            /// <summary>指定ステップ</summary>
            public int DirectStep
            {
                get { return this._directStep; }
                set
                {
                    // Values at or below NEXT_SKIP become NEXT_SKIP, values at or above PREV_SKIP
                    // become PREV_SKIP, and values in between are kept.
                    if (value <= (int)DirectPlayStep.NEXT_SKIP)
                    {
                        this._directStep = (int)DirectPlayStep.NEXT_SKIP;
                    }
                    else if (value >= (int)DirectPlayStep.PREV_SKIP)
                    {
                        this._directStep = (int)DirectPlayStep.PREV_SKIP;
                    }
                    else
                    {
                        this._directStep = value;
                    }
                }
            }

            /// <summary>ActiveXの幅</summary>
            public int AxViewWidth
            {
                get { return this._axViewWidth; }
            }

            /// <summary>ActiveXの高さ</summary>
            public int AxViewHeight
            {
                get { return this._axViewHeight; }
            }

            /// <summary>MPEG4のデコードモード</summary>
            public int AxMpeg4DecMode
            {
                get { return this._axMpeg4DecMode; }
            }

            /// <summary>分割数</summary>
            public Int32 screenNumber
            {
                get { return this._screenNumber; }
            }
            /// <summary>滑らか再生モード（ON / OFF）</summary>
            public string SmoothMode
            {
                get { return this._smoothMode; }
                set { this._smoothMode = value; }
            }

            /// <summary>HDD SLEEPの待機を行うかどうか</summary>
            public bool IsHddSleepResponse { get; set; }

            #endregion
            #region パブリックメソッド

            /// <summary>再生情報管理クラスのコンストラクタ</summary>
            /// <param name="cmd">コマンド</param>
            public PlayInfo(string cmd)
            {
                this._cmd = cmd;
                // Defaults: DEFAULT_TIMEF frame time, zero interval, Quit search mode, -1 for mode
                // and step, and Indicator true. CgiRet starts false, SmoothMode null, and
                // IsHddSleepResponse false.
                this._frameDate = DEFAULT_TIMEF;
                this._interval = new TimeSpan(0, 0, 0);
                this._sdData = SdSearchStatus.Quit;
                this._mode = PLAY_RET_NG;
                this._step = PLAY_RET_NG;
                this._indicator = true;
                this._directStep = (int)DirectPlayStep.NEXT_SKIP;
            }

            /// <summary>再生情報管理クラスのコンストラクタ</summary>
            /// <param name="cmd">コマンド</param>
            /// <param name="interval">インターバル</param>
            /// <param name="sdSearch">検索方法</param>
            public PlayInfo(string cmd, TimeSpan interval, SdSearchStatus sdSearch)
            {
                this._cmd = cmd;
                // Only the JUMP and BJUMP callers use this constructor. The interval is applied in
                // GetFrameDate, and the search mode is sent by the go-to-date CGI.
                this._interval = interval;
                this._sdData = sdSearch;
                this._frameDate = DEFAULT_TIMEF;
                this._mode = PLAY_RET_NG;
                this._step = PLAY_RET_NG;
                this._indicator = true;
                this._directStep = (int)DirectPlayStep.NEXT_SKIP;
            }

            /// <summary>再生情報管理クラスのコンストラクタ</summary>
            /// <param name="cmd">コマンド</param>
            /// <param name="gmtDateTime">フレーム日時</param>
            /// <param name="sdSearch">検索方法</param>
            /// <param name="frameRate">再生CGI用再生レート</param>
            /// <param name="screenNumber">画面数</param>
            /// <param name="monitor">モニタ設定</param>
            /// <param name="layoutType">エリア型番</param>
            /// <param name="quoridorType">QUORIDOR型番</param>
            public PlayInfo(string cmd, DateTime gmtDateTime, SdSearchStatus sdSearch, int frameRate, int screenNumber, Int32 monitor,
                AreaLayoutType layoutType, AreaQuoridorType quoridorType)
            {
                this._cmd = cmd;

                // The GMT target becomes yyMMddHHmmss with "00" appended as the millisecond part,
                // so seeks are precise only to the second.
                string tmpFd = String.Format("{0:D4}{1:D2}{2:D2}{3:D2}{4:D2}{5:D2}",
                gmtDateTime.Year, gmtDateTime.Month, gmtDateTime.Day, gmtDateTime.Hour, gmtDateTime.Minute, gmtDateTime.Second);
                tmpFd = tmpFd.Remove(0, 2) + "00";
                this._frameDate = tmpFd;

                this._sdData = sdSearch;
                this._interval = new TimeSpan(0, 0, 0);
                this._mode = PLAY_RET_NG;
                this._step = PLAY_RET_NG;
                this._indicator = true;
                this._directStep = (int)DirectPlayStep.NEXT_SKIP;

                // View size and decode mode are computed up front. AxStatusDecide uses them only
                // when it sets up a control that was not yet playing.
                this._axViewWidth = GetAxMPEG4ViewWidth(screenNumber);
                this._axViewHeight = GetAxMPEG4ViewHeight(screenNumber);
                this._axMpeg4DecMode = FrameRateCalculation.GetMpeg4DecModeForRecorder(screenNumber, monitor, layoutType, quoridorType);
            }

            /// <summary>再生情報管理クラスのコンストラクタ</summary>
            /// <param name="cmd">コマンド</param>
            /// <param name="frameRate">再生CGI用再生レート</param>
            /// <param name="screenNumber">画面数</param>
            /// <param name="monitor">モニタ設定</param>
            /// <param name="layoutType">エリア型番</param>
            /// <param name="quoridorType">QUORIDOR型番</param>
            public PlayInfo(string cmd, int frameRate, int screenNumber, Int32 monitor,
                AreaLayoutType layoutType, AreaQuoridorType quoridorType)
            {
                this._cmd = cmd;
                this._frameDate = DEFAULT_TIMEF;
                this._interval = new TimeSpan(0, 0, 0);
                this._sdData = SdSearchStatus.Quit;
                this._mode = PLAY_RET_NG;
                this._step = PLAY_RET_NG;
                this._indicator = true;
                this._directStep = (int)DirectPlayStep.NEXT_SKIP;

                this._axViewWidth = GetAxMPEG4ViewWidth(screenNumber);
                this._axViewHeight = GetAxMPEG4ViewHeight(screenNumber);
                this._axMpeg4DecMode = FrameRateCalculation.GetMpeg4DecModeForRecorder(screenNumber, monitor, layoutType, quoridorType);
            }
            #endregion

            #region プライベートメソッド

            /// <summary>MPEG4の再生レートをCGI用に取得</summary>
            /// <param name="frameRate">MPEG4の再生レート</param>
            /// <returns>CGI用MPEG4の再生レート</returns>
            private static string GetCgiFrameRate(int frameRate)
            {
                float tmpRate = frameRate / 100.0f;

                if (tmpRate >= 31)
                {
                    return "ALL";
                }
                else
                {
                    //floatのままだと誤差を含む値が渡されエラーになるので文字列にしてから渡す。
                    return Convert.ToString(tmpRate);
                }
            }

            /// <summary>Axのスクリーン数と再生レートからActiveXの最大表示レートを取得</summary>
            /// <param name="frameRate">Axのスクリーン数と再生レート</param>
            /// <returns>ActiveXの最大表示レート</returns>
            private static int GetAxMaxViewRate(int frameRate)
            {
                int axScreenAndCgiRate = frameRate / 10;
                if (axScreenAndCgiRate >= 310)
                {
                    return 0;
                }
                else
                {
                    return axScreenAndCgiRate;
                }
            }

            /// <summary>分割数に応じた表示サイズ(画面X方向）を取得</summary>
            /// <param name="screenNumber">分割数</param>
            /// <returns>画面X方向</returns>
            private static int GetAxMPEG4ViewWidth(int screenNumber)
            {
                // 1 screen gives QUAD_VGA_WIDTH (1280), 4 screens give VGA_WIDTH (640), and any
                // other split count gives QVGA_WIDTH (320).
                if (screenNumber == 1)
                {
                    return QUAD_VGA_WIDTH;
                }
                else if (screenNumber == 4)
                {
                    return VGA_WIDTH;
                }
                else
                {
                    return QVGA_WIDTH;
                }
            }

            /// <summary>分割数に応じた表示サイズ(画面Y方向）を取得</summary>
            /// <param name="screenNumber">分割数</param>
            /// <returns>画面Y方向</returns>
            private static int GetAxMPEG4ViewHeight(int screenNumber)
            {
                // Heights follow the same split rule as the width: 960 for one screen, 480 for
                // four, and 240 otherwise.
                if (screenNumber == 1)
                {
                    return QUAD_VGA_HEIGHT;
                }
                else if (screenNumber == 4)
                {
                    return VGA_HEIGHT;
                }
                else
                {
                    return QVGA_HEIGHT;
                }
            }
            #endregion
        }
        #endregion
    }
    #endregion
}
