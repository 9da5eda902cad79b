/*
 * Holds the result of a failover query. FailOverInfoItem carries the mode, the NVR index, the
 * status and a map of master NVR addresses. FailOverInfoData pairs one such item with the CGI call
 * result that produced it.
 */
using System.Collections.Generic;
using Lorvolin.Bus.Asx.FW.CgiLib;

namespace Lorvolin.Bus.Asx.Logic.Equipments.Common
{
    /// <summary>
    /// フェイルオーバー情報の項目
    /// </summary>
    public class FailOverInfoItem
    {
        /// <summary>
        /// NvrList is created here because its setter is private: callers fill the existing
        /// dictionary instead of replacing it, and it starts empty, never null.
        /// </summary>
        public FailOverInfoItem()
        {
            NvrList = new Dictionary<int, string>();
        }

        /// <summary>フェイルオーバーモード</summary>
        public FailOverMode Mode { get; set; }
        /// <summary>NVR インデックス (0:スレーブ 1-5:マスター)</summary>
        public int NVRIndex { get; set; }
        /// <summary>フェイルオーバー状態</summary>
        public FailOverStatus FailOverStatus { get; set; }
        /// <summary>マスター NVR の IP (1-5)</summary>
        public Dictionary<int, string> NvrList { get; private set; }
    }

    /// <summary>
    /// フェイルオーバー情報
    /// </summary>
    public class FailOverInfoData
    {
        /// <summary>
        /// Both arguments are stored as given, with no null check.
        /// </summary>
        public FailOverInfoData(CatalogInfoCallCgiResult result, FailOverInfoItem item)
        {
            Result = result;
            Item = item;
        }

        public CatalogInfoCallCgiResult Result { get; private set; }
        public FailOverInfoItem Item { get; private set; }
    }
}
