/*
 * Drives the recorder catalog, fail-over, health-check, licence and operating-window commands of
 * the equipment layer against the fixture's recorders. Equipment ids from the loaded configuration
 * are turned into commands through EquipmentManager.QueryCommand, or into HttpConnection and
 * GetSecureInfoData values built from the equipment's own settings, and the catalog calls are made
 * with those. After many of the calls the tests check that a recorder holds no logon UIDs, so each
 * call must release what it took. Tests that change the fixture's fail-over or health-check
 * behaviour, or an equipment's fail-over status, put them back in finally blocks because the whole
 * collection shares one fixture.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Lorvolin.Bus.Asx.FW.CgiLib;
using Lorvolin.Bus.Asx.FW.Common;
using Lorvolin.Bus.Asx.FW.Equipments;
using Lorvolin.Bus.Asx.Logic.ASDBRemoteObject;
using Lorvolin.Bus.Asx.Logic.Equipments.Common;
using Lorvolin.Bus.Asx.Logic.Equipments.Management;
using Lorvolin.Bus.Asx.Logic.Equipments.Nx400;
using Xunit;
using CgiResult = Lorvolin.Bus.Asx.FW.CgiLib.CatalogInfoCallCgiResult;

namespace Nx400.Tests
{
    // Catalog info (NX400/300/200/100), fail-over, health check, operating window, licence check
    [Collection("Recorder")]
    public class CatalogTests
    {
        /// <summary>
        /// Equipment id whose connection fails in every test below, used for the error-code and
        /// health-check cases.
        /// </summary>
        private const int NoRecorderId = 9;
        /// <summary>
        /// Equipment id whose operating-window address is expected to carry no port part.
        /// </summary>
        private const int Port80Id = 10;
        private readonly RecorderFixture _fixture;

        public CatalogTests(RecorderFixture fixture)
        {
            _fixture = fixture;
        }

        /// <summary>
        /// Queries a command by name and fails the test unless its status is OK, then casts the
        /// returned command to the interface the caller asks for; a wrong T throws
        /// InvalidCastException.
        /// </summary>
        private static T Query<T>(int equipmentId, string command)
        {
            CommandInfo info = EquipmentManager.Instance.QueryCommand(equipmentId, command, null);
            Assert.Equal(CommandStatus.OK, info.CommandStatus);
            return (T)(object)info.Command;
        }

        private static Nx400Component Equipment(int id)
        {
            return (Nx400Component)EquipmentManager.Instance.GetEquipment(id);
        }

        /// <summary>
        /// Builds a connection from the equipment's configured host, port, proxy, credentials, SSL
        /// flag and authentication, so each catalog call talks to whatever recorder that equipment
        /// points at.
        /// </summary>
        private static HttpConnection Connection(int id)
        {
            Nx400Component e = Equipment(id);
            return new HttpConnection(e.HostName, e.HttpPort, e.ProxyName, e.ProxyPort, e.ProxySetting, e.UserName, e.Password, e.SslFlag, e.Authentication);
        }

        /// <summary>
        /// Secure info reporting success with the equipment's HTTP port, passed to the calls that
        /// take a GetSecureInfoData.
        /// </summary>
        private static GetSecureInfoData Secure(int id)
        {
            return new GetSecureInfoData(CgiResult.Success, new GetSecureInfoData.SecureInfoItem(Equipment(id).HttpPort));
        }

        // NX400 / NX300 through QueryCommand; NX200 / NX100 components against the NX300 recorder
        private static ICatalogInfo Catalog(string model)
        {
            // Any model string other than the three named, including an unknown one, yields the
            // NX100 component.
            switch (model)
            {
                case "NX400": return Query<ICatalogInfo>(RecorderFixture.Nx400Id, "CatalogInfo");
                case "NX300": return Query<ICatalogInfo>(RecorderFixture.Nx300Id, "CatalogInfo");
                case "NX200": return new CatalogInfoComponentNX200();
                default: return new CatalogInfoComponentNX100();
            }
        }

        /// <summary>
        /// Each model reads the camera table as channel:title:address; NX200 and NX100 are pointed
        /// at the NX300 recorder and so expect its two-camera table. Both recorders' held UIDs must
        /// be empty afterwards, which shows the call released the logon UID it took.
        /// </summary>
        [Theory]
        [InlineData("NX400", RecorderFixture.Nx400Id, "1:Entrance:192.168.0.101,2:Parking lot:192.168.0.102,3:Lobby:192.168.0.103,4:Back door:192.168.0.104")]
        [InlineData("NX300", RecorderFixture.Nx300Id, "1:Gate:192.168.1.101,2:Warehouse:192.168.1.102")]
        [InlineData("NX200", RecorderFixture.Nx300Id, "1:Gate:192.168.1.101,2:Warehouse:192.168.1.102")]
        [InlineData("NX100", RecorderFixture.Nx300Id, "1:Gate:192.168.1.101,2:Warehouse:192.168.1.102")]
        public void HdrInfoGivesTheCameraTable(string model, int equipmentId, string expected)
        {
            HdrInfoData hdr = Catalog(model).GetHdrInfo(Connection(equipmentId), model, model, Secure(equipmentId), "");

            Assert.Equal(CgiResult.Ok, hdr.Result);
            Assert.Equal(expected, string.Join(",", hdr.Items.Select(i => i.Channel + ":" + i.CamTitle + ":" + i.CamAdd)));
            Assert.Empty(_fixture.Nx400.HeldUids);
            Assert.Empty(_fixture.Nx300.HeldUids);
        }

        /// <summary>
        /// Calls a model does not support return a success code with a null item or item list
        /// instead of failing: fail-over on NX300, network mics on NX100 and node info on NX400.
        /// Each result type uses its own spelling of success.
        /// </summary>
        [Fact]
        public void UnsupportedCallsAnswerSuccessWithoutData()
        {
            HttpConnection nx300 = Connection(RecorderFixture.Nx300Id);

            FailOverInfoData failOver = Catalog("NX300").GetFailOverInfo(nx300);
            NetworkMicInfoData mic = Catalog("NX100").GetNetworkMicInfo(nx300, Secure(RecorderFixture.Nx300Id));
            ServerNodeInfoData node = Catalog("NX400").GetNodeInfo(Connection(RecorderFixture.Nx400Id));

            Assert.Equal(CgiResult.SUCCESSFULLY, failOver.Result);
            Assert.Null(failOver.Item);
            Assert.Equal(CgiResult.Success, mic.Result);
            Assert.Null(mic.Items);
            Assert.Equal(CgiResult.Success, node.Result);
            Assert.Null(node.Item);
        }

        /// <summary>
        /// The NX400 recorder reports summer time on with zone 540 while the NX300 reports it off.
        /// On and Off hold per-entry value lists, joined with commas for comparison, and Tmzs is
        /// indexed by entry; the terminal list has 32 entries, of which the first four user ids are
        /// checked.
        /// </summary>
        [Fact]
        public void SummerTimeAndTerminals()
        {
            ICatalogInfo catalog = Catalog("NX400");
            HttpConnection con = Connection(RecorderFixture.Nx400Id);

            SummerInfoData summer = catalog.GetSummerInfo(con);
            TerminalInfoData terminals = catalog.GetTerminalInfo(con);
            SummerInfoData nx300Summer = Catalog("NX300").GetSummerInfo(Connection(RecorderFixture.Nx300Id));

            Assert.Equal(CgiResult.CGIRET_SUCCESS, summer.Result);
            Assert.Equal("1", summer.Item.STime);
            Assert.Equal("540", summer.Item.Tmz);
            Assert.Equal("24,03,31,2,0", string.Join(",", summer.Item.On[0]));
            Assert.Equal("25,10,26,3,0", string.Join(",", summer.Item.Off[1]));
            Assert.Equal("480", summer.Item.Tmzs[3]);
            Assert.Equal("0", nx300Summer.Item.STime);
            Assert.Equal(CgiResult.CGIRET_SUCCESS, terminals.Result);
            Assert.Equal(32, terminals.Items.Count);
            Assert.Equal("11,12,105,0", string.Join(",", terminals.Items.Take(4).Select(t => t.UserId)));
            Assert.Empty(_fixture.Nx400.HeldUids);
        }

        /// <summary>
        /// Network mics are compared as site:address:mic; the NX200 component against the NX300
        /// recorder must give the same list as the NX300 command.
        /// </summary>
        [Theory]
        [InlineData("NX400", RecorderFixture.Nx400Id, "1:192.168.0.201:1,3:192.168.0.203:2")]
        [InlineData("NX300", RecorderFixture.Nx300Id, "2:192.168.1.202:1")]
        [InlineData("NX200", RecorderFixture.Nx300Id, "2:192.168.1.202:1")]
        public void NetworkMics(string model, int equipmentId, string expected)
        {
            NetworkMicInfoData mic = Catalog(model).GetNetworkMicInfo(Connection(equipmentId), Secure(equipmentId));

            Assert.Equal(CgiResult.Success, mic.Result);
            Assert.Equal(expected, string.Join(",", mic.Items.Select(m => m.SiteId + ":" + m.Address + ":" + m.Mic)));
            Assert.Empty(_fixture.Nx300.HeldUids);
        }

        /// <summary>
        /// Without a recorder each call reports its failure with its own code: the NX400
        /// camera-table read gives Timeout, summer time Exception and terminals AeLoginError, while
        /// the NX300 component gives CONNECT_ERR for summer time and AUTHENTICATION_ERR for the
        /// camera table. Changing any of these mappings breaks this test.
        /// </summary>
        [Fact]
        public void NoRecorderGivesLogOnAndConnectionErrors()
        {
            ICatalogInfo catalog = Catalog("NX400");
            HttpConnection con = Connection(NoRecorderId);

            Assert.Equal(CgiResult.Timeout, catalog.GetHdrInfo(con, "NX400", "NX400", Secure(NoRecorderId), "").Result);
            Assert.Equal(CgiResult.Exception, catalog.GetSummerInfo(con).Result);
            Assert.Equal(CgiResult.AeLoginError, catalog.GetTerminalInfo(con).Result);
            Assert.Equal(CgiResult.CONNECT_ERR, Catalog("NX300").GetSummerInfo(con).Result);
            Assert.Equal(CgiResult.AUTHENTICATION_ERR, Catalog("NX300").GetHdrInfo(con, "NX300", "NX300", Secure(NoRecorderId), "").Result);
        }

        // the info CGI does not answer after the logon: the UID is released all the same
        [Theory]
        [InlineData("NX100", "hdrinfo")]
        [InlineData("NX200", "hdrinfo")]
        [InlineData("NX100", "terminalinfo")]
        [InlineData("NX200", "terminalinfo")]
        [InlineData("NX200", "getmicinfo")]
        public void InfoCgiWithoutAnswerReleasesTheUid(string model, string cgi)
        {
            HttpConnection con = Connection(RecorderFixture.Nx300Id);
            try
            {
                // Only this CGI goes unanswered; the logon before it still succeeds, so a UID is
                // taken and the failing call has to release it.
                _fixture.Nx300.UnansweredCgi = cgi;
                if (cgi == "hdrinfo")
                {
                    Catalog(model).GetHdrInfo(con, model, model, Secure(RecorderFixture.Nx300Id), "");
                }
                else if (cgi == "terminalinfo")
                {
                    Catalog(model).GetTerminalInfo(con);
                }
                else
                {
                    Catalog(model).GetNetworkMicInfo(con, Secure(RecorderFixture.Nx300Id));
                }
                Assert.Empty(_fixture.Nx300.HeldUids);
            }
            finally
            {
                // Cleared first so later tests get answers again; any UID the call left behind is
                // released here so the next test in the shared fixture starts with none held.
                _fixture.Nx300.UnansweredCgi = null;
                foreach (int uid in _fixture.Nx300.HeldUids)
                {
                    RecorderLogOnCgiSender.ReleaseRecorderUId(con.HostName, con.Port, con.UseProxy, con.ProxyHostName, con.ProxyPort, con.SSL, uid.ToString());
                }
            }
        }

        /// <summary>
        /// Each row sets the fixture's fail-over mode, reported NVR index and HTTP status, then
        /// expects the result code, the status that GetInfo and SetFailOverInfo lead to, and the
        /// second NVR address. Mode on with index 2 makes the equipment the active slave and stores
        /// the index, index 0 gives standby master, and mode off gives active master; a 404 maps to
        /// ERROR_FORBIDDEN with UnsetFailover and a 403 to ERROR_HTTPAUTH with UnDetermined, both
        /// leaving the NVR entry empty.
        /// </summary>
        [Theory]
        [InlineData("on", 2, 200, CgiResult.SUCCESS, FailOverStatus.ActiveSlave, "192.168.0.12")]
        [InlineData("on", 0, 200, CgiResult.SUCCESS, FailOverStatus.StandbyMaster, "192.168.0.12")]
        [InlineData("off", 0, 200, CgiResult.SUCCESS, FailOverStatus.ActiveMaster, "192.168.0.12")]
        [InlineData("on", 2, 404, CgiResult.ERROR_FORBIDDEN, FailOverStatus.UnsetFailover, "")]
        [InlineData("on", 2, 403, CgiResult.ERROR_HTTPAUTH, FailOverStatus.UnDetermined, "")]
        public void FailOverInfoIsReadAndSet(string mode, int index, int httpStatus, CgiResult result, FailOverStatus status, string nvr2)
        {
            Nx400Component nx400 = Equipment(RecorderFixture.Nx400Id);
            FailOverStatus before = nx400.FailOverStatus;
            try
            {
                _fixture.Nx400.FailOverMode = mode;
                _fixture.Nx400.FailOverIndex = index;
                _fixture.Nx400.FailOverHttpStatus = httpStatus;
                // Status and NVR entry are cleared first so what is asserted comes from this read
                // and not from an earlier test.
                nx400.FailOverStatus = FailOverStatus.UnDetermined;
                nx400.FailOverNvrList[1] = "";
                IFailOver failOver = Query<IFailOver>(RecorderFixture.Nx400Id, "FailOver");

                FailOverInfoData data = failOver.GetInfo();
                // SetFailOverInfo applies the data just read; status and NVR list are checked only
                // after it, so both calls are needed and in this order.
                failOver.SetFailOverInfo(data);

                Assert.Equal(result, data.Result);
                // The NX400 catalog's own fail-over read against the same recorder must give the
                // same result code as the command.
                Assert.Equal(result, Catalog("NX400").GetFailOverInfo(Connection(RecorderFixture.Nx400Id)).Result);
                Assert.Equal(status, failOver.GetFailOverStatus());
                Assert.Equal(nvr2, nx400.FailOverNvrList[1]);
                if (status == FailOverStatus.ActiveSlave)
                {
                    Assert.Equal(index, nx400.FailOverNvrIndex);
                }
            }
            finally
            {
                // Restores the fixture defaults (mode off, index 0, status 200) and the
                // equipment's status from before the test.
                _fixture.Nx400.FailOverMode = "off";
                _fixture.Nx400.FailOverIndex = 0;
                _fixture.Nx400.FailOverHttpStatus = 200;
                nx400.FailOverStatus = before;
            }
        }

        /// <summary>
        /// Starting from ActiveSlave with the fixture in its default off mode, applying the info
        /// just read returns the equipment to ActiveMaster, writes a SYS_LOG_FAILOVER_ACTIVE line
        /// to the ASDB log and raises exactly one SystemError event with status
        /// FailOverUnsetFailover.
        /// </summary>
        [Fact]
        public void FailOverBackToMasterLogsAndFiresTheEvent()
        {
            Nx400Component nx400 = Equipment(RecorderFixture.Nx400Id);
            FailOverStatus before = nx400.FailOverStatus;
            var events = new List<SystemErrorEventArgs>();
            EventHandler<SystemErrorEventArgs> handler = (s, e) => events.Add(e);
            // The handler sits on a singleton manager, so it is removed in finally to keep it from
            // collecting events of later tests.
            ErrorEventManager.Instance.SystemError += handler;
            try
            {
                nx400.FailOverStatus = FailOverStatus.ActiveSlave;
                IFailOver failOver = Query<IFailOver>(RecorderFixture.Nx400Id, "FailOver");

                failOver.SetFailOverInfo(failOver.GetInfo());

                Assert.Equal(FailOverStatus.ActiveMaster, failOver.GetFailOverStatus());
                Assert.Contains("SystemError SYS_LOG_FAILOVER_ACTIVE equipment=1 camera=0 option=0", ASDBRemoteObjectManager.Instance.ASDB.Logs);
                SystemErrorEventArgs fired = Assert.Single(events);
                Assert.Equal(SystemErrorStatus.FailOverUnsetFailover, fired.Status);
            }
            finally
            {
                ErrorEventManager.Instance.SystemError -= handler;
                nx400.FailOverStatus = before;
            }
        }

        /// <summary>
        /// Both recorders answering 200 report Ok, a 503 from the NX400 gives NG, and with no
        /// recorder value 1 gives Other while value 0 gives RepairNepOk. Only the NX400's status is
        /// changed, and it is reset to 200 afterwards.
        /// </summary>
        [Theory]
        [InlineData(RecorderFixture.Nx400Id, 1, 200, HealthCheckStatus.Ok)]
        [InlineData(RecorderFixture.Nx300Id, 1, 200, HealthCheckStatus.Ok)]
        [InlineData(RecorderFixture.Nx400Id, 1, 503, HealthCheckStatus.NG)]
        [InlineData(NoRecorderId, 1, 200, HealthCheckStatus.Other)]
        [InlineData(NoRecorderId, 0, 200, HealthCheckStatus.RepairNepOk)]
        public void HealthCheck(int equipmentId, int value, int httpStatus, HealthCheckStatus expected)
        {
            try
            {
                _fixture.Nx400.HealthCheckHttpStatus = httpStatus;
                IHealthCheck health = Query<IHealthCheck>(equipmentId, "HealthCheck");

                Assert.Equal(expected, health.ExecuteHealthCheck(value));
            }
            finally
            {
                _fixture.Nx400.HealthCheckHttpStatus = 200;
            }
        }

        /// <summary>
        /// Takes a UID by hand because the CGIs called here by table name need one; the licence
        /// check is answered with false and the first N3DL list item body starts with the four
        /// ASCII bytes N3DL. The UID is released in finally, and the empty held list afterwards
        /// checks that release.
        /// </summary>
        [Fact]
        public void LicenceIsRefusedAndTheN3ListIsRead()
        {
            HttpConnection con = Connection(RecorderFixture.Nx400Id);
            string uid = "";
            Assert.Equal(LogOnResult.Success, RecorderLogOnCgiSender.AcquireRecorderUId(con.HostName, con.Port, con.UserId, con.Password,
                con.UseProxy, con.ProxyHostName, con.ProxyPort, con.SSL, ref uid));
            try
            {
                object licence = CgiSender.Instance.CallCgi(con, "Nx400_ConcurrentAccessLicenseCheck_Cgi", uid, CgiSender.GetRandomValue);
                N3DlData list = (N3DlData)CgiSender.Instance.CallCgi(con, "Nx400_N3DlList_Cgi", uid, CgiSender.GetRandomValue);

                Assert.Equal(false, licence);
                Assert.Equal(CgiResult.OK, list.Result);
                Assert.Equal("N3DL", System.Text.Encoding.ASCII.GetString(list.Items[0].Body, 0, 4));
            }
            finally
            {
                RecorderLogOnCgiSender.ReleaseRecorderUId(con.HostName, con.Port, con.UseProxy, con.ProxyHostName, con.ProxyPort, con.SSL, uid);
            }
            Assert.Empty(_fixture.Nx400.HeldUids);
        }

        /// <summary>
        /// The address is read back from SHDocVw.InternetExplorer.LastAddress; cameras 0 and 101
        /// both give the address with the equipment's HTTP port, while equipment 10's address has
        /// no port part.
        /// </summary>
        [Theory]
        [InlineData(RecorderFixture.Nx400Id, 0, true)]
        [InlineData(RecorderFixture.Nx400Id, 101, true)]
        [InlineData(Port80Id, 0, false)]
        public void OperatingWindowOpensTheRecorderPage(int equipmentId, int cameraId, bool withPort)
        {
            Nx400Component e = Equipment(equipmentId);
            IOperatingWindow window = Query<IOperatingWindow>(equipmentId, "OperatingWindow");

            window.startOperatingWindow(cameraId);

            Assert.Equal("http://127.0.0.1" + (withPort ? ":" + e.HttpPort : ""), SHDocVw.InternetExplorer.LastAddress);
        }
    }
}
