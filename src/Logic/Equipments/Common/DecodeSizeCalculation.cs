/*
 * Computes the numeric player settings used when starting video. These are decode width and
 * height, H.264 and H.265 decoder mode, decode buffer count, receive wait time, recorder frame
 * rate and MPEG-4 decode mode. Every method is a pure function of its arguments except
 * GetH265DecoderType, which reads a model list from ConstantManager. The public width and height
 * methods each build the full size pair through GetDecSize and take one element, and the overloads
 * without an image format use H.264.
 */
using System;
using System.Linq;
using Lorvolin.Bus.Asx.FW.Common;
using Lorvolin.Bus.Asx.FW.Equipments;

namespace Lorvolin.Bus.Asx.Logic.Equipments.Common
{
    /// <summary>
    /// プレーヤーのデコードサイズ・デコーダー・受信バッファの計算
    /// </summary>
    public static class DecodeSizeCalculation
    {
        #region enum

        /// <summary>等倍表示</summary>
        public enum DotByDot
        {
            Off = 0,
            /// <summary>
            /// On and DOT_BY_DOT_ON both equal 1, so either passes the On test in GetDecSize.
            /// </summary>
            On = 1,
            DOT_BY_DOT_ON = 1,
        }

        /// <summary>画像形式</summary>
        public enum ImageFormat
        {
            H264 = 3,
            H265 = 5,
        }

        /// <summary>画面分割数</summary>
        public enum PanelCount
        {
            /// <summary>
            /// From Seven onward the values are codes rather than panel counts (Nine is 7, Sixteen
            /// is 10), and the screenNumber thresholds in this file compare against these values.
            /// </summary>
            OneScreen = 1,
            Twin = 2,
            Trio = 3,
            Quad = 4,
            Five = 5,
            Seven = 6,
            Nine = 7,
            Sixteen = 10,
            Twenty_nine = 13,
            E_Mode = 20,
        }

        /// <summary>デコードモード (レジストリ ASM300_Setting/DecodeMode)</summary>
        public enum DecodeMode
        {
            Normal = 0,
            Quality = 1,
        }

        public enum VmdDetect
        {
            Off = 0,
        }

        public enum VmdDetectArea
        {
            TopRight = 0,
        }

        public enum VmdDetectSensitivity
        {
            Low = 1,
        }

        public enum VmdDetectMaskArea
        {
            Off = 0,
        }

        public enum VmdDetectMaskReso
        {
            Middle = 0,
        }

        public enum RetryCount
        {
            InFiniteTime = -1,
        }

        public enum WaitLiveRetry
        {
            TenSecLater = 10,
        }

        public enum DataFrameType
        {
            Full = 0,
        }

        public enum FixedUdpPort
        {
            Automatic = 0,
        }

        public enum ErrorConcealment
        {
            Enable = 1,
        }

        /// <summary>H.264/H.265 ライブのストリーム指定</summary>
        public enum IStreamMode
        {
            Normal = 0,
            HMode = 1,
            PMode = 2,
        }

        #endregion

        #region デコードサイズ

        /// <summary>
        /// デコード幅 (等倍表示はストリームの原寸、他は分割数による)
        /// </summary>
        public static int GetDecWidth(int screenNumber, DotByDot dotByDot, AreaLayoutType layoutType, AreaQuoridorType quoridorType)
        {
            return GetDecSize(screenNumber, dotByDot, layoutType, quoridorType, ImageFormat.H264)[0];
        }

        /// <summary>
        /// デコード幅 (画像形式つき)
        /// </summary>
        public static int GetDecWidth(int screenNumber, DotByDot dotByDot, AreaLayoutType layoutType, AreaQuoridorType quoridorType, ImageFormat imageFormat)
        {
            return GetDecSize(screenNumber, dotByDot, layoutType, quoridorType, imageFormat)[0];
        }

