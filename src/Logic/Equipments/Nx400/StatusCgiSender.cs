/*
 * Sends a status query CGI to a recorder and returns the parsed StatusInfoData, choosing the CGI
 * definition name from the catalog name. Both methods start from a new StatusInfoData, call
 * CgiSender.Instance.CallCgi with the name matching NX400, NX300, NX200 or NX100, and cast the
 * result. One passes the recorder user ID; the other omits it and uses the _NoUseUID names. A
 * WebException is logged and turned into a ConnectFail result, while other exceptions reach the
 * caller.
 */
using Lorvolin.Bus.Asx.FW.CgiLib;
using Lorvolin.Bus.Asx.FW.APLogLib;
using System.Net;

namespace Lorvolin.Bus.Asx.Logic.Equipments.Nx400
{
    public static class StatusCgiSender
    {
        // ステータス問い合わせCGI送信 ユーザID有り
        public static StatusInfoData SendStatusCgi(string recorderUId, HttpConnection connect, string catalogName)
        {
            // An unmatched catalogName skips every branch and returns this default object
            // unchanged; the comparison is exact and case-sensitive, so "nx400" matches nothing.
            StatusInfoData retInfo = new StatusInfoData();
            try
            {
                APLog.Print("Nx400", APLog.LogLevel.INFO, "StatusCgiSender.SendStatusCgi()");
                if (catalogName == "NX400")
                {
                    // The cast needs CallCgi to return a StatusInfoData or null for this name; any
                    // other type throws InvalidCastException, which the WebException handler does
                    // not catch.
                    retInfo = (StatusInfoData)CgiSender.Instance.CallCgi(connect, "NX400_Status_Cgi", recorderUId, CgiSender.GetRandomValue);
                }
                else if (catalogName == "NX300")
                {
                    retInfo = (StatusInfoData)CgiSender.Instance.CallCgi(connect, "NX300_Status_Cgi", recorderUId, CgiSender.GetRandomValue);
                }
                else if (catalogName == "NX200")
                {
                    retInfo = (StatusInfoData)CgiSender.Instance.CallCgi(connect, "NX200_Status_Cgi", recorderUId, CgiSender.GetRandomValue);
                }
                else if (catalogName == "NX100")
                {
                    retInfo = (StatusInfoData)CgiSender.Instance.CallCgi(connect, "NX100_Status_Cgi", recorderUId, CgiSender.GetRandomValue);
                }

                return retInfo;
            }
            catch (WebException ex)
            {
                APLog.Print("Nx400", APLog.LogLevel.INFO, "StatusCgiSender.SendStatusCgi() ★WebException ex=" + ex.Message);
                // retInfo is still the default object here because the assignment never completed,
                // so only StatusResultInfo is set.
                retInfo.StatusResultInfo = StatusResultInfo.ConnectFail;
                return retInfo;
            }
        }

        // ステータス問い合わせCGI送信 ユーザID無し
        public static StatusInfoData SendStatusCgiNoUseUID(HttpConnection connect, string catalogName)
        {
            // Same fallback as above: without a matching catalog name the default object is
            // returned.
            StatusInfoData retInfo = new StatusInfoData();
            try
            {
                APLog.Print("Nx400", APLog.LogLevel.INFO, "StatusCgiSender.SendStatusCgiNoUseUID()");
                if (catalogName == "NX400")
                {
                    // This overload of CallCgi receives no user ID; only the connection, the CGI
                    // name and CgiSender.GetRandomValue are passed.
                    retInfo = (StatusInfoData)CgiSender.Instance.CallCgi(connect, "NX400_Status_Cgi_NoUseUID", CgiSender.GetRandomValue);
                }
                else if (catalogName == "NX300")
                {
                    retInfo = (StatusInfoData)CgiSender.Instance.CallCgi(connect, "NX300_Status_Cgi_NoUseUID", CgiSender.GetRandomValue);
                }
                else if (catalogName == "NX200")
                {
                    retInfo = (StatusInfoData)CgiSender.Instance.CallCgi(connect, "NX200_Status_Cgi_NoUseUID", CgiSender.GetRandomValue);
                }
                else if (catalogName == "NX100")
                {
                    retInfo = (StatusInfoData)CgiSender.Instance.CallCgi(connect, "NX100_Status_Cgi_NoUseUID", CgiSender.GetRandomValue);
                }

                return retInfo;
            }
            catch (WebException ex)
            {
                APLog.Print("Nx400", APLog.LogLevel.INFO, "StatusCgiSender.SendStatusCgiNoUseUID() ★WebException ex=" + ex.Message);
                // ConnectFail separates a transport failure from a parse failure, which comes back
                // as the result's own status.
                retInfo.StatusResultInfo = StatusResultInfo.ConnectFail;
                return retInfo;
            }
        }
    }
}
