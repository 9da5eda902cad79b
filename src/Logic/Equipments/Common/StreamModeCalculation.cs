using Lorvolin.Bus.Asx.FW.APLogLib;

namespace Lorvolin.Bus.Asx.Logic.Equipments.Common
{
    /// <summary>
    /// H.264/H.265 ライブで要求するストリーム (解像度・ビットレート・画質・フレームレート) の計算
    /// </summary>
    public static class StreamModeCalculation
    {
        /// <summary>
        /// 画面分割数に合うストリームを求める。
        /// 1 画面は呼び出し側の初期値のまま。4 分割まで 640 / 2048kbps / 30fps、
        /// 9 分割まで 640 / 1024kbps / 15fps (画質 normal)、それ以上 320 / 512kbps / 10fps (画質 normal)。
        /// </summary>
        /// <param name="screenNumber">画面分割数 (DecodeSizeCalculation.PanelCount の値)</param>
        /// <param name="bitRate">ビットレート (kbps)</param>
        /// <param name="resolution">解像度 (横幅)</param>
        /// <param name="quality">画質</param>
        /// <param name="frameRate">フレームレート</param>
        public static void GetStreamMode(int screenNumber, ref int bitRate, ref int resolution, ref string quality, ref int frameRate)
        {
            APLog.Print("Common", APLog.LogLevel.Debug, "StreamModeCalculation.GetStreamMode() screenNumber=" + screenNumber);
            // screenNumber is compared against PanelCount codes. One screen or less leaves all
            // four ref values unchanged.
            if (screenNumber <= (int)DecodeSizeCalculation.PanelCount.OneScreen)
            {
                return;
            }
            if (screenNumber <= (int)DecodeSizeCalculation.PanelCount.Quad)
            {
                // Up to Quad the quality keeps the caller's value; only the larger splits force
                // "normal".
                resolution = 640;
                bitRate = 2048;
                frameRate = 30;
            }
            else if (screenNumber <= (int)DecodeSizeCalculation.PanelCount.Nine)
            {
                resolution = 640;
                bitRate = 1024;
                quality = "normal";
                frameRate = 15;
            }
            else
            {
                // Sixteen (10), Twenty_nine (13) and E_Mode (20) all fall into this branch.
                resolution = 320;
                bitRate = 512;
                quality = "normal";
                frameRate = 10;
            }
        }
    }
}
