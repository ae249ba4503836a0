/*
 * Parses signed weights from 12-byte UDP frames sent by the configured device address and port. It
 * logs each digit string, passes the value to this device's upload callback, and puts every
 * hundredth reading in Message and the log. Malformed frames are logged and dropped, and parse
 * errors are caught and logged. CheckState uses the same ping-driven restart as the other
 * weighbridge types.
 */
using System;
using System.Linq;

namespace Hardware.Weighbridge
{
    class Net : Base
    {
        CheckComm.PingIp ping;
        private string _weight = string.Empty;
        int readingCount = 0;

        public Net():base()
        {
        }

        protected override void manager_UDPMessageReceived(string csID, Communicatn.UDP.UDPMessageReceivedEventArgs args)
        {
            try
            {
                if (args.RemoteIP != Ip || args.RemotePort != Port)
                    return;

                if (args.Data.Length != 12 || args.Data.First() != 0x02 || args.Data.Last() != 0x03)
                {
                    // For an empty datagram, First() throws here, and the catch below logs that
                    // error instead.
                    LogHelper.Log.Write(Id, "数据块不完整，错误数据,长度："+args.Data.Length+",首项："+args.Data.First(), "");
                    return;
                }

                // Bytes 1 to 8 are taken: the first is the sign character and the next six are
                // digits, so '-' with "012500" parses to -12500 / 1000 = -12.5.
                byte[] payload = args.Data.Skip(1).Take(8).ToArray();
                string sign = System.Text.Encoding.ASCII.GetString(payload, 0, 1);
                string digits = System.Text.Encoding.ASCII.GetString(payload, 1, 6);
                LogHelper.Log.Write(Id, "weight：" + digits, "");
                string weight = (decimal.Parse(sign + digits) / 1000).ToString();
                Action<string> upload = this.EventTable[string.Concat("UpCmd", Id)] as Action<string>;
                _weight = weight == "" ? "0.00" : weight;
                if (upload == null)
                    return;
                upload(_weight);
                readingCount++;
                if (readingCount % 100 == 0) 
                {
                    // Unlike the other types, Message here holds the bare weight.
                    Message = _weight;
                    readingCount = 0;
                    LogHelper.Log.Write(Id, "地磅读数：" + _weight, "");
                }
            }
            catch (Exception ex)
            {
                LogHelper.Log.Write(Id, ex.Message, "");
            }
        }

        public override void CheckState()
        {
            ping = new CheckComm.PingIp(Ip);
            ping.pingEvent += ping_pingEvent;
        }

        private void ping_pingEvent(string ip, bool flag)
        {
            if (flag)
            {
                if (!IsOnLine && !ServiceState)
                {
                    // The outage left the old listener bound, so it is released before Start binds
                    // again. Start sets both flags only once it has bound, so a failed start is
                    // tried again at the next ping.
                    Stop();
                    Start();
                }
            }
            else
            {
                IsOnLine = false;
                ServiceState = false;
            }
        }
    }
}
