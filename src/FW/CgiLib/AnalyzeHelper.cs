/*
 * Extracts one value from a key=value CGI response body.
 */
namespace Lorvolin.Bus.Asx.FW.CgiLib
{
    /// <summary>
    /// CGI 応答解析の補助
    /// </summary>
    public static class AnalyzeHelper
    {
        /// <summary>
        /// 行頭の「key=」を探し、終端文字列までの値を返す
        /// </summary>
        /// <param name="source">応答本文</param>
        /// <param name="key">キー (「=」なし)</param>
        /// <param name="terminator">終端文字列</param>
        /// <returns>値 (キーが無ければ null)</returns>
        public static string Find(string source, string key, string terminator)
        {
            if (source == null || key == null)
            {
                return null;
            }
            string search = key + "=";
            int pos = 0;
            while ((pos = source.IndexOf(search, pos, System.StringComparison.Ordinal)) >= 0)
            {
                // A match counts only at the start of the body or right after a line break, so
                // "XKEY=" is skipped when looking for KEY.
                if (pos == 0 || source[pos - 1] == '\n' || source[pos - 1] == '\r')
                {
                    int start = pos + search.Length;
                    int end = string.IsNullOrEmpty(terminator) ? -1 : source.IndexOf(terminator, start, System.StringComparison.Ordinal);
                    // With no terminator, or none found, the rest of the body is returned;
                    // "A=1\nKEY=5\n" with "\n" gives "5".
                    return end < 0 ? source.Substring(start) : source.Substring(start, end - start);
                }
                // The search resumes past this match.
                pos += search.Length;
            }
            return null;
        }
    }
}
