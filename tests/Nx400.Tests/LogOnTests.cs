/*
 * Drives Nx400Component logon and logoff against the shared recorder fixture, checking both the
 * component's own results and the UIDs the simulated recorders report as held. Each test fetches
 * its equipment from EquipmentManager.Instance. State such as a held UID, HealthCheckResult or an
 * event handler therefore carries into later tests unless the test undoes it, which is why most
 * tests restore or log off in a finally block. The class is in the xUnit "Recorder" collection, so
 * it shares one RecorderFixture with the other test classes in that collection and never runs in
 * parallel with them.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using Lorvolin.Bus.Asx.FW.APLogLib;
using Lorvolin.Bus.Asx.Logic.ASDBRemoteObject;
using Lorvolin.Bus.Asx.FW.Equipments;
using Lorvolin.Bus.Asx.Logic.Equipments.Common;
using Lorvolin.Bus.Asx.Logic.Equipments.Nx400;
using Xunit;

namespace Nx400.Tests
{
    [Collection("Recorder")]
    public class LogOnTests
    {
        /// <summary>
        /// Gives access to the simulated recorders, whose HeldUids lists show which UIDs a logon
        /// actually took or released.
        /// </summary>
        private readonly RecorderFixture _fixture;

        public LogOnTests(RecorderFixture fixture)
        {
            _fixture = fixture;
        }

        [Fact]
        public void LoadLogOnStatusLogOff()
        {
            Nx400Component nx400 = (Nx400Component)EquipmentManager.Instance.GetEquipment(RecorderFixture.Nx400Id);
            Assert.Equal(128, nx400.MaxCameraCount);
            Assert.Equal(4, nx400.ImageFormat.Count);

            // A successful logon must leave the UID the component took listed as held on the
            // recorder side.
            Assert.Equal(LogOnResult.Success, nx400.RecorderLogOn(LogOnCondition.LogOn));
            Assert.Contains(nx400.UID, _fixture.Nx400.HeldUids);

            // StartStatus is handed the logon result; after it the status reply must be Ok and the
            // component alive.
            nx400.StartStatus(LogOnResult.Success);
            Assert.Equal(StatusResultInfo.Ok, nx400.Status.Data.StatusResultInfo);
            Assert.True(nx400.IsAlive);
            // A second logon while a UID is held answers AlreadyLogOn instead of taking another
            // UID.
            Assert.Equal(LogOnResult.AlreadyLogOn, nx400.RecorderLogOn(LogOnCondition.LogOn));

            // The numeric UID is saved first because logoff clears the session; the last check
            // proves the recorder released that exact UID, while the string Uid is emptied to "".
            int uid = nx400.UID;
            nx400.RecorderLogOff(NetworkErrorStatus.No_Error);
            Assert.Equal("", nx400.Uid);
            Assert.DoesNotContain(uid, _fixture.Nx400.HeldUids);
        }

        [Fact]
        public void WrongPasswordFailsAndIsLoggedWithItsMessage()
        {
            Nx400Component wrong = (Nx400Component)EquipmentManager.Instance.GetEquipment(7);
            NetworkErrorEventArgs fired = null;
            // Filtering on EquipmentId 7 keeps events raised by other equipment through the shared
            // ErrorEventManager singleton from overwriting the captured one.
            EventHandler<NetworkErrorEventArgs> handler = (sender, e) => { if (e.EquipmentId == 7) fired = e; };
            ErrorEventManager.Instance.NetworkError += handler;
            try
            {
                LogOnResult result = wrong.RecorderLogOn(LogOnCondition.LogOn);
                Assert.Equal(LogOnResult.LoginUidFail, result);
                Assert.Equal("", wrong.Uid);

                // The test raises the event itself with the failed result, then expects message id
                // NW_LOG_USER_ERR, the LogonError status and an ASDB log line naming both the
                // message id and equipment 7.
                wrong.FireNetworkErrorEvent(NetworkErrorStatus.LogonError, result);
                Assert.Equal("NW_LOG_USER_ERR", fired.MessageId);
                Assert.Equal(NetworkErrorStatus.LogonError, fired.Status);
                Assert.Contains(ASDBRemoteObjectManager.Instance.ASDB.Logs, log => log.Contains("NW_LOG_USER_ERR equipment=7"));
            }
            finally
            {
                // The handler must be removed, because the singleton would otherwise keep it and
                // capture events in later tests.
                ErrorEventManager.Instance.NetworkError -= handler;
            }
        }

        [Fact]
        public void ExhaustedUidsAreOverUid()
        {
            Nx400Component nx300 = (Nx400Component)EquipmentManager.Instance.GetEquipment(RecorderFixture.Nx300Id);
            string first = "", second = "";
            // Two UIDs are taken directly through the CGI sender; the test expects the NX300
            // recorder then to have none left, so the component's own logon answers OverUid.
            RecorderLogOnCgiSender.AcquireRecorderUId(nx300.HostName, nx300.HttpPort, nx300.UserName, nx300.Password, false, "", 0, false, ref first);
            RecorderLogOnCgiSender.AcquireRecorderUId(nx300.HostName, nx300.HttpPort, nx300.UserName, nx300.Password, false, "", 0, false, ref second);
            try
            {
                Assert.Equal(LogOnResult.OverUid, nx300.RecorderLogOn(LogOnCondition.LogOn));
                Assert.Equal("", nx300.Uid);
            }
            finally
            {
                // Releasing in finally keeps a failed assertion from leaving the recorder full;
                // the empty HeldUids check afterwards also proves the refused logon held nothing.
                RecorderLogOnCgiSender.ReleaseRecorderUId(nx300.HostName, nx300.HttpPort, false, "", 0, false, first);
                RecorderLogOnCgiSender.ReleaseRecorderUId(nx300.HostName, nx300.HttpPort, false, "", 0, false, second);
            }
            Assert.Empty(_fixture.Nx300.HeldUids);
        }

        [Fact]
        public void HealthCheckNgRefusesAnOrdinaryLogOnButNotTheDefaultOne()
        {
            Nx400Component nx300 = (Nx400Component)EquipmentManager.Instance.GetEquipment(RecorderFixture.Nx300Id);
            // With the health check NG, both an ordinary logon and the retry are refused, but
            // LogOnCondition.Default bypasses the check and does log on.
            nx300.HealthCheckResult = HealthCheckStatus.NG;
            try
            {
                Assert.Equal(LogOnResult.HealthCheckFailed, nx300.RecorderLogOn(LogOnCondition.LogOn));
                Assert.Equal(LogOnResult.HealthCheckFailed, nx300.RetryContinueRecorderLogOn());
                Assert.Equal(LogOnResult.Success, nx300.RecorderLogOn(LogOnCondition.Default));
            }
            finally
            {
                // Health is reset before logging off the session that the Default logon opened.
                nx300.HealthCheckResult = HealthCheckStatus.NotPerformed;
                nx300.RecorderLogOff(NetworkErrorStatus.No_Error);
            }
            Assert.Empty(_fixture.Nx300.HeldUids);
        }

        [Fact]
        public void LogFileNamedWithoutAFolderIsWrittenInTheWorkingFolder()
        {
            // APLog reads ASX_APLOG_FILE once: forget the file it has
            FieldInfo cached = typeof(APLog).GetField("_logFile", BindingFlags.NonPublic | BindingFlags.Static);
            // The cached value is kept so the finally block can restore whatever file later tests
            // were logging to.
            object previous = cached.GetValue(null);
            // A bare file name with no folder resolves against the current working directory,
            // which is also where File.ReadAllText and File.Delete look; the Guid keeps runs from
            // colliding.
            string file = "Nx400Tests-APLog-" + Guid.NewGuid().ToString("N") + ".log";
            Environment.SetEnvironmentVariable("ASX_APLOG_FILE", file);
            // Clearing the cached field makes APLog read ASX_APLOG_FILE again on its next write.
            cached.SetValue(null, null);
            try
            {
                Nx400Component nx400 = (Nx400Component)EquipmentManager.Instance.GetEquipment(RecorderFixture.Nx400Id);
                Assert.Equal(LogOnResult.Success, nx400.RecorderLogOn(LogOnCondition.LogOn));
                nx400.RecorderLogOff(NetworkErrorStatus.No_Error);
                // The logon's trace of AcquireRecorderUId must have reached the relative file.
                Assert.Contains("RecorderLogOnCgiSender.AcquireRecorderUId()", File.ReadAllText(file));
            }
            finally
            {
                Environment.SetEnvironmentVariable("ASX_APLOG_FILE", null);
                cached.SetValue(null, previous);
                File.Delete(file);
            }
        }
    }
}
