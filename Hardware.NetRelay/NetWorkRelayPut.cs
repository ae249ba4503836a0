/*
 * Relay driver built on Base that keeps one TCP connection open. Start connects to Ip and Port and
 * subscribes manager_TCPMessageReceived. TopPutMsg then sends open, close, pulse or state-read
 * frames over that connection without reconnecting. Replies whose fourth byte is 0x41 become
 * four-channel text for the Action stored in EventTable under "UpCmd" plus Id. CheckState's ping
 * clears the flags on failure. When a ping succeeds again, the handler disconnects and calls Start
 * to reconnect.
 */
using System;
using CheckComm;
using Communicatn;
using Communicatn.TCP;
using LogHelper;

namespace Hardware.NetRelay
{
    public class NetWorkRelayPut : Base
    {
        PingIp ping;

        /// <summary>
        /// Created in Start; TopPutMsg and Stop throw on it while it is null, and both catch the
        /// exception.
        /// </summary>
        public TCPClientManager managerTCP;
        /// <summary>
        /// Read-state request sent by the "x1" command; the reply is parsed in
        /// manager_TCPMessageReceived.
        /// </summary>
        private byte[] data = { 0x48, 0x3a, 0x01, 0x52, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0xd5, 0x45, 0x44 };


        /// <summary>
        /// 继电器接收指令
        /// </summary>
        /// <param name="obj"></param>
        public void TopPutMsg(object obj)
        {
            try
            {
                string topValue = obj.ToString();
                // The second character is the channel, so "y4" gives "4"; a shorter input or a
                // non-digit channel throws, and the catch logs it.
                string channel = topValue.Substring(1, 1);
                byte b = byte.Parse(channel);
                // The open and close frames differ only in the byte after the channel byte: 0x01
                // for open, 0x00 for close.
                byte[] openFrame = new byte[] { 0x48, 0x3a, 0x01, 0x70, b, 0x01, 0x00, 0x00, 0x45, 0x44 };//继电器打开
                byte[] closeFrame = new byte[] { 0x48, 0x3a, 0x01, 0x70, b, 0x00, 0x00, 0x00, 0x45, 0x44 };//继电器关闭
                // "y" pulses: open, hold 500 ms, close, then wait 200 ms. "u" and "d" send a
                // single frame with no pause.
                if (topValue == ("y" + channel))
                {
                    managerTCP.Send(Msg.djy, openFrame);
                    System.Threading.Thread.Sleep(500);
                    managerTCP.Send(Msg.djg, closeFrame);
                    System.Threading.Thread.Sleep(200);
                }
                else if (topValue == ("u" + channel))
                {
                    managerTCP.Send(Msg.djy, openFrame);
                }
                else if (topValue == ("d" + channel))
                {
                    managerTCP.Send(Msg.djg, closeFrame);
                }
                    //读取状态
                else if (topValue == ("x1"))
                {
                    managerTCP.Send(Msg.djg, data);
                }
                Message = "继电器下发：" + topValue;
                Log.Write(Id, "继电器put消息：" + topValue, "");

            }
            catch (System.Exception ex)
            {
                Log.Write(Id, ex.Message, "");
            }
        }

        public override void Start()
        {
            // If a client is already registered under Id, Start returns without connecting or
            // changing any flags.
            if (TCPClientManager.ClientExist(Id))
            {
                return;
            }
            managerTCP = new TCPClientManager(Id);
            managerTCP.Connect(Ip, Port);
            // Logged right after Connect returns, before the reply handler is subscribed.
            Log.Write(Id, "继电器连接成功", "");
            managerTCP.TCPMessageReceived += manager_TCPMessageReceived;

            ServiceState = true;
            IsOnLine = true;
        }

        public override void Stop()
        {
            try
            {
                managerTCP.DisConnect();
                ServiceState = false;
                IsOnLine= false;
            }
            catch (System.Exception)
            {

            }
        }

        public void manager_TCPMessageReceived(string csID, TCPMessageReceivedEventArgs args)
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
                // Bytes 4 to 7 map to channels 0 to 3. Bytes 4 to 7 of 1,1,0,0 give
                // "x1:True,x2:True,x3:False,x4:False".
                for (int i = 0; i < args.Data.Length; i++)
                {
                    if (i >= 4 && i <= 7)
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
                System.Action<string> cmd = this.EventTable[@"UpCmd"+Id] as System.Action<string>;
                if (cmd == null) return;
                cmd(state);
                Message = state??"";
                Log.Write(Id, "继电器下发：" + state, "");

            }
            catch (System.Exception ex)
            {
                Log.Write(Id, ex.Message, "");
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
                if (!IsOnLine && !ServiceState)
                {
                    // Once a failed ping has cleared both flags, the old connection is closed
                    // before Start reconnects. Start still returns early if a client remains
                    // registered under Id.
                    managerTCP.DisConnect(); 
                    Start();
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
