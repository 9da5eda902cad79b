/*
 * Parses a license-check CGI response into a bool: true only for an OK status whose body has an
 * NXC05_LICENSE value of at least 1.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using Lorvolin.Bus.Asx.FW.APLogLib;
using Lorvolin.Bus.Asx.FW.CgiLib;

namespace Lorvolin.Bus.Asx.Logic.Equipments.Nx400
{
    /// <summary>
    /// NXC05 50CH Or TVS Concurrency check CGI の解析クラス
    /// </summary>
    public class ConcurrentAccessLicenseCheckCgiRetAnalyzer : ICgiRetAnalyzer
    {
        #region private const

        /// <summary>
        /// Key prefix searched for in the body. The matching token is stripped of this prefix and
        /// the rest is parsed as an integer.
        /// </summary>
        private string NXC05_LICENSE = "NXC05_LICENSE=";
        #endregion

        #region CgiRetAnalyserの実装

        /// <summary>
        /// CGI中身の解析を行う。
        /// </summary>
        public object Analyze(string cgi, HttpStatusCode statusCode, bool authenticationErr)
        {
            // 戻り値に挿入していた情報を抽出して返す
            bool result = false;

            // Any status other than OK returns false without reading cgi.
            if (HttpStatusCode.OK == statusCode)
            {
                try
                {
                    string line = string.Empty;
                    // Every line-break form and every space becomes a separator, and tabs are
                    // removed, so the key is found whether it sits on its own line or among
                    // space-separated tokens.
                    List<string> tmpDataArray = new List<string>(cgi.Replace("\r\n", "\n").Replace("\n\r", "\n").Replace("\r", "\n").Replace(" ", "\n").Replace("\t", "").Split('\n'));
                    line = tmpDataArray.Where(data => data.Contains(NXC05_LICENSE)).DefaultIfEmpty(null).First();

                    int value = 0;
                    // For example, "NXC05_LICENSE=3" gives true. A value of 0, a non-number or a
                    // missing key (null line, caught below) leaves false.
                    if (int.TryParse(line.Replace(NXC05_LICENSE, ""), out value) && 1 <= value)
                    {
                        result = true;
                    }
                }
                catch (Exception ex)
                {
                    APLog.PrintEx("Setting", APLog.LogLevel.Info, string.Concat("Error:", ex));
                }
            }
            return result;
        }

        #endregion
    }
}
