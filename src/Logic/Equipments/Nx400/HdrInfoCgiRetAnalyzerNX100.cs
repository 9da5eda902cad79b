/*
 * Parses the reply of the HDR information CGI into per-channel camera entries. Analyze walks
 * channels 01 to 32 and, for each one, asks GetValue for twelve keys built from the format table.
 * GetValue puts the channel number into the key and looks it up in the CRLF-separated reply.
 * Channels whose model is "--" or whose address is empty are skipped, and camera titles are
 * rewritten before an HdrInfoItem is built. The result is Ok with the item list when all 32
 * channels parse, or when exactly the first 16 do; any other OK reply gives Registered with no
 * items, and a non-OK status gives Other.
 */
using System;
using System.Collections.ObjectModel;
using Lorvolin.Bus.Asx.FW.APLogLib;
using Lorvolin.Bus.Asx.FW.CgiLib;
using Lorvolin.Bus.Asx.Logic.Equipments.Common;
using System.Net;

namespace Lorvolin.Bus.Asx.Logic.Equipments.Nx400
{
    /// <summary>
    /// HDR情報（カタログ更新） C.GLによるカタログ更新処理 リプライ解析クラス
    /// </summary>
    public class HdrInfoCgiRetAnalyzerNX100 : ICgiRetAnalyzer
    {

