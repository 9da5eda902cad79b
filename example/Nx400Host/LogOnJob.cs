/*
 * Logs one recorder on, reads its status once and logs it off, printing the equipment, the UID and
 * the main status fields; a failed log-on raises the component's network-error event and ends with
 * exit code 1.
 */
using System;
using System.Linq;
using Lorvolin.Bus.Asx.FW.Equipments;
using Lorvolin.Bus.Asx.Logic.Equipments.Common;
using Lorvolin.Bus.Asx.Logic.Equipments.Nx400;

namespace Nx400Host
{
    /// <summary>
    /// logon &lt;equipmentId&gt;: load the recorder, log on, poll its status, log off
    /// </summary>
    internal static class LogOnJob
    {
        public static int Run(string[] args)
        {
            int equipmentId = int.Parse(args[0]);
            Nx400Component nx400 = (Nx400Component)EquipmentManager.Instance.GetEquipment(equipmentId);
            Console.WriteLine("equipment {0}: {1} at {2}:{3}, {4} cameras", equipmentId, nx400.EquipmentType.CatalogName,
                nx400.HostName, nx400.HttpPort, nx400.ImageFormat.Count);

            LogOnResult result = nx400.RecorderLogOn(LogOnCondition.LogOn);
            Console.WriteLine("logon: {0}, UID={1}", result, nx400.Uid);
            if (result != LogOnResult.Success)
            {
                nx400.FireNetworkErrorEvent(NetworkErrorStatus.LogonError, result);
                return 1;
            }

            // StartStatus is given the log-on result, and the status data is read right after it.
            nx400.StartStatus(result);
            StatusInfoData status = nx400.Status.Data;
            // Only channels whose value is nonzero are listed as recording.
            Console.WriteLine("status: {0} alive={1} REC={2} PLAY_MODE={3} ALARM={4} recording channels={5}",
                status.StatusResultInfo, nx400.IsAlive, status.RecordChannelAll, status.PlayMode, status.Alarm,
                string.Join(",", status.RecordChannel.Where(channel => channel.Value != 0)));

            // The UID is kept before RecorderLogOff so the released value can be printed next to
            // what Uid holds afterwards.
            string uid = nx400.Uid;
            nx400.RecorderLogOff(NetworkErrorStatus.No_Error);
            Console.WriteLine("logoff: UID {0} released, UID now \"{1}\"", uid, nx400.Uid);
            return 0;
        }
    }
}
