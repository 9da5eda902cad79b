namespace Lorvolin.Bus.Asx.FW.Equipments
{
    /// <summary>
    /// 機器
    /// </summary>
    public interface IEquipment
    {
        /// <summary>機器 ID</summary>
        int EquipmentId { get; }

        /// <summary>機器種別の情報を取得する</summary>
        string GetInfo(string key, string defaultValue);

        /// <summary>データロード</summary>
        void Load(int id, EquipmentType equipmentType, string version);

        /// <summary>映像表示コントロールを作る</summary>
        IVideoActiveX NewVideoActiveX(int cameraId, string type);

        /// <summary>映像表示コントロールのイベントを付ける</summary>
        void AddActiveXEvent(IVideoActiveX activeX, int cameraId);

        /// <summary>映像表示コントロールのイベントを外す</summary>
        void DeleteActiveXEvent(IVideoActiveX activeX, int cameraId);
    }

    /// <summary>
    /// 機器の操作画面を開く
    /// </summary>
    public interface IOperatingWindow
    {
        /// <summary>操作画面を開く</summary>
        void startOperatingWindow(int cameraID);
    }
}
