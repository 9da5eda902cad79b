using Lorvolin.Bus.Asx.Logic.Equipments.Common;

namespace Lorvolin.Bus.Asx.Logic.Equipments.Management
{
    /// <summary>
    /// 装置退避のヘルスチェック
    /// </summary>
    public interface IHealthCheck
    {
        /// <summary>ヘルスチェックを実行する</summary>
        /// <param name="value">入力ポートの検知値 (1 で録画機に問い合わせる)</param>
        HealthCheckStatus ExecuteHealthCheck(int value);

        /// <summary>ヘルスチェックの結果</summary>
        HealthCheckStatus HealthCheckResult { get; set; }

        /// <summary>ヘルスチェックの再試行回数</summary>
        int HealthCheckReTry { get; }
    }
}
