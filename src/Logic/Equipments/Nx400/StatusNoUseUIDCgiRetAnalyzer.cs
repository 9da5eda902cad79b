/*
 * Reads per-channel recording values from a status response body without a user ID and converts
 * each raw value to another code before storing it. Analyze needs only an OK status and a
 * non-empty body. It probes CAM_REC_01CH= upward until a key is missing or 128 channels are done.
 * Only RecordChannel is filled, and the result is Ok even when no channel key is found.
 */
using System;
using System.Net;
using Lorvolin.Bus.Asx.FW.CgiLib;
using Lorvolin.Bus.Asx.FW.APLogLib;
using System.Collections.Generic;

namespace Lorvolin.Bus.Asx.Logic.Equipments.Nx400
{
    public class StatusNoUseUIDCgiRetAnalyzer : ICgiRetAnalyzer
    {
        private const string STATUS_LF = "\r\n";

        private const int MAX_CAMCH = 128;

        public Object Analyze(string cgi, HttpStatusCode statusCode, bool authenticationErr)
        {
            APLog.Print("Nx400", APLog.LogLevel.INFO, "StatusNoUseUIDCgiRetAnalyzer.Analyze()");
            StatusInfoData statusInfoData = new StatusInfoData();
            // Err is kept only for a non-OK status or an empty or null body.
            statusInfoData.StatusResultInfo = StatusResultInfo.Err;

            int info = 0;

            // 正常
            if (HttpStatusCode.OK == statusCode && !string.IsNullOrEmpty(cgi))
            {
                Dictionary<int, int> RecordChannel = new Dictionary<int, int>();        // 録画設定
                string keyWord = "";

                // カメラチャンネル最大分回す
                for (int i = 1; i <= MAX_CAMCH; i++)
                {
                    // 情報取得失敗したら録画設定のカメラ情報取得終了
                    keyWord = "CAM_REC_" + string.Format("{0:D2}", i) + "CH=";
                    // A missing key ends the loop, but an unmapped value does not.
                    if (!StrFind(keyWord, STATUS_LF, cgi, ref info))
                    {
                        break;
                    }
                    APLog.Print("Nx400", APLog.LogLevel.INFO, "StatusNoUseUIDCgiRetAnalyzer.Analyze() as_getinfo.cgi Rec:" + info.ToString());
                    // Raw values map 0 to 0, 1 to 4, 2 to 0, 3 to 2 and 4 to 3. Any other value,
                    // such as 7, adds no entry, yet the loop goes on. So values 1, 7, 3 for
                    // channels 1 to 3 give {1: 4, 3: 2}, with a gap at channel 2.
                    switch (info)
                    { 
                        case 0:
                            RecordChannel.Add(i, 0);
                            break;
                        case 1:
                            RecordChannel.Add(i, 4);
                            break;
                        case 2:
                            RecordChannel.Add(i, 0);
                            break;
                        case 3:
                            RecordChannel.Add(i, 2);
                            break;
                        case 4:
                            RecordChannel.Add(i, 3);
                            break;
                    }
                }

                statusInfoData.RecordChannel = RecordChannel;

                // Success does not depend on how many channels were read; an empty dictionary
                // still counts as Ok.
                statusInfoData.StatusResultInfo = StatusResultInfo.Ok;
                return statusInfoData;
            }

            statusInfoData = new StatusInfoData();
            statusInfoData.StatusResultInfo = StatusResultInfo.Err;
            return statusInfoData;
        }

        /// <summary>
        /// Same lookup as in the other status analyzers: false only for a missing or empty key,
        /// otherwise true with the parsed integer or 0.
        /// </summary>
        private static bool StrFind(string KeyWord, string KeyWordEnd, string cgiRetStr, ref int info)
        {
            string cgi = cgiRetStr;
            info = 0;

            int KeyWordLength = KeyWord.Length;
            int StaPoint = cgi.IndexOf(KeyWord);

            if (-1 == StaPoint || 0 >= KeyWordLength)
            {
                return false;
            }

            cgi = cgi.Substring(StaPoint + KeyWordLength);
            int EndPoint = cgi.IndexOf(KeyWordEnd);

            if (0 < EndPoint && -1 != EndPoint)
            {
                // Throws on a value ended by CRLF that is not a valid Int32, and Analyze does not
                // catch it.
                info = int.Parse(cgi.Substring(0, EndPoint));
                return true;
            }
            int.TryParse(cgi, out info);
            return true;
        }
    }
}
