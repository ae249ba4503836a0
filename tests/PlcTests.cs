/*
 * Tests the Siemens PLC plug-ins with Address,Value,Write and Address,x,Read commands and the
 * Address:Value lines they report upward. For Plc the test expects a write's type to follow the
 * value's text and each read address to get one polling loop that stops with the service and
 * resumes on Start. Plc200 takes commands only once a ping has put it online, reads once per
 * command, and writes text as given. The tests read SiemensS7Net's static Memory dictionary to see
 * what was written.
 */
using System.Collections.Concurrent;
using System.Linq;
using System.Reflection;
using System.Threading;
using HslCommunication.Profinet.Siemens;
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
            // 1.5 goes to DB1.0, 15 to DB1.4 and True to M0.0; each value's text decides how it is
            // written.
            Host.Put(plc, "DB1.0,1.5,Write");
            Host.Put(plc, "DB1.4,15,Write");
            Host.Put(plc, "M0.0,True,Write");
            Host.Put(plc, "DB1.0,2,Read");
            // The read of DB1.0 reports its value, and its polling loop reports it again.
            Assert.Equal("DB1.0:1.5", Host.Next(up));
            Assert.Equal("DB1.0:1.5", Host.Next(up));
            Host.Put(plc, "DB1.4,3,Read");
            // WaitFor skips earlier DB1.0 reports until the DB1.4 read shows up.
            Host.WaitFor(() => Host.Next(up) == "DB1.4:15");
            Host.Put(plc, "M0.0,1,Read");
            Host.WaitFor(() => Host.Next(up) == "M0.0:True");
            Host.Put(plc, "DB1.4,2,Read");
            // Reading DB1.4 again with 2 instead of 3 changes the type its loop reads, so it now
            // reports 0 instead of 15.
            Host.WaitFor(() => Host.Next(up) == "DB1.4:0");

            // One loop an address: the repeated read of DB1.4 only changed its type.
            while (up.TryTake(out _)) { }
            Thread.Sleep(2000);
            // Three to five DB1.4 reports in 2 s show one loop for the address, not two.
            Assert.InRange(up.Count(s => s.StartsWith("DB1.4:")), 3, 5);
            // Stopped, the loops upload nothing; started again, they go on.
            plc.Stop();
            Assert.False(plc.ServiceState);
            // The pause lets a loop already mid-cycle report before the queue is emptied.
            Thread.Sleep(600);
            while (up.TryTake(out _)) { }
            Thread.Sleep(1200);
            Assert.Empty(up);
            plc.Start();
            Host.WaitFor(() => Host.Next(up) == "DB1.4:0");
            plc.Stop();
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
            // Before any ping, the write and the read are ignored.
            Assert.Empty(up);
            plc.CheckState();
            // The write and read are repeated until the ping has put the PLC online and V4 reports
            // 12.
            Host.WaitFor(() =>
            {
                Host.Put(plc, "V4,12,Write");
                Host.Put(plc, "V4,2,Read");
                return up.TryTake(out var s, 500) && s == "V4:12";
            });
            Host.Put(plc, "V0.0,TRUE,Write");
            Host.Put(plc, "V0.0,1,Read");
            Assert.Equal("V0.0:True", Host.Next(up));
            // Text goes to the PLC as it came.
            Host.Put(plc, "V8,AbC,Write");
            var memory = (ConcurrentDictionary<string, object>)typeof(SiemensS7Net).GetField("Memory", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
            Assert.Equal("AbC", memory["127.0.0.6/V8"]);
            // No report follows the write, and the earlier read of V0.0 does not repeat.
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
            // After Stop, a successful ping brings the service back.
            plc.CheckState();
            Host.WaitFor(() => plc.IsOnLine && plc.ServiceState);
        }
    }
}
