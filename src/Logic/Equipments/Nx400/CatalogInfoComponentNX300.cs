/*
 * Reads recorder catalog details over CGI for this equipment model: HDR, summer, terminal and
 * network microphone information. Node and fail-over results are built locally without a request.
 * The session-based calls log on for a recorder UId, send the CGI with it, and release the UId in
 * a finally block even when the CGI throws. The HDR and microphone calls rebuild the connection so
 * that it either uses HTTPS on the secure port or keeps the original port, decided by the registry
 * language and the RecCommMode constant. A WebException becomes a result code, while other
 * exceptions reach the caller.
 */
using System;
using System.Net;

using Lorvolin.Bus.Asx.FW.APLogLib;
using Lorvolin.Bus.Asx.FW.CgiLib;
using Lorvolin.Bus.Asx.Logic.Equipments.Common;
using Lorvolin.Bus.Asx.Logic.RegistryRemoteObject;



namespace Lorvolin.Bus.Asx.Logic.Equipments.Nx400
{
    /// <summary>
    ///     カタログ情報処理クラス。
    /// </summary>
    public class CatalogInfoComponentNX300 : ICatalogInfo, FW.Common.ICommand
    {
        /// <summary>
        ///     録画コンポーネントからHDR情報を取得します。
        /// </summary>
        /// <param name="connection">録画機接続情報</param>
        /// <param name="dispCatalogName">製品区分</param>
        /// <param name="catalogName">製品区分</param>
        /// <param name="getSecureInfoData">セキュア設定情報</param>
        /// <param name="camName">カメラ名称</param>
        /// <returns>HDR情報</returns>
        public HdrInfoData GetHdrInfo(HttpConnection connection, string dispCatalogName, string catalogName, GetSecureInfoData getSecureInfoData, string camName)
        {
            APLog.Print("Nx300", APLog.LogLevel.Info, "CatalogInfoComponentNx300.GetHdrInfo()");

            // Checked before the try, so a null connection throws straight to the caller without
            // any logon.
            if (null == connection)
            {
                throw new ArgumentNullException("connection");
            }

            try
            {
                HdrInfoData rtnHdrInfoData;
                string recorderUId = "";
                // Logs on with the caller's connection settings. On Success, recorderUId holds the
                // value sent with the CGI and later released.
                LogOnResult logOnResult = RecorderLogOnCgiSender.AcquireRecorderUId(connection.HostName, connection.Port, connection.UserId, connection.Password, connection.UseProxy, connection.ProxyHostName, connection.ProxyPort, connection.SSL, ref recorderUId);

                // A non-Success logon skips the CGI and the release, and returns
                // AUTHENTICATION_ERR with null data.
                if (LogOnResult.Success == logOnResult)
                {
                    string language = RegistryRemoteObjectManager.Instance.ASDB.GetStringRegistry("ASM300_Setting", "LanguageDefault");
                    HttpConnection con = connection;
                    // HTTPS on SecHttpsPort is used only when the language is not zh-CN and
                    // RecCommMode is 0. For example, en-US with mode 0 gives SSL true, while zh-CN
                    // or mode 1 keeps the original port with SSL false. getSecureInfoData is read
                    // only in the first branch.
                    if (language.Equals("zh-CN") == false && FW.Common.ConstantManager.Instance.GetAsInt("RecCommMode") == 0)
                    {
                        con = new HttpConnection(connection.HostName, getSecureInfoData.Item.SecHttpsPort, connection.ProxyHostName, connection.ProxyPort, connection.UseProxy,
                                                 connection.UserId, connection.Password, true, connection.Authentication);
                    }
                    else
                    {
                        con = new HttpConnection(connection.HostName, connection.Port, connection.ProxyHostName, connection.ProxyPort, connection.UseProxy,
                                                 connection.UserId, connection.Password, false, connection.Authentication);
                    }
                    // The finally returns the UId whether or not the CGI throws. A WebException
                    // from the CGI is then still turned into CONNECT_ERR below.
                    try
                    {
                        // The same HDR CGI is sent for every catalogName value.
                        rtnHdrInfoData = (HdrInfoData)CgiSender.Instance.CallCgi(con, "NX300HdrInfo_Cgi", recorderUId, CgiSender.GetRandomValue);
                    }
                    finally
                    {
                        // Release uses the original connection's host, port and SSL flag, matching
                        // the acquire call, not the rebuilt con.
                        RecorderLogOnCgiSender.ReleaseRecorderUId(connection.HostName, connection.Port, connection.UseProxy, connection.ProxyHostName, connection.ProxyPort, connection.SSL, recorderUId);
                    }
                }
                else
                {
                    rtnHdrInfoData = new HdrInfoData(CatalogInfoCallCgiResult.AUTHENTICATION_ERR, null);
                }
                return rtnHdrInfoData;
            }
            catch (WebException ex)
            {
                // A WebException from logon, the CGI or the release is logged and returned as
                // CONNECT_ERR with null data.
                APLog.Print("Nx300", APLog.LogLevel.Info, string.Concat("CatalogInfoComponentNx300.GetHdrInfo() ★WebException ex=", ex.Message));
                return new HdrInfoData(CatalogInfoCallCgiResult.CONNECT_ERR, null);
            }
        }

