/*
 * Immutable result holders for the catalog-info CGI calls. Each Data class pairs a
 * CatalogInfoCallCgiResult with the parsed item or items, and each Item class holds one entry's
 * values, set only by its constructor. HdrInfoItem, NetworkMicInfoItem and SummerInfoItem reject
 * bad input with ArgumentException. The Data classes store whatever collection or item they are
 * given, null included, without copying it.
 */
using System;
using System.Collections.ObjectModel;

namespace Lorvolin.Bus.Asx.FW.CgiLib
{
    /// <summary>
    /// カタログ情報取得 CGI の結果 (各ファイルの綴りをすべて持つ。成功の綴りは同じ値)
    /// </summary>
    public enum CatalogInfoCallCgiResult
    {
        /// <summary>
        /// Other is 0, the enum's default, so an unassigned result field reads as Other.
        /// </summary>
        Other = 0,
        /// <summary>
        /// OK, Ok, Success, SUCCESS, SUCCESSFULLY and CGIRET_SUCCESS are all the value 1, so
        /// comparing a result with any of them gives the same answer. ToString on 1 may return any
        /// one of these names.
        /// </summary>
        OK = 1,
        Ok = 1,
        Success = 1,
        SUCCESS = 1,
        SUCCESSFULLY = 1,
        CGIRET_SUCCESS = 1,
        /// <summary>
        /// Each name from NG onward has its own value, numbered 2 to 18 without gaps, so only value
        /// 1 means success.
        /// </summary>
        NG = 2,
        Registered = 3,
        CgiErr = 4,
        CgiSuccessButCatalogMatchErr = 5,
        CGIRET_TIMEOUT = 6,
        CGIRET_FAIL = 7,
        CGIRET_NON = 8,
        Timeout = 9,
        Exception = 10,
        AeLoginError = 11,
        AUTHENTICATION_ERR = 12,
        CONNECT_ERR = 13,
        CONCURRENT_ACCESS_LIMIT = 14,
        FAILED = 15,
        ERROR_ANALYZE = 16,
        ERROR_HTTPAUTH = 17,
        ERROR_FORBIDDEN = 18,
    }

    /// <summary>
    /// タイムゾーン種別
    /// </summary>
    public enum TimeZoneType
    {
        /// <summary>
        /// TZ_9 is the only named value; casting any other integer to TimeZoneType still compiles
        /// but gives an unnamed value.
        /// </summary>
        TZ_9 = 9,
    }

    #region HDR

    /// <summary>
    /// HDR 情報 (カメラ 1 台分)
    /// </summary>
    public class HdrInfoItem
    {
        public HdrInfoItem(short ch, string liveRate, string liveComp, string camType, string camTitle, string camModel,
            string camAdd, string camHport, string camUser, string camPwd, string audioBitrate, string audioInterval, string camAth)
        {
            // Only the channel is checked: it must be 1 or more. Any string argument may be null.
            if (ch < 1)
            {
                throw new ArgumentException("ch");
            }
            Channel = ch;
            LiveRate = liveRate;
            LiveComp = liveComp;
            CamType = camType;
            CamTitle = camTitle;
            CamModel = camModel;
            CamAdd = camAdd;
            CamHport = camHport;
            CamUser = camUser;
            CamPwd = camPwd;
            AudioBitrate = audioBitrate;
            AudioInterval = audioInterval;
            CamAth = camAth;
        }

        /// <summary>
        /// Every property has a private setter that only the constructor uses, so an item never
        /// changes after it is built.
        /// </summary>
        public short Channel { get; private set; }
        public string LiveRate { get; private set; }
        public string LiveComp { get; private set; }
        public string CamType { get; private set; }
        public string CamTitle { get; private set; }
        public string CamModel { get; private set; }
        public string CamAdd { get; private set; }
        public string CamHport { get; private set; }
        public string CamUser { get; private set; }
        public string CamPwd { get; private set; }
        public string AudioBitrate { get; private set; }
        public string AudioInterval { get; private set; }
        public string CamAth { get; private set; }
    }

    /// <summary>
    /// HDR 情報 (カメラテーブル)
    /// </summary>
    public class HdrInfoData
    {
        /// <summary>
        /// The collection is stored by reference, not copied. Items added to it later by the caller
        /// show up through Items.
        /// </summary>
        public HdrInfoData(CatalogInfoCallCgiResult result, Collection<HdrInfoItem> items)
        {
            Result = result;
            Items = items;
        }

        public CatalogInfoCallCgiResult Result { get; private set; }
        public Collection<HdrInfoItem> Items { get; private set; }
    }

    #endregion

    #region ネットワークマイク

    /// <summary>
    /// ネットワークマイク情報 (1 台分)
    /// </summary>
    public class NetworkMicInfoItem
    {
        public NetworkMicInfoItem(short siteId, string name, string address, string httpPort, string mic)
        {
            // siteId must be at least 1, and address, httpPort and mic must not be null; name
            // alone may be null. Every failed check throws the same message, which does not say
            // which argument was wrong.
            if (siteId < 1 || address == null || httpPort == null || mic == null)
            {
                throw new ArgumentException("NetworkMicInfoItem");
            }
            SiteId = siteId;
            Name = name;
            Address = address;
            HttpPort = httpPort;
            Mic = mic;
        }

        public short SiteId { get; private set; }
        public string Name { get; private set; }
        public string Address { get; private set; }
        public string HttpPort { get; private set; }
        public string Mic { get; private set; }
    }

    /// <summary>
    /// ネットワークマイク情報
    /// </summary>
    public class NetworkMicInfoData
    {
        public NetworkMicInfoData(CatalogInfoCallCgiResult result, Collection<NetworkMicInfoItem> items)
        {
            Result = result;
            Items = items;
        }