        /// <summary>
        /// デコード高さ
        /// </summary>
        public static int GetDecHeight(int screenNumber, DotByDot dotByDot, AreaLayoutType layoutType, AreaQuoridorType quoridorType)
        {
            return GetDecSize(screenNumber, dotByDot, layoutType, quoridorType, ImageFormat.H264)[1];
        }

        /// <summary>
        /// デコード高さ (画像形式つき)
        /// </summary>
        public static int GetDecHeight(int screenNumber, DotByDot dotByDot, AreaLayoutType layoutType, AreaQuoridorType quoridorType, ImageFormat imageFormat)
        {
            return GetDecSize(screenNumber, dotByDot, layoutType, quoridorType, imageFormat)[1];
        }

        /// <summary>
        /// 等倍: H.265 は 3840x2160、他は 1920x1080。
        /// 等倍でない: 1 画面 (または縦長パネル) 1920x1080、4 分割まで 1280x960、それ以上 640x480。
        /// </summary>
        private static int[] GetDecSize(int screenNumber, DotByDot dotByDot, AreaLayoutType layoutType, AreaQuoridorType quoridorType, ImageFormat imageFormat)
        {
            // Dot-by-dot ignores the screen count: H.265 gets 3840x2160 and any other format
            // 1920x1080. Otherwise a screenNumber of 1 or less, or an existing quoridor panel,
            // gets 1920x1080, and 2 to 4 get 1280x960. Anything above, such as 7 for Nine, gets
            // 640x480.
            if (dotByDot == DotByDot.On)
            {
                return imageFormat == ImageFormat.H265 ? new[] { 3840, 2160 } : new[] { 1920, 1080 };
            }
            if (screenNumber <= (int)PanelCount.OneScreen || quoridorType == AreaQuoridorType.Exist)
            {
                return new[] { 1920, 1080 };
            }
            if (screenNumber <= (int)PanelCount.Quad)
            {
                return new[] { 1280, 960 };
            }
            return new[] { 640, 480 };
        }

        #endregion

        #region デコーダー・バッファ

        /// <summary>
        /// H.264 デコーダー: 1 画面または縦長レイアウトなら HD モード、他はアクセラレーション
        /// </summary>
        public static int GetH264DecoderType(string cameraDispCatalogName, int screenNumber, AreaLayoutType layoutType)
        {
            // The result is the int value of VideoViewer.H264DecorderType: 1 (HDMode) for one
            // screen or a Half layout, and 0 (AccelerationOn) otherwise.
            bool hd = screenNumber <= (int)PanelCount.OneScreen || layoutType == AreaLayoutType.Half;
            return (int)(hd ? VideoViewer.H264DecorderType.HDMode : VideoViewer.H264DecorderType.AccelerationOn);
        }

        /// <summary>
        /// H.265 デコーダー: 定数 H265HardwareDecodeModels に挙がる機種は HD モード、他はアクセラレーション
        /// </summary>
        public static int GetH265DecoderType(string cameraDispCatalogName)
        {
            // The constant is split on commas and each entry is trimmed, then compared exactly and
            // case-sensitively. So a list "A, B" puts model "B" in HD mode but not "b".
            bool hd = ConstantManager.Instance.GetAsString("H265HardwareDecodeModels").Split(',')
                .Any(model => model.Trim() == cameraDispCatalogName);
            return (int)(hd ? VideoViewer.H264DecorderType.HDMode : VideoViewer.H264DecorderType.AccelerationOn);
        }

        /// <summary>
        /// デコードバッファ数: 3 + 揺らぎ制御、HD モード +1、インターネットモードは 2 倍
        /// </summary>
        public static int GetDecodeBufferCount(int screenNumber, int mpeg4FluctionCtrl, int h264DecoderType, bool internetMode)
        {
            // Negative fluctuation values count as 0. Example: fluctuation 2 in HD mode with
            // internet mode gives (3 + 2 + 1) x 2 = 12.
            int count = 3 + Math.Max(0, mpeg4FluctionCtrl);
            if (h264DecoderType == (int)VideoViewer.H264DecorderType.HDMode)
            {
                count++;
            }
            return internetMode ? count * 2 : count;
        }

