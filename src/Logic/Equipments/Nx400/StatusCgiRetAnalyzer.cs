/*
 * Turns the text body of a status CGI response into a StatusInfoData, reading each value as an
 * integer that follows a "KEY=" marker and ends at CRLF or at the end of the text. Analyze starts
 * from an error result and first requires LIVE_PLAY and REC. It then gathers up to 128 channels of
 * per-channel values and requires a fixed chain of further keys; only when the last key,
 * PLAY_SDMODE, is found is the result marked Ok. Every lookup goes through StrFind, which scans
 * the whole body each time, so the order of keys in the body does not matter.
 */
using System;
using System.Net;
using Lorvolin.Bus.Asx.FW.CgiLib;
using Lorvolin.Bus.Asx.FW.APLogLib;
using System.Collections.Generic;

namespace Lorvolin.Bus.Asx.Logic.Equipments.Nx400
{
    public class StatusCgiRetAnalyzer : ICgiRetAnalyzer
    {
        private const string STATUS_LF = "\r\n";

        /// <summary>
        /// Upper bound on channel numbers probed; with the two-digit format, channels 100 to 128
        /// produce three-digit keys such as REC_100CH=.
        /// </summary>
        private const int MAX_CAMCH = 128;

        /// <summary>
        /// Returns a StatusInfoData typed as Object for the caller to cast; a non-numeric value
        /// ended by CRLF makes StrFind throw, and nothing here catches it.
        /// </summary>
        public Object Analyze(string cgi, HttpStatusCode statusCode, bool authenticationErr)
        {
            APLog.Print("Nx400", APLog.LogLevel.INFO, "StatusCgiRetAnalyzer.Analyze()");
            StatusInfoData statusInfoData = new StatusInfoData();
            // Preset to Err so that every path that does not reach the final Ok assignment reports
            // failure.
            statusInfoData.StatusResultInfo = StatusResultInfo.Err;

            // One out-value is shared by every StrFind call; StrFind resets it to 0 first, so a
            // stale value from an earlier key never carries over.
            int info = 0;

            // 正常
            if (HttpStatusCode.OK == statusCode
             && !string.IsNullOrEmpty(cgi)
             && StrFind("LIVE_PLAY=", STATUS_LF, cgi, ref info))
            {
                statusInfoData.LivePlay = info;
                if (StrFind("REC=", STATUS_LF, cgi, ref info))
                {
                    statusInfoData.RecordChannelAll = info;
                    Dictionary<int, int> RecordChannel = new Dictionary<int, int>();        // 録画設定
                    Dictionary<int, int> AudioCameraChannel = new Dictionary<int, int>();   // 音声設定
                    Dictionary<int, int> LiveAudioChannel = new Dictionary<int, int>();     // ライブ配信
                    string keyWord = "";

                    // カメラチャンネル最大分回す
                    for (int i = 1; i <= MAX_CAMCH; i++)
                    {
                        // 情報取得失敗したら録画設定のカメラ情報取得終了
                        keyWord = "REC_" + string.Format("{0:D2}", i) + "CH=";
                        // For i = 7 the keys are REC_07CH=, AUDIO_07CH= and LIVE_AUDIO_07CH=. The
                        // loop stops at the first of the three that is absent, so the dictionaries
                        // can differ by one entry: REC_03CH present but AUDIO_03CH absent leaves
                        // RecordChannel with channels 1 to 3 and the other two with 1 to 2.
                        if (!StrFind(keyWord, STATUS_LF, cgi, ref info))
                        {
                            break;
                        }
                        // Keys are channel numbers from 1 upward, added in ascending order with no
                        // gaps.
                        RecordChannel.Add(i, info);

                        // 情報取得失敗したら音声設定のカメラ情報取得終了
                        keyWord = "AUDIO_" + string.Format("{0:D2}", i) + "CH=";
                        if (!StrFind(keyWord, STATUS_LF, cgi, ref info))
                        {
                            break;
                        }
                        AudioCameraChannel.Add(i, info);

                        // 情報取得失敗したらライブ配信のカメラ情報取得終了
                        keyWord = "LIVE_AUDIO_" + string.Format("{0:D2}", i) + "CH=";
                        if (!StrFind(keyWord, STATUS_LF, cgi, ref info))
                        {
                            break;
                        }
                        LiveAudioChannel.Add(i, info);
                    }

                    // Stored even when empty; they are thrown away with everything else if a later
                    // required key is missing.
                    statusInfoData.RecordChannel = RecordChannel;
                    statusInfoData.AudioCameraChannel = AudioCameraChannel;
                    statusInfoData.LiveAudioChannel = LiveAudioChannel;

                    // From here each key is required in turn, and the first miss drops out of the
                    // chain to the error return below.
                    if (StrFind("COPY=", STATUS_LF, cgi, ref info))
                    {
                        statusInfoData.Copy = info;
                        if (StrFind("BUSY=", STATUS_LF, cgi, ref info))
                        {
                            statusInfoData.Busy = info;
                            if (StrFind("DELETE=", STATUS_LF, cgi, ref info))
                            {
                                statusInfoData.Delete = info;
                                if (StrFind("ALARM=", STATUS_LF, cgi, ref info))
                                {
                                    statusInfoData.Alarm = info;
                                    if (StrFind("ERR=", STATUS_LF, cgi, ref info))
                                    {
                                        statusInfoData.Err = info;
                                        if (StrFind("ALARM_MSGNO=", STATUS_LF, cgi, ref info))
                                        {
                                            statusInfoData.AlarmMsg = info;
                                            if (StrFind("PLAY_MODE=", STATUS_LF, cgi, ref info))
                                            {
                                                statusInfoData.PlayMode = info;
                                                if (StrFind("PLAY_SPEED=", STATUS_LF, cgi, ref info))
                                                {
                                                    statusInfoData.PlaySpeed = info;
                                                    if (StrFind("SD_DATA=", STATUS_LF, cgi, ref info))
                                                    {
                                                        statusInfoData.ImageData = info;
                                                        if (StrFind("SD_BTN=", STATUS_LF, cgi, ref info))
                                                        {
                                                            statusInfoData.SDRecordButton = info;
                                                            if (StrFind("EM_REC=", STATUS_LF, cgi, ref info))
                                                            {
                                                                statusInfoData.EmergencyRecord = info;
                                                                if (StrFind("ALM_SUS=", STATUS_LF, cgi, ref info))
                                                                {
                                                                    statusInfoData.AlarmControl = info;
                                                                    if (StrFind("PLAY_SDMODE=", STATUS_LF, cgi, ref info))
                                                                    {
                                                                        statusInfoData.SDPlayMode = info;
                                                                        // Ok is set only here, after all fifteen required
                                                                        // keys have been found; the channel keys are not
                                                                        // among them.
                                                                        statusInfoData.StatusResultInfo = StatusResultInfo.Ok;
                                                                        return statusInfoData;
                                                                    }
                                                                }
                                                            }
                                                        }
                                                    }
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }


                    }
                }
            }

            // A fresh object replaces the partly filled one, so callers never see values from a
            // response that failed part way.
            statusInfoData = new StatusInfoData();
            statusInfoData.StatusResultInfo = StatusResultInfo.Err;
            return statusInfoData;
        }

        /// <summary>
        /// Finds the first occurrence of KeyWord and reads the integer after it up to KeyWordEnd.
        /// Returns false only when KeyWord is absent or empty, and true otherwise, even if no
        /// number could be read.
        /// </summary>
        private static bool StrFind(string KeyWord, string KeyWordEnd, string cgiRetStr, ref int info)
        {
            string cgi = cgiRetStr;
            // Reset first so that every return, including false, leaves info at 0 unless a value
            // was parsed.
            info = 0;

            int KeyWordLength = KeyWord.Length;
            int StaPoint = cgi.IndexOf(KeyWord);

            // The length check matters because IndexOf with an empty string returns 0, which would
            // otherwise count as a match.
            if (-1 == StaPoint || 0 >= KeyWordLength)
            {
                return false;
            }

            cgi = cgi.Substring(StaPoint + KeyWordLength);
            // For the body "BUSY=1\r\nDELETE=0" and the key "BUSY=", the remainder is
            // "1\r\nDELETE=0" and EndPoint is 1, so "1" is parsed.
            int EndPoint = cgi.IndexOf(KeyWordEnd);

            // An EndPoint of 0 means the value is empty, with CRLF right after the key; that case
            // and a missing CRLF both fall through to TryParse.
            if (0 < EndPoint && -1 != EndPoint)
            {
                // int.Parse throws FormatException or OverflowException if the text before CRLF is
                // not a valid Int32, such as "1a".
                info = int.Parse(cgi.Substring(0, EndPoint));
                return true;
            }
            // Reached for a last line without CRLF, where the remainder "0" gives 0. It is also
            // reached for an empty value, where TryParse on "\r\nDELETE=0" fails and leaves info
            // at 0. Both cases return true.
            int.TryParse(cgi, out info);
            return true;
        }
    }
}
