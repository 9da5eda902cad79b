/*
 * Wraps a download response in an N3DlData that always holds exactly one N3DlItem. Status 200
 * passes the body through with result OK. Status 204 passes the body through but leaves the result
 * at Other. Any other status gives an item built from null with result Other.
 */
using Lorvolin.Bus.Asx.FW.CgiLib;
using System.Collections.ObjectModel;
using System.Net;

namespace Lorvolin.Bus.Asx.Logic.Equipments.Nx400
{
    /// <summary>
    /// N3 ダウンロードCGI結果情報クラス
    /// </summary>
    public class N3DlCgiRetAnalyzer : ICgiDlRetAnalyzer
    {
        /// <summary>
        /// リターン解析
        /// </summary>
        /// <param name="cgi">CGIのURL</param>
        /// <param name="httpBody">HTTPのコンテンツ本体</param>
        /// <param name="statusCode">statusCode</param>
        /// <param name="authenticationErr">認証エラー</param>
        /// <returns>解析結果</returns>
        public object Analyze(string cgi, byte[] httpBody, HttpStatusCode statusCode, bool authenticationErr)
        {
            // Only a 200 status upgrades this value.
            CatalogInfoCallCgiResult result = CatalogInfoCallCgiResult.Other;
            Collection<N3DlItem> items = null;

            // 受信アイテムを取得
            if (statusCode == HttpStatusCode.OK)
            {
                items = new Collection<N3DlItem>();
                N3DlItem item = new N3DlItem(httpBody);
                items.Add(item);
                result = CatalogInfoCallCgiResult.OK;
            }

            // 受信アイテムを取得
            if (statusCode == HttpStatusCode.NoContent)
            {
                items = new Collection<N3DlItem>();
                N3DlItem item = new N3DlItem(httpBody);
                items.Add(item);
            }

            // Reached for every status other than 200 and 204, so the returned collection is never
            // empty.
            if (items == null)
            {
                items = new Collection<N3DlItem>();
                N3DlItem item = new N3DlItem(null);
                items.Add(item);
            }

            return new N3DlData(result, items);
        }
    }
}
