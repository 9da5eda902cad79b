namespace Lorvolin.Bus.Asx.Logic.Equipments.Common
{
    /// <summary>
    /// フェイルオーバー機器固有処理
    /// </summary>
    public interface IFailOver
    {
        /// <summary>フェイルオーバー情報を録画機から取得する</summary>
        FailOverInfoData GetInfo();

        /// <summary>フェイルオーバー情報を機器に設定する</summary>
        void SetFailOverInfo(FailOverInfoData data);

        /// <summary>ヘルスチェック状態を設定する</summary>
        void SetHealthCheckStatus(HealthCheckStatus status);

        /// <summary>ヘルスチェック状態を取得する</summary>
        HealthCheckStatus GetHealthCheckStatus();

        /// <summary>フェイルオーバー状態を取得する</summary>
        FailOverStatus GetFailOverStatus();
    }
}
