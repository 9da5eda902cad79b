/*
 * Command-line jobs that each drive one recorder command for one equipment and print what it
 * returns. Each job parses the equipment id from args[0] and loads the Nx400Component through
 * Load. Catalog, failover, health and window then ask EquipmentManager for a named command through
 * Query and return 1 when none comes back. Run, FailOver and License build an HttpConnection from
 * the component's stored settings through Connection, and Run and FailOver print fail-over data
 * through PrintFailOver. Exit code 0 means the job's deciding call succeeded and 1 means it did
 * not.
 */
using System;
using System.Linq;
using Lorvolin.Bus.Asx.FW.CgiLib;
using Lorvolin.Bus.Asx.FW.Common;
using Lorvolin.Bus.Asx.FW.Equipments;
using Lorvolin.Bus.Asx.Logic.Equipments.Common;
using Lorvolin.Bus.Asx.Logic.Equipments.Management;
using Lorvolin.Bus.Asx.Logic.Equipments.Nx400;

namespace Nx400Host
{
    /// <summary>
    /// catalog &lt;equipmentId&gt;: the six catalog-info calls of the equipment's model;
    /// failover / health / window / license &lt;equipmentId&gt;: fail-over info, health check, operating window,
    /// concurrent-access licence check (and the N3 download list).
    /// </summary>
    internal static class CatalogJob
    {
        /// <summary>catalog &lt;equipmentId&gt;</summary>
        public static int Run(string[] args)
        {
            int equipmentId = int.Parse(args[0]);
            Nx400Component nx400 = Load(equipmentId);
            // The cast lets a null command through, so the null check below catches a refused
            // query; a command of another type would throw InvalidCastException instead.
            ICatalogInfo catalog = (ICatalogInfo)Query(equipmentId, "CatalogInfo");
            if (catalog == null)
            {
                return 1;
            }
            string model = nx400.EquipmentType.CatalogName;
            HttpConnection con = Connection(nx400);
            // The secure-info argument is built here from the component's HTTP port with a Success
            // result rather than read from the recorder; GetHdrInfo and GetNetworkMicInfo both
            // receive it.
            GetSecureInfoData secure = new GetSecureInfoData(CatalogInfoCallCgiResult.Success, new GetSecureInfoData.SecureInfoItem(nx400.HttpPort));
            Console.WriteLine("catalog component: " + catalog.GetType().Name);

            HdrInfoData hdr = catalog.GetHdrInfo(con, model, model, secure, "");
            // Items may be null; the count then prints as 0 and the loop below runs over an empty
            // sequence instead of throwing.
            Console.WriteLine("HDR: {0}, {1} cameras", hdr.Result, hdr.Items == null ? 0 : hdr.Items.Count);
            foreach (HdrInfoItem c in hdr.Items ?? Enumerable.Empty<HdrInfoItem>())
            {
                Console.WriteLine("  ch{0} \"{1}\" {2} {3}:{4} comp={5} rate={6} audio={7}/{8}", c.Channel, c.CamTitle, c.CamModel, c.CamAdd, c.CamHport,
                    c.LiveComp, c.LiveRate, c.AudioBitrate, c.AudioInterval);
            }

            SummerInfoData summer = catalog.GetSummerInfo(con);
            Console.WriteLine("summer time: {0}", summer.Result);
            if (summer.Item != null)
            {
                // Only the first four entries of Tmzs are printed.
                Console.WriteLine("  S_TIME={0} TMZ={1} TMZ1..4={2}", summer.Item.STime, summer.Item.Tmz, string.Join(",", summer.Item.Tmzs.Take(4)));
                // Periods print in order until the array ends or a period's first on-field is "0";
                // with On[0][0]="3" and On[1][0]="0" only period 1 prints. Off is indexed in step
                // with On.
                for (int i = 0; i < summer.Item.On.Length && summer.Item.On[i][0] != "0"; i++)
                {
                    Console.WriteLine("  period {0}: on {1} off {2}", i + 1, string.Join("/", summer.Item.On[i]), string.Join("/", summer.Item.Off[i]));
                }
            }

            TerminalInfoData terminals = catalog.GetTerminalInfo(con);
            // Terminals with UserId 0 are left out; the rest print as channel:user, so channel 2
            // held by user 7 gives 2:7.
            Console.WriteLine("terminals: {0} {1}", terminals.Result, terminals.Items == null ? ""
                : string.Join(" ", terminals.Items.Where(t => t.UserId != 0).Select(t => t.Channel + ":" + t.UserId)));

            ServerNodeInfoData node = catalog.GetNodeInfo(con);
            // NodeName is read only when Item is present.
            Console.WriteLine("node: {0} {1}", node.Result, node.Item == null ? "(no node info)" : node.NodeName);

            NetworkMicInfoData mic = catalog.GetNetworkMicInfo(con, secure);
            Console.WriteLine("network mic: {0} {1}", mic.Result, mic.Items == null ? "(none)"
                : string.Join(" ", mic.Items.Select(m => "ch" + m.SiteId + "=" + m.Address + ":" + m.HttpPort + "/mic" + m.Mic)));

            PrintFailOver("fail-over", catalog.GetFailOverInfo(con));
            // The exit code depends only on the HDR call; the other five results are printed but
            // not checked.
            return hdr.Result == CatalogInfoCallCgiResult.Ok ? 0 : 1;
        }

