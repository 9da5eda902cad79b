namespace Lorvolin.Bus.Asx.Logic.Equipments.Nx400
{
    /// <summary>
    /// NX400 パッケージのログ種別
    /// </summary>
    public static class Nx400LogType
    {
        /// <summary>ログのカテゴリ</summary>
        public const string logType = "Nx400";
    }
}
