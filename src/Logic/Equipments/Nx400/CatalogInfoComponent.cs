/*
 * Answers catalog-info queries for Nx400 units by calling named CGIs through CgiSender and
 * returning the typed result objects. GetHdrInfo, GetTerminalInfo and GetNetworkMicInfo first
 * obtain a recorder UID from RecorderLogOnCgiSender, pass it to the CGI and release it in a
 * finally block. GetSummerInfo and GetFailOverInfo call their CGI without a UID. GetHdrInfo and
 * GetNetworkMicInfo also rebuild the connection, choosing HTTPS on the secure port or plain HTTP
 * based on the default language setting and the RecCommMode constant. Each method throws
 * ArgumentNullException for a null connection and turns a WebException into a result object with
 * null data; GetNodeInfo makes no request.
 */
using System.Net;
using Lorvolin.Bus.Asx.FW.APLogLib;
using Lorvolin.Bus.Asx.FW.CgiLib;
using Lorvolin.Bus.Asx.FW.Common;
using Lorvolin.Bus.Asx.Logic.Equipments.Common;
using Lorvolin.Bus.Asx.Logic.RegistryRemoteObject;

namespace Lorvolin.Bus.Asx.Logic.Equipments.Nx400
{
    /// <summary>
    /// Has no fields. Each call works only from its arguments and shared singletons, so one
    /// instance can serve any number of connections.
    /// </summary>
    public class CatalogInfoComponent : ICommand, ICatalogInfo
    {
        #region HDR情報
        /// <summary>
        /// HDR情報を取得する。
        /// </summary>
        /// <param name="connection">ユニット情報を持つHttpConnection</param>
        /// <exception cref="ArgumentNullException">connection がnull の場合に発生</exception>
        /// <returns>HDR情報</returns>
        public HdrInfoData GetHdrInfo(HttpConnection connection, string dispCatalogName, string catalogName, GetSecureInfoData getSecureInfoData, string camName)
        {
            APLog.Print("Nx400", APLog.LogLevel.DEBUG, "CatalogInfoComponentNx400.GetHdrInfo()"); //NON_LOCALIZABLE
            if (connection == null)
            {
                throw new System.ArgumentNullException("connection"); //NON_LOCALIZABLE
            }
            try
            {
                HdrInfoData hdrInfoData;
                string aeUid = string.Empty;
                // Log-on uses the caller's original host, port and SSL flag rather than the
                // rebuilt connection. A result other than Success skips the CGI and returns a
                // Timeout result with null data.
                if (RecorderLogOnCgiSender.AcquireRecorderUId(connection.HostName, connection.Port, connection.UserId, connection.Password, connection.UseProxy, connection.ProxyHostName, connection.ProxyPort, connection.SSL, ref aeUid) == LogOnResult.Success)
                {
                    //SSL対応により取得したＳＳＬポートで接続を張り直す。
                    string strLanguage = RegistryRemoteObjectManager.Instance.ASDB.GetStringRegistry("ASM300_Setting", "LanguageDefault"); //NON_LOCALIZABLE
                    // This initial value is replaced in every branch below. As a result, the
                    // caller's connection is used only for log-on and release.
                    HttpConnection Ssl_connection = connection;
                    // HTTPS to getSecureInfoData.Item.SecHttpsPort is used only when the default
                    // language is not zh-CN and RecCommMode is 0. Every other case uses plain HTTP
                    // on the original port. getSecureInfoData is read only in that one branch.
                    if (!strLanguage.Equals("zh-CN"))
                    {
                        if (ConstantManager.Instance.GetAsInt("RecCommMode") == 0) //NON_LOCALIZABLE
                        {
                            Ssl_connection = new HttpConnection(connection.HostName, getSecureInfoData.Item.SecHttpsPort, connection.ProxyHostName, connection.ProxyPort, connection.UseProxy, connection.UserId, connection.Password, true, connection.Authentication);
                        }
                        else
                        {
                            Ssl_connection = new HttpConnection(connection.HostName, connection.Port, connection.ProxyHostName, connection.ProxyPort, connection.UseProxy, connection.UserId, connection.Password, false, connection.Authentication);
                        }
                    }
                    else
                    {
                        Ssl_connection = new HttpConnection(connection.HostName, connection.Port, connection.ProxyHostName, connection.ProxyPort, connection.UseProxy, connection.UserId, connection.Password, false, connection.Authentication);
                    }
                    try
                    {
                        // Only the exact string "NX400" selects the NX400 CGI. Any other catalog
                        // name, including null, goes to the NX200 CGI.
                        if (catalogName == "NX400")
                        {
                            hdrInfoData = (HdrInfoData)CgiSender.Instance.CallCgi(Ssl_connection, "NX400HdrInfo_Cgi", aeUid, CgiSender.GetRandomValue); //NON_LOCALIZABLE
                        }
                        else // NX200_NX210
                        {
                            hdrInfoData = (HdrInfoData)CgiSender.Instance.CallCgi(Ssl_connection, "NX200HdrInfo_Cgi", aeUid, CgiSender.GetRandomValue); //NON_LOCALIZABLE
                        }
                    }
                    finally
                    {
                        // The UID is released whether the CGI returns or throws, using the same
                        // original connection values as the log-on. It is released only after a
                        // successful log-on.
                        RecorderLogOnCgiSender.ReleaseRecorderUId(connection.HostName, connection.Port, connection.UseProxy, connection.ProxyHostName, connection.ProxyPort, connection.SSL, aeUid);
                    }
                }
                else  // AE認証失敗
                {
                    hdrInfoData = new HdrInfoData(CatalogInfoCallCgiResult.Timeout, null);
                }
                return hdrInfoData;
            }
            catch (WebException ex)
            {
                // Only WebException is caught. It can come from the log-on, the CGI or the
                // release, and it becomes an Exception result with null data; other exception
                // types propagate to the caller.
                APLog.Print("Nx400", APLog.LogLevel.DEBUG, "CatalogInfoComponentNx400.GetHdrInfo() ★WebException ex=" + ex.Message); //NON_LOCALIZABLE
                return new HdrInfoData(CatalogInfoCallCgiResult.Exception, null);
            }
        }
        #endregion

