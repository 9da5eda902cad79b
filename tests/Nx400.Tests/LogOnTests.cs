using System.Linq;
using Lorvolin.Bus.Asx.FW.Equipments;
using Lorvolin.Bus.Asx.Logic.Equipments.Common;
using Lorvolin.Bus.Asx.Logic.Equipments.Nx400;
using Xunit;

namespace Nx400.Tests
{
    [Collection("Recorder")]
    public class LogOnTests
    {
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

            Assert.Equal(LogOnResult.Success, nx400.RecorderLogOn(LogOnCondition.LogOn));
            Assert.Contains(nx400.UID, _fixture.Nx400.HeldUids);

            nx400.StartStatus(LogOnResult.Success);
            Assert.Equal(StatusResultInfo.Ok, nx400.Status.Data.StatusResultInfo);
            Assert.True(nx400.IsAlive);
            Assert.Equal(LogOnResult.AlreadyLogOn, nx400.RecorderLogOn(LogOnCondition.LogOn));

            int uid = nx400.UID;
            nx400.RecorderLogOff(NetworkErrorStatus.No_Error);
            Assert.Equal("", nx400.Uid);
            Assert.DoesNotContain(uid, _fixture.Nx400.HeldUids);
        }
    }
}
