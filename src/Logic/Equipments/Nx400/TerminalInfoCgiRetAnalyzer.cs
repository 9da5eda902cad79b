/*
 * Extracts terminal entries from a table response. Analyze locates "CAM_TBL", takes the text
 * between the next "(" and the ");" after it, and reads each run of two or three digits as a ulong
 * paired with its 1-based position. The result is CGIRET_SUCCESS with up to 32 TerminalInfoItem
 * entries. It is CGIRET_NON when the status is not OK, the table is absent or unclosed, or the
 * table holds no such digit runs.
 */
using System;
using System.Collections.ObjectModel;
using System.Net;
using Lorvolin.Bus.Asx.FW.CgiLib;
using System.Text.RegularExpressions;
using Lorvolin.Bus.Asx.FW.APLogLib;

namespace Lorvolin.Bus.Asx.Logic.Equipments.Nx400
{
    /// <summary>
    /// 端末情報取得CGIのresult解析クラス
    /// </summary>
    public class TerminalInfoCgiRetAnalyzer : ICgiRetAnalyzer
    {
        /// <summary>
        /// CGIResult解析
        /// </summary>
        /// <param name="cgi">端末情報取得cgiの結果</param>
        /// <param name="statusCode">HTTPステータスコード</param>
        /// <param name="authenticationErr">認証エラー</param>
        /// <returns>解析結果</returns>
        public object Analyze(string cgi, HttpStatusCode statusCode, bool authenticationErr)
        {
            CatalogInfoCallCgiResult callResult = CatalogInfoCallCgiResult.CGIRET_NON;
            Collection<TerminalInfoItem> terminalItems = new Collection<TerminalInfoItem>();

            if (statusCode == HttpStatusCode.OK)
            {
                //備考：取得するcgiの結果は端末を設定していたとしても
                // un3でカメラ接続端末情報取得.cgi?uid=AABB&un2=con_dev_tbl_e&un3=cam_tbl
                // un3でカメラ接続端末情報取得.cgi?uid=AABB&un2=con_dev_tbl_e&un3=cam_reg_u_tbl
                // で、この2つのcgiをエミュレーションすると値固定で登録端末ユーザーIDが空になるので問題なし
                int camTblColonIndex = cgi.IndexOf("CAM_TBL");
                if (camTblColonIndex >= 0)
                {
                    int conDevTblESpace = cgi.IndexOf("(", camTblColonIndex);
                    int closingParenthesisIndex = cgi.IndexOf(");", conDevTblESpace);
                    // True only when ");" follows the opening parenthesis; a missing closer gives
                    // -1, and parsing is skipped.
                    if (conDevTblESpace < closingParenthesisIndex)
                    {
                        string conDevTblE = cgi.Substring(conDevTblESpace + 1, closingParenthesisIndex - conDevTblESpace - 1);
                        // Digits are matched two or three at a time, so single digits are ignored
                        // and a longer run is split: "12345" yields 123 and 45. For example,
                        // "CAM_TBL(01,02,123);" yields items (1,1), (2,2) and (3,123).
                        Regex reg = new Regex(@"\d{2,3}", RegexOptions.IgnoreCase);
                        MatchCollection strMC = reg.Matches(conDevTblE);
                        if (strMC.Count > 0)
                        {
                            callResult = CatalogInfoCallCgiResult.CGIRET_SUCCESS;

                            // At most the first 32 matches become items.
                            for (int i = 0; i < 32 && i < strMC.Count; ++i)
                            {
                                ulong userid;
                                if (ulong.TryParse(strMC[i].Value, out userid))
                                {
                                    TerminalInfoItem item = new TerminalInfoItem(i + 1, userid);
                                    terminalItems.Add(item);
                                }
                                else
                                {
                                    // \d also matches non-ASCII digits that ulong.TryParse
                                    // rejects. Such a match downgrades the result to CGIRET_NON
                                    // but keeps the items already added.
                                    callResult = CatalogInfoCallCgiResult.CGIRET_NON;
                                    break;
                                }
                            }
                        }
                    }
                }
            }

            return new TerminalInfoData(callResult, terminalItems);
        }
    }
}