        #region 表示部品情報
        /// <summary>
        /// 表示部品情報を取得する。
        /// </summary>
        /// <param name="connection">ユニット情報を持つHttpConnection</param>
        /// <exception cref="ArgumentNullException">connection がnull の場合に発生</exception>
        /// <returns>表示部品情報</returns>
        public SummerInfoData GetSummerInfo(HttpConnection connection)
        {
            APLog.Print("Nx400", APLog.LogLevel.DEBUG, "CatalogInfoComponentNx400.GetSummerInfo()"); //NON_LOCALIZABLE
            if (connection == null)
            {
                throw new System.ArgumentNullException("connection"); //NON_LOCALIZABLE
            }
            try
            {
                // This CGI needs no UID and is sent on the caller's connection as given, so the
                // SSL setting is whatever the caller supplied.
                return (SummerInfoData)CgiSender.Instance.CallCgi(connection, "NX400AsGetInfo_Cgi", CgiSender.GetRandomValue); //NON_LOCALIZABLE
            }
            catch (WebException ex)
            {
                APLog.Print("Nx400", APLog.LogLevel.DEBUG, "CatalogInfoComponentNx400.GetSummerInfo() ★WebException ex=" + ex.Message); //NON_LOCALIZABLE
                return new SummerInfoData(CatalogInfoCallCgiResult.Exception, null);
            }
        }
        #endregion

