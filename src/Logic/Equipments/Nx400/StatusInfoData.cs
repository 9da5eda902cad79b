/*
 * Declares the result code of a status request and the object that holds one parsed recorder
 * status. StatusInfoData is a plain property bag filled by whoever builds it; its constructor
 * leaves the three per-channel dictionaries empty rather than null.
 */
using System.Collections.Generic;

namespace Lorvolin.Bus.Asx.Logic.Equipments.Nx400
{
    /// <summary>
    /// ステータス取得の結果 (各ファイルの綴りをすべて持つ。同じ意味の綴りは同じ値)
    /// </summary>
    public enum StatusResultInfo
    {
        Err = 0,
        /// <summary>
        /// Shares value 0 with Err, so the two names compare equal and a default StatusResultInfo
        /// is both; which of the two names ToString prints for 0 is not fixed.
        /// </summary>
        CGI_RESULT_ERR = 0,
        Ok = 1,
        /// <summary>
        /// Equal to Ok (1), so StatusComponent.IsAlive, which tests Ok, is satisfied by this name
        /// too.
        /// </summary>
        GET_STATUS_SUCCESS = 1,
        /// <summary>
        /// The only value here that has no second name.
        /// </summary>
        ConnectFail = 2,
    }

    /// <summary>
    /// レコーダーのステータス
    /// </summary>
    public class StatusInfoData
    {
        public StatusInfoData()
        {
            // Initialised here so a new instance can be filled by channel number without null
            // checks; the public setters can still replace them, including with null.
            RecordChannel = new Dictionary<int, int>();
            AudioCameraChannel = new Dictionary<int, int>();
            LiveAudioChannel = new Dictionary<int, int>();
        }

        public StatusResultInfo StatusResultInfo { get; set; }
        public int LivePlay { get; set; }
        public int RecordChannelAll { get; set; }
        /// <summary>チャンネル毎の録画状態</summary>
        public Dictionary<int, int> RecordChannel { get; set; }
        public Dictionary<int, int> AudioCameraChannel { get; set; }
        public Dictionary<int, int> LiveAudioChannel { get; set; }
        public int Copy { get; set; }
        public int Busy { get; set; }
        public int Delete { get; set; }
        public int Alarm { get; set; }
        public int Err { get; set; }
        public int AlarmMsg { get; set; }
        /// <summary>再生モード (0:停止 1:再生 2:逆再生 3:早送り 4:早戻し 5:一時停止)</summary>
        public int PlayMode { get; set; }
        public int PlaySpeed { get; set; }
        public int ImageData { get; set; }
        public int SDRecordButton { get; set; }
        public int EmergencyRecord { get; set; }
        public int AlarmControl { get; set; }
        public int SDPlayMode { get; set; }
        /// <summary>HDD スリープ中</summary>
        public bool Sleep { get; set; }
    }
}
