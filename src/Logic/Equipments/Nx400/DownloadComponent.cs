/*
 * Builds recorder file names for a time range, then fetches those files over FTP from an NX400
 * recorder into a local folder. GetDownloadFileNames and GetDownloadInfoFileNames split the range
 * into chunks and clear the stop flag. StartDownloadFiles turns the names into FTP URLs and .tmp
 * save paths, then runs FtpDownloadThread asynchronously, which reports progress through events
 * marshalled by a hidden control. SvStartDownloadFiles does the same kind of transfer
 * synchronously and returns a result code. Before any transfer, SendFtpOnCgi logs on and calls a
 * CGI on the recorder. Each file is written as name.tmp and renamed only after its checks pass,
 * and the shared _stopFlg set by the stop methods is polled between files, between attempts and
 * between buffer reads.
 */
using System;
using System.Collections.ObjectModel;
using System.Collections.Generic;
using System.Windows.Forms;
using Lorvolin.Bus.Asx.FW.Common;
using Lorvolin.Bus.Asx.FW.Equipments;
using Lorvolin.Bus.Asx.FW.Exceptions;
using Lorvolin.Bus.Asx.FW.ExceptionLib;
using Lorvolin.Bus.Asx.FW.DateLib;
using Lorvolin.Bus.Asx.FW.APLogLib;
using Lorvolin.Bus.Asx.Logic.AccountRemoteObject;
using Lorvolin.Bus.Asx.Logic.ASDBRemoteObject;
using Lorvolin.Bus.Asx.Logic.Equipments.Common;
using System.Net;
using System.IO;
using System.Text;
using System.Globalization;
using Lorvolin.Bus.Asx.Logic.NetworkMicRemoteObject;
using Lorvolin.Bus.Asx.Logic.RegistryRemoteObject;
using Lorvolin.Bus.Asx.FW.UtilLib;
using Lorvolin.Bus.Asx.FW.CgiLib;

namespace Lorvolin.Bus.Asx.Logic.Equipments.Nx400
{
	/// <summary>
	///  資源制御機器ダウンロードコンポーネント（NX400）
	/// </summary>
	public class DownloadComponent : IDisposable, IFtpDownload, ICommand
	{
		/// <summary>非同期ステータス</summary>
		protected System.IAsyncResult _asynResult;

		/// <summary>デバイスNX400</summary>
		protected Nx400Component _equipment;
		/// <summary>ストップフラグ</summary>
		protected bool _stopFlg;
		/// <summary>ダウンロードイベント用コントロール</summary>
		private EventControl _eventCtrl;

		/// <summary>n3r,n3aのタイムオーバー(ms)</summary>
		protected int _ftpTimeout = 10000;
		/// <summary>n3nのタイムオーバー(ms)</summary>
		protected int _ftpN3nTimeout = 10000;
        /// <summary>n3nの分割取得間隔(ms)</summary>
        protected int _getN3nSplitInterval;
		/// <summary>n3r,n3a,n3nの繰返し回数</summary>
		protected int _ftpDownloadMaxRetryCount = 2;
		/// <summary>n3r,n3a,n3nのリトライ間隔(ms)</summary>
		protected int _ftpDownloadMaxRetryInterval = 1000;
        /// <summary>n3r,n3a,n3nの繰返し回数(TL)</summary>
        protected int _ftpDownloadMaxRetryCountForTL = 2;
		/// <summary>
        /// TL使用時のリトライ間隔時間(sec)
        /// </summary>
        private int _collectRetryInterval = 0;
		/// <summary>終了ファイルの拡張子</summary>
		protected const string EndFileName = ".tmp";
		/// <summary>映像ファイルの拡張子</summary>
		private const string ImageFileExtension = ".n3r";
        /// <summary>mp4映像ファイルの拡張子</summary>
		private const string ImageFileExtensionMP4 = ".mp4";
		/// <summary>映像情報ファイルの拡張子</summary>
		private const string ImageInfoExtension = ".n3n";
		/// <summary>音声ファイルの拡張子</summary>
		private const string AudioFileExtension = ".n3a";
		/// <summary>NX403ダウンロード時の文字列置換え文字列＆状態判定用</summary>
		protected const string DownloadFiltering = "_00_00_00";
        /// <summary>NX403ダウンロード時の文字列置換え文字列＆状態判定用</summary>
        protected const string DownloadFilteringSD = "_80_00_00";
		/// <summary>NX403ダウンロード時の文字列置換え文字列＆保存ファイル名用</summary>
		protected const string FilteringSD = "_SD";
		/// <summary>NX403ダウンロードサーバ上のディレクトリ</summary>
		private const string DownloadDirectoryName = "/MASTER_DATA/";
		/// <summary>ビューアのファイル名</summary>
		protected const string ViewerName = "/n3vsetupnx.exe";
		/// <summary>ビューアのバイナリ格納フォルダ</summary>
		protected const string ViewerDir = "/Viewer";
		/// <summary>最小ファイルサイズの限界値（クランプされたファイルの判定用）</summary>
		protected const long MinimumFileSize = 2048;
		/// <summary>最大ダウンロード時間</summary>
		private string _maxDownLoadTime = "1000";
		/// <summary>情報ファイル最大ダウンロード時間</summary>
		private string _maxInfoDownLoadTime = "3000";

		/// <summary>ダウンロードイベント</summary>
		public event EventHandler<DownloadEventArgs> DownloadEvent;
		/// <summary>ダウンロードファイナルイベント</summary>
		public event EventHandler<DownloadFinalEventArgs> DownloadFinalEvent;

		/// <summary>
		/// イベント発行用のコントロールクラス
		/// </summary>
		private class EventControl : Control
		{
			/// <summary>
			/// CreateControl creates the control on the constructing thread, so BeginInvoke in
			/// FtpDownloadEvent and FtpDownloadFinalEvent can post handlers back to the thread that
			/// built this DownloadComponent.
			/// </summary>
			public EventControl()
			{
				CreateControl();
			}
		}

		/// <summary>
		///  コンストラクタ
		/// </summary>
		/// <param name="equipment">デバイス</param>
		public DownloadComponent(IEquipment equipment)
		{
			// The cast throws InvalidCastException for equipment that is not an Nx400Component. A
			// null equipment passes through and only skips the per-device settings below.
			_equipment = ( Nx400Component )equipment;
			// Created here, so the events raised from the download thread run on this constructing
			// thread, which must process window messages for the handlers to run.
			_eventCtrl = new EventControl();

			if( _equipment != null )
			{
				// 機器種別情報の取得
				if( !string.IsNullOrEmpty( _equipment.EquipmentType.GetInfo( "FtpDownloadTimeout" ) ) )
				{
					// int.Parse throws FormatException on a non-numeric setting, which aborts
					// construction. A missing or empty value keeps the 10000 ms default.
					_ftpTimeout = int.Parse( _equipment.EquipmentType.GetInfo( "FtpDownloadTimeout" ) );
				}

				// TimelineManager情報の取得
				_ftpN3nTimeout = TimelineManager.Instance.GetAsInt( "FtpN3nDownloadTimeout" );
				// This is the pause in milliseconds that SvStartDownloadFiles sleeps after every
				// file. It stays 0 when no equipment is given, because it is only read inside this
				// block.
				_getN3nSplitInterval = TimelineManager.Instance.GetAsInt( "getN3nSplitInterval" );

				if( !string.IsNullOrEmpty( _equipment.EquipmentType.GetInfo( "FtpDownloadMaxRetryCount" ) ) )
				{
					// This sets how many extra attempts FtpDownloadThread makes after the first,
					// so the default of 2 gives three attempts per file.
					_ftpDownloadMaxRetryCount = int.Parse( _equipment.EquipmentType.GetInfo( "FtpDownloadMaxRetryCount" ) );
				}

				if( !string.IsNullOrEmpty( _equipment.EquipmentType.GetInfo( "FtpDownloadMaxRetryInterval" ) ) )
				{
					// This is the sleep in milliseconds after each failed attempt in
					// FtpDownloadThread. SvStartDownloadFiles does not use it.
					_ftpDownloadMaxRetryInterval = int.Parse( _equipment.EquipmentType.GetInfo( "FtpDownloadMaxRetryInterval" ) );
				}
			}

			// SvStartDownloadFiles makes this many attempts plus one. Any value below 0 or above 9
			// is replaced by 3, which gives four attempts.
			_ftpDownloadMaxRetryCountForTL = TimelineManager.Instance.GetAsInt( "CollectRetryMax" );
			if( _ftpDownloadMaxRetryCountForTL < 0 || _ftpDownloadMaxRetryCountForTL >= 10 )
			{
				_ftpDownloadMaxRetryCountForTL = 3;
			}
            // TL使用時のリトライ間隔時間
            _collectRetryInterval = TimelineManager.Instance.GetAsInt("CollectRetryInterval");
            // This is the wait in seconds between SvStartDownloadFiles attempts. Values outside 0
            // to 300 fall back to 30, which becomes a 30000 ms sleep.
            if (_collectRetryInterval < 0 || _collectRetryInterval > 300)
            {
                _collectRetryInterval = 30;
            }
		}