        /// <summary>failover &lt;equipmentId&gt;: get the info, set it, print status, NVR index and list</summary>
        public static int FailOver(string[] args)
        {
            int equipmentId = int.Parse(args[0]);
            Nx400Component nx400 = Load(equipmentId);
            IFailOver failOver = (IFailOver)Query(equipmentId, "FailOver");
            if (failOver == null)
            {
                return 1;
            }
            // Status is read before and after the write so the two lines can be compared.
            Console.WriteLine("status before: {0}", failOver.GetFailOverStatus());
            FailOverInfoData data = failOver.GetInfo();
            PrintFailOver("fail-over info", data);
            // The info is written back as it was read; the component's FailOverNvrIndex and
            // FailOverNvrList are printed only after this call.
            failOver.SetFailOverInfo(data);
            Console.WriteLine("status: {0}, NVR index {1}, NVR list [{2}]", failOver.GetFailOverStatus(), nx400.FailOverNvrIndex,
                string.Join(", ", nx400.FailOverNvrList));
            // The exit code follows the result of GetInfo, not the write.
            return data.Result == CatalogInfoCallCgiResult.SUCCESS ? 0 : 1;
        }

        /// <summary>health &lt;equipmentId&gt;: ExecuteHealthCheck(1)</summary>
        public static int Health(string[] args)
        {
            int equipmentId = int.Parse(args[0]);
            Load(equipmentId);
            IHealthCheck health = (IHealthCheck)Query(equipmentId, "HealthCheck");
            if (health == null)
            {
                return 1;
            }
            // The returned status is stored back into HealthCheckResult before HealthCheckReTry is
            // printed.
            HealthCheckStatus result = health.ExecuteHealthCheck(1);
            health.HealthCheckResult = result;
            Console.WriteLine("health check: {0} (retry {1})", result, health.HealthCheckReTry);
            return result == HealthCheckStatus.Ok ? 0 : 1;
        }

        /// <summary>window &lt;equipmentId&gt; [cameraId]: open the recorder's web page</summary>
        public static int Window(string[] args)
        {
            int equipmentId = int.Parse(args[0]);
            // The camera id is optional and defaults to 0.
            int cameraId = args.Length > 1 ? int.Parse(args[1]) : 0;
            Load(equipmentId);
            IOperatingWindow window = (IOperatingWindow)Query(equipmentId, "OperatingWindow");
            if (window == null)
            {
                return 1;
            }
            window.startOperatingWindow(cameraId);
            Console.WriteLine("operating window: {0}", SHDocVw.InternetExplorer.LastAddress ?? "(nothing opened)");
            // Success is judged only by whether LastAddress is set after startOperatingWindow.
            return SHDocVw.InternetExplorer.LastAddress == null ? 1 : 0;
        }

