/*
 * Two stateless helpers. GetParamUri rewrites a URL's query so that each parameter name and value
 * is percent-encoded exactly once. IsEnCrypt says whether a host appears in the comma-separated
 * list held in a constant.
 */
using System;
using System.Linq;
using System.Text;
using Lorvolin.Bus.Asx.FW.APLogLib;
using Lorvolin.Bus.Asx.FW.Common;

namespace Lorvolin.Bus.Asx.FW.CgiLib
{
    /// <summary>
    /// プレーヤーに渡す URL の整形と、暗号化通信先の判定
    /// </summary>
    /// <remarks>
    /// 暗号化は定数 HsSecurityEncryptHosts に挙げたホスト (カンマ区切り) だけに使う。既定は空 (暗号化なし)。
    /// </remarks>
    public class HsSecurity
    {
        #region private field

        private const string ENCRYPT_HOSTS = "HsSecurityEncryptHosts";

        #endregion

        #region public method

        /// <summary>
        /// URL のパラメーター値をエスケープする (エスケープ済みの値は変えない)
        /// </summary>
        /// <param name="url">URL</param>
        /// <returns>プレーヤーに渡す URL</returns>
        public string GetParamUri(string url)
        {
            APLog.Print("CgiLib", APLog.LogLevel.Debug, "HsSecurity.GetParamUri()");
            if (string.IsNullOrEmpty(url))
            {
                return url;
            }
            // Only the first '?' splits path from query; everything before it is copied unchanged.
            int query = url.IndexOf('?');
            if (query < 0)
            {
                return url;
            }
            StringBuilder result = new StringBuilder(url.Substring(0, query + 1));
            // Empty segments are kept, so "a=1&&b=2" still has its blank segment between the two
            // '&'.
            string[] parameters = url.Substring(query + 1).Split('&');
            for (int i = 0; i < parameters.Length; i++)
            {
                if (i > 0)
                {
                    result.Append('&');
                }
                // Only the first '=' separates name from value. A later '=' stays in the value and
                // is escaped to %3D.
                int equal = parameters[i].IndexOf('=');
                if (equal < 0)
                {
                    result.Append(Escape(parameters[i]));
                }
                else
                {
                    result.Append(Escape(parameters[i].Substring(0, equal)));
                    result.Append('=');
                    result.Append(Escape(parameters[i].Substring(equal + 1)));
                }
            }
            return result.ToString();
        }

        /// <summary>
        /// ホストとの通信を暗号化するか
        /// </summary>
        /// <param name="host">ホスト名または IP アドレス</param>
        public bool IsEnCrypt(string host)
        {
            APLog.Print("CgiLib", APLog.LogLevel.Debug, "HsSecurity.IsEnCrypt() host=" + host);
            // GetAsString throws KeyNotFoundException if the constant is absent. Entries are
            // trimmed, blank entries are skipped, and the match ignores case: " cam1, ,CAM2"
            // matches "cam2". An empty list always gives false.
            string hosts = ConstantManager.Instance.GetAsString(ENCRYPT_HOSTS);
            return hosts.Split(',')
                .Select(h => h.Trim())
                .Any(h => h.Length > 0 && string.Equals(h, host, StringComparison.OrdinalIgnoreCase));
        }

        #endregion

        #region private method

        private static string Escape(string value)
        {
            // Unescaping first makes the result the same whether or not the input was already
            // escaped: "a%20b" and "a b" both become "a%20b". '+' is not read as a space, so "a+b"
            // becomes "a%2Bb".
            return Uri.EscapeDataString(Uri.UnescapeDataString(value));
        }

        #endregion
    }
}
