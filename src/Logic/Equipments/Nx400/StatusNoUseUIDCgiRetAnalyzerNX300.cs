/*
 * Turns an HTTP status-info response into a StatusInfoData that holds a recording code for each
 * channel. Analyze walks channels 1 to 32 and asks StrFind for each "CAM_REC_nnCH=" value, then
 * translates the device code into the stored code. StrFind is a stateless helper that reads the
 * integer after a key, up to the next CRLF. A non-OK status or an empty body yields a result
 * marked CGI_RESULT_ERR with no channel map.
 */
using System;
using System.Collections.Generic;
using Lorvolin.Bus.Asx.FW.CgiLib;
using Lorvolin.Bus.Asx.Logic.eqcmn;
using System.Net;
using Lorvolin.Bus.Asx.FW.APLogLib;

namespace Lorvolin.Bus.Asx.Logic.Equipments.Nx400
{
    /// <summary>
    /// ステータス情報取得CGI認証用($ID付きCGIを使っていない)のresult解析クラス
    /// </summary>
    public class StatusNoUseUIDCgiRetAnalyzerNX300 : ICgiRetAnalyzer
    {
        #region 定数
        /// <summary>
        /// Terminator that ends each key=value pair in the response body.
        /// </summary>
        private const string STATUS_LF = "\r\n";
        /// <summary>
        /// Highest channel number probed; the loop can stop earlier at the first missing channel.
        /// </summary>
        private const int MAX_CAMCH = 32;
        #endregion--定数--

        /// <summary>
        /// CGI分析
        /// </summary>
        /// <param name="cgi">分析対象cgi文字列</param>
        /// <param name="statusCode">HTTPステータスコード取得</param>
        /// <param name="authenticationErr">認証エラー</param>
        /// <returns>分析結果</returns>
        public object Analyze(string cgi, HttpStatusCode statusCode, bool authenticationErr)
        {
            // cgi 取得ログ出力
            APLog.Print("Nx300", APLog.LogLevel.L4, "StatusNoUseUIDCgiRetAnalyzer.Analyze()");

            StatusInfoData ans = new StatusInfoData();
            ans.StatusResultInfo = StatusResultInfo.CGI_RESULT_ERR;
            int info = 0;
            if (HttpStatusCode.OK == statusCode && !string.IsNullOrEmpty(cgi))
            {
                Dictionary<int, int> recCh = new Dictionary<int, int>();
                for (int ch_no = 1; ch_no <= MAX_CAMCH; ++ch_no)
                {
                    // Channel numbers are zero-padded to two digits, so channel 5 searches for
                    // "CAM_REC_05CH=". The first channel with no key ends the scan, so channels
                    // after a gap are never read.
                    if (!StrFind("CAM_REC_" + string.Format("{0:D2}", ch_no) + "CH=", STATUS_LF, cgi, out info))
                    {
                        break;
                    }
                    // cgi Rec取得ログ出力
                    APLog.Print("Nx300", APLog.LogLevel.L4, "StatusNoUseUIDCgiRetAnalyzer.Analyze() as_getinfo.cgi Rec:" + info);
                    // Device codes map as 0→0, 1→4, 2→0, 3→2 and 4→3; any other code adds no entry
                    // for that channel. Example: "CAM_REC_01CH=3\r\nCAM_REC_02CH=1\r\n" gives
                    // {1:2, 2:4}, and the scan stops at channel 3.
                    switch (info)
                    {
                        case 0: //その他
                            recCh.Add(ch_no, 0); break;
                        case 1: //常時
                            recCh.Add(ch_no, 4); break;
                        case 2: //録画閉（停止）
                            recCh.Add(ch_no, 0); break;
                        case 3: //LUMI
                            recCh.Add(ch_no, 2); break;
                        case 4: //LINK
                            recCh.Add(ch_no, 3); break;
                        default:
                            break;
                    }
                }
                // Success is reported even when channel 1 is absent, in which case the map is
                // empty.
                ans.RecordChannel = recCh;
                ans.StatusResultInfo = StatusResultInfo.GET_STATUS_SUCCESS;
                return ans;
            }
            else
            {
                ans = new StatusInfoData();
                ans.StatusResultInfo = StatusResultInfo.CGI_RESULT_ERR;
                return ans;
            }
        }


        /// <summary>
        /// キーワードをCGIの戻り値から探す
        /// </summary>
        /// <param name="KeyWord">のキーワード</param>
        /// <param name="KeyWordEnd">検索エンドキーワード</param>
        /// <param name="cgiRetStr">CGIの戻り値</param>
        /// <param name="info">検索結果</param>
        /// <returns>キーワードあり true</returns>
        static bool StrFind(string KeyWord, string KeyWordEnd, string cgiRetStr, out int info)
        {
            string work = cgiRetStr;
            info = 0;
            int kwLen = KeyWord.Length;
            // Uses the first occurrence of the key anywhere in the text.
            int indexKWFind = work.IndexOf(KeyWord);
            if (-1 != indexKWFind && 0 < kwLen)
            {
                work = work.Substring(indexKWFind + kwLen);
                int indexStrEnd = work.IndexOf(KeyWordEnd);
                // An index greater than 0 means a non-empty value followed by the terminator; that
                // value must be integer text for int.Parse.
                if (0 < indexStrEnd && -1 != indexStrEnd)
                {
                    info = int.Parse(work.Substring(0, indexStrEnd));
                    return true;
                }
                else
                {
                    // Reached when no terminator follows or the value is empty. The whole
                    // remainder is tried as a number; if parsing fails, info is 0 and true is
                    // still returned. So "CAM_REC_01CH=\r\n..." counts as found, with code 0.
                    int.TryParse(work, out info);
                    return true;
                }
            }
            else
            {
                //探していた値が戻り値に含まれていなかった
                return false;
            }
        }
    }
}