		/// <summary>
		/// ダウンロード中イベント発行
		/// </summary>
		/// <param name="downloadEventArgs">DownloadEventArgs</param>
		private void AsyncFtpDownloadEvent( DownloadEventArgs downloadEventArgs )
		{
			// This runs on the EventControl's thread through BeginInvoke. If nothing is
			// subscribed, the notification is dropped without error.
			if( DownloadEvent != null )
			{
				DownloadEvent( this, downloadEventArgs );
			}
		}

		/// <summary>
		/// ダウンロード終了イベント発行
		/// </summary>
		/// <param name="downloadFinalEventArgs">DownloadFinalEventArgs</param>
		private void AsyncFtpDownloadFinalEvent( DownloadFinalEventArgs downloadFinalEventArgs )
		{
			if( DownloadFinalEvent != null )
			{
				DownloadFinalEvent( this, downloadFinalEventArgs );
			}
		}

		/// <summary>
		/// ダウンロード中イベント発火
		/// </summary>
		/// <param name="downloadEventArgs">DownloadEventArgs</param>
		protected void FtpDownloadEvent( DownloadEventArgs downloadEventArgs )
		{
			// BeginInvoke returns at once, so slow handlers never hold up the download thread, and
			// the notifications are queued to the control's thread in the order they are posted.
			_eventCtrl.BeginInvoke( new AsyncDownloadEvent( AsyncFtpDownloadEvent ), new object[] { downloadEventArgs } );
		}

		/// <summary>
		/// ダウンロード終了イベント発火
		/// </summary>
		/// <param name="downloadFinalEventArgs">DownloadFinalEventArgs</param>
		protected void FtpDownloadFinalEvent( DownloadFinalEventArgs downloadFinalEventArgs )
		{
			// Posted like the progress event, so on the control's thread it follows every per-file
			// event already queued for the same run.
			_eventCtrl.BeginInvoke( new AsyncDownloadFinalEvent( AsyncFtpDownloadFinalEvent ), new object[] { downloadFinalEventArgs } );
		}

		/// <summary>
		///　ダウンロードINFOファイル名取得.
		/// </summary>
		/// <param name="chNo">チャンネル番号</param>
		/// <param name="startTime">開始日時</param>
		/// <param name="endTime">終了日時</param>
		/// <param name="dir">0:定期、1:事故</param>
		/// <param name="extension">ファイル形式</param>
		/// <returns>ファイル名リスト</returns>
		public Collection<string> GetDownloadInfoFileNames( int[] chNo, AsDateTime startTime, AsDateTime endTime, int dir ,EXTENSION extension)
		{
			// The line below clears _stopFlg and re-arms downloading after StopDownloadFiles or
			// SvStopDownloadFiles. The start methods never clear it, so one of the two name
			// builders must run before a new download after a stop.
			APLog.Print( "Nx400", APLog.LogLevel.Debug, "DownLoadComponentNx400.GetDownloadInfoFileNames()" );

			//ストップフラグの初期化
			_stopFlg = false;
			// ダウンロードファイル名称格納用変数
			Collection<string> downloadFileNameList = new Collection<string>();

			// Null arguments are rejected before the try block, so they reach the caller as
			// exceptions instead of becoming an empty list.
			if( chNo == null )
			{
				throw new ArgumentNullException( "chNo" );
			}

			if( startTime == null )
			{
				throw new ArgumentNullException( "startTime" );
			}

			if( endTime == null )
			{
				throw new ArgumentNullException( "endTime" );
			}

			// 情報取得
			try
			{
				System.DateTime ST;
				System.DateTime ET;
				// For periodic recording (dir 0) the end is pulled back one minute, so
				// 10:00:00–12:30:00 becomes 10:00:00–12:29:00. A periodic range shorter than one
				// minute then ends before it starts and yields an empty list through the catch
				// below.
				if (dir == 0)
				{
					// 定期の場合
					// たまたま開始と終了が1分未満で同じ時間の場合、時間差なしで取得に行ってしまっていた
					// なので、endTimeを1分前にする
					ST = startTime.LocalTime;
					TimeSpan Delta = new TimeSpan(0, 1, 0);
					ET = new AsDateTime(endTime.Gmt - Delta, endTime.TimeZone, endTime.Summertime).LocalTime;
				}
				else
				{// 事故の場合
					ST = startTime.LocalTime;
					ET = endTime.LocalTime;
				}

				// 開始日付、終了日付チェック
				if( ET.CompareTo( ST ) < 0 )
				{
					// The catch at the end of this method handles this, so a reversed range
					// returns an empty list instead of throwing.
					throw new ArgumentException( "開始日付、終了日付が不正" );
				}

				TimeSpan t = ET - ST;
				// downloadDuration joins the whole minutes to two-digit seconds, so 149 min 5 s
				// gives "14905". The chunk suffixes below are computed in this
				// minutes-then-seconds digit form.
				int totalMinutes = ( int )t.TotalMinutes;
				// ダウンロード時間のセット
				string downloadDuration = totalMinutes.ToString() + t.Seconds.ToString( "00" );

				// ダウンロード時間取得
				int maxInfoDLDurationTime = ConstantManager.Instance.GetAsInt( "NX400FTPInfoDownloadTime" );

				// The clamped chunk length also fixes the suffix of every full chunk: 60 gives
				// "6000", and 15 gives "1500".
				if( maxInfoDLDurationTime < 1 || maxInfoDLDurationTime > 60 )
				{
					// 設定値の範囲が1～60分以外だった場合60を設定する
					maxInfoDLDurationTime = 60;
				}

				// ダウンロード検索数算出
				int downloadNum = totalMinutes / maxInfoDLDurationTime;

				// ファイル名(開始時間は数字同士で計算)
				_maxInfoDownLoadTime = maxInfoDLDurationTime.ToString( "00" ) + "00";

				// The code builds one name per channel per chunk. There are downloadNum + 1 chunks
				// starting at ST, ST+max, ST+2·max and so on, each named
				// HostName_ccc_yyMMddHHmmss_suffix.n3n with the channel padded to three digits.
				for(int chNoIndex = 0; chNoIndex < chNo.Length; chNoIndex++)
				{
					for( int downloadCount = 0; downloadCount <= downloadNum; downloadCount++ )
					{
						string strFileName = ST.AddMinutes( maxInfoDLDurationTime * downloadCount ).ToString(
								"yyMMddHHmmss", System.Globalization.CultureInfo.InvariantCulture );

						string chkStr;
						// Take ST 10:00:00, 149 minutes and max 60, so downloadNum is 2. The
						// chunks at 10:00 and 11:00 get "6000", and the last one at 12:00 gets
						// 14900 − 60·2·100 = 2900, written "2900". An exact 120-minute range gives
						// "0000" for the last chunk, which is then skipped.
						if( downloadCount == downloadNum )
						{
							// 最終回は残りの時間
							chkStr = ( int.Parse( downloadDuration ) - maxInfoDLDurationTime * downloadNum * 100 ).ToString( "0000" );
						}
						else
						{
							chkStr = _maxInfoDownLoadTime;
						}
						// 残りの時間が0分0秒の場合は取得しない
						if( ! chkStr.Equals( "0000" ) )
						{
							// The HostName cast needs _equipment to be an IndependEquipment. With
							// null equipment this throws, the catch below handles it, and the
							// method returns whatever names were added before the failure.
							downloadFileNameList.Add( ( ( IndependEquipment )_equipment ).HostName + "_" + chNo[chNoIndex].ToString( "000" ) + "_"
									+ strFileName + "_" + chkStr + ImageInfoExtension );
						}
					}
				}
			}
			catch( Exception e )
			{
				// Every failure is only logged here, including the reversed-range
				// ArgumentException, so the caller sees an empty or shortened list rather than an
				// error.
				APLog.Print( "Nx400", APLog.LogLevel.Debug, "DownLoadComponent.GetDownloadInfoFileNames() Exception ex=" + e.ToString() );
				// 戻り値なしのため上位にはシステムエラーを返さない
			}

			return downloadFileNameList;
		}

