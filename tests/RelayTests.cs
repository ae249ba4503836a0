/*
 * Tests the relay board plug-ins over loopback sockets, with a listener or UDP client in each test
 * playing the board. Commands are a letter and a channel: y pulses the channel on then off, u
 * turns it on, d turns it off, and x asks for the state, which comes back as x1:True,... through
 * the UpCmd handler. Query, State1010 and Put are the frames most boards share; the KXing boards
 * use 4-byte frames and the Usr board speaks Modbus. The tests cover per-command and held
 * connections, boards that connect in, and stopping and starting again.
 */
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;
using Hardware;
using Xunit;

namespace Tests
{
    public class RelayTests
    {
        private static readonly byte[] Query = { 0x48, 0x3a, 0x01, 0x52, 0, 0, 0, 0, 0, 0, 0, 0, 0xd5, 0x45, 0x44 };
        private static readonly byte[] State1010 = { 0x48, 0x3a, 0x01, 0x41, 1, 0, 1, 0, 0, 0, 0, 0, 0x45, 0x44 };

        /// <summary>
        /// Channel at byte 4 and on or off at byte 5; Put(2, 1) is channel 2 on.
        /// </summary>
        private static byte[] Put(byte channel, byte on) => new byte[] { 0x48, 0x3a, 0x01, 0x70, channel, on, 0, 0, 0x45, 0x44 };

        [Fact]
        public void NetRelayConnectsPerCommandAndReportsState()
        {
            var board = new TcpListener(IPAddress.Loopback, Host.FreePort());
            board.Start();
            var relay = Host.Create("NetRelay", "R-net", ((IPEndPoint)board.LocalEndpoint).Port);
            var up = Host.Up(relay);
            relay.Start();

            // Host.Put runs on a task so the test can accept the connection the command opens.
            var put = Task.Run(() => Host.Put(relay, "y2"));
            using (var s = board.AcceptSocket())
            {
                // y2 sends on then off for channel 2 over one connection, which the relay then
                // closes.
                Assert.Equal(Put(2, 1), Host.Read(s, 10));
                Assert.Equal(Put(2, 0), Host.Read(s, 10));
                Assert.Equal(0, s.Receive(new byte[1]));
            }
            put.Wait();
            Assert.Equal("继电器下发：y2", relay.Message);

            put = Task.Run(() => Host.Put(relay, "x1"));
            using (var s = board.AcceptSocket())
            {
                // x1 opens a new connection with the query, and the board's State1010 reply is
                // reported as four channel states.
                Assert.Equal(Query, Host.Read(s, 15));
                s.Send(State1010);
                Assert.Equal("x1:True,x2:False,x3:True,x4:False", Host.Next(up));
            }
            put.Wait();
            board.Stop();
        }

        [Fact]
        public void NetRelayKXingSendsShortFramesAndCustomText()
        {
            var board = new TcpListener(IPAddress.Loopback, Host.FreePort());
            board.Start();
            var relay = Host.Create("NetRelayKXing", "R-kx", ((IPEndPoint)board.LocalEndpoint).Port);
            relay.Start();
            // KXing frames are a command byte, 1 for y, 3 for u, 2 for d, then the channel and two
            // 0xff bytes; ab, not a relay command, goes as its own bytes.
            foreach (var (cmd, frame) in new[] { ("y3", new byte[] { 1, 3, 0xff, 0xff }), ("u3", new byte[] { 3, 3, 0xff, 0xff }), ("d3", new byte[] { 2, 3, 0xff, 0xff }), ("ab", new byte[] { (byte)'a', (byte)'b' }) })
            {
                Host.Put(relay, cmd);
                // Each command opens its own connection.
                using (var s = board.AcceptSocket()) Assert.Equal(frame, Host.Read(s, frame.Length));
            }
            board.Stop();
        }

        [Fact]
        public void NetRelayKXingSerHoldsConnectionAndPollsState()
        {
            var board = new TcpListener(IPAddress.Loopback, Host.FreePort());
            board.Start();
            var relay = Host.Create("NetRelayKXingSer", "R-kxs", ((IPEndPoint)board.LocalEndpoint).Port);
            var up = Host.Up(relay);
            relay.Start();
            using (var s = board.AcceptSocket())
            {
                // Once started, the held connection first carries a 4 followed by three 0xff
                // bytes.
                Assert.Equal(new byte[] { 4, 0xff, 0xff, 0xff }, Host.Read(s, 4));
                Host.Put(relay, "u1");
                Assert.Equal(new byte[] { 3, 1, 0xff, 0xff }, Host.Read(s, 4));
                Host.Put(relay, "y2");
                Assert.Equal(new byte[] { 1, 2, 0xff, 0xff }, Host.Read(s, 4));
                // The reply 4,1,0 is reported as two channels, x1 on and x2 off.
                s.Send(new byte[] { 4, 1, 0 });
                Assert.Equal("x1:True,x2:False", Host.Next(up));
                relay.Stop();
                Assert.False(relay.ServiceState);
                // Stop closes the held connection.
                Assert.Equal(0, s.Receive(new byte[1]));
            }
            relay.Start();
            using (var s = board.AcceptSocket())
            {
                // The stopped relay's polling ended: one poll now, the next 3 s later.
                Assert.Equal(new byte[] { 4, 0xff, 0xff, 0xff }, Host.Read(s, 4));
                System.Threading.Thread.Sleep(5500);
                // After 5.5 s exactly one more 4-byte frame is waiting.
                Assert.Equal(4, s.Available);
                relay.Stop();
            }
            board.Stop();
        }

