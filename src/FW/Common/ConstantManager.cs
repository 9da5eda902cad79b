/*
 * Loads key/value constants from Data\Constants.xml beside the assembly when the singleton is
 * first created, and serves them as strings or integers. It can also check this machine against a
 * required OS version or memory size. LoadFile reads Key and Value attributes and is shared with
 * TimelineManager. A missing file or bad XML throws during type initialization, so first access
 * fails with TypeInitializationException.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;
using System.Xml;

namespace Lorvolin.Bus.Asx.FW.Common
{
    /// <summary>
    /// 定数管理 (Data\Constants.xml の Constant 要素を読む)
    /// </summary>
    public class ConstantManager
    {
        #region ProductLineType

        /// <summary>
        /// 製品ラインアップ
        /// </summary>
        public enum ProductLineType
        {
            /// <summary>
            /// Lineup casts the parsed integer, so a number with no member name is accepted as is.
            /// </summary>
            NX290 = 290,
            NX300 = 300,
        }

        #endregion

        #region private field

        /// <summary>
        /// The static initializer runs the private constructor once; the CLR serializes type
        /// initialization across threads.
        /// </summary>
        private static readonly ConstantManager _instance = new ConstantManager();
        private readonly Dictionary<string, string> _constants;

        #endregion

        #region constructor

        private ConstantManager()
        {
            _constants = LoadFile(Path.Combine(GetAssemblyPath(), "Data", "Constants.xml"), "Constant");
        }

        #endregion

        #region public property

        /// <summary>インスタンス</summary>
        public static ConstantManager Instance
        {
            get { return _instance; }
        }

        /// <summary>製品ラインアップ (定数 Lineup)</summary>
        public static ProductLineType Lineup
        {
            // A missing key throws KeyNotFoundException; a non-numeric value throws
            // FormatException.
            get { return (ProductLineType)_instance.GetAsInt("Lineup"); }
        }

        #endregion

        #region public method

        /// <summary>
        /// 定数を整数で取得する
        /// </summary>
        /// <exception cref="KeyNotFoundException">定数が無い</exception>
        public int GetAsInt(string key)
        {
            // int.Parse uses the current culture and throws FormatException or OverflowException
            // on a bad value.
            return int.Parse(GetAsString(key));
        }

        /// <summary>
        /// 定数を文字列で取得する
        /// </summary>
        /// <exception cref="KeyNotFoundException">定数が無い</exception>
        public string GetAsString(string key)
        {
            string value;
            if (!_constants.TryGetValue(key, out value))
            {
                throw new KeyNotFoundException("Constant not found: " + key);
            }
            return value;
        }

        /// <summary>
        /// OS のバージョンが定数の値 (例 "6.1") 以上か
        /// </summary>
        /// <returns>1:以上 0:未満</returns>
        public int CheckOSVersion(string version)
        {
            Version required;
            // A null or unparsable version returns 0, the same as not met. Undefined parts compare
            // lower, so OS 6.1.7601 against "6.1" returns 1.
            if (!Version.TryParse(version, out required))
            {
                return 0;
            }
            return Environment.OSVersion.Version >= required ? 1 : 0;
        }

        /// <summary>
        /// 物理メモリ (KB) が定数の値以上か
        /// </summary>
        /// <returns>1:以上 0:未満</returns>
        public int CheckTotalVisibleMemorySize(string size)
        {
            long required;
            // Both sides are in KB. An unparsable size returns 0.
            if (!long.TryParse(size, out required))
            {
                return 0;
            }
            return GetTotalVisibleMemorySize() >= required ? 1 : 0;
        }

        /// <summary>
        /// アセンブリのフォルダ
        /// </summary>
        public static string GetAssemblyPath()
        {
            return Path.GetDirectoryName(new Uri(typeof(ConstantManager).Assembly.CodeBase).LocalPath);
        }

        /// <summary>
        /// key/value 形式の設定ファイルを読む
        /// </summary>
        /// <param name="file">ファイル</param>
        /// <param name="element">要素名 (Key, Value 属性を持つ)</param>
        internal static Dictionary<string, string> LoadFile(string file, string element)
        {
            Dictionary<string, string> values = new Dictionary<string, string>();
            XmlDocument doc = new XmlDocument();
            doc.Load(file);
            foreach (XmlElement e in doc.DocumentElement.GetElementsByTagName(element))
            {
                // For a duplicated Key the later value wins; a missing attribute reads as "".
                values[e.GetAttribute("Key")] = e.GetAttribute("Value");
            }
            return values;
        }

        #endregion

        #region private method

        [StructLayout(LayoutKind.Sequential)]
        private class MemoryStatusEx
        {
            /// <summary>
            /// dwLength must hold the structure size before the call. It is a class, so [In, Out]
            /// copies the results back into this object.
            /// </summary>
            public uint dwLength = (uint)Marshal.SizeOf(typeof(MemoryStatusEx));
            public uint dwMemoryLoad;
            public ulong ullTotalPhys;
            public ulong ullAvailPhys;
            public ulong ullTotalPageFile;
            public ulong ullAvailPageFile;
            public ulong ullTotalVirtual;
            public ulong ullAvailVirtual;
            public ulong ullAvailExtendedVirtual;
        }

        [DllImport("kernel32.dll", SetLastError = true)]
        private static extern bool GlobalMemoryStatusEx([In, Out] MemoryStatusEx buffer);

        private static long GetTotalVisibleMemorySize()
        {
            // MemTotal in /proc/meminfo is in kB. For "MemTotal:   16316412 kB", Substring(9)
            // drops the label, and trimming and splitting leave "16316412". If no MemTotal line is
            // found, the code falls back to GlobalMemoryStatusEx.
            if (File.Exists("/proc/meminfo"))
            {
                foreach (string line in File.ReadAllLines("/proc/meminfo"))
                {
                    if (line.StartsWith("MemTotal:", StringComparison.Ordinal))
                    {
                        return long.Parse(line.Substring(9).Trim().Split(' ')[0]);
                    }
                }
            }
            MemoryStatusEx status = new MemoryStatusEx();
            // Bytes divided by 1024 give KB, matching the /proc path. A failed call returns 0,
            // which fails any positive requirement.
            return GlobalMemoryStatusEx(status) ? (long)(status.ullTotalPhys / 1024) : 0;
        }

        #endregion
    }
}
