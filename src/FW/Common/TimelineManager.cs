/*
 * Reads the Timeline elements of Data\Timeline.xml next to the assembly once, when the singleton
 * is created, through ConstantManager.LoadFile. It returns the values as integers on request.
 */
using System.Collections.Generic;
using System.IO;

namespace Lorvolin.Bus.Asx.FW.Common
{
    /// <summary>
    /// タイムライン (アーカイブ収集) 設定管理 (Data\Timeline.xml の Timeline 要素を読む)
    /// </summary>
    public class TimelineManager
    {
        #region private field

        private static readonly TimelineManager _instance = new TimelineManager();
        private readonly Dictionary<string, string> _values;

        #endregion

        #region constructor

        private TimelineManager()
        {
            _values = ConstantManager.LoadFile(Path.Combine(ConstantManager.GetAssemblyPath(), "Data", "Timeline.xml"), "Timeline");
        }

        #endregion

        #region public property

        /// <summary>インスタンス</summary>
        public static TimelineManager Instance
        {
            get { return _instance; }
        }

        #endregion

        #region public method

        /// <summary>
        /// 設定値を整数で取得する
        /// </summary>
        /// <exception cref="KeyNotFoundException">設定が無い</exception>
        public int GetAsInt(string key)
        {
            string value;
            if (!_values.TryGetValue(key, out value))
            {
                throw new KeyNotFoundException("Timeline setting not found: " + key);
            }
            // A missing key throws KeyNotFoundException; a non-integer value throws
            // FormatException from int.Parse.
            return int.Parse(value);
        }

        #endregion
    }
}
