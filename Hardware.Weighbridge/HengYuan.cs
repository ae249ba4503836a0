/*
 * Parses weights from 8-byte UDP datagrams sent by the configured device address and port, passes
 * each one to this device's upload callback, and shows every hundredth reading in Message.
 * CheckState uses pings to clear the online flags during an outage and to restart the listener
 * afterwards.
 */
using System;

namespace Hardware.Weighbridge
{
    class HengYuan : Base
    {
        CheckComm.PingIp ping;
        private string _weight = string.Empty;
        int readingCount = 0;
        protected override void manager_UDPMessageReceived(string csID, Communicatn.UDP.UDPMessageReceivedEventArgs args)
        {
            // The length is checked before the sender, so an 8-byte datagram from any source
            // enters the try block, but only one from the matching address and port is parsed.
            if (args.Data.Length != 8)
                return;

            try
            {
                if (args.RemoteIP == Ip && args.RemotePort == Port)
                {
                    // Reverses the received buffer in place, so bytes
                    // '1','2','3','4','5','0','0',x become x,'0','0','5','4','3','2','1'. Bytes 1
                    // to 7 then read "0054321", which gives 54321 / 1000 = 54.321.
                    Array.Reverse(args.Data);
                    string digits = System.Text.Encoding.ASCII.GetString(args.Data, 1, 7);
                    string weight = (decimal.Parse(digits) / 1000).ToString();
                    Action<string> upload = this.EventTable[string.Concat("UpCmd", Id)] as Action<string>;
                    _weight = weight == "" ? "0.00" : weight;
                    if (upload == null)
                        return;
                    upload(_weight);
                    readingCount++;
                    if (readingCount % 100 == 0)
                    {
                        Message = "恒远重量：" + _weight;
                        readingCount = 0;
                    }
                }
            }
            catch (Exception ex)
            {
                LogHelper.Log.Write(ex.Message);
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
