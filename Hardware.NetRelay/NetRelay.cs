/*
 * Drives a TCP relay board one command at a time. TopPutMsg turns a text command such as "y1",
 * "u1", "d1" or "x1" into a frame, then connects to Ip and Port, sends, waits and disconnects. A
 * state read uses its own client, and replies to it reach manager_TCPMessageReceived. That handler
 * turns the reply into four-channel text and passes it to the Action stored in EventTable under
 * "UpCmd" plus Id. CheckState starts a ping whose results set IsOnLine and ServiceState.
 */
using System;
using CheckComm;
using Communicatn;
using Communicatn.TCP;
using LogHelper;

namespace Hardware.NetRelay
{
    public class NetRelay : Device
    {
        PingIp ping;
        /// <summary>
        /// Read-state request sent by the "x1" command; its reply is parsed in
        /// manager_TCPMessageReceived.
        /// </summary>
        private byte[] data = { 0x48, 0x3a, 0x01, 0x52, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0xd5, 0x45, 0x44 };
        private TCPClientManager managerTCP;
        private TCPClientManager stateClient;

        /// <summary>
        /// 继电器接收指令
        /// </summary>
        /// <param name="obj"></param>
        public void TopPutMsg(object obj)
        {
            try
            {
                // A manager is created only when none is registered under Id; otherwise managerTCP
                // keeps whatever it already holds.
                if (!TCPClientManager.ClientExist(Id))
                {
                    managerTCP = new TCPClientManager(Id);
                }
                string topValue = obj.ToString();
                // The second character is the channel, so "u3" gives "3". A shorter input or a
                // non-digit channel makes Substring or byte.Parse throw, and the catch logs it.
                string channel = topValue.Substring(1, 1);
                byte b = byte.Parse(channel);
                // The open and close frames differ only in the byte after the channel byte: 0x01
                // for open, 0x00 for close.
                byte[] openFrame = new byte[] { 0x48, 0x3a, 0x01, 0x70, b, 0x01, 0x00, 0x00, 0x45, 0x44 };//继电器打开
                byte[] closeFrame = new byte[] { 0x48, 0x3a, 0x01, 0x70, b, 0x00, 0x00, 0x00, 0x45, 0x44 };//继电器关闭
                // "y" pulses the channel: open, hold 500 ms, close, wait 500 ms, then disconnect.
                if (topValue == ("y" + channel))
                {
                    managerTCP.Connect(Ip, Port);
                    managerTCP.Send(Msg.djy, openFrame);
                    System.Threading.Thread.Sleep(500);
                    managerTCP.Send(Msg.djg, closeFrame);
                    System.Threading.Thread.Sleep(500);
                    managerTCP.DisConnect();
                }
                else if (topValue == ("u" + channel))
                {
                    managerTCP.Connect(Ip, Port);
                    managerTCP.Send(Msg.djy, openFrame);
                    System.Threading.Thread.Sleep(500);
                    managerTCP.DisConnect();
                }
                else if (topValue == ("d" + channel))
                {
                    managerTCP.Connect(Ip, Port);
                    managerTCP.Send(Msg.djg, closeFrame);
                    System.Threading.Thread.Sleep(500);
                    managerTCP.DisConnect();
                }
                    //读取状态
                else if (topValue == ("x1"))
                {
                    // The state read uses a separate client named "TCP" with the reply handler
                    // subscribed before Connect; the 800 ms sleep keeps the connection open before
                    // DisConnect.
                    stateClient = new TCPClientManager("TCP");
                    stateClient.TCPMessageReceived += manager_TCPMessageReceived;
                    stateClient.Connect(Ip, Port);
                    stateClient.Send(Msg.djg, data);
                    System.Threading.Thread.Sleep(800);
                    stateClient.DisConnect(); 
                }
                // Reached by any command that did not throw, including one matching no branch,
                // which sends nothing.
                Message = "继电器下发：" + topValue;
                Log.Write(Id, "继电器下发：" + topValue,"");

            }
            catch (System.Exception ex)
            {
                Log.Write(Id, ex.Message, "");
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
                // Bytes 4 to 7 map to channels 0 to 3. Bytes 4 to 7 of 1,0,0,1 give
                // "x1:True,x2:False,x3:False,x4:True"; absent bytes leave channels false.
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
                Log.Write(Id, "继电器上传："+state,"");

            }
            catch (System.Exception ex)
            {
                Log.Write(Id, ex.Message, "");
            }
        }

        public override void Start()
        {
            // Start opens no connection; it only sets ServiceState, and only when no client is
            // registered under Id.
            if (TCPClientManager.ClientExist(Id))
            {
                return;
            }
            ServiceState = true;
        }

        public override void Stop()
        {
            try
            {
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
                // Once a failed ping has cleared both flags, the next successful ping sets them
                // again and calls Start.
                if (!IsOnLine && !ServiceState)
                {
                    IsOnLine = true;
                    ServiceState = true;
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
