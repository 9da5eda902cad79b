/*
 * Sends HTTP requests to a device's CGIs and turns each response into a result object. CallCgi
 * finds the CGI id in a table read from XML on first use, fills the URL template with the
 * arguments, and builds the request from an HttpConnection: timeout, proxy, and Basic or Digest
 * credentials. It reads the whole body even when the status is an error. Analyze then creates the
 * analyzer type named in the table, or returns the body text. The table is built once under _lock,
 * and the shared Random is locked on each use.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;
using System.Xml;
using Lorvolin.Bus.Asx.FW.APLogLib;
using Lorvolin.Bus.Asx.FW.Common;
using Lorvolin.Bus.Asx.FW.Equipments;

namespace Lorvolin.Bus.Asx.FW.CgiLib
{
    /// <summary>
    /// CGI 送信
    /// </summary>
    /// <remarks>
    /// CGI ID を CGI テーブル (Data\CgiTable.xml) で URL テンプレート、メソッド、解析クラスに引き、
    /// 要求を送って応答本文と HTTP ステータスを解析クラスに渡す。
    /// </remarks>
    public class CgiSender
    {
        #region private class

        /// <summary>
        /// CGI テーブルの 1 行
        /// </summary>
        private class CgiDefinition
        {
            /// <summary>
            /// Url is a composite format string filled by string.Format. Method is "GET" when the
            /// attribute is absent. An empty Analyzer means the caller receives the body text.
            /// </summary>
            public string Url;
            public string Method;
            public string Analyzer;
        }

        #endregion

        #region private field

        /// <summary>応答待ち時間(ms)</summary>
        private const int TIMEOUT = 10000;

        private static readonly CgiSender _instance = new CgiSender();
        /// <summary>
        /// Random is not thread-safe, so GetRandomValue locks on this shared instance.
        /// </summary>
        private static readonly Random _random = new Random();
        /// <summary>
        /// Null until the first GetDefinition call; after that it is assigned once and never
        /// replaced.
        /// </summary>
        private Dictionary<string, CgiDefinition> _table;
        private readonly object _lock = new object();

        #endregion

        #region public property

        /// <summary>
        /// インスタンス
        /// </summary>
        public static CgiSender Instance
        {
            get { return _instance; }
        }

        /// <summary>
        /// キャッシュ回避用の乱数値
        /// </summary>
        public static string GetRandomValue
        {
            get
            {
                lock (_random)
                {
                    // Next excludes its upper bound, so values run from 100000000 to int.MaxValue
                    // minus 1: always nine or ten digits.
                    return _random.Next(100000000, int.MaxValue).ToString();
                }
            }
        }

        /// <summary>
        /// CGI テーブルのファイル
        /// </summary>
        public static string TableFile
        {
            get
            {
                // Resolved against the assembly folder, not the current directory.
                return Path.Combine(ConstantManager.GetAssemblyPath(), "Data", "CgiTable.xml");
            }
        }

        #endregion

        #region public method

        /// <summary>
        /// CGI 呼び出し
        /// </summary>
        /// <param name="con">接続先</param>
        /// <param name="cgiId">CGI ID</param>
        /// <param name="args">URL テンプレートの引数 (最後は乱数値)</param>
        /// <returns>解析クラスの結果 (解析クラスが無い CGI は応答本文)</returns>
        /// <exception cref="WebException">接続できない、または応答が無い</exception>
        public object CallCgi(HttpConnection con, string cgiId, params string[] args)
        {
            if (con == null)
            {
                throw new ArgumentNullException("con");
            }
            CgiDefinition cgi = GetDefinition(cgiId);
            object[] values = Array.ConvertAll(args ?? new string[0], a => (object)(a ?? string.Empty));
            string url = string.Format("{0}://{1}:{2}{3}", con.SSL ? "https" : "http", con.HostName, con.Port,
                string.Format(cgi.Url, values));

            APLog.Print("CgiLib", APLog.LogLevel.Debug, "CgiSender.CallCgi() " + cgiId + " " + url);

            HttpWebRequest request = (HttpWebRequest)WebRequest.Create(url);
            request.Method = cgi.Method;
            // Timeout limits GetResponse and ReadWriteTimeout limits reading the body stream; each
            // is 10 seconds.
            request.Timeout = TIMEOUT;
            request.ReadWriteTimeout = TIMEOUT;
            // No keep-alive, so each call opens and closes its own connection.
            request.KeepAlive = false;
            // A null proxy makes the request skip any default proxy.
            request.Proxy = con.UseProxy ? new WebProxy(con.ProxyHostName, con.ProxyPort) : null;
            // With no user id, no credentials are sent and the Authentication setting is ignored.
            if (!string.IsNullOrEmpty(con.UserId))
            {
                string password = SecureStringConverter.Decode(con.Password);
                if (con.Authentication == AuthenticationType.Digest)
                {
                    CredentialCache cache = new CredentialCache();
                    // Digest credentials are registered for this exact URL; HttpWebRequest answers
                    // the server's challenge itself.
                    cache.Add(new Uri(url), "Digest", new NetworkCredential(con.UserId, password));
                    request.Credentials = cache;
                }
                else
                {
                    // Basic credentials go out on the first request, without waiting for a 401, as
                    // the base64 of the UTF-8 text "user:password".
                    request.Headers[HttpRequestHeader.Authorization] = "Basic " +
                        Convert.ToBase64String(Encoding.UTF8.GetBytes(con.UserId + ":" + password));
                }
            }
            if (request.Method == "POST")
            {
                // A POST with no body still needs ContentLength 0 set before the request is sent.
                request.ContentLength = 0;
            }

            HttpStatusCode status;
            byte[] body;
            HttpWebResponse response = null;
            try
            {
                response = (HttpWebResponse)request.GetResponse();
            }
            catch (WebException ex)
            {
                // エラーステータスの応答も解析クラスに渡す
                response = ex.Response as HttpWebResponse;
                // Error statuses such as 401 arrive as a WebException that carries a response, and
                // they go on to the analyzer. The exception is rethrown only when there is no
                // response at all.
                if (response == null)
                {
                    throw;
                }
            }
            // The body is fully copied into memory before the response is disposed.
            using (response)
            {
                status = response.StatusCode;
                using (Stream stream = response.GetResponseStream())
                using (MemoryStream memory = new MemoryStream())
                {
                    stream.CopyTo(memory);
                    body = memory.ToArray();
                }
            }

            return Analyze(cgi, url, body, status);
        }

        #endregion

        #region private method

        private static object Analyze(CgiDefinition cgi, string url, byte[] body, HttpStatusCode status)
        {
            // A 401 status is passed to every analyzer as a separate flag.
            bool authenticationErr = status == HttpStatusCode.Unauthorized;
            // The body is decoded as UTF-8 even for download analyzers, which are given the raw
            // bytes instead.
            string text = Encoding.UTF8.GetString(body);
            if (string.IsNullOrEmpty(cgi.Analyzer))
            {
                return text;
            }
            // A new analyzer is created on each call, through its parameterless constructor.
            object analyzer = Activator.CreateInstance(EquipmentType.FindType(cgi.Analyzer));
            // A download analyzer gets the URL and raw bytes; any other analyzer gets the text. A
            // type that implements neither interface makes the cast throw InvalidCastException.
            ICgiDlRetAnalyzer dlAnalyzer = analyzer as ICgiDlRetAnalyzer;
            if (dlAnalyzer != null)
            {
                return dlAnalyzer.Analyze(url, body, status, authenticationErr);
            }
            return ((ICgiRetAnalyzer)analyzer).Analyze(text, status, authenticationErr);
        }

        private CgiDefinition GetDefinition(string cgiId)
        {
            // The lock covers only the one-time load. After that _table is never replaced, so the
            // lookup below runs without the lock.
            lock (_lock)
            {
                if (_table == null)
                {
                    Dictionary<string, CgiDefinition> table = new Dictionary<string, CgiDefinition>();
                    XmlDocument doc = new XmlDocument();
                    doc.Load(TableFile);
                    foreach (XmlElement element in doc.DocumentElement.GetElementsByTagName("Cgi"))
                    {
                        // With duplicate Ids the later element wins. An element with no Id
                        // attribute is stored under the key "".
                        table[element.GetAttribute("Id")] = new CgiDefinition
                        {
                            Url = element.GetAttribute("Url"),
                            Method = element.HasAttribute("Method") ? element.GetAttribute("Method") : "GET",
                            Analyzer = element.GetAttribute("Analyzer"),
                        };
                    }
                    _table = table;
                }
            }
            CgiDefinition cgi;
            // A null id is looked up as "", so it matches only an element that has no Id.
            if (!_table.TryGetValue(cgiId ?? string.Empty, out cgi))
            {
                throw new ArgumentException("Unknown CGI id: " + cgiId, "cgiId");
            }
            return cgi;
        }

        #endregion
    }
}
