/*
 * Parses weights from 22-byte UDP frames sent by the configured device address and port, passes
 * each one to the upload callback registered for this device, and shows every hundredth reading in
 * Message. CheckState pings the device: a failed ping clears the online flags, and the next
 * successful ping restarts the listener.
 */
using System;
using System.Linq;

namespace Hardware.Weighbridge
{
    class Common : Base
    {
        CheckComm.PingIp ping;
        private string _weight = string.Empty;
        int readingCount = 0;
        protected override void manager_UDPMessageReceived(string csID, Communicatn.UDP.UDPMessageReceivedEventArgs args)
        {
            if (args.RemoteIP != Ip || args.RemotePort != Port)
                return;

            // A frame must be exactly 22 bytes long, start with 0x02 and end with 0x03; any other
            // datagram is dropped silently.
            if (args.Data.Length != 22 || args.Data[0]!=0x02 || args.Data[args.Data.Length-1]!=0x03)
                return;

            try
            {
                // Bytes 4 to 9 hold six ASCII digits in thousandths, so "012345" gives 12345 /
                // 1000 = 12.345.
                byte[] digits = args.Data.Skip(4).Take(6).ToArray();
                string weight = (double.Parse(System.Text.Encoding.ASCII.GetString(digits)) / 1000).ToString();
                Action<string> upload = this.EventTable[string.Concat("UpCmd", Id)] as Action<string>;
                _weight = weight == "" ? "0.00" : weight;
                // If no upload callback is registered under UpCmd plus Id, the reading stays in
                // _weight but is not counted.
                if (upload == null)
                    return;
                upload(_weight);
                readingCount++;
                if (readingCount % 100 == 0)
                {
                    Message = "重量：" + _weight;
                    readingCount = 0;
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
