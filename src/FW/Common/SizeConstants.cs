namespace Lorvolin.Bus.Asx.FW.Common
{
    /// <summary>
    /// 画面・共有メモリのエリア数 (LiveComponent が 4 / 32 / 36 と書く和と同じ)
    /// </summary>
    public static class SizeConstants
    {
        /// <summary>オーバーレイ (全画面) のエリア数</summary>
        public const int OVERLAY_INIT_AREA_NUM = 4;

        /// <summary>1 プロセス (セッション) の機器エリア数</summary>
        public const int EQUIPMENT_AREA_NUM = 8;
    }
}
