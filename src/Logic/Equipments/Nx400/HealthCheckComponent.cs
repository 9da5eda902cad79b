/*
 * Answers health-check requests for an equipment unit during failover. It reads the check CGI id
 * and retry count from the equipment at construction. When the input value is 1, it either reports
 * the failover health status already held by the equipment or calls the check CGI over HTTP with
 * the equipment's connection settings. Any other input value reports RepairNepOk. The
 * HealthCheckResult property reads and writes the stored result on the equipment itself.
 */
using System;
using Lorvolin.Bus.Asx.FW.APLogLib;
using Lorvolin.Bus.Asx.FW.CgiLib;
using Lorvolin.Bus.Asx.FW.Common;
using Lorvolin.Bus.Asx.FW.Equipments;
using Lorvolin.Bus.Asx.Logic.Equipments.Common;
using Lorvolin.Bus.Asx.Logic.Equipments.Management;
using Lorvolin.Bus.Asx.Logic.Common.Vo;
using Lorvolin.Bus.Asx.Logic.Equipments.Common.Vo;

namespace Lorvolin.Bus.Asx.Logic.Equipments.Nx400
{
    /// <summary>
    /// 装置退避のヘルスチェックに関する処理を定義するクラスです。
    /// </summary>

    public class HealthCheckComponent : IHealthCheck, ICommand
    {
        /// <summary>
        /// This must be an Nx400Component; it is also cast to IndependEquipment wherever connection
        /// settings are needed.
        /// </summary>
        private Nx400Component _equipment = null;
        private string _cgiId = null;
        /// <summary>
        /// The retry count is read once here and only exposed through HealthCheckReTry;
        /// ExecuteHealthCheck makes a single call.
        /// </summary>
        private int _cgiRetry;

        /// <summary>
        /// 装置退避のヘルスチェックに関する処理を実装します。
        /// </summary>
        /// <param name="equipment">装置情報</param>        
        public HealthCheckComponent(IEquipment equipment)
        {
            APLog.Print("Nx400", APLog.LogLevel.VV, "HealthCheckComponent.HealthCheckComponent()");
            if (equipment == null)
            {
                throw new ArgumentNullException("equipment");
            }
            // The cast throws InvalidCastException if the equipment is another type.
            _equipment = (Nx400Component)equipment;
            _cgiId = equipment.GetInfo("HealthCheckCgiId", null);
            // Int32.Parse throws if the setting is missing or not an integer, so construction
            // fails on a bad configuration.
            _cgiRetry = Int32.Parse(equipment.GetInfo("HealthCheckCgiRetry", null));

        }

        /// <summary>
        /// ヘルスチェックを実行する処理を実装します。
        /// </summary>
        /// <param name="value">入力ポートの検知値</param>
        public HealthCheckStatus ExecuteHealthCheck(int value)
        {
            APLog.Print("Nx400", APLog.LogLevel.VV, "HealthCheckComponent.ExecHealthCheck()");
            // Other is what is returned when the CGI call raises a WebException.
            HealthCheckStatus result = HealthCheckStatus.Other;

            if (value == 1)
            {
                // While failover is Working or HealthChecked, no CGI is sent, and the stored
                // status is reused, with Ok reported as RepairNepOk.
                if (_equipment.FailOverStatus == FailOverStatus.Working || _equipment.FailOverStatus == FailOverStatus.HealthChecked)
                {

                    if (_equipment.FailOverHealthCheckStatus == HealthCheckStatus.Ok)
                    {
                        result = HealthCheckStatus.RepairNepOk;
                    }
                    else
                    {
                        result = _equipment.FailOverHealthCheckStatus;
                    }
                }
                else
                {
                    try
                    {
                        int port;
                        // Only the ASR500_HealthCheck_Cgi id uses fixed port 80; every other id
                        // uses the equipment's configured HTTP port.
                        if (_cgiId != "ASR500_HealthCheck_Cgi")
                        {
                            port = ((IndependEquipment)_equipment).HttpPort;
                        }
                        else
                        {
                            port = 80;
                        }

                        // Host, proxy, credentials, SSL flag and authentication all come from the
                        // equipment, so changing its settings changes the next check.
                        HttpConnection httpCon = new HttpConnection(((IndependEquipment)_equipment).HostName, port
                            , ((IndependEquipment)_equipment).ProxyName, ((IndependEquipment)_equipment).ProxyPort, ((IndependEquipment)_equipment).ProxySetting
                            , ((IndependEquipment)_equipment).UserName, ((IndependEquipment)_equipment).Password
                            , ((IndependEquipment)_equipment).SslFlag, ((IndependEquipment)_equipment).Authentication);
                        // The unboxing cast needs CallCgi to return a boxed HealthCheckStatus, and
                        // a different type raises InvalidCastException. A random value is sent as
                        // the only argument.
                        result = (HealthCheckStatus)CgiSender.Instance.CallCgi(httpCon, _cgiId, new string[] { CgiSender.GetRandomValue });

                    }
                    catch (System.Net.WebException ex)
                    {
                        // Only WebException is caught, so result stays Other; other exceptions
                        // reach the caller.
                        APLog.Print("Nx400", APLog.LogLevel.VV, "HealthCheckComponent.ExecHealthCheck() ★WebException ex=" + ex.ToString());
                    }
                }
            }
            else
            {
                // Any input value other than 1 counts as recovered without a check.
                result = HealthCheckStatus.RepairNepOk;
            }

            return result;
        }

        /// <summary>
        /// ヘルスチェックの結果に関する操作を行います。
        /// </summary>
        public HealthCheckStatus HealthCheckResult
        {
            get
            {
                // Reads the equipment's stored result, so this component holds no copy of its own.
                return ((IndependEquipment)_equipment).HealthCheckResult;
            }
            set
            {
                ((IndependEquipment)_equipment).HealthCheckResult = value;
            }
        }
        /// <summary>
        /// ヘルスチェックの再試行に関する操作を行います。
        /// </summary>
        public int HealthCheckReTry
        {
            get
            {
                return this._cgiRetry;
            }

        }
    }
}
