using System;
using System.Collections.ObjectModel;
using Lorvolin.Bus.Asx.FW.DateLib;

namespace Lorvolin.Bus.Asx.Logic.Equipments.Common
{
    /// <summary>
    /// ダウンロードファイル形式
    /// </summary>
    public enum EXTENSION
    {
        /// <summary>レコーダー形式 (.n3r / .n3a)</summary>
        RawFormat = 0,
        /// <summary>MP4 形式 (.mp4)</summary>
        Mp4Format = 1,
    }

    /// <summary>
    /// ダウンロード状態 (1 ファイルごと)
    /// </summary>
    public enum DownloadStatus
    {
        /// <summary>FTP ダウンロード中</summary>
        FTPDownloading = 0,
        /// <summary>正常</summary>
        Normal = 1,
        /// <summary>正常 (既存ファイルを上書き)</summary>
        NormalOverride = 2,
        /// <summary>ファイル損傷 (サイズ不足)</summary>
        FileDamage = 3,
        /// <summary>ファイルの中身が不正</summary>
        FileDataDamage = 4,
        /// <summary>FTP 転送不全</summary>
        FTPError = 5,
        /// <summary>保存先の書き込み失敗</summary>
        StorageError = 6,
    }

    /// <summary>
    /// ビューアのコピー結果
    /// </summary>
    public enum ViewerCopyResult
    {
        /// <summary>コピー指示なし</summary>
        None = 0,
        /// <summary>コピー成功</summary>
        Succeed = 1,
        /// <summary>コピー失敗</summary>
        Failed = 2,
    }

    /// <summary>
    /// ダウンロードイベント引数 (1 ファイルの状態)
    /// </summary>
    public class DownloadEventArgs : EventArgs
    {
        /// <summary>
        /// コンストラクタ
        /// </summary>
        /// <param name="fileName">保存ファイル名 (フォルダ・.tmp なし)</param>
        /// <param name="subFolder">サブフォルダ (なしは null)</param>
        /// <param name="status">状態</param>
        /// <param name="totalCount">ダウンロードするファイルの総数</param>
        public DownloadEventArgs(string fileName, string subFolder, DownloadStatus status, int totalCount)
        {
            FileName = fileName;
            SubFolder = subFolder;
            Status = status;
            TotalCount = totalCount;
        }

        /// <summary>保存ファイル名</summary>
        public string FileName { get; private set; }

        /// <summary>サブフォルダ</summary>
        public string SubFolder { get; private set; }

        /// <summary>状態</summary>
        public DownloadStatus Status { get; private set; }

        /// <summary>ダウンロードするファイルの総数</summary>
        public int TotalCount { get; private set; }
    }

    /// <summary>
    /// ダウンロード終了イベント引数
    /// </summary>
    public class DownloadFinalEventArgs : EventArgs
    {
        /// <summary>
        /// コンストラクタ
        /// </summary>
        /// <param name="result">ビューアのコピー結果</param>
        public DownloadFinalEventArgs(ViewerCopyResult result)
        {
            Result = result;
        }

        /// <summary>ビューアのコピー結果</summary>
        public ViewerCopyResult Result { get; private set; }
    }

    /// <summary>
    /// 録画ファイルの FTP ダウンロード
    /// </summary>
    public interface IFtpDownload
    {
        /// <summary>ダウンロードイベント (1 ファイルの開始と終了)</summary>
        event EventHandler<DownloadEventArgs> DownloadEvent;

        /// <summary>ダウンロードファイナルイベント (全ファイル終了)</summary>
        event EventHandler<DownloadFinalEventArgs> DownloadFinalEvent;

        /// <summary>ダウンロード INFO ファイル名取得</summary>
        Collection<string> GetDownloadInfoFileNames(int[] chNo, AsDateTime startTime, AsDateTime endTime, int dir, EXTENSION extension);

        /// <summary>ダウンロードファイル名取得</summary>
        Collection<string> GetDownloadFileNames(int[] chNo, AsDateTime startTime, AsDateTime endTime, bool audioCheck, EXTENSION extension);

        /// <summary>同名のダウンロードファイルがフォルダ内に存在するかどうか</summary>
        int CheckFileNameINFolder(Collection<string> downloadFileNameList, string path, bool sdCheck);

        /// <summary>ダウンロードスタート (非同期、イベント通知)</summary>
        void StartDownloadFiles(Collection<string> downloadFileNameList, string path, bool viewerCheck, bool sdCheck, bool audioCheck);

        /// <summary>ダウンロードスタート (同期、アーカイブ用)</summary>
        int SvStartDownloadFiles(Collection<string> downloadFileNameList, string path, bool viewerCheck, bool sdCheck, bool audioCheck);

        /// <summary>ダウンロードストップ</summary>
        void StopDownloadFiles();

        /// <summary>ダウンロードストップ (アーカイブ用)</summary>
        void SvStopDownloadFiles();
    }
}
