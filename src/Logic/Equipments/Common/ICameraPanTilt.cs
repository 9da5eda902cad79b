namespace Lorvolin.Bus.Asx.Logic.Equipments.Common
{
    /// <summary>
    /// カメラのパン・チルト (コマンド名 "CameraPanTilt")
    /// </summary>
    /// <remarks>
    /// chNo はレコーダーのチャンネル番号、fourPtzNo は 4 画面表示の領域番号 (1..4、それ以外は 0)。
    /// 方向・パッドの操作は End / PtPadEnd まで約 1 秒ごとに繰り返し送られる。
    /// </remarks>
    public interface ICameraPanTilt
    {
        /// <summary>パッドの位置 (速度ベクトル) でパン・チルトを始める</summary>
        void Start(int chNo, int coordinatesX, int coordinatesY, int fourPtzNo);

        /// <summary>上へ</summary>
        void Up(int chNo, int fourPtzNo);

        /// <summary>下へ</summary>
        void Down(int chNo, int fourPtzNo);

        /// <summary>左へ</summary>
        void Left(int chNo, int fourPtzNo);

        /// <summary>右へ</summary>
        void Right(int chNo, int fourPtzNo);

        /// <summary>左上へ</summary>
        void LeftUp(int chNo, int fourPtzNo);

        /// <summary>右上へ</summary>
        void RightUp(int chNo, int fourPtzNo);

        /// <summary>左下へ</summary>
        void LeftDown(int chNo, int fourPtzNo);

        /// <summary>右下へ</summary>
        void RightDown(int chNo, int fourPtzNo);

        /// <summary>パン・チルトを終える</summary>
        void End(int chNo);

        /// <summary>パッドボタンを離す</summary>
        void PtPadEnd(int chNo);

        /// <summary>画面上の点へパン・チルトする</summary>
        void ScreenPt(int chNo, int coordinatesX, int coordinatesY, int coordinatesX_org, int coordinatesY_org, int fourPtzNo);

        /// <summary>ドラッグした矩形へズームする</summary>
        void DragAndZoom(int chNo, int sx, int sy, int ex, int ey);
    }
}
