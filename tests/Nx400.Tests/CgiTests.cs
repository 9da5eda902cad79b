/*
 * Exercises the CGI layer directly: status reads with and without a logon UID through
 * StatusCgiSender, CgiSender calls by table name, and the status and camera-table analyzers fed
 * hand-built reply bodies. Connections are made from the fixture's recorder ports and passwords
 * rather than from equipment settings.
 */
using System.Net;
using System.Text;
using Lorvolin.Bus.Asx.FW.CgiLib;
using Lorvolin.Bus.Asx.FW.Common;
using Lorvolin.Bus.Asx.Logic.Equipments.Nx400;
using Xunit;

namespace Nx400.Tests
{
    /// <summary>
    /// The CGI layer: the table, CgiSender and the status and HDR analyzers.
    /// </summary>
    [Collection("Recorder")]
    public class CgiTests
    {
        private readonly RecorderFixture _fixture;

        public CgiTests(RecorderFixture fixture)
        {
            _fixture = fixture;
        }

        /// <summary>
        /// Basic-auth connection without proxy or SSL to the given port; the password is stored
        /// encoded, and the logon below passes that encoded value on unchanged.
        /// </summary>
        private HttpConnection Connection(int port, string password)
        {
            return new HttpConnection("127.0.0.1", port, "", 0, false, "admin", SecureStringConverter.Encode(password), false, AuthenticationType.Basic);
        }

        [Fact]
        public void StatusWithUidIsReadThroughTheTable()
        {
            HttpConnection con = Connection(_fixture.Nx400.HttpPort, "nx400pass");
            string uid = "";
            RecorderLogOnCgiSender.AcquireRecorderUId("127.0.0.1", _fixture.Nx400.HttpPort, "admin", con.Password, false, "", 0, false, ref uid);
            try
            {
                StatusInfoData status = StatusCgiSender.SendStatusCgi(uid, con, "NX400");
                Assert.Equal(StatusResultInfo.Ok, status.StatusResultInfo);
                Assert.Equal(4, status.RecordChannel[1]);
                Assert.Equal(0, status.RecordChannel[3]);

                // A UID the recorder never issued gives Err, not ConnectFail.
                Assert.Equal(StatusResultInfo.Err, StatusCgiSender.SendStatusCgi("99999", con, "NX400").StatusResultInfo);
            }
            finally
            {
                RecorderLogOnCgiSender.ReleaseRecorderUId("127.0.0.1", _fixture.Nx400.HttpPort, false, "", 0, false, uid);
            }
        }

        [Fact]
        public void StatusWithoutUidMapsTheRecorderCodes()
        {
            StatusInfoData status = StatusCgiSender.SendStatusCgiNoUseUID(Connection(_fixture.Nx300.HttpPort, "nx300pass"), "NX300");
            Assert.Equal(StatusResultInfo.GET_STATUS_SUCCESS, status.StatusResultInfo);
            Assert.Equal(4, status.RecordChannel[1]);

            // The no-UID analyzer maps each CAM_REC code to a record-channel value: code 3 becomes
            // 2, 4 becomes 3 and 2 becomes 0, while an unmapped code such as 9 leaves that channel
            // out of the dictionary.
            StatusInfoData mapped = (StatusInfoData)new StatusNoUseUIDCgiRetAnalyzer().Analyze(
                "CAM_REC_01CH=3\r\nCAM_REC_02CH=4\r\nCAM_REC_03CH=9\r\nCAM_REC_04CH=2\r\n", HttpStatusCode.OK, false);
            Assert.Equal(2, mapped.RecordChannel[1]);
            Assert.Equal(3, mapped.RecordChannel[2]);
            Assert.False(mapped.RecordChannel.ContainsKey(3));
            Assert.Equal(0, mapped.RecordChannel[4]);
        }

        [Fact]
        public void StatusWithAMissingKeyOrAnErrorStatusIsErr()
        {
            // Every key the analyzer needs except BUSY, so the first analysis is Err; with BUSY
            // appended it is Ok, and a Forbidden status makes it Err even with the whole body.
            string body = "LIVE_PLAY=0\r\nREC=1\r\nCOPY=0\r\nDELETE=0\r\nALARM=0\r\nERR=0\r\nALARM_MSGNO=0\r\nPLAY_MODE=0\r\nPLAY_SPEED=0\r\n"
                + "SD_DATA=0\r\nSD_BTN=0\r\nEM_REC=0\r\nALM_SUS=0\r\nPLAY_SDMODE=0\r\n";
            StatusCgiRetAnalyzer analyzer = new StatusCgiRetAnalyzer();
            Assert.Equal(StatusResultInfo.Err, ((StatusInfoData)analyzer.Analyze(body, HttpStatusCode.OK, false)).StatusResultInfo);
            Assert.Equal(StatusResultInfo.Ok, ((StatusInfoData)analyzer.Analyze(body + "BUSY=1\r\n", HttpStatusCode.OK, false)).StatusResultInfo);
            Assert.Equal(StatusResultInfo.Err, ((StatusInfoData)analyzer.Analyze(body + "BUSY=1\r\n", HttpStatusCode.Forbidden, false)).StatusResultInfo);
        }

        [Fact]
        public void NoConnectionIsConnectFail()
        {
            // FreePort gives a port nothing listens on: the status sender turns the failure into
            // ConnectFail, while CallCgi lets the WebException reach the caller.
            HttpConnection closed = Connection(RecorderFixture.FreePort(), "x");
            Assert.Equal(StatusResultInfo.ConnectFail, StatusCgiSender.SendStatusCgi("1", closed, "NX400").StatusResultInfo);
            Assert.Throws<WebException>(() => CgiSender.Instance.CallCgi(closed, "Nx400_HealthCheck_Cgi", CgiSender.GetRandomValue));
        }

        /// <summary>
        /// Every channel gets all eleven keys, named like CAM_TITLE_05CH, with only CAM_ADD
        /// differing per channel. A full 32-channel or an exact 16-channel table yields one item
        /// per channel with Ok; 17 channels give Registered and no items, a null Items being
        /// counted as zero.
        /// </summary>
        [Theory]
        [InlineData(32, 32, CatalogInfoCallCgiResult.Ok)]
        [InlineData(16, 16, CatalogInfoCallCgiResult.Ok)]
        [InlineData(17, 0, CatalogInfoCallCgiResult.Registered)]
        public void HdrTableIsWhole32OrTheFirst16Channels(int channels, int items, CatalogInfoCallCgiResult result)
        {
            StringBuilder body = new StringBuilder();
            for (int ch = 1; ch <= channels; ch++)
            {
                foreach (string key in new[] { "LIVE_RATE", "LIVE_COMP", "CAM_TYPE", "CAM_TITLE", "CAM_MODEL", "CAM_ADD", "CAM_HPORT",
                    "CAM_USER", "CAM_PWD", "CAM_AUDIO_BITRATE", "CAM_AUDIO_INTERVAL" })
                {
                    body.AppendFormat("{0}_{1:D2}CH={2}\r\n", key, ch, key == "CAM_ADD" ? "10.0.0." + ch : "1");
                }
            }
            HdrInfoData data = (HdrInfoData)new HdrInfoCgiRetAnalyzerNX300().Analyze(body.ToString(), HttpStatusCode.OK, false);
            Assert.Equal(result, data.Result);
            Assert.Equal(items, data.Items == null ? 0 : data.Items.Count);
        }
    }
}
