/*
 * Holds the connection settings that CgiSender reads to build a request: host, port, proxy, user,
 * password, SSL and authentication scheme. All of them are fixed at construction.
 */
using System.Security;

namespace Lorvolin.Bus.Asx.FW.CgiLib
{
    /// <summary>
    /// HTTP 認証方式
    /// </summary>
    public enum AuthenticationType
    {
        /// <summary>
        /// Basic is 0, the default, which the constructor without credentials also passes.
        /// </summary>
        Basic = 0,
        Digest = 1,
    }

    /// <summary>
    /// CGI の接続先 (機器、プロキシ、認証、SSL)
    /// </summary>
    public class HttpConnection
    {
        #region constructor

        /// <summary>
        /// 認証なしの接続 (UID で認可される CGI 用)
        /// </summary>
        public HttpConnection(string hostName, int port, string proxyHostName, int proxyPort, bool useProxy, bool ssl)
            : this(hostName, port, proxyHostName, proxyPort, useProxy, null, null, ssl, AuthenticationType.Basic)
        {
        }

        /// <summary>
        /// 認証つきの接続
        /// </summary>
        public HttpConnection(string hostName, int port, string proxyHostName, int proxyPort, bool useProxy,
            string userId, SecureString password, bool ssl, AuthenticationType authentication)
        {
            HostName = hostName;
            Port = port;
            ProxyHostName = proxyHostName;
            ProxyPort = proxyPort;
            UseProxy = useProxy;
            // A null or empty userId makes CgiSender send no credentials at all.
            UserId = userId;
            // The password stays in a SecureString and is decoded only when CgiSender builds a
            // request.
            Password = password;
            SSL = ssl;
            Authentication = authentication;
        }

        #endregion

        #region public property

        public string HostName { get; private set; }
        public int Port { get; private set; }
        public string ProxyHostName { get; private set; }
        public int ProxyPort { get; private set; }
        public bool UseProxy { get; private set; }
        public string UserId { get; private set; }
        public SecureString Password { get; private set; }
        /// <summary>
        /// SSL only switches the URL scheme to https; the port is used exactly as given.
        /// </summary>
        public bool SSL { get; private set; }
        public AuthenticationType Authentication { get; private set; }

        #endregion
    }
}