        /// <summary>
        /// C.GLリプライの解析処理を行う。
        /// C.GLリプライを解析しHDR情報を生成した上でCatalogInfoCallCgiResultとともにHdrInfoDataを生成する。
        /// </summary>
        /// <param name="cgi">CGIの実行結果</param>
        /// <param name="statusCode">CGIの実行レスポンス</param>
        /// <param name="authenticationErr">認証エラーの有無</param>
        /// <returns>C.GLの解析結果</returns>
        public Object Analyze(string cgi, HttpStatusCode statusCode, bool authenticationErr)
        {
            // Other stays the result for every HTTP status except OK, and hdrInfoItems stays null
            // unless parsing succeeds.
            CatalogInfoCallCgiResult result = CatalogInfoCallCgiResult.Other;
            Collection<HdrInfoItem> hdrInfoItems = null;

            if (statusCode == HttpStatusCode.OK)
            {
                result = CatalogInfoCallCgiResult.Registered;

                Collection<HdrInfoItem> hdrInfoItemList = new Collection<HdrInfoItem>();

                // The position of each key is its index into values. Indexes 3, 4, 5 and 11 are
                // read below as title, model, address and the optional CAM_ATH, so CAM_ATH must
                // stay last.
                string[] formats = new string[] { "LIVE_RATE_{0:D2}CH", "LIVE_COMP_{0:D2}CH", "CAM_TYPE_{0:D2}CH", "CAM_TITLE_{0:D2}CH", "CAM_MODEL_{0:D2}CH", "CAM_ADD_{0:D2}CH", "CAM_HPORT_{0:D2}CH", "CAM_USER_{0:D2}CH", "CAM_PWD_{0:D2}CH", "CAM_AUDIO_BITRATE_{0:D2}CH", "CAM_AUDIO_INTERVAL_{0:D2}CH", "CAM_ATH_{0:D2}CH" };

                string[] values = new string[formats.Length];
                // HDR情報取得時カメラタイトルからサニタイジングする文字
                string[] sanitizeKeywords = new string[]
                    { "!", "^", "@", "[", "]", "\\\\", "$", "%", "'", "=", "~", "`", "{", "}", "<", ">", "|", "_" };

                bool can_analyze = true;
                bool pattern_16ch = false;
                bool over_17ch = false;

                // The scan stops after channel 32, or as soon as can_analyze turns false, so the
                // first missing key ends the whole scan.
                for (short ch = 0; ch < 32 && can_analyze; ch++)
                {
                    short chNum = (short)(ch + 1);

                    for (int index = 0; index < formats.Length; index++)
                    {

                        // On a miss GetValue still writes string.Empty, so no value from the
                        // previous channel is left behind; only the last key, CAM_ATH, may be
                        // missing this way.
                        if (!GetValue(cgi, chNum, formats[index], out values[index]))
                        {
                            // CAM_ATH_XX以外nullはエラー
                            if (index < (formats.Length - 1))
                            {
                                APLog.Print("Nx100", APLog.LogLevel.VV, "HdrInfoCgiRetAnalyzerNx100.Analyze() " + formats[index] + " 不正(null)");
                                // This flag both skips the item for this channel and ends the
                                // channel loop.
                                can_analyze = false;
                                break;
                            }
                        }
                    }

                    if (can_analyze)
                    {
                        // "--"=NULLChの場合は除く
                        if (!"--".Equals(values[4]) && !string.IsNullOrEmpty(values[5]))
                        {
                            // An item is made only for a channel with a real model and an address,
                            // but a skipped channel still counts toward the 16/17 checks below.
                            try
                            {
                                //カメラタイトルのサニタイジングする文字を空白に置換し、[\]を削除する
                                string camTitle = values[3];
                                foreach (string sanitizeKeyword in sanitizeKeywords)
                                {
                                    // Example: Door_1\2 becomes Door 1\2 here and Door 12 after
                                    // the next step; the "\\\\" entry is two backslash characters,
                                    // so a doubled backslash becomes one space.
                                    camTitle = camTitle.Replace(sanitizeKeyword, " ");
                                }
                                camTitle = camTitle.Replace("\\", "");
                                if (!camTitle.Equals(values[3]))
                                {
                                    APLog.Print("Nx100", APLog.LogLevel.VV, "HdrInfoCgiRetAnalyzerNx100.Analyze() ch=" + chNum.ToString() + ", カメラタイトル変更[" + values[3] + "]-->[" + camTitle + "]");
                                }

                                HdrInfoItem item = new HdrInfoItem(chNum, values[0], values[1], values[2], camTitle, values[4], values[5], values[6], values[7], values[8], values[9], values[10], values[11]);
                                hdrInfoItemList.Add(item);
                            }
                            catch (ArgumentException e)
                            {
                                APLog.Print("Nx100", APLog.LogLevel.VV, "HdrInfoCgiRetAnalyzerNx100.Analyze() ★ArgumentException ex=" + e.Message);
                                // The break leaves the channel loop before the 16/17 checks, so an
                                // exception on channel 16 leaves pattern_16ch false.
                                can_analyze = false;
                                break;
                            }
                        }
                        if (chNum == 16)
                        {
                            // Reaching this point means channel 16 parsed fully, so the first 16
                            // channels are complete.
                            pattern_16ch = can_analyze;
                        }
                        if (chNum > 16 && can_analyze)
                        {
                            // Any channel past 16 that parsed marks the reply as larger than 16
                            // channels, so a later failure is not forgiven.
                            over_17ch = true;
                        }
                    }
                }

                // 解析完了もしくは16chまでの情報だったら成功とする
                if (can_analyze || (pattern_16ch && !over_17ch))
                {
                    // Example: a reply with keys only for 01 to 16 fails at LIVE_RATE_17CH, which
                    // leaves pattern_16ch true and over_17ch false, so Ok is returned. Keys up to
                    // 20 followed by a gap set over_17ch instead.
                    hdrInfoItems = hdrInfoItemList;
                    result = CatalogInfoCallCgiResult.Ok;
                }

            }
            return new HdrInfoData(result, hdrInfoItems);
        }

        /// <summary>
        /// CGIリプライから任意のパラメータを取得する。
        /// 引数fmt形式で引数chがCGIリプライにあることを確認し、ある場合はパラメータを引数valueに設定する。
        /// </summary>
        /// <param name="cgiReturn">CGIの実行結果</param>
        /// <param name="ch">チャンネル番号</param>
        /// <param name="fmt">分析対象フォーマット文字列（{0:D2}はチャンネル番号に置き換わる）</param>
        /// <param name="value">取得したパラメータ</param>
        /// <returns>true:取得成功 false:失敗</returns>
        private static bool GetValue(string cgiReturn, short ch, string fmt, out string value)
        {

            value = string.Empty;
            // A null provider formats with the current culture, and D2 pads the number: channel 5
            // with LIVE_RATE_{0:D2}CH gives LIVE_RATE_05CH.
            string matchString = string.Format(null, fmt, ch);
            string result = AnalyzeHelper.Find(cgiReturn, matchString, "\r\n");
            // A null from the helper, searched with CRLF as the end of the value, is taken to mean
            // the key is absent, and value then stays string.Empty.
            if (result != null)
            {
                value = result;
                return true;
            }

            return false;
        }
    }
}