		/// <summary>
		/// ダウンロードファイル名取得.
		/// </summary>
		/// <param name="chNo">チャンネル番号</param>
		/// <param name="startTime">開始日時</param>
		/// <param name="endTime">終了日時</param>
		/// <param name="audioCheck">音声ファイルダウンロード有無</param>
		/// <param name="extension">ファイル形式</param>
		/// <returns>ファイル名リスト</returns>
		public Collection<string> GetDownloadFileNames( int[] chNo, AsDateTime startTime, AsDateTime endTime, bool audioCheck, EXTENSION extension )
		{
			APLog.Print( "Nx400", APLog.LogLevel.Debug, "DownLoadComponentNx400.GetDownloadFileNames()" );

			//ストップフラグの初期化
			_stopFlg = false;

			// ダウンロードファイル名称格納用変数
			Collection<string> downloadFileNameList = new Collection<string>();

			if( chNo == null )
			{
				throw new ArgumentNullException( "chNo" );
			}

			if( startTime == null )
			{
				throw new ArgumentNullException( "startTime" );
			}

			if( endTime == null )
			{
				throw new ArgumentNullException( "endTime" );
			}
			
			// Unlike GetDownloadInfoFileNames, the end time is used unchanged and no try block
			// wraps this method, so a reversed range throws ArgumentException to the caller.
			System.DateTime ST = startTime.LocalTime;
			System.DateTime ET = endTime.LocalTime;

			// 開始日付、終了日付チェック
			if( ET.CompareTo( ST ) < 0 )
			{
				throw new ArgumentException( "開始日付、終了日付が不正" );
                    }

            TimeSpan t = ET - ST;
			// The chunk arithmetic matches GetDownloadInfoFileNames. For 10:00:00–10:45:30 with
			// max 60, totalMinutes is 45, the duration is "4530" and downloadNum is 0, giving a
			// single name that starts at 10:00:00 and ends "_4530".
			int totalMinutes = ( int )t.TotalMinutes;
			// ダウンロード時間のセット
			string downloadDuration = totalMinutes.ToString() + t.Seconds.ToString( "00" );

			// ダウンロード時間取得
			int maxDLDurationTime = ConstantManager.Instance.GetAsInt( "NX400FTPDownloadTime" );

			if( maxDLDurationTime < 1 || maxDLDurationTime > 60 )
			{
				// 設定値の範囲が1～60分以外だった場合60を設定する
				maxDLDurationTime = 60;
			}

			// ダウンロード検索数算出
			int downloadNum = totalMinutes / maxDLDurationTime;

			// ファイル名(開始時間は数字同士で計算)
			_maxDownLoadTime = maxDLDurationTime.ToString( "00" ) + "00";
			for( int chNoIndex = 0; chNoIndex < chNo.Length; chNoIndex++ )
			{
				for( int downloadCount = 0; downloadCount <= downloadNum; downloadCount++ )
					{
					string strFileName = ST.AddMinutes(
						maxDLDurationTime * downloadCount ).ToString(
								"yyMMddHHmmss", System.Globalization.CultureInfo.InvariantCulture );

					string chkStr;
					if(downloadCount == downloadNum )
					{
					// 最終回は残りの時間
						chkStr = ( int.Parse( downloadDuration ) - maxDLDurationTime * downloadNum * 100 ).ToString( "0000" );
					}
					else
					{
						chkStr = _maxDownLoadTime;
					}
					// 残りの時間が0分0秒の場合は取得しない
					if(! chkStr.Equals("0000"))
					{
						// MP4 requests get .mp4 names and every other format gets .n3r. Only
						// RawFormat with audioCheck also adds an .n3a name for the same chunk,
						// which gives two entries per chunk.
						if(extension == EXTENSION.Mp4Format)
						{
							downloadFileNameList.Add( ( ( IndependEquipment )_equipment ).HostName + "_" + chNo[chNoIndex].ToString( "000" ) + "_"
									+ strFileName + "_" + chkStr + ImageFileExtensionMP4);
						}
						else
						{
							downloadFileNameList.Add( ( ( IndependEquipment )_equipment ).HostName + "_" + chNo[chNoIndex].ToString( "000" ) + "_"
									+ strFileName + "_" + chkStr + ImageFileExtension );
						}

						// 定期、アラーム録画
						if(extension == EXTENSION.RawFormat	)
						{
							if(audioCheck)
							{
							downloadFileNameList.Add( ( ( IndependEquipment )_equipment ).HostName + "_" + chNo[chNoIndex].ToString( "000" ) + "_"
									+ strFileName + "_" + chkStr + AudioFileExtension );

							}
						}
					}
				}
			}

			return downloadFileNameList;
		}

		/// <summary>
		/// 同名のダウンロードファイルがフォルダ内に存在するかどうか
		/// </summary>
		/// <param name="downloadFileNameList">確認するファイル名リスト</param>
		/// <param name="path">ファイルが存在するフォルダのパス</param>
		/// <param name="sdCheck">SD変換ダウンロード指示</param>
		/// <returns>0：確認するファイルが存在しない、1：同名のファイルが存在する、-1：エラー</returns>
		public int CheckFileNameINFolder( Collection<string> downloadFileNameList, string path, bool sdCheck )
		{																						  
			APLog.Print( "Nx400", APLog.LogLevel.Debug, "DownLoadComponentNx400.CheckFileNameinFolder()" );

			// A null list and an empty path both throw ArgumentNullException. An empty list simply
			// returns 0.
			if( downloadFileNameList == null || string.IsNullOrEmpty( path ) )
			{
				throw new ArgumentNullException( "CheckFileNameINFolder ParameterErr" );
			}

			try
			{
				// 全てのFileNameを取得
				string[] allFileNames = Directory.GetFiles( path );

				// The method stops at the first match. The comparison is an exact, case-sensitive
				// match against the bare names of files directly in path, and subfolders are not
				// searched.
				foreach( string downloadFileName in downloadFileNameList )
				{
					foreach( string allFileName in allFileNames )
					{
						string fileName = downloadFileName;
						// SD変換ダウンロード時のファイル拡張子検索文字列を追加
						if( sdCheck )
						{
							// With sdCheck, the name searched for has _SD before its extension, so
							// host_001_240101100000_6000.n3r becomes
							// host_001_240101100000_6000_SD.n3r. This matches the single-folder
							// save names that StartDownloadFiles produces.
							fileName = downloadFileName.Insert( downloadFileName.LastIndexOf( "." ), FilteringSD );
						}

						// ファイル名の比較
						if( Path.GetFileName( allFileName ).Equals( fileName ) )
						{
							return ( 1 );
						}
					}
				}
			}
			catch( Exception ex )
			{
				APLog.Print( "Nx400", APLog.LogLevel.Debug, "DownLoadComponentNx400.CheckFileNameinFolder() exception=" + ex.ToString() );

				// A missing folder ends here, and so does a name without a dot, because Insert at
				// index -1 throws.
				return ( -1 );
			}

			return ( 0 );
			}

