using System;
using Hardware;
using CheckComm;
using Communicatn;
using Communicatn.TCP;
using LogHelper;

namespace Hardware.NetRelay
{
    /// <summary>
    /// TCP relay board driven with a short connection per command instead of a held one.
    /// </summary>
    public class NetRelay : Device
    {
        PingIp ping;
        private byte[] data = { 0x48, 0x3a, 0x01, 0x52, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0xd5, 0x45, 0x44 };
        private TCPClientManager managerTCP;
        private TCPClientManager managerTCPC;

        /// <summary>
        /// 继电器接收指令
        /// </summary>
        /// <param name="obj"></param>
        public void TopPutMsg(object obj)
        {
            try
            {
                // A new manager is made only when no client with this Id exists; otherwise the
                // field is used as it is.
                if (TCPClientManager.ClientExist(Id))
                {
                }
                else
                {
                    managerTCP = new TCPClientManager(Id);
                }
                byte[] buffe1 = null;
                byte[] buffe2 = null;
                string topValue = obj.ToString();
                string x = topValue.Substring(1, 1);
                byte b = byte.Parse(x);
                buffe1 = new byte[] { 0x48, 0x3a, 0x01, 0x70, b, 0x01, 0x00, 0x00, 0x45, 0x44 };//继电器打开
                buffe2 = new byte[] { 0x48, 0x3a, 0x01, 0x70, b, 0x00, 0x00, 0x00, 0x45, 0x44 };//继电器关闭
                // Each branch connects, sends, waits and disconnects, so no connection is held
                // between commands. "y" pulses: on, 500 ms, off.
                if (topValue == ("y" + x))
                {
                    managerTCP.Connect(Ip, Port);
                    managerTCP.Send(Msg.djy, buffe1);
                    System.Threading.Thread.Sleep(500);
                    managerTCP.Send(Msg.djg, buffe2);
                    System.Threading.Thread.Sleep(500);
                    managerTCP.DisConnect();
                }
                else if (topValue == ("u" + x))
                {
                    managerTCP.Connect(Ip, Port);
                    managerTCP.Send(Msg.djy, buffe1);
                    System.Threading.Thread.Sleep(500);
                    managerTCP.DisConnect();
                }
                else if (topValue == ("d" + x))
                {
                    managerTCP.Connect(Ip, Port);
                    managerTCP.Send(Msg.djg, buffe2);
                    System.Threading.Thread.Sleep(500);
                    managerTCP.DisConnect();
                }
                    //读取状态
                else if (topValue == ("x1"))
                {
                    // A fresh manager named "TCP" is made per query and subscribed to the state
                    // handler. The reply must arrive within the 800 ms before disconnect.
                    managerTCPC = new TCPClientManager("TCP");
                    managerTCPC.TCPMessageReceived += manager_TCPMessageReceived;
                    managerTCPC.Connect(Ip, Port);
                    managerTCPC.Send(Msg.djg, data);
                    System.Threading.Thread.Sleep(800);
                    managerTCPC.DisConnect(); 
                }
                // Set for every command, including unrecognised ones that sent nothing.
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
                bool[] flag = { false, false, false, false };
                // A frame is a state reply only if its fourth byte is 0x41. Bytes 4 to 7 give
                // channels x1 to x4, where 1 means on. E.g. 1,1,0,0 gives
                // "x1:True,x2:True,x3:False,x4:False".
                if (args.Data[3] != 0x41)
                {
                    return;
                }
                for (int i = 0; i < args.Data.Length; i++)
                {
                    if (i >= 4 && i <= 7)
                    {
                        if (args.Data[i].ToString() == "1")
                        {
                            flag[i - 4] = true;
                        }
                        else
                        {
                            flag[i - 4] = false;
                        }
                    }
                }
                string x = "x1:" + flag[0] + ",x2:" + flag[1] + ",x3:" + flag[2] + ",x4:" + flag[3];
                System.Action<string> cmd = this.EventTable[@"UpCmd"+Id] as System.Action<string>;
                // With no listener under "UpCmd"+Id, nothing is reported or logged.
                if (cmd == null) return;
                cmd(x);
                Message = x??"";
                Log.Write(Id, "继电器上传："+x,"");

            }
            catch (System.Exception ex)
            {
                Log.Write(Id, ex.Message.ToString(), "");
            }
        }

        public override void Start()
        {
            if (TCPClientManager.ClientExist(Id))
            {
                return;
            }
            // Only sets ServiceState; connections are made per command in TopPutMsg.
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
                if (IsOnLine == false && ServiceState == false)
                {
                    IsOnLine = true;
                    ServiceState = true;
                    // Start here only restores ServiceState; no socket is opened.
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
