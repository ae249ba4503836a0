using System.Threading;
using Xunit;

namespace Tests
{
    public class PlcTests
    {
        [Fact]
        public void PlcWritesByTheValuesShapeAndPollsReads()
        {
            var plc = Host.Create("Plc", "P-1500", ip: "127.0.0.5");
            var up = Host.Up(plc);
            plc.Start();
            Assert.True(plc.ServiceState);
            Host.Put(plc, "DB1.0,1.5,Write");
            Host.Put(plc, "DB1.4,15,Write");
            Host.Put(plc, "M0.0,True,Write");
            Host.Put(plc, "DB1.0,2,Read");
            Assert.Equal("DB1.0:1.5", Host.Next(up));
            Assert.Equal("DB1.0:1.5", Host.Next(up));
            Host.Put(plc, "DB1.4,3,Read");
            Host.WaitFor(() => Host.Next(up) == "DB1.4:15");
            Host.Put(plc, "M0.0,1,Read");
            Host.WaitFor(() => Host.Next(up) == "M0.0:True");
            Host.Put(plc, "DB1.4,2,Read");
            Host.WaitFor(() => Host.Next(up) == "DB1.4:0");
            plc.Stop();
            Assert.False(plc.ServiceState);
        }

        [Fact]
        public void Plc200TakesCommandsOnlyAfterAPingAndReadsOnce()
        {
            var plc = Host.Create("Plc200", "P-200", ip: "127.0.0.6");
            var up = Host.Up(plc);
            plc.Start();
            Host.Put(plc, "V0.0,TRUE,Write");
            Host.Put(plc, "V0.0,1,Read");
            Thread.Sleep(300);
            Assert.Empty(up);
            plc.CheckState();
            Host.WaitFor(() =>
            {
                Host.Put(plc, "V4,12,Write");
                Host.Put(plc, "V4,2,Read");
                return up.TryTake(out var s, 500) && s == "V4:12";
            });
            Host.Put(plc, "V0.0,TRUE,Write");
            Host.Put(plc, "V0.0,1,Read");
            Assert.Equal("V0.0:True", Host.Next(up));
            Thread.Sleep(700);
            Assert.Empty(up);
            plc.Stop();
        }

        [Fact]
        public void PingRestartsAStoppedPlc()
        {
            var plc = Host.Create("Plc", "P-ping", ip: "127.0.0.7");
            plc.Start();
            plc.Stop();
            plc.CheckState();
            Host.WaitFor(() => plc.IsOnLine && plc.ServiceState);
        }
    }
}
