// Stand-in for the NX400-family network video recorder (a device): not the real recorder.
// It answers the recorder CGIs and the player URLs from its own state and data file.
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Text;

namespace Nx400Recorder
{
    /// <summary>
    /// Pan, tilt and zoom of one channel (and area) of the stand-in recorder.
    /// </summary>
    public sealed class PtzPosition
    {
        /// <summary>Pan</summary>
        public int Pan { get; internal set; }
        /// <summary>Tilt</summary>
        public int Tilt { get; internal set; }
        /// <summary>Zoom (0 = widest)</summary>
        public int Zoom { get; internal set; }

        /// <summary>Text form, e.g. "pan=3 tilt=0 zoom=0".</summary>
        public override string ToString()
        {
            return "pan=" + Pan + " tilt=" + Tilt + " zoom=" + Zoom;
        }
    }

    /// <summary>
    /// The stand-in NX400-family recorder: an HTTP server on 127.0.0.1 answering the recorder CGIs
    /// (logon / status / play / PTZ / catalog info / fail-over / health check / licence / FTP on...)
    /// and the player URLs, plus its recordings served over FTP by pyftpdlib.
    /// </summary>
    public sealed partial class RecorderServer : IDisposable
    {
        #region Constants

        /// <summary>First port of the camera listeners (60000 + channel), used by drag-and-zoom</summary>
        public const int CameraPortBase = 60000;
        /// <summary>Reply of an unknown or missing UID</summary>
        private const string ResultNg = "RESULT=NG\r\n";
        /// <summary>Line end of every reply line</summary>
        private const string CrLf = "\r\n";

        #endregion

        #region Members

        /// <summary>HTTP port</summary>
        private readonly int _httpPort;
        /// <summary>FTP port (0 = no FTP)</summary>
        private readonly int _ftpPort;
        /// <summary>Whether the camera listeners (60000 + channel) are started</summary>
        private readonly bool _cameraPorts;
        /// <summary>Data file contents</summary>
        private readonly RecorderData _data;
        /// <summary>Lock of the state below</summary>
        private readonly object _sync = new object();
        /// <summary>Sessions by UID</summary>
        private readonly Dictionary<int, Session> _sessions = new Dictionary<int, Session>();
        /// <summary>PTZ positions by channel * 10 + area</summary>
        private readonly Dictionary<int, PtzPosition> _ptz = new Dictionary<int, PtzPosition>();
        /// <summary>UID generator</summary>
        private readonly Random _random = new Random();
        /// <summary>Lock of the output</summary>
        private readonly object _printLock = new object();
        /// <summary>Main listener</summary>
        private HttpListener _listener;
        /// <summary>Camera-port listener</summary>
        private HttpListener _cameraListener;
        /// <summary>Recordings and FTP</summary>
        private RecordingStore _store;
        /// <summary>Play replies still answering STANDBY=1</summary>
        private int _hddStandbyReplies;
        /// <summary>Last drag-and-zoom request</summary>
        private string _lastDragZoom = "";
        /// <summary>FTP_On requests received (any UID)</summary>
        private int _ftpOnCount;
        /// <summary>Whether the server runs</summary>
        private volatile bool _running;

        #endregion

        #region Constructors

        /// <summary>
        /// Creates the recorder (camera listeners off).
        /// </summary>
        /// <param name="httpPort">HTTP port on 127.0.0.1</param>
        /// <param name="ftpPort">FTP port on 127.0.0.1 (0 = no FTP)</param>
        /// <param name="dataFile">Data file (null = Recorder.xml next to the assembly)</param>
        public RecorderServer(int httpPort, int ftpPort, string dataFile)
            : this(httpPort, ftpPort, dataFile, false)
        {
        }

        /// <summary>
        /// Creates the recorder.
        /// </summary>
        /// <param name="httpPort">HTTP port on 127.0.0.1</param>
        /// <param name="ftpPort">FTP port on 127.0.0.1 (0 = no FTP)</param>
        /// <param name="dataFile">Data file (null = Recorder.xml next to the assembly)</param>
        /// <param name="cameraPorts">Also listen on 60000 + channel for the drag-and-zoom CGIs</param>
        public RecorderServer(int httpPort, int ftpPort, string dataFile, bool cameraPorts)
        {
            _httpPort = httpPort;
            _ftpPort = ftpPort;
            _cameraPorts = cameraPorts;
            _data = RecorderData.Load(string.IsNullOrEmpty(dataFile) ? DefaultDataFile : dataFile);
            FailOverMode = _data.FailOverMode;
            FailOverIndex = _data.FailOverIndex;
            FailOverHttpStatus = 200;
            HealthCheckHttpStatus = 200;
            Output = Console.Out;
        }

