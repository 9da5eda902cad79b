/*
 * Appends single-line, timestamped records to one log file shared by the process. Print and
 * PrintEx both format through Write, which serializes appends under one lock. The file path is
 * resolved once, from ASX_APLOG_FILE or a temp-folder default, and then cached.
 */
using System;
using System.IO;
using System.Text;

namespace Lorvolin.Bus.Asx.FW.APLogLib
{
    /// <summary>
    /// アプリケーションログ
    /// </summary>
    /// <remarks>
    /// 1 行 1 件で、ログファイル (既定: %TEMP%\Lorvolin\Asx\APLog.log、環境変数 ASX_APLOG_FILE で変更) に追記する。
    /// </remarks>
    public static class APLog
    {
        #region LogLevel

        /// <summary>
        /// ログレベル (各ファイルの綴りをすべて持つ。同じ意味の綴りは同じ値)
        /// </summary>
        public enum LogLevel
        {
            /// <summary>
            /// Aliases share values so any spelling compares equal to its counterpart. Write prints
            /// the level by enum name, so which of the equal names appears in the log is not fixed
            /// by this code.
            /// </summary>
            Err = 1,
            Error = 1,
            Warn = 2,
            Info = 3,
            INFO = 3,
            Information = 3,
            Informational = 3,
            Debug = 4,
            DEBUG = 4,
            FUNCTION = 5,
            MethodTrace = 5,
            L4 = 6,
            VV = 7,
        }

        #endregion

        #region private field

        private static readonly object _lock = new object();
        private static string _logFile;

        #endregion

        #region public method

        /// <summary>
        /// ログ出力
        /// </summary>
        /// <param name="category">カテゴリ</param>
        /// <param name="level">ログレベル</param>
        /// <param name="message">メッセージ</param>
        public static void Print(string category, LogLevel level, string message)
        {
            Write(category, level, message);
        }

        /// <summary>
        /// ログ出力 (例外情報など、複数行のメッセージ用)
        /// </summary>
        /// <param name="category">カテゴリ</param>
        /// <param name="level">ログレベル</param>
        /// <param name="message">メッセージ</param>
        public static void PrintEx(string category, LogLevel level, string message)
        {
            // Only Environment.NewLine is replaced, so a lone line feed on a platform whose
            // NewLine is CR LF still splits the entry. A null message is logged as empty text.
            Write(category, level, (message ?? string.Empty).Replace(Environment.NewLine, " | "));
        }

        /// <summary>
        /// ログファイルのパス
        /// </summary>
        public static string LogFile
        {
            get
            {
                // The path is read once and cached, so changing ASX_APLOG_FILE after the first log
                // call has no effect. An empty variable counts as unset.
                if (_logFile == null)
                {
                    string file = Environment.GetEnvironmentVariable("ASX_APLOG_FILE");
                    _logFile = string.IsNullOrEmpty(file)
                        ? Path.Combine(Path.GetTempPath(), "Lorvolin", "Asx", "APLog.log")
                        : file;
                }
                return _logFile;
            }
        }

        #endregion

        #region private method

        private static void Write(string category, LogLevel level, string message)
        {
            string line = string.Format("{0:yyyy/MM/dd HH:mm:ss.fff} [{1}] {2}: {3}",
                DateTime.Now, level, category, message);
            lock (_lock)
            {
                try
                {
                    // The directory is created on every write, so a deleted log folder is
                    // recreated. Only IO and access errors are swallowed, so such a failed write
                    // drops the record without throwing.
                    Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(LogFile)));
                    File.AppendAllText(LogFile, line + Environment.NewLine, Encoding.UTF8);
                }
                catch (IOException)
                {
                    // ログが書けなくても処理は続ける
                }
                catch (UnauthorizedAccessException)
                {
                }
            }
        }

        #endregion
    }
}