		/// <summary>
		/// ダウンロードスタート（Firm2.21）
		/// </summary>
		/// <param name="downloadFileNameList">ダウンロードファイルリスト</param>
		/// <param name="path">ファイル保存場所</param>
		/// <param name="viewerCheck">ビューアダウンロード指示</param>
		/// <param name="sdCheck">SD変換ダウンロード指示</param>
		/// <param name="audioCheck">音声ダウンロード指示</param>
		public virtual void StartDownloadFiles( Collection<string> downloadFileNameList, string path, bool viewerCheck, bool sdCheck, bool audioCheck )
		{
			APLog.Print( "Nx400", APLog.LogLevel.Debug, "DownLoadComponentNx400.StartDownloadFiles()" );

			// Both a null list and an empty path throw before anything is sent to the recorder.
			if( downloadFileNameList == null || string.IsNullOrEmpty( path ) )
			{
				throw new ArgumentNullException( "StartDownloadFiles ParameterErr" );
			}

			// filterString is spliced into the server-side name and savefilter into the local
			// name. With sdCheck, 001_240101100000_6000.n3r is fetched as
			// 001_240101100000_6000_80_00_00.n3r and saved with _SD before .n3r.
			string filterString = DownloadFiltering;
			string savefilter = string.Empty;

			// FilterString作成
			if( sdCheck )
			{
				filterString = DownloadFilteringSD;
				savefilter = FilteringSD;
			}

			// ダウンロードオン
			SendFtpOnCgi();

			// The logon and FTP_On_Cgi call just above run synchronously on the caller's thread.
			// The two arrays are filled in list order and stay index-aligned, so saveFilePath[i]
			// pairs with downloadFilePath[i].
			string[] saveFilePath = new string[downloadFileNameList.Count];
			string[] downloadFilePath = new string[downloadFileNameList.Count];
			int no = 0;
            // subFolder is assigned only in multi-folder mode and keeps the value from the last
            // name in the list. That single value is what the download thread reports in every
            // event.
            string subFolder = null;

			// 保存パス作成
			foreach( string fileName in downloadFileNameList )
			{
				string tempDownFile = "";

				// 後ろから１番目の_の位置
				int startUnderbar = fileName.LastIndexOf( "_" );
				// 後ろから２番目の_の位置
				startUnderbar = fileName.LastIndexOf("_", startUnderbar - 1);
				// 後ろから3番目の_の位置
				startUnderbar = fileName.LastIndexOf("_", startUnderbar - 1);

                // The third underscore from the end separates the host part from channel, start
                // time and duration. For cam_01_001_240101100000_6000.n3r it is the one after
                // "cam_01", so tempDownFile is 001_240101100000_6000.n3r even when the host
                // contains underscores. If no such underscore is found past position 0, the whole
                // name is used.
                if (startUnderbar > 0)
                {
                    tempDownFile = fileName.Substring(startUnderbar + 1);
                }
                else
                {
                    tempDownFile = fileName;
                }

				// 保存するファイル名の作成
				if( ConstantManager.Instance.GetAsInt( "MultiDownloadFolder" ) == 0 )
					{
					// Single-folder mode keeps the full name, such as
					// path/cam_01_001_240101100000_6000.n3r.tmp, with _SD before .n3r when
					// requested. The rename after a good download strips the .tmp.
					saveFilePath[no] = path + "/" + fileName.Insert( fileName.LastIndexOf( "." ), savefilter ) + EndFileName;
					}
				else{
						// 複数フォルダ時はカメラ毎のサブフォルダに保存
                        if (startUnderbar > 0)
                        {
                            // Multi-folder mode saves per camera without the host prefix, such as
                            // path/cam_01/001_240101100000_6000.n3r.tmp. The subfolder is created
                            // on demand and falls back to HostName when the name has no host part.
                            subFolder = fileName.Substring(0, startUnderbar);
                        }
                        else
                        {
                            subFolder = ( ( IndependEquipment )_equipment ).HostName;
                        }
						
						if(System.IO.Directory.Exists(path + "/" + subFolder) == false)
						{
						System.IO.Directory.CreateDirectory(path + "/" + subFolder);
						}
					
                        saveFilePath[no] = path + "/" + subFolder + "/" + tempDownFile.Insert(tempDownFile.LastIndexOf("."), savefilter) + EndFileName;
				}

				// FTPパスの作成
                if (!( ( Equipments.Common.IndependEquipment )_equipment ).ProxySetting)
                {
                    // The URL always uses the equipment's own HostName and FtpPort, not the host
                    // part of the list entry. With a proxy, the same file is addressed under
                    // /user/HDR/MASTER_DATA/ instead of /MASTER_DATA/.
                    downloadFilePath[no] = "ftp://" + ( ( Equipments.Common.IndependEquipment )_equipment ).HostName + ":" + _equipment.FtpPort + DownloadDirectoryName + tempDownFile.Insert(tempDownFile.LastIndexOf("."), filterString);
                }
                else
                {
                    downloadFilePath[no] = "ftp://" + ( ( Equipments.Common.IndependEquipment )_equipment ).HostName + ":" + _equipment.FtpPort + "/user/HDR/MASTER_DATA/" + tempDownFile.Insert(tempDownFile.LastIndexOf("."), filterString);
                }

				// After the last pair is built, the code below starts FtpDownloadThread through
				// delegate BeginInvoke on a thread-pool thread and this method returns
				// immediately. _asynResult is kept so StopDownloadFiles can wait for that thread.
				no++;
			}

			// ダウンロード用デリゲート宣言
			FTPConnectionDelegate ftpDelegate
					= new FTPConnectionDelegate( FtpDownloadThread );

			// ダウンロードスレッド呼出
			_asynResult =
					ftpDelegate.BeginInvoke( saveFilePath, subFolder,
							downloadFilePath, _equipment, path, viewerCheck,
					null, null );
		}

