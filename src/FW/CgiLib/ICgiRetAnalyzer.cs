using System.Net;

namespace Lorvolin.Bus.Asx.FW.CgiLib
{
    /// <summary>
    /// CGI 戻り値解析 (応答本文をテキストで受け取る)
    /// </summary>
    public interface ICgiRetAnalyzer
    {
        /// <summary>
        /// リターン解析
        /// </summary>
        /// <param name="cgi">応答本文</param>
        /// <param name="statusCode">HTTP ステータス</param>
        /// <param name="authenticationErr">認証エラー</param>
        /// <returns>解析結果</returns>
        object Analyze(string cgi, HttpStatusCode statusCode, bool authenticationErr);
    }

    /// <summary>
    /// CGI 戻り値解析 (応答本文をバイト列で受け取る)
    /// </summary>
    public interface ICgiDlRetAnalyzer
    {
        /// <summary>
        /// リターン解析
        /// </summary>
        /// <param name="cgi">CGI の URL</param>
        /// <param name="httpBody">応答本文</param>
        /// <param name="statusCode">HTTP ステータス</param>
        /// <param name="authenticationErr">認証エラー</param>
        /// <returns>解析結果</returns>
        object Analyze(string cgi, byte[] httpBody, HttpStatusCode statusCode, bool authenticationErr);
    }
}