        #region 接続端末情報
        /// <summary>
        /// 接続端末情報を取得する。
        /// </summary>
        /// <param name="connection">ユニット情報を持つHttpConnection</param>
        /// <exception cref="ArgumentNullException">connection がnull の場合に発生</exception>
        /// <returns>接続端末情報</returns>
        public TerminalInfoData GetTerminalInfo(HttpConnection connection)
        {
            APLog.Print("Nx400", APLog.LogLevel.DEBUG, "CatalogInfoComponentNx400.GetTerminalInfo()"); //NON_LOCALIZABLE
            if (connection == null)
            {
                throw new System.ArgumentNullException("connection"); //NON_LOCALIZABLE
            }
            try
            {
                TerminalInfoData terminalInfoData;
                string aeUid = string.Empty;
                // Unlike GetHdrInfo, the terminal CGI goes over the caller's connection unchanged.
                // A failed log-on yields AeLoginError rather than Timeout.
                if (RecorderLogOnCgiSender.AcquireRecorderUId(connection.HostName, connection.Port, connection.UserId, connection.Password, connection.UseProxy, connection.ProxyHostName, connection.ProxyPort, connection.SSL, ref aeUid) == LogOnResult.Success)
                {
                    try
                    {
                        terminalInfoData = (TerminalInfoData)CgiSender.Instance.CallCgi(connection, "NX400TerminalInfo_Cgi", aeUid, CgiSender.GetRandomValue); //NON_LOCALIZABLE
                    }
                    finally
                    {
                        // The release runs even if the CGI throws, so a UID obtained here is not
                        // left held.
                        RecorderLogOnCgiSender.ReleaseRecorderUId(connection.HostName, connection.Port, connection.UseProxy, connection.ProxyHostName, connection.ProxyPort, connection.SSL, aeUid);
                    }
                }
                else  // AE認証失敗
                {
                    terminalInfoData = new TerminalInfoData(CatalogInfoCallCgiResult.AeLoginError, null);
                }
                return terminalInfoData;
            }
            catch (WebException ex)
            {
                APLog.Print("Nx400", APLog.LogLevel.DEBUG, "CatalogInfoComponentNx400.GetTerminalInfo() ★WebException ex=" + ex.Message); //NON_LOCALIZABLE
                // A WebException produces the same AeLoginError status as a failed log-on, so the
                // status alone does not distinguish the two.
                return new TerminalInfoData(CatalogInfoCallCgiResult.AeLoginError, null);
            }
        }
        #endregion

        #region ノード情報
        public ServerNodeInfoData GetNodeInfo(HttpConnection connection)
        {
            APLog.Print("Nx400", APLog.LogLevel.DEBUG, "CatalogInfoComponentNx400.GetNodeInfo()"); //NON_LOCALIZABLE
            if (connection == null)
            {
                throw new System.ArgumentNullException("connection"); //NON_LOCALIZABLE
            }
            // No request is made. Any non-null connection receives Success with null data, empty
            // strings and zero numbers.
            return new ServerNodeInfoData(CatalogInfoCallCgiResult.Success, null, "", 0, 0, "");  //非対応
        }
        #endregion

        #region NetworkMic情報