        /// <summary>license &lt;equipmentId&gt;: the concurrent-access licence check (and the N3 download list) under a UID</summary>
        public static int License(string[] args)
        {
            int equipmentId = int.Parse(args[0]);
            Nx400Component nx400 = Load(equipmentId);
            HttpConnection con = Connection(nx400);
            string uid = "";
            // A UID is acquired directly with the connection's credentials, proxy and SSL settings
            // rather than through the component's RecorderLogOn; uid is filled through the ref
            // parameter.
            LogOnResult logOn = RecorderLogOnCgiSender.AcquireRecorderUId(con.HostName, con.Port, con.UserId, con.Password, con.UseProxy,
                con.ProxyHostName, con.ProxyPort, con.SSL, ref uid);
            Console.WriteLine("logon: {0}, UID={1}", logOn, uid);
            // On a failed log-on the job returns before the try block, so ReleaseRecorderUId is
            // not called.
            if (logOn != LogOnResult.Success)
            {
                return 1;
            }
            try
            {
                // Both CGIs are called with the UID and CgiSender.GetRandomValue; the licence
                // result is printed as returned, while the second result is cast to N3DlData.
                object licence = CgiSender.Instance.CallCgi(con, "Nx400_ConcurrentAccessLicenseCheck_Cgi", uid, CgiSender.GetRandomValue);
                Console.WriteLine("concurrent-access licence: {0}", licence);
                N3DlData list = (N3DlData)CgiSender.Instance.CallCgi(con, "Nx400_N3DlList_Cgi", uid, CgiSender.GetRandomValue);
                // Only the first item's body is shown.
                byte[] body = list.Items[0].Body;
                // BitConverter.ToString gives dash-separated hex pairs, and Math.Min caps them at
                // 24 bytes: a 10-byte body prints all 10 and a 100-byte body its first 24.
                Console.WriteLine("N3 download list: {0}, {1} bytes{2}", list.Result, body == null ? 0 : body.Length,
                    body == null ? "" : " " + BitConverter.ToString(body, 0, Math.Min(body.Length, 24)));
            }
            finally
            {
                // The finally block releases the UID even when a CGI call or the cast throws.
                RecorderLogOnCgiSender.ReleaseRecorderUId(con.HostName, con.Port, con.UseProxy, con.ProxyHostName, con.ProxyPort, con.SSL, uid);
                Console.WriteLine("UID {0} released", uid);
            }
            return 0;
        }

        private static Nx400Component Load(int equipmentId)
        {
            // The cast requires the equipment to be an Nx400Component; any other type throws
            // InvalidCastException. The printed line identifies the recorder for every job.
            Nx400Component nx400 = (Nx400Component)EquipmentManager.Instance.GetEquipment(equipmentId);
            Console.WriteLine("equipment {0}: {1} at {2}:{3}", equipmentId, nx400.EquipmentType.CatalogName, nx400.HostName, nx400.HttpPort);
            return nx400;
        }

        private static ICommand Query(int equipmentId, string command)
        {
            CommandInfo info = EquipmentManager.Instance.QueryCommand(equipmentId, command, null);
            // A non-OK status is printed, but info.Command is still returned; callers test it for
            // null.
            if (info.CommandStatus != CommandStatus.OK)
            {
                Console.WriteLine("{0}: {1}", command, info.CommandStatus);
            }
            return info.Command;
        }

        private static HttpConnection Connection(Nx400Component nx400)
        {
            // Host, port, proxy, credentials, SSL flag and authentication all come from the
            // component, so the connection matches the stored equipment settings.
            return new HttpConnection(nx400.HostName, nx400.HttpPort, nx400.ProxyName, nx400.ProxyPort, nx400.ProxySetting,
                nx400.UserName, nx400.Password, nx400.SslFlag, nx400.Authentication);
        }

        private static void PrintFailOver(string title, FailOverInfoData data)
        {
            // Both data and its Item may be null; they print as "(null)" or are left out rather
            // than throwing. NvrList entries print as key:value.
            FailOverInfoItem item = data == null ? null : data.Item;
            Console.WriteLine("{0}: {1}{2}", title, data == null ? "(null)" : data.Result.ToString(), item == null ? "" : string.Format(
                " mode={0} status={1} NVR index={2} masters=[{3}]", item.Mode, item.FailOverStatus, item.NVRIndex,
                string.Join(", ", item.NvrList.Select(n => n.Key + ":" + n.Value))));
        }
    }
}