        /// <summary>
        ///     録画機情報取得CGIを使用し、録画コンポーネントからサマー情報を取得します。
        /// </summary>
        /// <param name="connection">録画機接続情報</param>
        /// <returns>サマー情報</returns>
        public SummerInfoData GetSummerInfo(HttpConnection connection)
        {
            APLog.Print("Nx300", APLog.LogLevel.Info, "CatalogInfoComponentNx300.GetSummerInfo()");

            if (null == connection)
            {
                throw new ArgumentNullException("connection");
            }

            try
            {
                // No UId is acquired. The summer CGI is sent over the caller's connection
                // unchanged, so nothing needs releasing.
                return (SummerInfoData)CgiSender.Instance.CallCgi(connection, "NX400AsGetInfo_Cgi", CgiSender.GetRandomValue);
            }
            catch (WebException ex)
            {
                APLog.Print("Nx300", APLog.LogLevel.Info, string.Concat("CatalogInfoComponentNx300.GetSummerInfo() ★WebException ex=", ex.Message));
                return new SummerInfoData(CatalogInfoCallCgiResult.CONNECT_ERR, null);
            }
        }

        /// <summary>
        ///     録画コンポーネントから端末情報を取得します。
        /// </summary>
        /// <param name="connection">録画機接続情報</param>
        /// <returns>端末情報</returns>
        public TerminalInfoData GetTerminalInfo(HttpConnection connection)
        {
            APLog.Print("Nx300", APLog.LogLevel.Info, "CatalogInfoComponentNx300.GetTerminalInfo()");

            if (null == connection)
            {
                throw new ArgumentNullException("connection");
            }

            try
            {
                TerminalInfoData rtnTerminalInfoData;
                string recorderUId = "";
                // The terminal CGI later uses the caller's connection as given, with no
                // secure-port switch.
                LogOnResult logOnResult = RecorderLogOnCgiSender.AcquireRecorderUId(connection.HostName, connection.Port, connection.UserId, connection.Password, connection.UseProxy, connection.ProxyHostName, connection.ProxyPort, connection.SSL, ref recorderUId);

                // A refused logon is reported as CONCURRENT_ACCESS_LIMIT rather than
                // AUTHENTICATION_ERR.
                if (LogOnResult.Success == logOnResult)
                {
                    try
                    {
                        rtnTerminalInfoData = (TerminalInfoData)CgiSender.Instance.CallCgi(connection, "NX400TerminalInfo_Cgi", recorderUId, CgiSender.GetRandomValue);
                    }
                    finally
                    {
                        RecorderLogOnCgiSender.ReleaseRecorderUId(connection.HostName, connection.Port, connection.UseProxy, connection.ProxyHostName, connection.ProxyPort, connection.SSL, recorderUId);
                    }
                }
                else
                {
                    rtnTerminalInfoData = new TerminalInfoData(CatalogInfoCallCgiResult.CONCURRENT_ACCESS_LIMIT, null);
                }
                return rtnTerminalInfoData;
            }
            catch (WebException ex)
            {
                // A WebException is also reported as CONCURRENT_ACCESS_LIMIT, so this code covers
                // both connection failures and refused logons.
                APLog.Print("Nx300", APLog.LogLevel.Info, string.Concat("CatalogInfoComponentNx300.GetTerminalInfo() ★WebException ex=", ex.Message));
                return new TerminalInfoData(CatalogInfoCallCgiResult.CONCURRENT_ACCESS_LIMIT, null);
            }
        }

        /// <summary>
        ///     録画コンポーネントからノード情報を取得します。
        /// </summary>
        /// <param name="connection">録画機接続情報</param>
        /// <returns>ノード情報</returns>
        public ServerNodeInfoData GetNodeInfo(HttpConnection connection)
        {
            APLog.Print("Nx300", APLog.LogLevel.Info, "CatalogInfoComponentNx300.GetNodeInfo()");

            // Beyond this null check, connection is ignored. The returned node data is a fixed
            // SUCCESSFULLY result with empty strings and zeros.
            if (null == connection)
            {
                throw new ArgumentNullException("connection");
            }
            // 接続先録画機情報を、常に生成して返す
            return new ServerNodeInfoData(CatalogInfoCallCgiResult.SUCCESSFULLY, null, "", 0, 0, "");
        }