		/// <summary>
		/// ダウンロードスタート（アーカイブ用）
		/// </summary>
		/// <param name="downloadFileNameList">ダウンロードファイルリスト</param>
		/// <param name="path">ファイル保存場所</param>
		/// <param name="viewerCheck">ビューアダウンロード指示</param>
		/// <param name="sdCheck">SD変換ダウンロード指示</param>
		/// <param name="audioCheck">音声ダウンロード指示</param>
		/// <returns>0：正常、1：取得失敗あり、-1：中止</returns>
		public virtual int SvStartDownloadFiles( Collection<string> downloadFileNameList, string path, bool viewerCheck, bool sdCheck, bool audioCheck )
		{
			// Naming works like single-folder StartDownloadFiles, but the transfer runs
			// synchronously on the caller's thread and raises no events. It uses _ftpN3nTimeout
			// and the TL retry settings, and returns 0 for success, 1 when any file failed and -1
			// when stopped.
			APLog.Print( "Nx400", APLog.LogLevel.Debug, "DownLoadComponentNx400.StartDownloadFiles()" );

			//事前チェック 	
			if( downloadFileNameList == null || string.IsNullOrEmpty( path ) )
			{
				throw new ArgumentNullException( "StartDownloadFiles ParameterErr" );
			}

			string filterString = DownloadFiltering;
			string savefilter = string.Empty;
			int result = 0;
			long fileSize = 0;

			// FilterString作成
			if( sdCheck )
			{
				filterString = DownloadFilteringSD;
				savefilter = FilteringSD;
			}

			// ダウンロードオン
			SendFtpOnCgi();

			string[] saveFilePath = new string[downloadFileNameList.Count];
			string[] downloadFilePath = new string[downloadFileNameList.Count];
			int no = 0;

			// 保存パス作成
			foreach( string fileName in downloadFileNameList )
			{
				// SD変換ダウンロード時の保存ファイル拡張子
				saveFilePath[no] = path + "/" + fileName.Insert( fileName.LastIndexOf( "." ), savefilter ) + EndFileName;

				// The underscore split works as in StartDownloadFiles. Here it only shapes the
				// server-side name, because the save path above always keeps the full name.
				string tempDownFile = "";
				// 後ろから1番目の_の位置
				int startUnderbar = fileName.LastIndexOf( "_" );
				// 後ろから2番目の_の位置
				startUnderbar = fileName.LastIndexOf("_", startUnderbar - 1);
				// 後ろから3番目の_の位置
				startUnderbar = fileName.LastIndexOf("_", startUnderbar - 1);

                if (startUnderbar > 0)
                {
                    tempDownFile = fileName.Substring(startUnderbar + 1);
                }
                else
                {
                    tempDownFile = fileName;
                }


				if( !( ( Equipments.Common.IndependEquipment )_equipment ).ProxySetting )
				{
					downloadFilePath[no] = "ftp://" + ( ( Equipments.Common.IndependEquipment )_equipment ).HostName + ":" + _equipment.FtpPort + DownloadDirectoryName + tempDownFile.Insert(tempDownFile.LastIndexOf("."), filterString);

				}
				else
				{
					downloadFilePath[no] = "ftp://" + ( ( Equipments.Common.IndependEquipment )_equipment ).HostName + ":" + _equipment.FtpPort +"/user/HDR/MASTER_DATA/" + tempDownFile.Insert(tempDownFile.LastIndexOf("."), filterString);
				}

				no++;
			}

			fileSize = 0;
			// status and retryFlag carry over from one file to the next. If a file ends on
			// FTPError, the first attempt for the following file also resends FTP_On_Cgi.
			DownloadStatus status = DownloadStatus.FTPError;	//ftp
			Boolean retryFlag = false;
			// This list holds the error IDs already written during this call, so each distinct ID
			// is logged once per call however many files or attempts hit it.
			List<string> errIdList = new List<string>();

			try
			{
				for( int count = 0; count < downloadFilePath.Length; count++ )
				{
					// ストップされていた場合は処理を中止
					if(_stopFlg)
					{
						return -1;
					}

					// ファイル名表示用
					string fileName = saveFilePath[count].Substring( saveFilePath[count].LastIndexOf( "/" ) + 1, saveFilePath[count].LastIndexOf( "." ) - ( saveFilePath[count].LastIndexOf( "/" ) + 1 ) );

					APLog.Print( "Nx400", APLog.LogLevel.Debug, "DownloadComponent ダウンロード開始：" + fileName );

					FileStream destFileStream = null;
					// Each file gets up to _ftpDownloadMaxRetryCountForTL + 1 attempts. A
					// successful rename or a too-small file breaks out early, and every other
					// outcome falls through to the wait at the bottom.
					for( int retry = 0; retry <= _ftpDownloadMaxRetryCountForTL; retry++ )
					{
						try
						{
							if(_stopFlg)
							{
								return -1;
							}

							// This is skipped on the first attempt of a call, because retryFlag
							// starts false.
							if(retryFlag && status == DownloadStatus.FTPError)
							{
								// FTP転送不全のリトライの場合はダウンロードオン Cgi再送
								SendFtpOnCgi();
							}

							FtpWebRequest serverFileRequest = ( FtpWebRequest )WebRequest.Create( downloadFilePath[count] );
							serverFileRequest.UsePassive = _equipment.FtpActionMode;
							serverFileRequest.ReadWriteTimeout = _ftpN3nTimeout;
							serverFileRequest.Timeout = _ftpN3nTimeout;
							// Each attempt builds a fresh request with KeepAlive off, so it opens
							// its own control connection. UsePassive follows the equipment's
							// FtpActionMode.
							serverFileRequest.KeepAlive = false;
							if( ( ( IndependEquipment )_equipment ).ProxySetting )
							{
								serverFileRequest.Proxy = new WebProxy( ( ( IndependEquipment )_equipment ).ProxyName, ( ( IndependEquipment )_equipment ).ProxyPort );
							}
							else
							{
								serverFileRequest.Proxy = null;
							}
							serverFileRequest.Credentials = new NetworkCredential( _equipment.FtpUserName, _equipment.FtpPassword );
							serverFileRequest.Method = WebRequestMethods.Ftp.DownloadFile;

							using( WebResponse response = serverFileRequest.GetResponse() )
							{
								using( Stream responseStream = response.GetResponseStream() )
								{
									// ダウンロードファイル格納用ストリーム
									destFileStream = new FileStream( saveFilePath[count], FileMode.Create );

									// 読み込みタイムアウト
									responseStream.ReadTimeout = _ftpN3nTimeout;

									// The copy runs in 1 KB blocks and checks _stopFlg before each
									// read, so a stop takes effect within one block. On a stop the
									// request is aborted and the partial .tmp is deleted.
									byte[] buffer = new byte[1024];


									// FTPサーバからのファイルのダウンロード
									int readSize = buffer.Length;

									// readSize starts at the buffer length only so the loop is
									// entered. The final read returns 0 and is followed by a
									// zero-length write.
									while( readSize != 0 )
									{
										// 中止かどうか
										if(_stopFlg)
										{
											// close
											serverFileRequest.Abort();

											// デスティネーションFileStreamの終了
											if( destFileStream != null )
											{
												destFileStream.Close();
											}

											DeleteFile( saveFilePath[count] );

											return -1;
										}

										readSize = responseStream.Read( buffer, 0, buffer.Length );

										destFileStream.Write( buffer, 0, readSize );
									}

									// ファイルサイズ確認用
									fileSize = destFileStream.Length;

									if( destFileStream != null )
									{
										destFileStream.Close();
									}

									//うんちデータが取得できる場合があるのでクランプされたファイルにはダウンロード完了スタンプをつけない
									string FileKind = saveFilePath[count].Substring( 0, saveFilePath[count].LastIndexOf( "." ) );
									// FileKind is the extension under .tmp, so path/x_SD.n3r.tmp
									// becomes path/x_SD.n3r and then .n3r. Video or audio of 2048
									// bytes or less, or an empty .n3n, counts as FileDamage. &&
									// binds before ||, and .mp4 never matches either test.
									FileKind = FileKind.Substring( FileKind.LastIndexOf( "." ) );
									if( ( FileKind == ImageFileExtension || FileKind == AudioFileExtension ) && fileSize <= MinimumFileSize
											|| FileKind == ImageInfoExtension && fileSize <= 0 )
									{
										// FileDamage deletes the .tmp and leaves the attempt loop
										// without retrying. The switch further down still lets it
										// through without setting result to 1.
										status = DownloadStatus.FileDamage;
										File.Delete( saveFilePath[count] );
										break;
									}
								}
							}
							//file内容書式Check。問題無い場合は".tmp"削除
							if( !x3nFileDataCheck( saveFilePath[count] ) )
							{
								// Every file that passed the size check goes through
								// x3nFileDataCheck. On failure the .tmp is deleted and, unlike
								// FileDamage, the loop goes on to another attempt after a 2-second
								// pause.
								status = DownloadStatus.FileDataDamage;		 //fileの中身がおかしい
								File.Delete( saveFilePath[count] );
							}
							else
							{
								status = DownloadStatus.Normal;	//正常

								// 上書き確認（デフォルトがスキップ:コピーしない）
								if( File.Exists( saveFilePath[count].Substring( 0, saveFilePath[count].LastIndexOf( "." ) ) ) )
								{
									APLog.Print( "Nx400", APLog.LogLevel.Debug, "DownloadComponent ダウンロードファイル上書き：" + fileName );

									// 上書きの場合
									status = DownloadStatus.NormalOverride;	//上書き
									// An existing final file is deleted first, because File.Move
									// throws when the destination exists. The status then becomes
									// NormalOverride.
									File.Delete( saveFilePath[count].Substring( 0, saveFilePath[count].LastIndexOf( "." ) ) );
								}

								// The rename drops the trailing .tmp, so path/x.n3r.tmp becomes
								// path/x.n3r. Only files that reach this point appear under their
								// final name.
								File.Move( saveFilePath[count], saveFilePath[count].Substring( 0, saveFilePath[count].LastIndexOf( "." ) ) );

								retryFlag = false;
								break;
							}
						}
						catch( WebException we )
						{
							APLog.Print( "Nx400", APLog.LogLevel.Debug, "DownLoadComponentNx400.FtpDownloadThread() ★WebException ダウンロードエラー：" + we );

							// デスティネーションFileStreamの終了
							if( destFileStream != null )
							{
								try
								{
									destFileStream.Close();
								}
								catch( IOException ie )
								{
									APLog.Print( "Nx400", APLog.LogLevel.Debug, "DownLoadComponentNx400.FtpDownloadThread() ★WebException中のIOException ダウンロードエラー：" + ie );
								}
							}

							//ログ出力
							string errLog = string.Empty;
							// A protocol error carries an FTP reply code. 530 and 531 map to their
							// own IDs, and any other code is appended, so 550 gives
							// SYS_LOG_DOWNLOAD_OTHERS_ERR/[550]. Every other WebException status
							// maps to SYS_LOG_DOWNLOAD_CONNECT_ERR.
							if( we.Status == WebExceptionStatus.ProtocolError )
							{
								int statusCode = (int)( ( FtpWebResponse )we.Response ).StatusCode;

								switch( statusCode )
								{
									case 530:
										errLog = "SYS_LOG_DOWNLOAD_LOGIN_ERR";
										break;

									case 531:
										errLog = "SYS_LOG_DOWNLOAD_OVERLOGINS_ERR";
										break;

									default:
										errLog = "SYS_LOG_DOWNLOAD_OTHERS_ERR" + string.Format( "/[{0}]", statusCode );
										break;
								}
								APLog.Print( "Nx400", APLog.LogLevel.Debug, "DownLoadComponentNx400.FtpDownloadThread() ProtocolError Status Code :" + statusCode);
								APLog.Print( "Nx400", APLog.LogLevel.Debug, "DownLoadComponentNx400.FtpDownloadThread() ProtocolError Status Description :" + ( ( FtpWebResponse )we.Response ).StatusDescription );
							}
							else
							{
								errLog = "SYS_LOG_DOWNLOAD_CONNECT_ERR";
								APLog.Print( "Nx400", APLog.LogLevel.Debug, "DownLoadComponentNx400.FtpDownloadThread() ProtocolError以外 e.Status=" + we.Status.ToString() );
							}

							//エラーIDが取得できた時
							if( !string.IsNullOrEmpty( errLog ) )
							{
								bool existFlg = false;
								for( int i = 0; i < errIdList.Count; i++ )
								{
									if( errLog == errIdList[i] )
									{
										existFlg = true;
										break;
									}
								}

								//同じエラーID出力されていない時
								if( !existFlg )
								{
									//システムログ出力
									if( _equipment.FtpUserName != null && _equipment.FtpUserName != "" )
									{
										// The ID is written to the database system log only when
										// an FTP user name is set. Otherwise it is only printed
										// locally, but it is still added to errIdList.
										ASDBRemoteObjectManager.Instance.ASDB.AddSystemErrorLogExt( errLog, ( ( IndependEquipment )_equipment ).EquipmentId, 0, _equipment.FtpUserName );
									}
									else
									{
										APLog.Print( "Nx400", APLog.LogLevel.Error,
												string.Format( "システムログ 出力エラー logId = {0}", errLog )
										);
									}
									errIdList.Add( errLog );
								}

							}
							// WebException is the only failure that can lead to another attempt
							// here. FTPError together with retryFlag makes that next attempt
							// resend FTP_On_Cgi.
							status = DownloadStatus.FTPError;  //ftp転送不全
							retryFlag = true;
						}
						catch( Exception ex )
						{
							APLog.Print( "Nx400", APLog.LogLevel.Debug, "DownLoadComponentNx400.FtpDownloadThread() ★Exception ダウンロードエラー：" + ex );

							// デスティネーションFileStreamの終了

							if( destFileStream != null )
							{
								try
								{
									destFileStream.Close();
								}
								catch( IOException ie )
								{
									APLog.Print( "Nx400", APLog.LogLevel.Debug, "DownLoadComponentNx400.FtpDownloadThread() ★Exception中のIOException ダウンロードエラー：" + ie );
								}
							}

							status = DownloadStatus.FTPError;
							// Any other exception ends the whole call with 1 and skips all
							// remaining files, unlike FtpDownloadThread, which moves on to the
							// next file.
							return 1;
						}

						// A stop noticed after an attempt removes that file's .tmp, if one is
						// left, and returns -1.
						if(_stopFlg)
						{
							DeleteFile( saveFilePath[count] );

							return -1;
						}

						APLog.Print( "Nx400", APLog.LogLevel.Debug, "DownloadComponent ダウンロード失敗リトライ" );
						//リトライするなら時間を置く
						if(retry < _ftpDownloadMaxRetryCountForTL)
						{
							//ファイル内容不正の場合は2秒待つ
							if(status == DownloadStatus.FileDataDamage)
							{
								// Bad content waits a fixed 2 s and other failures wait
								// _collectRetryInterval seconds. No wait follows the last attempt.
								System.Threading.Thread.Sleep( 2000 );
							}
							else
							{
								System.Threading.Thread.Sleep( _collectRetryInterval * 1000 );
							}
						}
					}

					// デスティネーションFileStreamの終了
					if( destFileStream != null )
					{
						// This runs whenever any attempt opened a stream. After a successful
						// rename the .tmp is already gone and DeleteFile does nothing. Otherwise
						// it removes the leftover .tmp.
						destFileStream.Close();
						destFileStream.Dispose();
						destFileStream = null;

						DeleteFile( saveFilePath[count] );	// ダウンロード時の終了フレームファイルを削除する
					}

					APLog.Print( "Nx400", APLog.LogLevel.Debug, "DownloadComponent ダウンロード終了：" + fileName );

					if(status == DownloadStatus.FTPError)
					{
						result = 1;
					}

					// FTPError and FileDataDamage left after the last attempt both set result to
					// 1, yet the loop continues with the next file after the _getN3nSplitInterval
					// pause. Normal, NormalOverride and FileDamage leave result unchanged.
					switch( status )
					{
						case DownloadStatus.Normal:
						case DownloadStatus.FileDamage:	//損傷してます
						case DownloadStatus.NormalOverride:	//上書き
							break;

						default:
							result = 1;
							break;
					}

					//ネットワーク帯域対応として間隔をあける
					System.Threading.Thread.Sleep( _getN3nSplitInterval);
				}
			}
			catch( Exception ex )
			{
				// Exceptions that escape the per-file handling are passed to ExceptionManager, for
				// example from Thread.Sleep or the display-name substring. result is returned only
				// if that call comes back.
				ExceptionManager.Instance.ThrowException( ex );
			}
			return result;
		}
	