        [Fact]
        public void NetRelayUdpSendsToTheBoardAndReadsItsReply()
        {
            var bindPort = Host.FreePort();
            using (var board = new UdpClient(new IPEndPoint(IPAddress.Loopback, 0)))
            {
                // The relay sends to the board's port and binds bindPort for replies.
                var relay = Host.Create("NetRelayUdp", "R-udp", ((IPEndPoint)board.Client.LocalEndPoint).Port, bindPort);
                var up = Host.Up(relay);
                relay.Start();
                board.Client.ReceiveTimeout = 5000;
                var from = new IPEndPoint(IPAddress.Any, 0);
                Host.Put(relay, "u4");
                Assert.Equal(Put(4, 1), board.Receive(ref from));
                Host.Put(relay, "x1");
                Assert.Equal(Query, board.Receive(ref from));
                // The board answers to bindPort, the relay's bound port.
                board.Send(State1010, State1010.Length, new IPEndPoint(IPAddress.Loopback, bindPort));
                Assert.Equal("x1:True,x2:False,x3:True,x4:False", Host.Next(up));
                relay.Stop();
                // Stopped, the relay lets its port go.
                Assert.False(Communicatn.UDP.UDPClientManager.ClientExist("R-udp"));
            }
        }

        [Theory]
        [InlineData("NetWorkRelay")]
        [InlineData("NetWorkRelayPut")]
        public void HeldTcpClientRelaysSendFramesAndReportState(string type)
        {
            var board = new TcpListener(IPAddress.Loopback, Host.FreePort());
            board.Start();
            var relay = Host.Create(type, "R-" + type, ((IPEndPoint)board.LocalEndpoint).Port);
            var up = Host.Up(relay);
            relay.Start();
            Assert.True(relay.ServiceState);
            using (var s = board.AcceptSocket())
            {
                Host.Put(relay, "y1");
                // y1 arrives as the on and off frames back to back, 20 bytes in all.
                Assert.Equal(Put(1, 1).Concat(Put(1, 0)), Host.Read(s, 20));
                Host.Put(relay, "d2");
                Assert.Equal(Put(2, 0), Host.Read(s, 10));
                Host.Put(relay, "x1");
                Assert.Equal(Query, Host.Read(s, 15));
                // A frame that is not a state reply comes first and must give no report; only
                // State1010 is reported.
                s.Send(new byte[] { 0x48, 0x3a, 0x01, 0x70, 1, 1, 0, 0, 0x45, 0x44 });
                System.Threading.Thread.Sleep(200);
                s.Send(State1010);
                Assert.Equal("x1:True,x2:False,x3:True,x4:False", Host.Next(up));
                Assert.Empty(up);
                relay.Stop();
                Assert.Equal(0, s.Receive(new byte[1]));
            }
            // The ping handler reconnects a stopped board that answers pings.
            relay.CheckState();
            // The reconnect appears as a pending connection on the listener; accepting it is
            // enough for both states to come back.
            Host.WaitFor(() => board.Pending());
            board.AcceptSocket().Close();
            Host.WaitFor(() => relay.ServiceState && relay.IsOnLine);
            relay.Stop();
            board.Stop();
        }

        [Fact]
        public void NetWorkRelayServerAnswersTheBoardThatConnectedIn()
        {
            var bindPort = Host.FreePort();
            // This relay listens on bindPort, and the board connects in.
            var relay = Host.Create("NetWorkRelayServer", "R-srv", 0, bindPort);
            var up = Host.Up(relay);
            relay.Start();
            using (var s = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp))
            {
                s.Connect(IPAddress.Loopback, bindPort);
                // The board speaks first, and its state reply is reported before any command.
                s.Send(State1010);
                Assert.Equal("x1:True,x2:False,x3:True,x4:False", Host.Next(up));
                Host.Put(relay, "u3");
                Assert.Equal(Put(3, 1), Host.Read(s, 10));
                Host.Put(relay, "x1");
                Assert.Equal(Query, Host.Read(s, 15));
                // Stop closes the board's connection.
                relay.Stop();
                Assert.Equal(0, s.Receive(new byte[1]));
            }
            relay.Start();
            // Starting again registers the server under the device Id.
            Assert.True(Communicatn.TCP.TCPServerManager.ServerExist("R-srv"));
            relay.Stop();
        }

        [Fact]
        public void UsrNetWorkRelayWritesModbusCoilsAndReadsEightChannels()
        {
            var bindPort = Host.FreePort();
            var relay = Host.Create("UsrNetWorkRelay", "R-usr", 0, bindPort);
            var up = Host.Up(relay);
            relay.Start();
            using (var s = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp))
            {
                s.Connect(IPAddress.Loopback, bindPort);
                // The board's 11-byte reply is reported as eight channel states, x1 and x3 on.
                s.Send(new byte[] { 0x11, 0x01, 0, 0, 0, 0, 0, 5, 0, 0, 0 });
                Assert.Equal("x1:True,x2:False,x3:True,x4:False,x5:False,x6:False,x7:False,x8:False", Host.Next(up));
                Host.Put(relay, "u3");
                // Modbus RTU "write single coil" with its CRC-16, low byte first.
                Assert.Equal(new byte[] { 0x11, 0x05, 0x00, 0x02, 0xFF, 0x00, 0x2F, 0x6A }, Host.Read(s, 8));
                relay.Stop();
            }
            // After Stop no server is registered under the Id.
            Assert.False(Communicatn.TCP.TCPServerManager.ServerExist("R-usr"));
        }
    }
}