        public CatalogInfoCallCgiResult Result { get; private set; }
        public Collection<NetworkMicInfoItem> Items { get; private set; }
    }

    #endregion

    #region サマータイム

    /// <summary>
    /// サマータイム・タイムゾーン情報
    /// </summary>
    public class SummerInfoItem
    {
        /// <param name="tmz">タイムゾーン</param>
        /// <param name="sTime">サマータイム設定</param>
        /// <param name="on">開始日時 [10][年,月,日,時,分]</param>
        /// <param name="off">終了日時 [10][年,月,日,時,分]</param>
        /// <param name="tmzs">チャンネル毎のタイムゾーン [128]</param>
        /// <param name="timeZoneType">タイムゾーン種別</param>
        public SummerInfoItem(string tmz, string sTime, string[][] on, string[][] off, string[] tmzs, TimeZoneType timeZoneType)
        {
            // tmzs must also hold no null element. Array.IndexOf returns -1 when there is none:
            // {"9","9"} passes, but {"9",null} gives 1 and throws. The rows of on and off, and the
            // array lengths, are not checked.
            if (tmz == null || sTime == null || on == null || off == null || tmzs == null
                || Array.IndexOf(tmzs, null) >= 0)
            {
                throw new ArgumentException("SummerInfoItem");
            }
            Tmz = tmz;
            STime = sTime;
            // on, off and tmzs keep the caller's arrays. Changing their elements later, through
            // the caller's reference or through these getters, changes what this item returns.
            On = on;
            Off = off;
            Tmzs = tmzs;
            TimeZoneType = timeZoneType;
        }

        public string Tmz { get; private set; }
        public string STime { get; private set; }
        public string[][] On { get; private set; }
        public string[][] Off { get; private set; }
        public string[] Tmzs { get; private set; }
        public TimeZoneType TimeZoneType { get; private set; }
    }

    /// <summary>
    /// サマータイム情報
    /// </summary>
    public class SummerInfoData
    {
        /// <summary>
        /// item is not checked and may be null.
        /// </summary>
        public SummerInfoData(CatalogInfoCallCgiResult result, SummerInfoItem item)
        {
            Result = result;
            Item = item;
        }

        public CatalogInfoCallCgiResult Result { get; private set; }
        public SummerInfoItem Item { get; private set; }
    }

    #endregion

    #region 端末

    /// <summary>
    /// 接続端末情報 (1 チャンネル分)
    /// </summary>
    public class TerminalInfoItem
    {
        /// <summary>
        /// Unlike HdrInfoItem, the channel has no range check, so 0 or a negative value is
        /// accepted.
        /// </summary>
        public TerminalInfoItem(int channel, ulong userId)
        {
            Channel = channel;
            UserId = userId;
        }

        public int Channel { get; private set; }
        public ulong UserId { get; private set; }
    }

    /// <summary>
    /// 接続端末情報
    /// </summary>
    public class TerminalInfoData
    {
        public TerminalInfoData(CatalogInfoCallCgiResult result, Collection<TerminalInfoItem> items)
        {
            Result = result;
            Items = items;
        }

        public CatalogInfoCallCgiResult Result { get; private set; }
        public Collection<TerminalInfoItem> Items { get; private set; }
    }

    #endregion

    #region ノード・N3 ダウンロード・セキュア情報

    /// <summary>
    /// サーバーノード情報
    /// </summary>
    public class ServerNodeInfoData
    {
        /// <summary>
        /// Item is typed object, so callers must cast it to the type they expect. The node fields
        /// are stored without checks.
        /// </summary>
        public ServerNodeInfoData(CatalogInfoCallCgiResult result, object item, string nodeName, int nodeNo, int nodeCount, string address)
        {
            Result = result;
            Item = item;
            NodeName = nodeName;
            NodeNo = nodeNo;
            NodeCount = nodeCount;
            Address = address;
        }

        public CatalogInfoCallCgiResult Result { get; private set; }
        public object Item { get; private set; }
        public string NodeName { get; private set; }
        public int NodeNo { get; private set; }
        public int NodeCount { get; private set; }
        public string Address { get; private set; }
    }

    /// <summary>
    /// N3 ダウンロード情報 (応答本文)
    /// </summary>
    public class N3DlItem
    {
        /// <summary>
        /// The byte array is kept by reference. Writes to it after construction change Body.
        /// </summary>
        public N3DlItem(byte[] body)
        {
            Body = body;
        }

        public byte[] Body { get; private set; }
    }

    /// <summary>
    /// N3 ダウンロード情報
    /// </summary>
    public class N3DlData
    {
        public N3DlData(CatalogInfoCallCgiResult result, Collection<N3DlItem> items)
        {
            Result = result;
            Items = items;
        }

        public CatalogInfoCallCgiResult Result { get; private set; }
        public Collection<N3DlItem> Items { get; private set; }
    }

    /// <summary>
    /// セキュア通信情報
    /// </summary>
    public class GetSecureInfoData
    {
        /// <summary>
        /// セキュア通信情報の項目
        /// </summary>
        public class SecureInfoItem
        {
            /// <summary>
            /// The port is stored as given, with no range check.
            /// </summary>
            public SecureInfoItem(int secHttpsPort)
            {
                SecHttpsPort = secHttpsPort;
            }

            /// <summary>HTTPS ポート</summary>
            public int SecHttpsPort { get; private set; }
        }

        public GetSecureInfoData(CatalogInfoCallCgiResult result, SecureInfoItem item)
        {
            Result = result;
            Item = item;
        }

        public CatalogInfoCallCgiResult Result { get; private set; }
        public SecureInfoItem Item { get; private set; }
    }

    #endregion
}