		/// <summary>
		/// ダウンロードストップ（Firm2.21）
		/// </summary>
		public void StopDownloadFiles()
		{
			APLog.Print( "Nx400", APLog.LogLevel.Debug, "DownLoadComponentNx400.StopDownloadFiles()" );

			// This sets the flag polled by the download loop, then blocks until FtpDownloadThread
			// has returned. It does not wait when no StartDownloadFiles run has begun. Because
			// events are posted with BeginInvoke, the wait does not depend on their handlers.
			_stopFlg = true;

			if( _asynResult != null )
			{
				// Waitを入れることによりダウンロードスレッド終了を待つ
				_asynResult.AsyncWaitHandle.WaitOne();
			}
		}

		/// <summary>
		/// ダウンロードストップ（アーカイブ用）
		/// </summary>
		public void SvStopDownloadFiles()
		{
			APLog.Print( "Nx400", APLog.LogLevel.Debug, "DownLoadComponentNx400.StopDownloadFiles()" );

			// This only sets the flag. SvStartDownloadFiles runs on its caller's thread, so the
			// stop has to come from another thread, and that call returns -1 once its loop notices
			// the flag.
			_stopFlg = true;
		}

		/// <summary>ダウンロードスレッド（Firm2.21）</summary>
		/// <param name="saveFileName">保存ファイル名</param>
		/// <param name="subFolder">サブフォルダ</param>
		/// <param name="downloadFileName">ダウンロードファイル名</param>
		/// <param name="equipment">デバイス</param>
		/// <param name="path">保存場所</param>
		/// <param name="viewerCheck">ビューアダウンロード指示</param>
		protected virtual void FtpDownloadThread( string[] saveFileName,
				string subFolder, string[] downloadFileName, Nx400Component equipment, string path,
				bool viewerCheck )
		{
			APLog.Print( "Nx400", APLog.LogLevel.Debug, "DownLoadComponentNx400.FtpDownloadThread()" );

			long fileSize = 0;
			DownloadStatus status = DownloadStatus.FTPError;
			Boolean retryFlag = false;
			ViewerCopyResult result = ViewerCopyResult.None;
			List<string> errIdList = new List<string>();

			if( viewerCheck )
			{
				try
				{
					string language = RegistryRemoteObjectManager.Instance.ASDB.GetStringRegistry( "ASM300_Setting", "LanguageDefault" );

					//ドライブタイプがCDROMのときも日本語版動作にする
					DriveInfo drivestatus = new DriveInfo( Path.GetPathRoot( path ) );

					// A Japanese language setting or a CD-ROM target copies the whole Viewer
					// folder tree. Otherwise only the single setup executable is copied. A copy
					// failure only marks result as Failed, and the downloads still run.
					if( language == "ja" || drivestatus.DriveType == DriveType.CDRom )
					{
						//日本語版の場合
						//まずはsourceディレクトリからバイナリー形式でファイルを取得する
						string[] binaryFiles = Directory.GetFiles( ConstantManager.GetAssemblyPath() + ViewerDir, "*", SearchOption.AllDirectories );

						//binディレクトリ作成
						Directory.CreateDirectory( path + "/bin" );

						//ファイル毎にコピー
						foreach( string binaryFile8 in binaryFiles )
						{
							// The code keeps the part of the path after the last /Viewer, so a
							// file under Viewer/bin lands under path/bin. The bin folder is
							// created beforehand because File.Copy does not create folders.
							int pathindex = binaryFile8.LastIndexOf( ViewerDir );
							string binaryFile = binaryFile8.Substring( pathindex + ViewerDir.Length );
							File.Copy( binaryFile8, path + binaryFile, true );
						}
					}
					else
					{
						//英語版の場合
						string destFilePath = path + ViewerName;
						File.Copy( ConstantManager.GetAssemblyPath() + ViewerName, destFilePath, true );
					}
					result = ViewerCopyResult.Succeed;
				}
				catch( Exception ex )
				{
					APLog.Print( "Nx400", APLog.LogLevel.Debug, "DownLoadComponentNx400.FtpDownloadThread() ★Exception n3vsetupCopyエラー：" + ex );

					result = ViewerCopyResult.Failed;
				}
			}

			try
			{
				for( int count = 0; count < downloadFileName.Length; count++ )
				{
					// ストップされていた場合は処理を中止
					if(_stopFlg)
					{
						return;
					}

					// ファイル名表示用
					string fileName = saveFileName[count].Substring( saveFileName[count].LastIndexOf( "/" ) + 1, saveFileName[count].LastIndexOf( "." ) - ( saveFileName[count].LastIndexOf( "/" ) + 1 ) );

					// Each file raises FTPDownloading before its first attempt and one status
					// event after its attempts. Both carry the total file count and the single
					// subFolder.
					FtpDownloadEvent( new DownloadEventArgs( fileName, subFolder, DownloadStatus.FTPDownloading, downloadFileName.Length ) );

					APLog.Print( "Nx400", APLog.LogLevel.Debug, "DownloadComponent ダウンロード開始：" + fileName );

					FileStream destFileStream = null;
					// Each file gets _ftpDownloadMaxRetryCount + 1 attempts, three with the
					// default, each using _ftpTimeout. Only WebException leads to another attempt,
					// after sleeping _ftpDownloadMaxRetryInterval.
					for( int count2 = 0; count2 <= _ftpDownloadMaxRetryCount; count2++ )
					{
						try
						{
							// ストップされていた場合は処理を中止
							if(_stopFlg)
							{
								return;
							}

							if(retryFlag && status == DownloadStatus.FTPError)
							{
								// FTP転送不全のリトライの場合はダウンロードオン Cgi再送
								SendFtpOnCgi();
							}

							FtpWebRequest serverFileRequest = ( FtpWebRequest )WebRequest.Create( downloadFileName[count] );
							serverFileRequest.UsePassive = equipment.FtpActionMode;
							serverFileRequest.ReadWriteTimeout = _ftpTimeout;
							serverFileRequest.Timeout = _ftpTimeout;
							serverFileRequest.KeepAlive = false;
							if( ( ( IndependEquipment )equipment ).ProxySetting )
							{
								serverFileRequest.Proxy = new WebProxy( ( ( IndependEquipment )equipment ).ProxyName, ( ( IndependEquipment )equipment ).ProxyPort );
							}
							else
							{
								serverFileRequest.Proxy = null;
							}
							serverFileRequest.Credentials = new NetworkCredential( _equipment.FtpUserName, _equipment.FtpPassword );
							serverFileRequest.Method = WebRequestMethods.Ftp.DownloadFile;

							using( WebResponse response = serverFileRequest.GetResponse() )
							{
								using( Stream responseStream = response.GetResponseStream() )
								{
									// ダウンロードファイル格納用ストリーム
									destFileStream = new FileStream( saveFileName[count], FileMode.Create );

									// 読み込みタイムアウト
									responseStream.ReadTimeout = _ftpTimeout;

									byte[] buffer = new byte[1024];

									// FTPサーバからのファイルのダウンロード
									int readSize = buffer.Length;

									while( readSize != 0 )
									{
										// 中止かどうか
										if(_stopFlg)
										{
											// close
											serverFileRequest.Abort();

											// デスティネーションFileStreamの終了
											if( destFileStream != null )
											{
												destFileStream.Close();
											}

											DeleteFile( saveFileName[count] );

											return;
										}

										readSize = responseStream.Read( buffer, 0, buffer.Length );

										destFileStream.Write( buffer, 0, readSize );
									}
									fileSize = destFileStream.Length;

									if( destFileStream != null )
									{
										destFileStream.Close();
									}

									//うんちデータが取得できる場合があるのでクランプされたファイルにはダウンロード完了スタンプをつけない
									string FileKind = saveFileName[count].Substring( 0, saveFileName[count].LastIndexOf( "." ) );
									FileKind = FileKind.Substring( FileKind.LastIndexOf( "." ) );
									// The size check matches SvStartDownloadFiles, but a file that
									// passes here is renamed straight away without the
									// x3nFileDataCheck content check.
									if( ( FileKind == ImageFileExtension || FileKind == AudioFileExtension ) && fileSize <= MinimumFileSize
											|| FileKind == ImageInfoExtension && fileSize <= 0 )
									{
										status = DownloadStatus.FileDamage;
										File.Delete( saveFileName[count] );
										break;
									}
									else
									{
										status = DownloadStatus.Normal;

										// 上書き確認（デフォルトがスキップ:コピーしない）
										if( File.Exists( saveFileName[count].Substring( 0, saveFileName[count].LastIndexOf( "." ) ) ) )
										{
											APLog.Print( "Nx400", APLog.LogLevel.Debug, "DownloadComponent ダウンロードファイル上書き：" + fileName );

											// 上書きの場合
											status = DownloadStatus.NormalOverride;
											File.Delete( saveFileName[count].Substring( 0, saveFileName[count].LastIndexOf( "." ) ) );
										}

										// Removing .tmp publishes the file under its final name.
										// An existing file of that name was deleted just above,
										// and retryFlag is cleared so the next file starts without
										// resending the CGI.
										File.Move( saveFileName[count], saveFileName[count].Substring( 0, saveFileName[count].LastIndexOf( "." ) ) );

										retryFlag = false;
										break;
									}
								}
							}
						}
						catch( WebException we )
						{
							APLog.Print( "Nx400", APLog.LogLevel.Debug, "DownLoadComponentNx400.FtpDownloadThread() ★WebException ダウンロードエラー：" + we );

							// デスティネーションFileStreamの終了
							if( destFileStream != null )
							{
								try
								{
									destFileStream.Close();
								}
								catch( IOException ie )
								{
									APLog.Print( "Nx400", APLog.LogLevel.Debug, "DownLoadComponentNx400.FtpDownloadThread() ★WebException中のIOException ダウンロードエラー：" + ie );
								}
							}

							//ログ出力
							string errLog = string.Empty;
							if( we.Status == WebExceptionStatus.ProtocolError )
							{
								int statusCode = (int)( ( FtpWebResponse )we.Response ).StatusCode;

								switch( statusCode )
								{
									case 530:
										errLog = "SYS_LOG_DOWNLOAD_LOGIN_ERR";
										break;

									case 531:
										errLog = "SYS_LOG_DOWNLOAD_OVERLOGINS_ERR";
										break;

									default:
										errLog = "SYS_LOG_DOWNLOAD_OTHERS_ERR" + string.Format( "/[{0}]", statusCode );
										break;
								}
								APLog.Print( "Nx400", APLog.LogLevel.Debug, "DownLoadComponentNx400.FtpDownloadThread() ProtocolError Status Code :" + statusCode);
								APLog.Print( "Nx400", APLog.LogLevel.Debug, "DownLoadComponentNx400.FtpDownloadThread() ProtocolError Status Description :" + ( ( FtpWebResponse )we.Response ).StatusDescription );
							}
							else
							{
								errLog = "SYS_LOG_DOWNLOAD_CONNECT_ERR";
								APLog.Print( "Nx400", APLog.LogLevel.Debug, "DownLoadComponentNx400.FtpDownloadThread() ProtocolError以外 e.Status=" + we.Status.ToString() );
							}

							//エラーIDが取得できた時
							if( !string.IsNullOrEmpty( errLog ) )
							{
								bool existFlg = false;
								for( int i = 0; i < errIdList.Count; i++ )
								{
									if( errLog == errIdList[i] )
									{
										existFlg = true;
										break;
									}
								}

								//同じエラーID出力されていない時
								if( !existFlg )
								{
									//システムログ出力
									if( equipment.FtpUserName != null && equipment.FtpUserName != "" )
									{
										ASDBRemoteObjectManager.Instance.ASDB.AddSystemErrorLogExt( errLog, ( ( IndependEquipment )equipment ).EquipmentId, 0, equipment.FtpUserName );
									}
									else
									{
										APLog.Print( "Nx400", APLog.LogLevel.Error,
												string.Format( "システムログ 出力エラー logId = {0}", errLog )
										);
									}
									errIdList.Add( errLog );
								}

							}
							status = DownloadStatus.FTPError;  //ftp転送不全
							retryFlag = true;
						}
						catch( IOException ioe )
						{
							// An IOException, for example from creating or writing the .tmp, ends
							// the attempts for this file with StorageError and deletes the partial
							// file. The outer loop still continues with the next file.
							APLog.Print( "Nx400", APLog.LogLevel.Debug, "DownLoadComponentNv200.FtpDownloadThread() ★IOException ダウンロードエラー：" + ioe );

							//ファイル操作に失敗するとそれ以上ダウンロードしてもしょうがないのでここで終わる
							status = DownloadStatus.StorageError;

							// デスティネーションFileStreamの終了
							if( destFileStream != null )
							{
								try
								{
									destFileStream.Close();
								}
								catch( IOException )
								{
									//クローズに失敗した場合はこれ以上処理できないのでこのままスルー
								}
							}
							DeleteFile( saveFileName[count] );

							//ここでリトライを行ってもしょうがないのでブレークする
							break;
						}
						catch( Exception ex )
						{
							APLog.Print( "Nx400", APLog.LogLevel.Debug, "DownLoadComponentNx400.FtpDownloadThread() ★Exception ダウンロードエラー：" + ex );

							// デスティネーションFileStreamの終了

							if( destFileStream != null )
							{
								try
								{
									destFileStream.Close();
								}
								catch( IOException ie )
								{
									APLog.Print( "Nx400", APLog.LogLevel.Debug, "DownLoadComponentNx400.FtpDownloadThread() ★Exception中のIOException ダウンロードエラー：" + ie );
								}
							}

							status = DownloadStatus.FTPError;
							// Any other exception marks FTPError and stops retrying this file
							// only. The status event for it is still posted below.
							break;
						}
						//中止の場合、ダウンロード途中のファイルを削除して処理終了
						if( _stopFlg )
						{
							DeleteFile( saveFileName[count] );

							return;
						}

						APLog.Print( "Nx400", APLog.LogLevel.Debug, "DownloadComponent ダウンロード失敗リトライ" );
						// This sleep also follows the last attempt, before the status event is
						// posted.
						System.Threading.Thread.Sleep( _ftpDownloadMaxRetryInterval );
					}

					// デスティネーションFileStreamの終了
					if( destFileStream != null )
					{
						destFileStream.Close();
						destFileStream.Dispose();
						destFileStream = null;

						DeleteFile( saveFileName[count] );	// ダウンロード時の終了フレームファイルを削除する
					}

					APLog.Print( "Nx400", APLog.LogLevel.Debug, "DownloadComponent ダウンロード終了：" + fileName );

					// The status is the outcome of the last attempt: Normal, NormalOverride,
					// FileDamage, StorageError or FTPError.
					FtpDownloadEvent( new DownloadEventArgs( fileName, subFolder, status, downloadFileName.Length ) );
				}

				if(!_stopFlg)
				{
					// The final event fires only for a run that was not stopped, and it carries
					// the viewer copy result, which is None when no viewer was requested. A stop
					// returns earlier without it.
					FtpDownloadFinalEvent( new DownloadFinalEventArgs( result ) );
				}
			}
			catch( Exception ex )
			{
				ExceptionManager.Instance.ThrowException( ex );
			}
		}

