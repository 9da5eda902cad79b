// Stand-in for Internet Explorer (SHDocVw, a host program's COM server): not the real browser.
// It prints the address it is told to show and keeps it (LastAddress), so that the host and the tests can read it.
using System;

namespace SHDocVw
{
    /// <summary>
    /// ブラウザの操作 (Internet Explorer の IWebBrowser2 の代わり)
    /// </summary>
    public interface IWebBrowser2
    {
        /// <summary>表示するか</summary>
        bool Visible { get; set; }

        /// <summary>アドレスを開く</summary>
        void Navigate2(ref object URL, ref object Flags, ref object TargetFrameName, ref object PostData, ref object Headers);
    }

    /// <summary>
    /// Internet Explorer の代わり: 開くアドレスを出力して覚える
    /// </summary>
    public class InternetExplorer : IWebBrowser2
    {
        private static readonly object _lock = new object();
        private static string _lastAddress;

        /// <summary>最後に開いたアドレス (どのインスタンスでも。まだ無ければ null)</summary>
        public static string LastAddress
        {
            get { lock (_lock) { return _lastAddress; } }
        }

        /// <summary>表示するか</summary>
        public bool Visible { get; set; }

        /// <summary>このインスタンスが開いたアドレス</summary>
        public string LocationURL { get; private set; }

        /// <summary>アドレスを開く (出力して覚える)</summary>
        public void Navigate2(ref object URL, ref object Flags, ref object TargetFrameName, ref object PostData, ref object Headers)
        {
            string address = Convert.ToString(URL);
            LocationURL = address;
            lock (_lock)
            {
                _lastAddress = address;
            }
            Console.WriteLine("InternetExplorer" + (Visible ? "" : " (hidden)") + ": " + address);
        }
    }
}
