using System.Collections.Generic;
using System.Net;
using System.Security;
using Lorvolin.Bus.Asx.FW.APLogLib;
using Lorvolin.Bus.Asx.FW.CgiLib;

namespace Lorvolin.Bus.Asx.Logic.Equipments.Common
{
    /// <summary>
    /// 機器制御 CGI (パン・チルト、ズーム、ドラッグズーム) の送信
    /// </summary>
    /// <remarks>
    /// CGI 名を CGI テーブルで引き、引数 (UID、引数、最後に乱数値) を埋めて送る。応答は読まない。
    /// 疎通確認が NG の機器には送らない。接続できないときはログに残して戻る (呼び出し元の操作や
    /// 繰り返し送信を止めない)。CGI テーブルに無い CGI 名は CgiSender の ArgumentException のまま返す。
    /// </remarks>
    public static class ControlCgiSender
    {
        #region private field

        /// <summary>ログ名</summary>
        private const string LOGNAME = "Nx400";

        #endregion

        #region public method

        /// <summary>
        /// レコーダーへ UID つきの制御 CGI を送る
        /// </summary>
        /// <param name="hostName">ホスト名</param>
        /// <param name="port">HTTP ポート</param>
        /// <param name="userName">ユーザー名</param>
        /// <param name="password">パスワード</param>
        /// <param name="proxySetting">プロキシを使うか</param>
        /// <param name="proxyName">プロキシ名</param>
        /// <param name="proxyPort">プロキシポート</param>
        /// <param name="healthCheckResult">疎通確認の結果 (NG なら送らない)</param>
        /// <param name="cgiName">CGI 名 (CGI テーブルの ID)</param>
        /// <param name="uid">レコーダー UID (テンプレートの {0})</param>
        /// <param name="args">引数 ({1} 以降、null は "")</param>
        /// <param name="ssl">SSL</param>
        /// <param name="authentication">認証方式</param>
        public static void PostEquipmentCgi(string hostName, int port, string userName, SecureString password,
            bool proxySetting, string proxyName, int proxyPort, HealthCheckStatus healthCheckResult, string cgiName,
            string uid, string[] args, bool ssl, AuthenticationType authentication)
        {
            APLog.Print(LOGNAME, APLog.LogLevel.MethodTrace, "ControlCgiSender.PostEquipmentCgi() " + cgiName + " uid=" + uid);

            List<string> values = new List<string>();
            values.Add(uid);
            values.AddRange(args ?? new string[0]);
            Post(hostName, port, userName, password, proxySetting, proxyName, proxyPort, healthCheckResult, cgiName, values, ssl, authentication);
        }

        /// <summary>
        /// 機器 (カメラ、レコーダーのカメラポート) へ UID なしの制御 CGI を送る
        /// </summary>
        /// <param name="hostName">ホスト名</param>
        /// <param name="port">HTTP ポート</param>
        /// <param name="userName">ユーザー名</param>
        /// <param name="password">パスワード</param>
        /// <param name="proxySetting">プロキシを使うか</param>
        /// <param name="proxyName">プロキシ名</param>
        /// <param name="proxyPort">プロキシポート</param>
        /// <param name="healthCheckResult">疎通確認の結果 (NG なら送らない)</param>
        /// <param name="cgiName">CGI 名 (CGI テーブルの ID)</param>
        /// <param name="args">引数 ({0} 以降、null は "")</param>
        /// <param name="ssl">SSL</param>
        /// <param name="authentication">認証方式</param>
        public static void PostEquipmentCgi(string hostName, int port, string userName, SecureString password,
            bool proxySetting, string proxyName, int proxyPort, HealthCheckStatus healthCheckResult, string cgiName,
            string[] args, bool ssl, AuthenticationType authentication)
        {
            APLog.Print(LOGNAME, APLog.LogLevel.MethodTrace, "ControlCgiSender.PostEquipmentCgi() " + cgiName + " " + hostName + ":" + port);

            List<string> values = new List<string>(args ?? new string[0]);
            Post(hostName, port, userName, password, proxySetting, proxyName, proxyPort, healthCheckResult, cgiName, values, ssl, authentication);
        }

        #endregion

        #region private method

        /// <summary>
        /// 乱数値を最後に付けて送る
        /// </summary>
        private static void Post(string hostName, int port, string userName, SecureString password,
            bool proxySetting, string proxyName, int proxyPort, HealthCheckStatus healthCheckResult, string cgiName,
            List<string> values, bool ssl, AuthenticationType authentication)
        {
            if (healthCheckResult == HealthCheckStatus.NG)
            {
                APLog.Print(LOGNAME, APLog.LogLevel.Info, "ControlCgiSender.Post() health check NG, not sent: " + cgiName);
                return;
            }

            for (int i = 0; i < values.Count; i++)
            {
                values[i] = values[i] ?? string.Empty;
            }
            values.Add(CgiSender.GetRandomValue);

            HttpConnection connection = new HttpConnection(hostName, port, proxyName, proxyPort, proxySetting,
                userName, password, ssl, authentication);
            try
            {
                object reply = CgiSender.Instance.CallCgi(connection, cgiName, values.ToArray());
                APLog.Print(LOGNAME, APLog.LogLevel.Debug, "ControlCgiSender.Post() " + cgiName + " reply=" + reply);
            }
            catch (WebException ex)
            {
                APLog.Print(LOGNAME, APLog.LogLevel.Info, "ControlCgiSender.Post() " + cgiName + " WebException " + ex.Status);
            }
        }

        #endregion
    }
}
