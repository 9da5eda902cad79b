namespace Lorvolin.Bus.Asx.Logic.Equipments.Common
{
    /// <summary>
    /// カメラのズーム (コマンド名 "CameraZoom")
    /// </summary>
    /// <remarks>
    /// chNo はレコーダーのチャンネル番号、fourPtzNo は 4 画面表示の領域番号 (1..4、それ以外は 0)。
    /// Wide / Tele は End まで約 1 秒ごとに繰り返し送られる。
    /// </remarks>
    public interface ICameraZoom
    {
        /// <summary>広角へ</summary>
        void Wide(int chNo, int fourPtzNo);

        /// <summary>望遠へ</summary>
        void Tele(int chNo, int fourPtzNo);

        /// <summary>ズームを終える</summary>
        void End(int chNo);

        /// <summary>ズームを初期位置に戻す</summary>
        void Reset(int chNo, int fourPtzNo);
    }
}