        #endregion

        #region Properties

        /// <summary>Recorder.xml next to the assembly</summary>
        public static string DefaultDataFile
        {
            get { return Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Recorder.xml"); }
        }

        /// <summary>Where the request lines are written (default: the console)</summary>
        public TextWriter Output { get; set; }

        /// <summary>HTTP port</summary>
        public int HttpPort
        {
            get { return _httpPort; }
        }

        /// <summary>FTP port (0 = no FTP)</summary>
        public int FtpPort
        {
            get { return _ftpPort; }
        }

        /// <summary>Model of the data file (NX400, NX300, NX200, NX100)</summary>
        public string Model
        {
            get { return _data.Model; }
        }

        /// <summary>Folder holding the recordings (…/MASTER_DATA), valid after Start() with an FTP port</summary>
        public string RecordingFolder
        {
            get { return _store == null ? null : _store.MasterData; }
        }

        /// <summary>UIDs held now</summary>
        public int[] HeldUids
        {
            get
            {
                lock (_sync)
                {
                    return _sessions.Keys.OrderBy(k => k).ToArray();
                }
            }
        }

        /// <summary>How many play replies still answer STANDBY=1 (HDD asleep) before the recorder wakes</summary>
        public int HddStandbyReplies
        {
            get { lock (_sync) { return _hddStandbyReplies; } }
            set { lock (_sync) { _hddStandbyReplies = value; } }
        }

        /// <summary>Fail-over mode answered by the fail-over CGI (on / off)</summary>
        public string FailOverMode { get; set; }

        /// <summary>Fail-over NVR index answered by the fail-over CGI (0 = SLAVE_NVR0, 1..5 = MASTER_NVRn)</summary>
        public int FailOverIndex { get; set; }

        /// <summary>HTTP status of the fail-over CGI: 200 (normal), 403 or 404</summary>
        public int FailOverHttpStatus { get; set; }

        /// <summary>HTTP status of the health-check CGI: 200 (HEALTH=OK) or an error status (HEALTH=NG)</summary>
        public int HealthCheckHttpStatus { get; set; }

        /// <summary>CGI (e.g. "hdrinfo") that fails: the recorder closes its connections without an answer (null = none)</summary>
        public string UnansweredCgi { get; set; }

        /// <summary>The last drag-and-zoom request ("" if none)</summary>
        public string LastDragZoom
        {
            get { lock (_sync) { return _lastDragZoom; } }
        }

        #endregion

        #region Public methods

        /// <summary>
        /// Writes the recordings and starts FTP (if an FTP port is given), then the HTTP listener(s).
        /// </summary>
        public void Start()
        {
            if (_running)
            {
                return;
            }
            lock (_sync)
            {
                // a (re)started recorder holds no UID and has its cameras at home
                _sessions.Clear();
                _ptz.Clear();
            }
            _store = new RecordingStore(_data, _httpPort, Print);
            if (_ftpPort != 0)
            {
                // the recordings are reachable over FTP only: without FTP none are written
                _store.WriteRecordings();
                _store.StartFtp(_ftpPort);
            }

            _listener = new HttpListener();
            _listener.Prefixes.Add("http://127.0.0.1:" + _httpPort.ToString(CultureInfo.InvariantCulture) + "/");
            try
            {
                _listener.Start();
            }
            catch
            {
                _listener.Close();
                _listener = null;
                _store.Dispose();
                throw;
            }
            _running = true;
            Listen(_listener);

            if (_cameraPorts)
            {
                StartCameraListener();
            }
            Print(_data.Model + " stand-in recorder on http://127.0.0.1:" + _httpPort + "/ (" + _data.Cameras.Count + " cameras, max UIDs "
                + _data.MaxUids + (_cameraPorts ? ", camera ports on" : "") + ")");
        }

        /// <summary>
        /// Stops the listeners and FTP and deletes the recordings folder.
        /// </summary>
        public void Stop()
        {
            if (!_running)
            {
                return;
            }
            _running = false;
            CloseListener(ref _listener);
            CloseListener(ref _cameraListener);
            if (_store != null)
            {
                _store.Dispose();
            }
            Print(_data.Model + " stand-in recorder stopped");
        }

        /// <summary>
        /// Stops the recorder.
        /// </summary>
        public void Dispose()
        {
            Stop();
        }

        /// <summary>
        /// Pan / tilt / zoom of a channel (area 0).
        /// </summary>
        /// <param name="channel">Channel</param>
        /// <returns>The position (a copy)</returns>
        public PtzPosition GetPtz(int channel)
        {
            return GetPtz(channel, 0);
        }

        /// <summary>
        /// Pan / tilt / zoom of a channel and area (1..4 for the 4-area fish-eye view, otherwise 0).
        /// </summary>
        /// <param name="channel">Channel</param>
        /// <param name="area">Area</param>
        /// <returns>The position (a copy)</returns>
        public PtzPosition GetPtz(int channel, int area)
        {
            lock (_sync)
            {
                PtzPosition p = Ptz(channel, area);
                return new PtzPosition { Pan = p.Pan, Tilt = p.Tilt, Zoom = p.Zoom };
            }
        }

        /// <summary>
        /// Play mode of a UID (0 stop, 1 play, 2 reverse, 3 FF, 4 REW, 5 pause; -1 unknown UID).
        /// </summary>
        /// <param name="uid">UID</param>
        /// <returns>The play mode</returns>
        public int GetPlayMode(int uid)
        {
            lock (_sync)
            {
                Session s;
                return _sessions.TryGetValue(uid, out s) ? s.PlayMode : -1;
            }
        }

        /// <summary>
        /// Play step (speed 1..7) of a UID (-1 unknown UID).
        /// </summary>
        /// <param name="uid">UID</param>
        /// <returns>The step</returns>
        public int GetPlayStep(int uid)
        {
            lock (_sync)
            {
                Session s;
                return _sessions.TryGetValue(uid, out s) ? s.Step : -1;
            }
        }

        /// <summary>How many FTP_On requests were received (any UID, also released ones)</summary>
        public int FtpOnCount
        {
            get { return System.Threading.Interlocked.CompareExchange(ref _ftpOnCount, 0, 0); }
        }

        /// <summary>
        /// Whether FTP_On was received for a UID.
        /// </summary>
        /// <param name="uid">UID</param>
        /// <returns>true if FTP was turned on</returns>
        public bool IsFtpOn(int uid)
        {
            lock (_sync)
            {
                Session s;
                return _sessions.TryGetValue(uid, out s) && s.FtpOn;
            }
        }

        #endregion

        #region Listening

        /// <summary>Starts the listener on 60000 + channel of every camera.</summary>
        private void StartCameraListener()
        {
            _cameraListener = new HttpListener();
            foreach (int ch in _data.Cameras.Keys)
            {
                _cameraListener.Prefixes.Add("http://127.0.0.1:" + (CameraPortBase + ch).ToString(CultureInfo.InvariantCulture) + "/");
            }
            try
            {
                _cameraListener.Start();
                Listen(_cameraListener);
            }
            catch (Exception ex)
            {
                Print("WARNING camera ports not opened: " + ex.Message);
                _cameraListener.Close();
                _cameraListener = null;
            }
        }

        /// <summary>Waits for the next request of a listener.</summary>
        private void Listen(HttpListener listener)
        {
            try
            {
                listener.BeginGetContext(OnContext, listener);
            }
            catch (Exception ex) when (ex is HttpListenerException || ex is ObjectDisposedException || ex is InvalidOperationException)
            {
                // stopped
            }
        }

        /// <summary>Handles one request and waits for the next.</summary>
        private void OnContext(IAsyncResult result)
        {
            HttpListener listener = (HttpListener)result.AsyncState;
            HttpListenerContext context;
            try
            {
                context = listener.EndGetContext(result);
            }
            catch (Exception ex) when (ex is HttpListenerException || ex is ObjectDisposedException || ex is InvalidOperationException)
            {
                return;
            }
            if (_running)
            {
                Listen(listener);
            }
            Handle(context, listener == _cameraListener);
        }

        /// <summary>Closes a listener.</summary>
        private static void CloseListener(ref HttpListener listener)
        {
            if (listener == null)
            {
                return;
            }
            try
            {
                listener.Stop();
                listener.Close();
            }
            catch (ObjectDisposedException)
            {
                // already closed
            }
            listener = null;
        }

        /// <summary>Answers one request and writes its line.</summary>
        private void Handle(HttpListenerContext context, bool cameraPort)
        {
            HttpListenerRequest request = context.Request;
            Reply reply;
            try
            {
                int port = request.LocalEndPoint == null ? _httpPort : request.LocalEndPoint.Port;
                reply = cameraPort ? CameraRequest(request, port - CameraPortBase) : MainRequest(request);
            }
            catch (Exception ex)
            {
                reply = Reply.Text(500, "RESULT=NG" + CrLf, "error: " + ex.Message);
            }
            if (reply == null)
            {
                HangUp(context);
                Print(request.HttpMethod + " " + request.RawUrl + " -> no answer");
                return;
            }

            HttpListenerResponse response = context.Response;
            try
            {
                response.StatusCode = reply.Status;
                response.ContentType = reply.ContentType;
                if (reply.Challenge)
                {
                    response.AddHeader("WWW-Authenticate", "Basic realm=\"" + _data.Model + "\"");
                }
                response.ContentLength64 = reply.Body.Length;
                response.OutputStream.Write(reply.Body, 0, reply.Body.Length);
                response.Close();
            }
            catch (Exception ex) when (ex is HttpListenerException || ex is IOException || ex is ObjectDisposedException || ex is InvalidOperationException)
            {
                // client gone
            }
            Print((cameraPort ? "[port " + (request.LocalEndPoint == null ? 0 : request.LocalEndPoint.Port) + "] " : "")
                + request.HttpMethod + " " + request.RawUrl + " -> " + reply.Status + (string.IsNullOrEmpty(reply.Note) ? "" : "  " + reply.Note));
        }

        /// <summary>Closes a request's connection without an answer (under Mono, HttpListenerResponse.Abort() still sends one).</summary>
        private static void HangUp(HttpListenerContext context)
        {
            BindingFlags internals = BindingFlags.NonPublic | BindingFlags.Instance;
            object connection = typeof(HttpListenerContext).GetProperty("Connection", internals).GetValue(context);
            ((Socket)connection.GetType().GetField("sock", internals).GetValue(connection)).Close();
        }

        /// <summary>Writes one line to the output.</summary>
        private void Print(string line)
        {
            lock (_printLock)
            {
                TextWriter output = Output;
                if (output != null)
                {
                    output.WriteLine(DateTime.Now.ToString("HH:mm:ss.fff", CultureInfo.InvariantCulture) + " " + line);
                    output.Flush();
                }
            }
        }

        #endregion

        #region Dispatch

        /// <summary>Answers a request on the recorder's HTTP port (null: no answer).</summary>
        private Reply MainRequest(HttpListenerRequest request)
        {
            string path = request.Url.AbsolutePath.ToLowerInvariant();
            NameValueCollection q = request.QueryString;
            if (path == "/" || path == "/index.html")
            {
                return WebPage();
            }
            if (!path.StartsWith("/cgi-bin/", StringComparison.Ordinal) || !path.EndsWith(".cgi", StringComparison.Ordinal))
            {
                return Reply.Text(404, "Not Found" + CrLf, null);
            }
            string name = path.Substring("/cgi-bin/".Length, path.Length - "/cgi-bin/".Length - ".cgi".Length);
            if (name == UnansweredCgi)
            {
                return null;
            }
            switch (name)
            {
                case "login":
                    return LogOn(request);
                case "logout":
                    return LogOff(q);
                case "status":
                    return WithSession(q, s => Reply.Text(200, StatusBody(s), "PLAY_MODE=" + s.PlayMode + " STEP=" + s.Step));
                case "as_getinfo":
                    return Reply.Text(200, AsGetInfoBody(), null);
                case "hdrinfo":
                    return q["UID"] == null ? Reply.Text(200, HdrBody(), null) : WithSession(q, s => Reply.Text(200, HdrBody(), null));
                case "terminalinfo":
                    return WithSession(q, s => Reply.Text(200, TerminalBody(), null));
                case "getmicinfo":
                    return WithSession(q, s => Reply.Text(200, MicBody(), _data.Mics.Count + " mics"));
                case "failover":
                    return FailOver();
                case "healthcheck":
                    return HealthCheckHttpStatus == 200
                        ? Reply.Text(200, "HEALTH=OK" + CrLf, null)
                        : Reply.Text(HealthCheckHttpStatus, "HEALTH=NG" + CrLf, "health-check answer " + HealthCheckHttpStatus);
                case "license":
                    return WithSession(q, s => Reply.Text(200, "NXC05_LICENSE=0" + CrLf, "no licence"));
                case "n3dllist":
                    return WithSession(q, s => N3DlList());
                case "ftp_on":
                    return WithSession(q, s => FtpOn(s));
                case "sendmask":
                case "playcmd":
                case "playfast":
                case "playdirect":
                case "gotodate":
                case "sdclear":
                    return WithSession(q, s => Play(name, q, s));
                case "push":
                case "pull":
                case "camlive":
                case "camera":
                case "playaudio":
                    return WithSession(q, s => Stream(name, q, s));
                default:
                    if (name.StartsWith("pt_", StringComparison.Ordinal) || name.StartsWith("zoom_", StringComparison.Ordinal))
                    {
                        return WithSession(q, s => PanTiltZoom(name, q));
                    }
                    if (name.StartsWith("dragzoom", StringComparison.Ordinal))
                    {
                        return DragZoom(name, q, 0);
                    }
                    return Reply.Text(404, "Not Found" + CrLf, null);
            }
        }

        /// <summary>Answers a request on a camera port (60000 + channel).</summary>
        private Reply CameraRequest(HttpListenerRequest request, int channel)
        {
            string path = request.Url.AbsolutePath.ToLowerInvariant();
            if (path.StartsWith("/cgi-bin/dragzoom", StringComparison.Ordinal) && path.EndsWith(".cgi", StringComparison.Ordinal))
            {
                return DragZoom(path.Substring("/cgi-bin/".Length, path.Length - "/cgi-bin/".Length - ".cgi".Length), request.QueryString, channel);
            }
            return Reply.Text(404, "Not Found" + CrLf, null);
        }

        /// <summary>Runs a handler for the session of the request's UID, or refuses an unknown UID with 403.</summary>
        private Reply WithSession(NameValueCollection q, Func<Session, Reply> handler)
        {
            Session session;
            int uid;
            lock (_sync)
            {
                if (!int.TryParse(q["UID"], NumberStyles.Integer, CultureInfo.InvariantCulture, out uid) || !_sessions.TryGetValue(uid, out session))
                {
                    return Reply.Text(403, ResultNg, "unknown UID");
                }
                return handler(session);
            }
        }

        #endregion

        #region Session

        /// <summary>
        /// State the recorder keeps per UID.
        /// </summary>
        private sealed class Session
        {
            /// <summary>UID</summary>
            public int Uid;
            /// <summary>Logged-on user</summary>
            public string User;
            /// <summary>Play mode (0 stop, 1 play, 2 reverse, 3 FF, 4 REW, 5 pause)</summary>
            public int PlayMode;
            /// <summary>Play step (speed index 1..7)</summary>
            public int Step = 1;
            /// <summary>Direction of the last play command</summary>
            public bool Forward = true;
            /// <summary>Channel mask of the last SendMask</summary>
            public string Mask = "";
            /// <summary>Last frame date given</summary>
            public string Frame = "AS60_UNKNOWN";
            /// <summary>SD search status of the last GoToDate (PLAY_SDMODE)</summary>
            public int SdSearch;
            /// <summary>Whether FTP_On was received</summary>
            public bool FtpOn;
            /// <summary>Channels streaming live</summary>
            public HashSet<int> LiveChannels = new HashSet<int>();
        }

        /// <summary>
        /// An answer.
        /// </summary>
        private sealed class Reply
        {
            /// <summary>HTTP status</summary>
            public int Status = 200;
            /// <summary>Body</summary>
            public byte[] Body = new byte[0];
            /// <summary>Content type</summary>
            public string ContentType = "text/plain";
            /// <summary>State change or remark for the output line</summary>
            public string Note;
            /// <summary>Whether a Basic-auth challenge is sent</summary>
            public bool Challenge;

            /// <summary>A text answer.</summary>
            public static Reply Text(int status, string body, string note)
            {
                return new Reply { Status = status, Body = Encoding.UTF8.GetBytes(body), Note = note };
            }
        }

        #endregion
    }
}