        /// <summary>
        /// デコードバッファ数 (画像形式つき): H.265 は +2
        /// </summary>
        public static int GetDecodeBufferCount(int screenNumber, int mpeg4FluctionCtrl, int h264DecoderType, bool internetMode, ImageFormat imageFormat)
        {
            // The H.265 extra is added after the internet doubling, so the example above becomes
            // 14, not 16.
            return GetDecodeBufferCount(screenNumber, mpeg4FluctionCtrl, h264DecoderType, internetMode) + (imageFormat == ImageFormat.H265 ? 2 : 0);
        }

        /// <summary>
        /// 受信待ち時間 (ms): 300 + 揺らぎ制御 x 100、インターネットモードは 1000 以上
        /// </summary>
        public static int GetReceiveWaitTime(int screenNumber, int mpeg4FluctionCtrl, int h264DecoderType, bool internetMode)
        {
            int wait = 300 + Math.Max(0, mpeg4FluctionCtrl) * 100;
            // Example: fluctuation 2 gives 500 ms, raised to 1000 in internet mode, while
            // fluctuation 9 gives 1200 either way.
            return internetMode ? Math.Max(1000, wait) : wait;
        }

        #endregion
    }

    /// <summary>
    /// 映像ビューアの設定値
    /// </summary>
    public class VideoViewer
    {
        /// <summary>H.264 デコーダー種別</summary>
        public enum H264DecorderType
        {
            AccelerationOn = 0,
            HDMode = 1,
        }
    }

    /// <summary>
    /// フレームレートの計算
    /// </summary>
    public static class FrameRateCalculation
    {
        /// <summary>MPEG-4 デコードモード</summary>
        public enum Mpeg4DecMode
        {
            Full30fpsAll = 0,
            Quad15fpsAll = 1,
        }

        /// <summary>
        /// レコーダーのライブレート (0.1fps 単位): 全体フレームレート (0 は 30fps) を画面数で割り、1〜30fps
        /// </summary>
        public static int GetRecorderLiveRate(int screenNumber, int allFrameRate)
        {
            int all = allFrameRate <= 0 ? 30 : allFrameRate;
            // Integer division truncates before clamping, and a screen count of 0 or less is
            // treated as 1. Example: 30 fps over 4 screens gives 7, returned as 70. 10 fps over 16
            // screens gives 0, clamped to 1 and returned as 10. 60 fps on one screen is capped at
            // 30 and returned as 300.
            return Math.Max(1, Math.Min(30, all / Math.Max(1, screenNumber))) * 10;
        }

        /// <summary>
        /// 再生レート (0.1fps 単位): ライブと同じ規則
        /// </summary>
        public static int GetPlayRate(int screenNumber, int allFrameRate)
        {
            // Shares the live-rate rule, so a change to GetRecorderLiveRate changes the playback
            // rate too.
            return GetRecorderLiveRate(screenNumber, allFrameRate);
        }

        /// <summary>
        /// MPEG-4 デコードモード: 1 画面または縦長レイアウトはフル、他は 1/4
        /// </summary>
        public static int GetMpeg4DecModeForRecorder(int screenNumber, int monitor, AreaLayoutType layoutType, AreaQuoridorType quoridorType)
        {
            // Full decode (0) applies to one screen, a Half layout or an existing quoridor panel,
            // and quarter mode (1) applies otherwise.
            bool full = screenNumber <= (int)DecodeSizeCalculation.PanelCount.OneScreen || layoutType == AreaLayoutType.Half || quoridorType == AreaQuoridorType.Exist;
            return (int)(full ? Mpeg4DecMode.Full30fpsAll : Mpeg4DecMode.Quad15fpsAll);
        }
    }
}
