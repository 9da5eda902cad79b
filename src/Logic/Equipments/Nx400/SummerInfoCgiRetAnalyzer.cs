/*
 * Parses a summer-time settings response into a SummerInfoData that pairs a result code with a
 * SummerInfoItem. Analyze requires S_TIME and TMZ values, then collects five ON and five OFF date
 * fields for each of ten periods, plus 128 TMZn entries. Every field is read through
 * AnalyzeHelper.Find with a CRLF terminator, and the values are handed to the SummerInfoItem
 * constructor. A non-OK status gives CGIRET_TIMEOUT, and a missing S_TIME, TMZ, ON or OFF field or
 * a constructor exception gives CGIRET_FAIL. The item is set only where the result becomes
 * CGIRET_SUCCESS.
 */
using System;
using System.Net;
using Lorvolin.Bus.Asx.FW.CgiLib;
using Lorvolin.Bus.Asx.FW.APLogLib;

namespace Lorvolin.Bus.Asx.Logic.Equipments.Nx400
{
    /// <summary>
	/// サマー情報取得CGIのresult解析クラス
	/// </summary>
    public class SummerInfoCgiRetAnalyzer : Lorvolin.Bus.Asx.FW.CgiLib.ICgiRetAnalyzer
    {
        #region パブリックメソッド

        /// <summary>
        /// CGI分析
        /// </summary>
        /// <param name="cgi">分析対象cgi文字列</param>
        /// <param name="statusCode">HTTPステータスコード</param>
        /// <param name="authenticationErr">認証エラー</param>
        /// <returns>分析結果</returns>
        public object Analyze(string cgi, HttpStatusCode statusCode, bool authenticationErr)
        {
            // Kept as the result when the HTTP status is not OK; no body parsing happens then.
            CatalogInfoCallCgiResult ret = CatalogInfoCallCgiResult.CGIRET_TIMEOUT;
            SummerInfoItem item = null;
            if (statusCode == HttpStatusCode.OK)
            {
                // Once a response has arrived, any later failure leaves this failure code in
                // place.
                ret = CatalogInfoCallCgiResult.CGIRET_FAIL;

                string s_time = AnalyzeHelper.Find(cgi, "S_TIME", "\r\n");
                if (s_time != null)
                {
                    string tmz = AnalyzeHelper.Find(cgi, "TMZ", "\r\n");
                    if (tmz != null)
                    {
                        string[] onStr = new string[] 
						{ 
							"ON_YY", 
							"ON_MM", 
							"ON_DD", 
							"ON_H", 
							"ON_M" 
						};
                        string[] offStr = new string[] 
						{ 
							"OFF_YY", 
							"OFF_MM", 
							"OFF_DD", 
							"OFF_H", 
							"OFF_M" 
						};

                        // Ten periods, indexed 0 to 9, whose keys carry a 1-based suffix. For
                        // example, period index 2 reads "ON_YY3" through "ON_M3" and "OFF_YY3"
                        // through "OFF_M3".
                        string[][] on = new string[10][];
                        string[][] off = new string[10][];

                        bool success = true;

                        // Checking success in the loop condition stops further periods after a
                        // missing key. Within the failing period, the OFF loop still runs after an
                        // ON failure, because only the inner loop breaks.
                        for (int period = 0; period < 10 && success; ++period)
                        {
                            // Sized from offStr.Length; both key arrays have five entries, so each
                            // ON row also holds five values.
                            on[period] = new string[offStr.Length];
                            for (int statusNo = 0; statusNo < onStr.Length; ++statusNo)
                            {
                                string key = onStr[statusNo] + (period + 1);
                                string status = AnalyzeHelper.Find(cgi, key, "\r\n");
                                if (status == null)
                                {
                                    // APLog出力
                                    APLog.Print("Nx400", APLog.LogLevel.L4, "SummerInfoCgiRetAnalyzerNx400 " + key + "不正(null)");
                                    success = false;
                                    break;
                                }
                                on[period][statusNo] = status;
                            }

                            off[period] = new string[offStr.Length];
                            for (int statusNo = 0; statusNo < offStr.Length; ++statusNo)
                            {
                                string key = offStr[statusNo] + (period + 1);
                                string status = AnalyzeHelper.Find(cgi, key, "\r\n");
                                if (status == null)
                                {
                                    // APLog出力
                                    APLog.Print("Nx400", APLog.LogLevel.L4, "SummerInfoCgiRetAnalyzerNx400 " + key + "不正(null)");
                                    success = false;
                                    break;
                                }
                                off[period][statusNo] = status;
                            }
                        }

                        if (success)
                        {
                            // Read from keys "TMZ1" through "TMZ128". A missing key is logged and
                            // ends the loop, leaving the later slots null.
                            string[] tmzs = new string[128];
                            for (int statusNo = 0; statusNo < tmzs.Length; ++statusNo)
                            {
                                string key = "TMZ" + (statusNo + 1);
                                string status = AnalyzeHelper.Find(cgi, key, "\r\n");
                                if (status == null)
                                {
                                    APLog.Print("Nx400", APLog.LogLevel.L4, "SummerInfoCgiRetAnalyzerNx400 " + key + "不正(null)");
                                    success = false;
                                    break;
                                }
                                tmzs[statusNo] = status;
                            }

                            // An ArgumentException from the constructor is caught and logged,
                            // which leaves item null and ret at CGIRET_FAIL.
                            try
                            {
                                item = new SummerInfoItem(tmz, s_time, on, off, tmzs, TimeZoneType.TZ_9);
                                ret = CatalogInfoCallCgiResult.CGIRET_SUCCESS;
                            }
                            catch (ArgumentException iae)
                            {
                                // APLog出力
                                APLog.Print("Nx400", APLog.LogLevel.L4, "SummerInfoCgiRetAnalyzerNx400 ex=" + iae.Message);
                            }
                        }
                    }
                    else
                    {
                        // APLog出力
                        APLog.Print("Nx400", APLog.LogLevel.L4, "SummerInfoCgiRetAnalyzerNx400 TMZ不正(null)");
                    }
                }
                else
                {
                    // APLog出力
                    APLog.Print("Nx400", APLog.LogLevel.L4, "SummerInfoCgiRetAnalyzerNx400 S_TIME不正(null)");
                }
            }

            // Returned on every path, including the timeout case where item is null.
            return new SummerInfoData(ret, item);
        }

        #endregion
    }
}