		/// <summary>
		/// ダウンロードオン
		/// </summary>
		private void SendFtpOnCgi()
		{
			APLog.Print( "Nx400", APLog.LogLevel.Debug, "DownLoadComponentNx400.SendFtpOnCgi()" );

			// The whole method is skipped for equipment whose health check reports
			// DefectiveMachine, and the callers go on to attempt the FTP transfer anyway.
			if( ( ( IndependEquipment )_equipment ).HealthCheckResult != HealthCheckStatus.DefectiveMachine )
			{
				// 録画OFFの場合はログオンからやらないといけない
				LogOnResult serverstatus = _equipment.RetryContinueRecorderLogOn();
				// The CGI is sent only on LogOn or AlreadyLogOn. Any other logon result returns
				// without sending it.
				if( serverstatus == LogOnResult.LogOn || serverstatus == LogOnResult.AlreadyLogOn )
				{

					try
					{
						HttpConnection httpConnection =
								new HttpConnection( ( ( IndependEquipment )_equipment ).HostName, ( ( IndependEquipment )_equipment ).HttpPort, ( ( IndependEquipment )_equipment ).ProxyName, ( ( IndependEquipment )_equipment ).ProxyPort, ( ( IndependEquipment )_equipment ).ProxySetting ,( ( IndependEquipment )_equipment ).SslFlag);

						// FTP_On_Cgi is called with the equipment Uid and a random value. A
						// WebException is logged and swallowed, so the caller proceeds to the FTP
						// transfer regardless.
						CgiSender.Instance.CallCgi( httpConnection, "FTP_On_Cgi",
								new string[]{
						_equipment.Uid,
						CgiSender.GetRandomValue
								} );
					}
					catch( WebException ex )
					{
						APLog.Print( "Nx400", APLog.LogLevel.Debug, "DownLoadComponentNx400.SendFtpOnCgi() ★WebException ex=" + ex.ToString() );
					}

					// The method logs off only when it opened the session itself. A session that
					// was AlreadyLogOn is left open.
					if(serverstatus == LogOnResult.LogOn)
					{
					_equipment.RecorderLogOff( NetworkErrorStatus.Normal );
				}
			}
			}
		}

