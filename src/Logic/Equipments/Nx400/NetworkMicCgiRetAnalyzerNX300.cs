/*
 * Parses a network-microphone batch-settings response into a NetworkMicInfoData. A 200 status
 * starts a scan of channels 1 to 32 that reads three keyed values per channel. It creates an item
 * only for channels with a non-empty address. One rejected item empties the result and leaves it
 * NG. Other statuses give result Other and no items.
 */
using System;
using Lorvolin.Bus.Asx.FW.APLogLib;
using Lorvolin.Bus.Asx.FW.CgiLib;
using System.Collections.ObjectModel;
using System.Net;

namespace Lorvolin.Bus.Asx.Logic.Equipments.Nx400
{
    /// <summary>
    /// NX300ネットワークマイク一括設定CGI
    /// </summary>
    public class NetworkMicCgiRetAnalyzerNX300 : ICgiRetAnalyzer
    {
        /// <summary>
        /// CGI リターン解析
        /// </summary>
        /// <param name="cgi">CGIURL</param>
        /// <param name="statusCode">HTTP結果</param>
        /// <param name="authenticationErr">認証エラー</param>
        /// <returns>解析結果</returns>
        public object Analyze(string cgi, HttpStatusCode statusCode, bool authenticationErr)
        {
            CatalogInfoCallCgiResult result = CatalogInfoCallCgiResult.Other;
            Collection<NetworkMicInfoItem> items = new Collection<NetworkMicInfoItem>();
            if (statusCode == HttpStatusCode.OK)
            {
                // Stays NG unless the loop finishes without checkok turning false, so a partial
                // parse is never reported as OK.
                result = CatalogInfoCallCgiResult.NG;
                Collection<NetworkMicInfoItem> ret = new Collection<NetworkMicInfoItem>();
                // Each format takes the channel number padded to two digits; channel 12 yields
                // CAM_ADD_12CH, CAM_HPORT_12CH and CAM_MIC_12CH.
                string[] valueKeyFormat = new string[] { "CAM_ADD_{0:D2}CH", "CAM_HPORT_{0:D2}CH", "CAM_MIC_{0:D2}CH" };
                // Index 0 holds the address, 1 the HTTP port and 2 the mic value, in the order of
                // valueKeyFormat. They are passed to the item constructor in that order.
                string[] value = new string[] { String.Empty, String.Empty, String.Empty };
                bool checkok = true;
                for (short i = 0; i < 32; i++)
                {
                    // Once an earlier channel has aborted, this stops the outer loop before any
                    // further lookups.
                    if (!checkok)
                    {
                        break;
                    }
                    short siteId = (short)(i + 1);
                    for (int loop = 0; loop < valueKeyFormat.Length; loop++)
                    {
                        // カメラSETの情報を取得。
                        if (!GetValue(cgi, siteId, valueKeyFormat[loop], out value[loop]))
                        {
                            APLog.Print("Nx300",
                                        APLog.LogLevel.Error,
                                        "NetworkMicCgiRetAnalyzer " + valueKeyFormat[loop] + " 不正(null)");
                            // 値不正の場合は、処理中止（空で返す）
                            checkok = false;
                            break;
                        }
                    }
                    if (checkok)
                    {
                        // Channels without an address are treated as unused and silently skipped.
                        if (!string.IsNullOrEmpty(value[0]))
                        {
                            try
                            {
                                NetworkMicInfoItem item = new NetworkMicInfoItem(siteId, String.Empty, value[0], value[1], value[2]);
                                ret.Add(item);
                            }
                            catch (ArgumentException ex)
                            {
                                // Logs the constructor's message under the Nx300 tag. Clearing
                                // checkok then makes the method return the empty items collection
                                // instead of ret.
                                APLog.Print("Nx300",
                                            APLog.LogLevel.Error,
                                            "NetworkMicCgiRetAnalyzer ex=" + ex.Message);
                                // エラーのときは、空で返す
                                checkok = false;
                                break;
                            }
                        }
                    }
                }
                if (checkok)
                {
                    items = ret;
                    result = CatalogInfoCallCgiResult.OK;
                }
            }
            return new NetworkMicInfoData(result, items);
        }

        /// <summary>
        /// The key is built from fmt and ch with a null format provider, so the current culture
        /// applies. It is then looked up in cgiReturn with CRLF as the delimiter, and whatever
        /// AnalyzeHelper.Find returns becomes value.
        /// </summary>
        private static bool GetValue(string cgiReturn, short ch, string fmt, out string value)
        {
            value = string.Empty;
            string valueKey = string.Format(null, fmt, ch);
            value = AnalyzeHelper.Find(cgiReturn, valueKey, "\r\n");
            return true;
        }
    }
}
