/*
 * Talks to a relay board over UDP, using the same frame layout as the TCP relay classes. Start
 * binds a UDPClientManager to BindPort and subscribes manager_UDPMessageReceived. TopPutMsg then
 * sends open, close, pulse or state-read frames to Ip and Port without a connection step. Replies
 * whose fourth byte is 0x41 are turned into four-channel text and handed to the Action stored in
 * EventTable under "UpCmd" plus Id. A ping started by CheckState only updates IsOnLine and
 * ServiceState; it never calls Start.
 */
using System;
using CheckComm;
using Communicatn;
using Communicatn.TCP;
using LogHelper;
using Communicatn.UDP;

namespace Hardware.NetRelay
{
    public class NetRelayUdp : Device
    {
        PingIp ping;
        /// <summary>
        /// Read-state request sent by the "x1" command; the reply comes back through
        /// manager_UDPMessageReceived.
        /// </summary>
        private byte[] data = { 0x48, 0x3a, 0x01, 0x52, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0xd5, 0x45, 0x44 };
        /// <summary>
        /// Set only by Start; before that, TopPutMsg's SendTo calls throw into the catch and are
        /// logged.
        /// </summary>
        private UDPClientManager managerUDP;

        /// <summary>
        /// 继电器接收指令
        /// </summary>
        /// <param name="obj"></param>
        public void TopPutMsg(object obj)
        {
            try
            {
                string topValue = obj.ToString();
                // The second character is the channel, so "d2" gives "2"; a shorter input or a
                // non-digit channel throws, and the catch logs it.
                string channel = topValue.Substring(1, 1);
                byte b = byte.Parse(channel);
                // The open and close frames differ only in the byte after the channel byte: 0x01
                // for open, 0x00 for close.
                byte[] openFrame = new byte[] { 0x48, 0x3a, 0x01, 0x70, b, 0x01, 0x00, 0x00, 0x45, 0x44 };//继电器打开
                byte[] closeFrame = new byte[] { 0x48, 0x3a, 0x01, 0x70, b, 0x00, 0x00, 0x00, 0x45, 0x44 };//继电器关闭
                // "y" pulses the channel: open, hold 500 ms, close, then wait another 500 ms.
                if (topValue == ("y" + channel))
                {
                    managerUDP.SendTo(Msg.djy, openFrame, Ip, Port);
                    System.Threading.Thread.Sleep(500);
                    managerUDP.SendTo(Msg.djg, closeFrame, Ip, Port);
                    System.Threading.Thread.Sleep(500);
                }
                else if (topValue == ("u" + channel))
                {
                    managerUDP.SendTo(Msg.djy, openFrame, Ip, Port);
                    System.Threading.Thread.Sleep(500);
                }
                else if (topValue == ("d" + channel))
                {
                    managerUDP.SendTo(Msg.djg, closeFrame, Ip, Port);
                    System.Threading.Thread.Sleep(500);
                }
                else if (topValue == ("x1"))
                {
                    // The reply is not awaited here; it is handled on the manager's receive event,
                    // with an 800 ms pause after sending.
                    managerUDP.SendTo(Msg.djg, data, Ip, Port);
                    System.Threading.Thread.Sleep(800);
                }
                Message = "继电器下发：" + topValue;
                Log.Write(Id, "继电器下发:"+topValue,"");

            }
            catch (System.Exception ex)
            {
                Log.Write(Id, ex.Message, "");
            }
        }

        public void manager_UDPMessageReceived(string csID, UDPMessageReceivedEventArgs args)
        {
            try
            {
                bool[] channels = { false, false, false, false };
                // Only replies whose fourth byte is 0x41 are parsed; a reply shorter than four
                // bytes throws and is logged.
                if (args.Data[3] != 0x41)
                {
                    return;
                }
                // Bytes 4 to 7 map to channels 0 to 3. Bytes 4 to 7 of 0,1,1,0 give
                // "x1:False,x2:True,x3:True,x4:False"; absent bytes stay false.
                for (int i = 0; i < args.Data.Length; i++)
                {
                    if (i >= 4 && i <=7)
                    {
                        if (args.Data[i] == 1)
                        {
                            channels[i - 4] = true;
                        }
                        else
                        {
                            channels[i - 4] = false;
                        }
                    }
                }
                string state = "x1:" + channels[0] + ",x2:" + channels[1] + ",x3:" + channels[2] + ",x4:" + channels[3];
                // With no Action registered under "UpCmd" plus Id, the method returns before
                // Message or the log is updated.
                System.Action<string> cmd = this.EventTable[@"UpCmd" + Id] as System.Action<string>;
                if (cmd == null) return;
                cmd(state);
                Message = state??"";
                Log.Write(Id, "继电器上传："+state , "");

            }
            catch (System.Exception ex)
            {
                Log.Write(Id, ex.Message, "");
            }
        }

        public override void Start()
        {
            // If a client is already registered under Id, Start returns without binding,
            // subscribing or changing any flags.
            if (UDPClientManager.ClientExist(Id))
            {
                return;
            }
            managerUDP = new UDPClientManager(Id);
            managerUDP.Start(BindPort);
            managerUDP.UDPMessageReceived += manager_UDPMessageReceived;
            ServiceState = true;
            IsOnLine = true;
        }

        public override void Stop()
        {
            try
            {
                // The UDP manager is released here; Start binds a new one.
                managerUDP?.Stop();
                // IsOnLine is left unchanged here; only the ping handler clears it.
                ServiceState = false;
            }
            catch (System.Exception)
            {

            }
        }

        public override void CheckState()
        {
            ping = new PingIp(Ip);
            ping.pingEvent += new PingIp.PingHandle(ping_pingEvent);
        }

        private void ping_pingEvent(string ip, bool flag)
        {
            if (flag)
            {
                // A recovered ping restores both flags without calling Start, so the UDP manager
                // is not rebound here.
                if (!IsOnLine && !ServiceState)
                {
                    IsOnLine = true;
                    ServiceState = true;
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
