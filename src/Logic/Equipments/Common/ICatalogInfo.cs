using Lorvolin.Bus.Asx.FW.CgiLib;

namespace Lorvolin.Bus.Asx.Logic.Equipments.Common
{
    /// <summary>
    /// 録画機のカタログ情報 (HDR、サマータイム、接続端末、ノード、ネットワークマイク、フェイルオーバー) を取得する
    /// </summary>
    public interface ICatalogInfo
    {
        /// <summary>HDR 情報 (カメラテーブル) を取得する</summary>
        HdrInfoData GetHdrInfo(HttpConnection connection, string dispCatalogName, string catalogName, GetSecureInfoData getSecureInfoData, string camName);

        /// <summary>サマータイム・タイムゾーン情報を取得する</summary>
        SummerInfoData GetSummerInfo(HttpConnection connection);

        /// <summary>接続端末情報を取得する</summary>
        TerminalInfoData GetTerminalInfo(HttpConnection connection);

        /// <summary>ノード情報を取得する</summary>
        ServerNodeInfoData GetNodeInfo(HttpConnection connection);

        /// <summary>ネットワークマイク情報を取得する</summary>
        NetworkMicInfoData GetNetworkMicInfo(HttpConnection connection, GetSecureInfoData getSecureInfoData);

        /// <summary>フェイルオーバー情報を取得する</summary>
        FailOverInfoData GetFailOverInfo(HttpConnection connection);
    }
}
