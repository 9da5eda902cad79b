/*
 * Turns the plain-text reply of the Nx400 failover-check CGI into a FailOverInfoData result.
 * Analyze strips HTML tags and splits the rest into key=value lines. It then requires, in order, a
 * valid FAILOVER_MODE, a FAILOVER value naming the slave or one of five masters, and addresses for
 * all five MASTER_NVR keys. If any of these is missing the result is ERROR_ANALYZE with no item.
 * From the mode and index it derives the status: mode off gives ActiveMaster, index 0 gives
 * StandbyMaster, and anything else gives ActiveSlave. HTTP 404 means failover was unset on the
 * device and still carries an item, while other error statuses carry none.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Text.RegularExpressions;


using Lorvolin.Bus.Asx.FW.CgiLib;
using Lorvolin.Bus.Asx.FW.APLogLib;


using  Lorvolin.Bus.Asx.Logic.Equipments.Common;

namespace Lorvolin.Bus.Asx.Logic.Equipments.Nx400
{
	/// <summary>
	/// フェイルオーバー情報取得 返答解析クラス
	/// </summary>
	public class FailOverInfoRetAnalyzer : ICgiRetAnalyzer
	{
		#region 固定値

		private const string FAILOVER_MODE = "FAILOVER_MODE";				// フェイルオーバーモード情報
		private const string FAILOVER_MODE_ON = "on";						// フェイルオーバーON
		private const string FAILOVER_MODE_OFF = "off";					// フェイルオーバーOFF

		/// <summary>
		/// Its value is either SLAVE_NVR0 or one of the MASTER_NVR keys, which names the master
		/// being taken over.
		/// </summary>
		private const string FAILOVER_STATUS = "FAILOVER";					// フェイルオーバー稼動状態(SLAVE時は必ずしもインデックスが0ではなく、フェイルオーバー感知した時点の最小値)
		private const string SLAVE_NVR = "SLAVE_NVR0";						// SlaveのときはMASTER_NVR[x]がインデックスが帰らないので"SLAVE_NVR0"
		
		private const string NVR_ADDRESS_FORMAT = "MASTER_NVR{0}";			// マスタレコーダーIPアドレス情報
		/// <summary>
		/// Keys MASTER_NVR1 to MASTER_NVR5 are checked, and all five must be present for a
		/// successful parse.
		/// </summary>
		private const int MAX_NVR_COUNT = 5;								// 機器登録最大数(5つ固定)
		
		#endregion 固定値

		#region パブリックメソッド

		/// <summary>
		/// HTTPレスポンスから内容を解析してフェイルオーバー情報クラスを返す
		/// </summary>
		/// <param name="cgi">HTTPレスポンス(CGIコマンドによる返却値)</param>
		/// <param name="statusCode">HTTPステータスコード</param>
		/// <param name="authenticationErr">認証エラー</param>
		/// <returns>情報が取得できた場合は返すがそれ以外は報知用でもよいから値を返すこと</returns>
		public object Analyze(string cgi, HttpStatusCode statusCode, bool authenticationErr)
		{
			APLog.Print("Nx400", APLog.LogLevel.DEBUG, "FailOverInfoRetAnalyzer.Analyze()");

			CatalogInfoCallCgiResult result = CatalogInfoCallCgiResult.FAILED;
			// The item is created before parsing so that the 404 branch can return it with only
			// the status set.
			FailOverInfoItem failOverInfo = new FailOverInfoItem();
			
			if (HttpStatusCode.OK == statusCode)
			{
				#region 返答解析

				// An empty dictionary means the reply had no key=value lines left after the tags
				// were stripped.
				Dictionary<string, string> dic = SplitString(ClearHtmlTag(cgi));
				if (dic.Count > 0)
				{
					FailOverMode mode = FailOverMode.OFF;
					if (CheckFailOverMode(dic, ref mode))
					{
						failOverInfo.Mode = mode;

						int status = -1;
						if (CheckFailOverStatus(dic, ref status))
						{
							// The value is 0 for the slave marker, or 1 to 5 for a MASTER_NVR key.
							failOverInfo.NVRIndex = status;	// スレーブの場合は0、マスタの場合はマスター1～5

							// For example, mode on with FAILOVER=MASTER_NVR2 gives index 2 and
							// ActiveSlave, mode on with SLAVE_NVR0 gives StandbyMaster, and mode
							// off gives ActiveMaster whatever the index.
							if (SetFailOverNvrList(dic, ref failOverInfo))
							{
								// 稼働状態をセット
								if (failOverInfo.Mode == FailOverMode.OFF)					// フェイルオーバーモードがOFFのとき
								{
									failOverInfo.FailOverStatus = FailOverStatus.ActiveMaster;
								}
								else if (failOverInfo.NVRIndex == 0)	// フェイルオーバーモードがONでSlave正常時
								{
									failOverInfo.FailOverStatus = FailOverStatus.StandbyMaster;
								}
								else														// フェイルオーバーモードがONで最小値番目のマスタ吸い上げ時
								{
									failOverInfo.FailOverStatus = FailOverStatus.ActiveSlave;
								}

								result = CatalogInfoCallCgiResult.SUCCESS;

								return new FailOverInfoData(result, failOverInfo);
							}
						}
					}
				}

				// 何らかのレスポンスが取れなかった場合は解析エラーを返す(パーサー解析不能、予期せぬ情報)
				result = CatalogInfoCallCgiResult.ERROR_ANALYZE;

				#endregion 返答解析
			}
			else if (HttpStatusCode.Forbidden == statusCode)
			{
				// 認証失敗
				result = CatalogInfoCallCgiResult.ERROR_HTTPAUTH;
			}
			else if (HttpStatusCode.NotFound == statusCode)
			{
				// フェイルオーバーNVR側で解除を行った場合404が返ってくる
				failOverInfo.FailOverStatus = FailOverStatus.UnsetFailover;
				// The code pairs 404 with ERROR_FORBIDDEN plus an UnsetFailover item, which
				// SetFailOverInfo then applies to the equipment.
				result = CatalogInfoCallCgiResult.ERROR_FORBIDDEN;

				return new FailOverInfoData(result, failOverInfo);
			}
			else if (HttpStatusCode.RequestTimeout == statusCode)
			{
				// タイムアウト
				result = CatalogInfoCallCgiResult.FAILED;
			}
			else
			{
				// HTTP範囲外も含め、HTTPエラーでここに来る場合もresultはFAILEDとする
				result = CatalogInfoCallCgiResult.FAILED;
			}

			// エラーの場合はデータはnull
			return new FailOverInfoData(result, null);
		}

		#endregion パブリックメソッド

		#region プライベートメソッド

		/// <summary>
		/// HTMLタグ削除
		/// </summary>
		/// <param name="html">HTML文字列</param>
		/// <returns>タグを削除した文字列</returns>
		private static string ClearHtmlTag(string html)
		{
			// script要素, style要素の削除
			Regex scriptReg = new Regex("<(no)?script.*?script>",
				RegexOptions.Singleline | RegexOptions.IgnoreCase);

			Regex tagReg = new Regex("<.*?>", RegexOptions.Singleline);

			string result;
			// Script and noscript elements go first so their contents do not survive as text
			// lines; the non-greedy tag pattern then removes the remaining tags, including ones
			// that span line breaks.
			result = scriptReg.Replace(html, "");
			result = tagReg.Replace(result, "");

			return result;
		}

		/// <summary>
		/// STRING分割
		/// </summary>
		/// <param name="cgiRetStr">CGI返答文字列</param>
		/// <returns>キーと値の辞書</returns>
		private static Dictionary<string, string> SplitString(string cgiRetStr)
		{
			Dictionary<string, string> dic = new Dictionary<string, string>();

			string[] lineSeparator = new string[] { "\n", "\r\n" };					// 改行

			// Empty lines are dropped, and any carriage return left on a line is removed by the
			// Trim calls below.
			string[] lines = cgiRetStr.Split(lineSeparator, StringSplitOptions.RemoveEmptyEntries);
			foreach (string line in lines)
			{
				int pos = line.IndexOf("=");
				// pos > 0 rejects lines that start with "=", which would give an empty key. The
				// split is at the first "=", so "A=b=c" gives key A and value "b=c".
				if (pos != -1 && pos > 0)
				{
					string key = line.Substring(0, pos);
					string val = line.Substring(pos + 1);
					// When a key appears twice, the first value is kept.
					if (!dic.ContainsKey(key.Trim()))
					{
						dic.Add(key.Trim(), val.Trim());
					}
				}
			}

			return dic;
		}

		#region FailOverInfoデータセット

		/// <summary>
		/// フェイルオーバーモード確認
		/// </summary>
		/// <param name="dic">CGI返答の辞書</param>
		/// <param name="mode">フェイルオーバーモード</param>
		/// <returns>取得できた場合はtrue</returns>
		private static bool CheckFailOverMode(Dictionary<string, string> dic, ref FailOverMode mode)
		{
			APLog.Print("Nx400", APLog.LogLevel.DEBUG, "FailOverInfoRetAnalyzer.CheckFailOverMode()");

			if (dic == null)
			{
				throw new ArgumentNullException("data");
			}

			if (dic.ContainsKey(FailOverInfoRetAnalyzer.FAILOVER_MODE))
			{
				string modeStr = dic[FailOverInfoRetAnalyzer.FAILOVER_MODE];
				if (!string.IsNullOrEmpty(modeStr))
				{
					// The match is exact and case-sensitive, so "ON" fails and the whole reply
					// becomes an analysis error.
					if (modeStr == FailOverInfoRetAnalyzer.FAILOVER_MODE_ON)
					{
						mode = FailOverMode.ON;
						return true;
					}
					else if (modeStr == FailOverInfoRetAnalyzer.FAILOVER_MODE_OFF)
					{
						mode = FailOverMode.OFF;
						return true;
					}
				}
			}

			return false;
		}

		/// <summary>
		/// フェイルオーバー稼動状態確認
		/// </summary>
		/// <param name="dic">CGI返答の辞書</param>
		/// <param name="status">レコーダーインデックス</param>
		/// <returns>取得できた場合はtrue</returns>
		/// <remarks>SLAVEの場合は必ずしもインデックスが0ではなく、フェイルオーバー感知した時点の最小値になる</remarks>
		private static bool CheckFailOverStatus(Dictionary<string, string> dic, ref int status)
		{
			APLog.Print("Nx400", APLog.LogLevel.DEBUG, "FailOverInfoRetAnalyzer.CheckFailOverStatus()");

			if (dic == null)
			{
				throw new ArgumentNullException("data");
			}

			if (dic.ContainsKey(FailOverInfoRetAnalyzer.FAILOVER_STATUS))
			{
				string statusStr = dic[FailOverInfoRetAnalyzer.FAILOVER_STATUS];
				// Any value other than the slave marker or MASTER_NVR1 to MASTER_NVR5 returns
				// false and leaves status at -1.
				if (statusStr == FailOverInfoRetAnalyzer.SLAVE_NVR)
				{
					// SLAVE
					status = 0;
					return true;
				}
				else
				{
					// MASTER
					for (int i = 1; i <= MAX_NVR_COUNT; i++)
					{
						// For example, "MASTER_NVR3" gives status 3.
						string key = string.Format(NVR_ADDRESS_FORMAT, i);
						if (statusStr == key)
						{
							status = i;
							return true;
						}
					}
				}
			}

			return false;
		}

		/// <summary>
		/// レコーダーIPアドレスリスト設定
		/// </summary>
		/// <param name="dic">CGI返答の辞書</param>
		/// <param name="item">フェイルオーバー情報</param>
		/// <returns>全て取得できた場合はtrue</returns>
		private static bool SetFailOverNvrList(Dictionary<string, string> dic, ref FailOverInfoItem item)
		{
			APLog.Print("Nx400", APLog.LogLevel.DEBUG, "FailOverInfoRetAnalyzer.SetFailOverNvrList()");

			if (dic == null)
			{
				throw new ArgumentNullException("data");
			}

			for (int i = 1; i <= MAX_NVR_COUNT; i++)
			{
				// A missing key returns false; any addresses already added stay in the item, but
				// Analyze then discards it and returns no item.
				string key = string.Format(NVR_ADDRESS_FORMAT, i);
				if (dic.ContainsKey(key))
				{
					string ipAdr = dic[key];
					// SplitString never stores null values, so an empty address is accepted here.
					if(ipAdr != null)
					{
						// Add throws on a duplicate key; each Analyze call starts with a new item,
						// so every key is added only once.
						item.NvrList.Add(i, ipAdr);
					}
					else
					{
						return false;
					}
				}
				else
				{
					return false;
				}
			}

			return true;
		}

		#endregion FailOverInfoデータセット

		#endregion プライベートメソッド
	}
}