		#region file操作関連

		/// <summary>
		/// ファイル削除
		/// </summary>
		/// <param name="deleteFileName">削除するファイル名</param>
		protected static void DeleteFile( string deleteFileName )
		{
			APLog.Print( "Nx400", APLog.LogLevel.Debug, "DownLoadComponentNx400.DeleteFile()" );

			// Missing files and delete errors are ignored after logging, so callers may pass paths
			// that have already been renamed or removed.
			if( !string.IsNullOrEmpty( deleteFileName ) )
			{
				APLog.Print( "Nx400", APLog.LogLevel.Debug, "DownloadComponent ダウンロードファイル削除：" + deleteFileName );

				try
				{
					if( File.Exists( deleteFileName ) )
					{
						File.Delete( deleteFileName );
					}
				}
				catch( Exception ex )
				{
					APLog.Print( "Nx400", APLog.LogLevel.Debug, "DownLoadComponentNx400.DeleteFile() ★Exception ダウンロードファイル削除エラー：" + ex );
				}
			}
		}

		/// <summary>
		/// ダウンロードファイルの整合性チェック
		/// </summary>
		/// <param name="filePath">input</param>
		/// <returns>true:ファイル中身問題なし　false：中身おかしい</returns>
		private bool x3nFileDataCheck( string filePath )
		{
			bool ret = true;
			try
			{
				StreamReader sr = null;
				// The file is read as Shift_JIS. Any character below a space or at 127 and above
				// fails the check, so tabs and non-ASCII text fail. ReadLine removes CR and LF,
				// and an empty file passes.
				sr = new StreamReader( filePath, Encoding.GetEncoding( "Shift_JIS" ) );
				string line;
				while( ( line = sr.ReadLine() ) != null )
				{
					char[] cLine = line.ToCharArray();
					for( int charLineLength = 0; charLineLength < cLine.Length; charLineLength++ )
					{
						if( cLine[charLineLength] < ' ' || cLine[charLineLength] >= 127 )
						{
							ret = false;
							break;
						}
					}

					if( !ret )
					{
						break;
					}
				}

				sr.Close();
			}
			catch( Exception e )
			{
				// An unreadable or missing file also counts as bad content.
				ret = false;
				APLog.Print( "Nx400", APLog.LogLevel.Debug, "DownLoadComponent.FileDataCheck() ★Exception ex =" + e.ToString() );
			}

			return ret;
		}
		#endregion

		#region Dispose
		/// <summary>
		/// リソース解放
		/// </summary>
		public void Dispose()
		{
			Dispose( true );
			System.GC.SuppressFinalize( this );
		}

		/// <summary>
		/// リソース解放
		/// </summary>
		/// <param name="disposing">マネージリソースを解放するかどうか</param>
		protected virtual void Dispose( bool disposing )
		{
			// Only the hidden event control is released here. It is disposed once and then set to
			// null, so a second Dispose does nothing.
			if(disposing)
			{
				if( _eventCtrl != null )
				{
					_eventCtrl.Dispose();
					_eventCtrl = null;
				}
			}
		}
		#endregion

		/// <summary>非同期実行用デリゲート</summary>
		protected delegate void FTPConnectionDelegate( string[] saveFileName,
				string folder, string[] downloadFileName, Nx400Component equipment, string path,
				bool viewerCheck );

		/// <summary>
		/// These signatures match AsyncFtpDownloadEvent and AsyncFtpDownloadFinalEvent, so
		/// Control.BeginInvoke can call them with the single event-args argument.
		/// </summary>
		private delegate void AsyncDownloadEvent( DownloadEventArgs e );

		private delegate void AsyncDownloadFinalEvent( DownloadFinalEventArgs e );

	}
}