        /// <summary>
        /// NetworkMic情報を取得する。
        /// </summary>
        /// <param name="connection">ユニット情報を持つHttpConnection</param>
        /// <exception cref="ArgumentNullException">connection がnull の場合に発生</exception>
        /// <returns>表示部品情報</returns>
        public NetworkMicInfoData GetNetworkMicInfo(HttpConnection connection, GetSecureInfoData getSecureInfoData)
        {
            APLog.Print("Nx400", APLog.LogLevel.DEBUG, "CatalogInfoComponentNx400.GetNetworkMicInfo()"); //NON_LOCALIZABLE
            if (connection == null)
            {
                throw new System.ArgumentNullException("connection"); //NON_LOCALIZABLE
            }
            try
            {
                NetworkMicInfoData networkMicInfoData;
                string aeUid = string.Empty;
                // Follows the same log-on, connection-rebuild and release sequence as GetHdrInfo,
                // but with a single mic CGI regardless of model name.
                if (RecorderLogOnCgiSender.AcquireRecorderUId(connection.HostName, connection.Port, connection.UserId,
                                                              connection.Password, connection.UseProxy,
                                                              connection.ProxyHostName, connection.ProxyPort,
                                                              connection.SSL, ref aeUid) == LogOnResult.Success)
                {
                    //SSL対応により取得したＳＳＬポートで接続を張り直す。
                    string strLanguage = RegistryRemoteObjectManager.Instance.ASDB.GetStringRegistry("ASM300_Setting", "LanguageDefault"); //NON_LOCALIZABLE
                    HttpConnection Ssl_connection = connection;
                    if (!strLanguage.Equals("zh-CN"))
                    {
                        if (ConstantManager.Instance.GetAsInt("RecCommMode") == 0) //NON_LOCALIZABLE
                        {
                            Ssl_connection = new HttpConnection(connection.HostName, getSecureInfoData.Item.SecHttpsPort, connection.ProxyHostName, connection.ProxyPort, connection.UseProxy, connection.UserId, connection.Password, true, connection.Authentication);
                        }
                        else
                        {
                            Ssl_connection = new HttpConnection(connection.HostName, connection.Port, connection.ProxyHostName, connection.ProxyPort, connection.UseProxy, connection.UserId, connection.Password, false, connection.Authentication);
                        }
                    }
                    else
                    {
                        Ssl_connection = new HttpConnection(connection.HostName, connection.Port, connection.ProxyHostName, connection.ProxyPort, connection.UseProxy, connection.UserId, connection.Password, false, connection.Authentication);
                    }

                    try
                    {
                        // The mic CGI is sent on the rebuilt connection, while the release in
                        // finally uses the caller's original values.
                        networkMicInfoData = (NetworkMicInfoData)CgiSender.Instance.CallCgi(Ssl_connection, "Nx400_GetMicInfo_Cgi", aeUid, CgiSender.GetRandomValue); //NON_LOCALIZABLE
                    }
                    finally
                    {
                        RecorderLogOnCgiSender.ReleaseRecorderUId(connection.HostName, connection.Port, connection.UseProxy, connection.ProxyHostName, connection.ProxyPort, connection.SSL, aeUid);
                    }
                }
                else  // AE認証失敗
                {
                    // A failed log-on and a caught WebException both produce a Success status with
                    // null data.
                    networkMicInfoData = new NetworkMicInfoData(CatalogInfoCallCgiResult.Success, null);
                }
                return networkMicInfoData;
            }
            catch (WebException ex)
            {
                APLog.Print("Nx400", APLog.LogLevel.DEBUG, "CatalogInfoComponentNx400.GetNetworkMicInfo() ★WebException ex=" + ex.Message); //NON_LOCALIZABLE
                return new NetworkMicInfoData(CatalogInfoCallCgiResult.Success, null);
            }
        }
        #endregion

        #region フェイルオーバ情報
        /// <summary>
        /// FailOver情報を取得する。
        /// </summary>
        /// <param name="connection">ユニット情報を持つHttpConnection</param>
        /// <exception cref="ArgumentNullException">connection がnull の場合に発生</exception>
        /// <returns>表示部品情報</returns>
        public FailOverInfoData GetFailOverInfo(HttpConnection connection)
        {
            APLog.Print("Nx400", APLog.LogLevel.DEBUG, "CatalogInfoComponentNx400.GetFailOverInfo()"); //NON_LOCALIZABLE
            if (connection == null)
            {
                throw new System.ArgumentNullException("connection"); //NON_LOCALIZABLE
            }
            try
            {
                // Sent without a UID on the caller's connection. A WebException becomes an
                // Exception result with null data.
                return (FailOverInfoData)CgiSender.Instance.CallCgi(connection, "Nx400_FailOverCheck_Cgi", CgiSender.GetRandomValue); //NON_LOCALIZABLE
            }
            catch (WebException ex)
            {
                APLog.Print("Nx400", APLog.LogLevel.DEBUG, "CatalogInfoComponentNx400.FailOverInfoData() ★WebException ex=" + ex.Message); //NON_LOCALIZABLE
                return new FailOverInfoData(CatalogInfoCallCgiResult.Exception, null);
            }
        }
        #endregion
    }
}
