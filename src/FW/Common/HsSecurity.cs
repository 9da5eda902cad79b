using System;
using System.Text;

namespace Lorvolin.Bus.Asx.FW.Common
{
    /// <summary>
    /// URL の文字のエスケープ
    /// </summary>
    public class HsSecurity
    {
        /// <summary>
        /// URL のクエリ値をエスケープする (区切りの ? &amp; = はそのまま)
        /// </summary>
        /// <param name="uri">URL</param>
        /// <returns>エスケープした URL</returns>
        public string GetParamUri(string uri)
        {
            if (string.IsNullOrEmpty(uri))
            {
                return uri;
            }
            int query = uri.IndexOf('?');
            if (query < 0)
            {
                return uri;
            }
            StringBuilder result = new StringBuilder(uri.Substring(0, query + 1));
            string[] items = uri.Substring(query + 1).Split('&');
            for (int i = 0; i < items.Length; i++)
            {
                if (i > 0)
                {
                    result.Append('&');
                }
                int eq = items[i].IndexOf('=');
                if (eq < 0)
                {
                    result.Append(Uri.EscapeDataString(Uri.UnescapeDataString(items[i])));
                }
                else
                {
                    result.Append(items[i].Substring(0, eq + 1))
                          .Append(Uri.EscapeDataString(Uri.UnescapeDataString(items[i].Substring(eq + 1))));
                }
            }
            return result.ToString();
        }
    }
}
