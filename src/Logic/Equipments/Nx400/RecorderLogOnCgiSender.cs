/*
 * Sends the recorder CGIs that obtain and give back a UID, and parses the replies to those and to
 * the health check. AcquireRecorderUId opens a Basic-auth connection, has CgiSender run
 * Nx400_UidLogOn_Cgi, and casts the outcome to RecorderLogOnCgiRet. RecorderLogOnCgiRetAnalyzer
 * produces that type from the HTTP status and the RESULT and UID fields. ReleaseRecorderUId sends
 * Nx400_UidLogOff_Cgi with the UID and only logs a failure. HealthCheckCgiRetAnalyzer reduces a
 * reply to Ok or NG from its HEALTH field.
 */
using System.Net;
using System.Security;
using Lorvolin.Bus.Asx.FW.APLogLib;
using Lorvolin.Bus.Asx.FW.CgiLib;
using Lorvolin.Bus.Asx.Logic.Equipments.Common;

namespace Lorvolin.Bus.Asx.Logic.Equipments.Nx400
{
    /// <summary>
    /// レコーダー UID の取得・解放 CGI の送信
    /// </summary>
    public static class RecorderLogOnCgiSender
    {
        /// <summary>
        /// UID を取得する (Nx400_UidLogOn_Cgi、Basic 認証)
        /// </summary>
        /// <param name="uid">取得した UID</param>
        /// <returns>Success、OverUid (UID が尽きた)、LoginUidFail (ユーザー・パスワード違い)、
        /// ResponseOverTime (応答なし)、NetworkServerOrCameraNotFound (接続できない)、LogOnError</returns>
        public static LogOnResult AcquireRecorderUId(string hostName, int port, string userId, SecureString password,
            bool useProxy, string proxyName, int proxyPort, bool ssl, ref string uid)
        {
            APLog.Print("Nx400", APLog.LogLevel.Information, "RecorderLogOnCgiSender.AcquireRecorderUId() " + hostName + ":" + port);
            HttpConnection connection = new HttpConnection(hostName, port, proxyName, proxyPort, useProxy, userId, password, ssl, AuthenticationType.Basic);
            try
            {
                // The cast requires CallCgi to return a RecorderLogOnCgiRet for this CGI; any
                // other object throws InvalidCastException, which is not caught here.
                RecorderLogOnCgiRet ret = (RecorderLogOnCgiRet)CgiSender.Instance.CallCgi(connection, "Nx400_UidLogOn_Cgi", CgiSender.GetRandomValue);
                // uid is written only on Success, so on any other result the caller's value is
                // left as it was.
                if (ret.Result == LogOnResult.Success)
                {
                    uid = ret.Uid;
                }
                return ret.Result;
            }
            catch (WebException ex)
            {
                APLog.Print("Nx400", APLog.LogLevel.Information, "RecorderLogOnCgiSender.AcquireRecorderUId() WebException " + ex.Status);
                // Only WebException is caught: a timeout maps to ResponseOverTime and every other
                // WebException status to NetworkServerOrCameraNotFound, while other exception
                // types reach the caller.
                return ex.Status == WebExceptionStatus.Timeout ? LogOnResult.ResponseOverTime : LogOnResult.NetworkServerOrCameraNotFound;
            }
        }

        /// <summary>
        /// UID を解放する (Nx400_UidLogOff_Cgi)
        /// </summary>
        public static void ReleaseRecorderUId(string hostName, int port, bool useProxy, string proxyName, int proxyPort, bool ssl, string uid)
        {
            APLog.Print("Nx400", APLog.LogLevel.Information, "RecorderLogOnCgiSender.ReleaseRecorderUId() uid=" + uid);
            // This connection carries no user name or password, unlike the one used to acquire the
            // UID.
            HttpConnection connection = new HttpConnection(hostName, port, proxyName, proxyPort, useProxy, ssl);
            try
            {
                CgiSender.Instance.CallCgi(connection, "Nx400_UidLogOff_Cgi", uid, CgiSender.GetRandomValue);
            }
            catch (WebException ex)
            {
                // A failed release is only logged; the method returns normally, so the caller
                // cannot tell it failed.
                APLog.Print("Nx400", APLog.LogLevel.Information, "RecorderLogOnCgiSender.ReleaseRecorderUId() WebException " + ex.Status);
            }
        }
    }

    /// <summary>
    /// UID 取得・解放 CGI の結果
    /// </summary>
    public class RecorderLogOnCgiRet
    {
        public LogOnResult Result { get; set; }
        public string Uid { get; set; }
    }

    /// <summary>
    /// UID 取得・解放 CGI の応答解析 ("RESULT=OK|UID_OVER|NG", "UID=n")
    /// </summary>
    public class RecorderLogOnCgiRetAnalyzer : ICgiRetAnalyzer
    {
        public object Analyze(string cgi, HttpStatusCode statusCode, bool authenticationErr)
        {
            // Starts as LogOnError with an empty Uid, which is also what any status code not
            // handled below returns, e.g. 500.
            RecorderLogOnCgiRet ret = new RecorderLogOnCgiRet { Result = LogOnResult.LogOnError, Uid = string.Empty };
            if (statusCode == HttpStatusCode.Unauthorized || statusCode == HttpStatusCode.Forbidden)
            {
                // Both 401 and 403 are treated as a wrong user or password.
                ret.Result = LogOnResult.LoginUidFail;
            }
            else if (statusCode == HttpStatusCode.NotFound)
            {
                ret.Result = LogOnResult.NetworkServerOrCameraNotFound;
            }
            else if (statusCode == HttpStatusCode.OK)
            {
                string result = AnalyzeHelper.Find(cgi, "RESULT", "\r\n");
                int uid;
                // Success needs RESULT=OK and a UID that parses as an int above zero; RESULT=OK
                // with UID 0 or non-numeric text stays LogOnError.
                if (result == "OK" && int.TryParse(AnalyzeHelper.Find(cgi, "UID", "\r\n"), out uid) && uid > 0)
                {
                    ret.Result = LogOnResult.Success;
                    // The UID is re-formatted from the parsed int, so a reply of UID=007 yields
                    // "7".
                    ret.Uid = uid.ToString();
                }
                else if (result == "UID_OVER")
                {
                    // Any other RESULT value on a 200 reply leaves LogOnError.
                    ret.Result = LogOnResult.OverUid;
                }
            }
            return ret;
        }
    }

    /// <summary>
    /// 疎通確認 CGI の応答解析 ("HEALTH=OK" なら Ok、それ以外は NG)
    /// </summary>
    public class HealthCheckCgiRetAnalyzer : ICgiRetAnalyzer
    {
        public object Analyze(string cgi, HttpStatusCode statusCode, bool authenticationErr)
        {
            // Ok needs both a 200 status and HEALTH equal to OK; a 200 reply with other HEALTH
            // text, or any other status, gives NG.
            bool ok = statusCode == HttpStatusCode.OK && AnalyzeHelper.Find(cgi, "HEALTH", "\r\n") == "OK";
            return ok ? HealthCheckStatus.Ok : HealthCheckStatus.NG;
        }
    }
}
