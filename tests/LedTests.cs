/*
 * Tests the LED and voice board plug-ins by the lines they print to the console and, for some
 * boards, by the bytes they send over UDP or TCP. ConsoleLines takes over Console output when its
 * class is first touched and keeps each printed line in a shared list that tests search by
 * substring; the console collection runs these tests one at a time. Offline calls a board's
 * private ping handler with a failed result, so a board goes offline without a network. Several
 * boards resend their message periodically, so tests wait for a line to appear and then count
 * repeats.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Communicatn;
using Hardware;
using Xunit;

namespace Tests
{
    /// <summary>Collects what the boards' SDK stand-ins print, one line each.</summary>
    public class ConsoleLines : TextWriter
    {
        /// <summary>
        /// Field initializers run before the static constructor body, so SetOut receives a ready
        /// writer.
        /// </summary>
        private static readonly ConsoleLines Instance = new ConsoleLines();
        /// <summary>
        /// Static and shared by all tests; every access locks on the list itself.
        /// </summary>
        private static readonly List<string> All = new List<string>();
        private readonly StringBuilder line = new StringBuilder();

        static ConsoleLines()
        {
            Console.SetOut(Instance);
        }

        public override Encoding Encoding => Encoding.UTF8;

        /// <summary>
        /// Only Write(char) is overridden, and TextWriter's other writes end up here one character
        /// at a time. A newline closes the line and a trailing carriage return is trimmed, so both
        /// line-end styles give the same text.
        /// </summary>
        public override void Write(char value)
        {
            lock (All)
            {
                if (value == '\n')
                {
                    All.Add(line.ToString().TrimEnd('\r'));
                    line.Clear();
                }
                else line.Append(value);
            }
        }

        public static string[] Matching(string part)
        {
            // A snapshot array is returned, so callers can count and search it without holding the
            // lock.
            lock (All) return All.Where(l => l.Contains(part)).ToArray();
        }

        public static void Clear()
        {
            lock (All) All.Clear();
        }
    }

    [Collection("console")]
    public class LedTests
    {
        /// <summary>
        /// Calls the non-public ping_pingEvent with the device's Ip and false, the result a failed
        /// ping reports.
        /// </summary>
        private static void Offline(Device device) => device.GetType().GetMethod("ping_pingEvent", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).Invoke(device, new object[] { device.Ip, false });

        [Fact]
        public void VoiceBoardPlaysTheText()
        {
            var voice = Host.Create("LEDRead", "L-voice");
            Host.Put(voice, "请过磅");
            // Exactly one matching line shows the text went out once, with the card, times and
            // volume values shown.
            Assert.Single(ConsoleLines.Matching("PlayVoice_Net 127.0.0.1 card=00 times=1 volume=2: 请过磅"));
            Host.WaitFor(() => voice.Message == "语音下发成功：请过磅");
        }

        [Fact]
        public void QyLedSendsEachRowCutToSixteenUnits()
        {
            // Clearing first keeps lines printed by earlier tests out of the counts.
            ConsoleLines.Clear();
            var led = Host.Create("QyLed", "L-qy", ip: "127.0.0.3");
            led.Start();
            // Four rows then a colour; the first two rows are cut to sixteen units, where a wide
            // character counts two: nine wide characters keep eight, eighteen letters keep
            // sixteen.
            Host.Put(led, "一二三四五六七八九,ABCDEFGHIJKLMNOPQR,a b,d,1");
            Host.WaitFor(() => ConsoleLines.Matching("127.0.0.3 card=1 uid=44").Length > 0);
            // Rows go out under uids 41 to 44, one per row, and the text after ': ' is taken from
            // the first line printed for each.
            var rows = Enumerable.Range(41, 4).Select(uid => ConsoleLines.Matching($"127.0.0.3 card=1 uid={uid} color=1").First().Split(new[] { ": " }, 2, StringSplitOptions.None)[1]).ToArray();
            Assert.Equal(new[] { "一二三四五六七八", "ABCDEFGHIJKLMNOP", "a b", "d" }, rows);
            // Waiting for a second send of row 41 shows the message is resent; on timeout the
            // failure carries every collected line.
            try { Host.WaitFor(() => ConsoleLines.Matching("127.0.0.3 card=1 uid=41").Length >= 2); } catch { throw new Exception(string.Join("|", ConsoleLines.Matching(""))); }

            Host.Put(led, "r1,r2,r3,r4,4,extra");
            Host.WaitFor(() => ConsoleLines.Matching("uid=44 color=4 mode=1 font=0: r4").Length > 0);
            Thread.Sleep(1200);
            // The sixth field, extra, gives no fifth row; the fifth field, 4, is the colour seen
            // on uid 44.
            Assert.Empty(ConsoleLines.Matching("uid=45"));

            // Fewer fields: the colour is the last one, and the missing rows stay empty.
            Host.Put(led, "s1,s2,4");
            // In s1,s2,4 the colour 4 comes from the last field, and row 2 carries s2.
            Host.WaitFor(() => ConsoleLines.Matching("uid=42 color=4 mode=1 font=0: s2").Length > 0);

            // Offline clears the message: nothing more is sent.
            Offline(led);
            // The line count is sampled once a send under way has had time to finish, and must be
            // unchanged 1.5 s later.
            Thread.Sleep(1200);
            var sent = ConsoleLines.Matching("127.0.0.3").Length;
            Thread.Sleep(1500);
            Assert.Equal(sent, ConsoleLines.Matching("127.0.0.3").Length);
            led.Stop();
        }

        [Fact]
        public void HKangLedSendsFourAreasAndIgnoresMessagesWhileOffline()
        {
            ConsoleLines.Clear();
            var led = Host.Create("HKangLed", "L-hk", ip: "127.0.0.4");
            led.Start();
            // Each of the four fields fills a 64x16 area: l1 lands at 0,0 and l4 at 0,48.
            Host.Put(led, "l1,l2,l3,l4");
            Host.WaitFor(() => ConsoleLines.Matching("area 0,48 64x16: l4").Length > 0);
            // The network parameters are set once for this board's Ip.
            Assert.Single(ConsoleLines.Matching("SetNetworkPara").Where(l => l.EndsWith("127.0.0.4")));
            Offline(led);
            // Going offline stops the service as well.
            Assert.False(led.ServiceState);
            Host.Put(led, "n1,n2,n3,n4");
            // The message sent while offline is ignored: after 5.5 s nothing of it is printed.
            Thread.Sleep(5500);
            Assert.Empty(ConsoleLines.Matching(": n1"));
            // l1 has been printed twice in all, and no further repeats come while the board is
            // offline.
            Assert.Equal(2, ConsoleLines.Matching("area 0,0 64x16: l1").Length);
            led.Stop();
        }

        [Fact]
        public void QyLedSendImgSendsTheRenderedRowsInThreePackets()
        {
            // The board is a UDP client bound to loopback port 8800, where the plug-in sends its
            // packets.
            using (var board = new UdpClient(new IPEndPoint(IPAddress.Loopback, 8800)))
            {
                board.Client.ReceiveTimeout = 5000;
                var led = Host.Create("QyLedSendImg", "L-img");
                led.Start();
                Host.Put(led, "AB,CD,EF,GH,1");
                // Reads one frame of three packets: 987, 987 and 411 bytes, all starting with the
                // same four bytes, byte 21 being 3 in each and byte 23 counting 0, 1, 2. The
                // payload of each packet drops 25 leading bytes and the last 2.
                byte[] Frame()
                {
                    var from = new IPEndPoint(IPAddress.Any, 0);
                    byte[] p;
                    // Packets keep coming while the message is resent, so reading skips to one
                    // whose byte 23 is 0 to start on a frame boundary.
                    do p = board.Receive(ref from); while (p[23] != 0);
                    var packets = new[] { p, board.Receive(ref from), board.Receive(ref from) };
                    Assert.Equal(new[] { 987, 987, 411 }, packets.Select(x => x.Length));
                    Assert.All(packets, x => Assert.Equal(new byte[] { 0xFE, 0x5C, 0x4B, 0x89 }, x.Take(4)));
                    Assert.Equal(new byte[] { 3, 3, 3 }, packets.Select(x => x[21]));
                    Assert.Equal(new byte[] { 0, 1, 2 }, packets.Select(x => x[23]));
                    return packets.SelectMany(x => x.Skip(25).Take(x.Length - 27)).ToArray();
                }
                // Planes interleave as R, G, B bytes of 8 pixels; a 0 bit is a lit pixel of that colour.
                bool Lit(byte[] data, int plane) => data.Where((b, i) => i % 3 == plane).Any(b => b != 0xFF);
                var red = Frame();
                // 960 + 960 + 384 payload bytes give 2304.
                Assert.Equal(2304, red.Length);
                // Colour 1 lights pixels in the first plane and leaves the third plane dark.
                Assert.True(Lit(red, 0));
                Assert.False(Lit(red, 2));

                Host.Put(led, "AB,CD,EF,GH,4");
                // The pause and the drain below discard packets still queued from the colour-1
                // frames, so the next frame is the new colour.
                Thread.Sleep(1500);
                var stale = new IPEndPoint(IPAddress.Any, 0);
                while (board.Available > 0) board.Receive(ref stale);
                var blue = Frame();
                // Colour 4 lights only the third plane and not the first.
                Assert.False(Lit(blue, 0));
                Assert.True(Lit(blue, 2));
                led.Stop();
            }
        }

        [Fact]
        public void ZhLedSendsOnePacketUnlessASkipRuleHolds()
        {
            var board = new TcpListener(IPAddress.Loopback, Host.FreePort());
            board.Start();
            var led = Host.Create("ZHLED", "L-zh");
            // Builds a 37-field command of zeros: field 7 is the listener's port, 31 the Ip, 32
            // the value 5, 36 the text, and 8 and 13 are the values the skip rules look at.
            string Message(string f8, string f13)
            {
                var fields = Enumerable.Repeat("0", 37).ToArray();
                fields[7] = ((IPEndPoint)board.LocalEndpoint).Port.ToString();
                fields[8] = f8;
                fields[13] = f13;
                fields[31] = "127.0.0.1";
                fields[32] = "5";
                fields[36] = "AB12";
                return string.Join(",", fields);
            }
            // Only the third command, with 1 and 1, should reach the board: the first accepted
            // packet carries AB12, and the later one carries A-1.
            Host.Put(led, Message("2", "2"));
            Host.Put(led, Message("3", "1"));
            Host.Put(led, Message("1", "1"));
            // Accepts one connection and expects one whole packet: the header with 8 plus the text
            // length at byte 23 and the text length at byte 31, the text, a CRC16 over everything
            // from byte 10 on, and a final 0xA5; the plug-in then closes the connection.
            void Packet(params byte[] text)
            {
                using (var s = board.AcceptSocket())
                {
                    var head = new byte[] { 0xFF, 0xFF, 0xFF, 0xFF, 0xFF, 0xFF, 0, 0, 0, 0, 0x78, 0x34, 0x01, 0, 0x29, 0, 0, 0, 0, 0, 0, 0, 0, (byte)(8 + text.Length), 0, 5, 0, 1, 2, 6, 1, (byte)text.Length, 0 }.Concat(text).ToArray();
                    var expected = head.Concat(CRC.CRC16(head.Skip(10).ToArray())).Concat(new byte[] { 0xA5 }).ToArray();
                    Assert.Equal(expected, Host.Read(s, expected.Length));
                    Assert.Equal(0, s.Receive(new byte[1]));
                }
            }
            // AB12 goes as eight bytes, each character preceded by a zero byte, so the length
            // bytes are 16 and 8.
            Packet(0, 0x41, 0, 0x42, 0, 0x31, 0, 0x32);
            // Punctuation is one byte in GB2312; it goes as two, like letters and digits.
            Host.Put(led, Message("1", "1").Replace("AB12", "A-1"));
            Packet(0, 0x41, 0, 0x2D, 0, 0x31);
            // No further connection is waiting, so nothing more was sent.
            Assert.False(board.Pending());
            board.Stop();
        }

        [Fact]
        public void PingRulesOfTheBoards()
        {
            var zh = Host.Create("ZHLED", "L-zhping");
            zh.Start();
            // Offline drops both the online and the service state.
            Offline(zh);
            Assert.False(zh.IsOnLine || zh.ServiceState);
            // CheckState pings the board, and the test expects a successful ping to bring both
            // states back.
            zh.CheckState();
            Host.WaitFor(() => zh.IsOnLine && zh.ServiceState);
        }
    }
}