        /// <summary>
        ///     録画コンポーネントから遠隔マイク情報を取得します。
        /// </summary>
        /// <param name="connection">録画機接続情報</param>
        /// <param name="getSecureInfoData">セキュア設定情報</param>
        /// <returns>遠隔マイク情報</returns>
        public NetworkMicInfoData GetNetworkMicInfo(HttpConnection connection, GetSecureInfoData getSecureInfoData)
        {
            APLog.Print("Nx300", APLog.LogLevel.Info, "CatalogInfoComponentNx300.GetNetworkMicInfo()");

            if (null == connection)
            {
                throw new ArgumentNullException("connection");
            }

            try
            {
                NetworkMicInfoData rtnNetworkMicInfoData;
                string recorderUId = "";
                LogOnResult logOnResult = RecorderLogOnCgiSender.AcquireRecorderUId(connection.HostName, connection.Port, connection.UserId, connection.Password, connection.UseProxy, connection.ProxyHostName, connection.ProxyPort, connection.SSL, ref recorderUId);
                // A refused logon still returns SUCCESSFULLY, but with null data, so the payload
                // rather than the code shows whether anything was read.
                if (LogOnResult.Success == logOnResult)
                {
                    string language = RegistryRemoteObjectManager.Instance.ASDB.GetStringRegistry("ASM300_Setting", "LanguageDefault");
                    HttpConnection con = connection;
                    // Same secure-port rule as in GetHdrInfo.
                    if (language.Equals("zh-CN") == false && FW.Common.ConstantManager.Instance.GetAsInt("RecCommMode") == 0)
                    {
                        con = new HttpConnection(connection.HostName, getSecureInfoData.Item.SecHttpsPort, connection.ProxyHostName, connection.ProxyPort, connection.UseProxy,
                                                 connection.UserId, connection.Password, true, connection.Authentication);
                    }
                    else
                    {
                        con = new HttpConnection(connection.HostName, connection.Port, connection.ProxyHostName, connection.ProxyPort, connection.UseProxy,
                                                 connection.UserId, connection.Password, false, connection.Authentication);
                    }
                    try
                    {
                        rtnNetworkMicInfoData = (NetworkMicInfoData)CgiSender.Instance.CallCgi(con, "Nx300_GetMicInfo_Cgi", recorderUId, CgiSender.GetRandomValue);
                    }
                    finally
                    {
                        // Released with the original connection's settings even when the CGI went
                        // over the rebuilt HTTPS connection.
                        RecorderLogOnCgiSender.ReleaseRecorderUId(connection.HostName, connection.Port, connection.UseProxy, connection.ProxyHostName, connection.ProxyPort, connection.SSL, recorderUId);
                    }
                }
                else
                {
                    rtnNetworkMicInfoData = new NetworkMicInfoData(CatalogInfoCallCgiResult.SUCCESSFULLY, null);
                }
                return rtnNetworkMicInfoData;
            }
            catch (WebException ex)
            {
                // A WebException also returns SUCCESSFULLY with null data, the same as a refused
                // logon.
                APLog.Print("Nx300", APLog.LogLevel.Info, string.Concat("CatalogInfoComponentNx300.GetNetworkMicInfo() ★WebException ex=", ex.Message));
                return new NetworkMicInfoData(CatalogInfoCallCgiResult.SUCCESSFULLY, null);
            }
        }

        /// <summary>
        /// 録画機情報取得CGIを使用し、録画コンポーネントからフェイルオーバー情報を取得します。
        /// </summary>
        /// <param name="connection">録画機接続情報</param>
        /// <returns>フェイルオーバー情報</returns>
        public FailOverInfoData GetFailOverInfo(HttpConnection connection)
        {
            APLog.Print("Nx300", APLog.LogLevel.Info, "CatalogInfoComponentNx300.GetFailOverInfo()");

            // The fail-over result is fixed at SUCCESSFULLY with null data, and no request is
            // sent.
            if (null == connection)
            {
                throw new ArgumentNullException("connection");
            }
            // 接続先録画機情報を、常に生成して返す
            return new FailOverInfoData(CatalogInfoCallCgiResult.SUCCESSFULLY, null);
        }
    }
}
