/*
 * Serves the same relay protocol as a TCP listener instead of a client. Start opens a
 * TCPServerManager on BindPort under Id and subscribes to its received-message event. Each
 * incoming message records its sender's endpoint in RemoteAddress, and every frame TopPutMsg sends
 * goes to that endpoint, so commands reach whichever peer spoke last. Replies whose fourth byte is
 * 0x41 are turned into an "x1:...,x4:..." string and passed to the UpCmd callback from EventTable.
 * CheckState hooks a PingIp on Ip: a failed ping clears ServiceState and IsOnLine, and the next
 * successful one stops and restarts the server.
 */
using System;
using Communicatn;
using Communicatn.TCP;
using System.Threading;
using LogHelper;
using CheckComm;
namespace Hardware.NetRelay
{
    //开关量(继电器下行)
    public class NetWorkRelayServer :Base
    {

        private PingIp ping { get; set; }

        public TCPServerManager managerServer;

        /// <summary>
        /// Set at the top of manager_TCPMessageReceived before any filtering, so even a message
        /// that is not a status reply redirects later sends. Until a message arrives, it holds its
        /// default value.
        /// </summary>
        private TCPEndPoint RemoteAddress;

        public void TopPutMsg(object obj)//命令下发事件
        {
            try
            {
                string msg = obj.ToString();
                // Empty text returns without touching Message or the log.
                if (string.IsNullOrEmpty(msg))
                {
                    return;
                }
                // The channel digit is the second character: "d4" gives bytenumber 4, so downData
                // carries 4 in byte 4 and 0 in byte 5.
                string number = msg.Substring(1,1);
                byte bytenumber = byte.Parse(number);
                // Built afresh on each call and sent unchanged only for "x1".
                byte[] stateQuery = new byte[15] { 0x48, 0x3A, 0x01, 0x52, 0, 0, 0, 0, 0, 0, 0, 0, 0xD5, 0x45, 0x44 };
    
           
                byte[] upData = new byte[10] { 0x48, 0x3A, 0x01, 0x70, bytenumber, 0x01, 0x00, 0x00, 0x45, 0x44 };
                byte[] downData = new byte[10] { 0x48, 0x3A, 0x01, 0x70, bytenumber, 0x00, 0x00, 0x00, 0x45, 0x44 };

                // "y" pulses the channel: on, 500 ms, off, then 200 ms, holding the caller about
                // 700 ms.
                if (msg == "y" + number)
                {
                    managerServer.Send(Msg.MsgDefault, upData,RemoteAddress);
                    Thread.Sleep(500);
                    managerServer.Send(Msg.MsgDefault, downData, RemoteAddress);
                    Thread.Sleep(200);
                }
                if (msg == "u" + number)
                {
                    managerServer.Send(Msg.MsgDefault, upData,RemoteAddress);
                }
                if (msg == "d" + number)
                {
                    managerServer.Send(Msg.MsgDefault, downData,RemoteAddress);
                }
                if (msg=="x1")
                {
                    managerServer.Send(Msg.MsgDefault, stateQuery, RemoteAddress);
                }          
                Message = "继电器下发：" + msg;
                LogHelper.Log.Write(Id, "继电器put消息：" + msg, "");
            }
            catch (Exception ex)
            {
                LogHelper.Log.Write(Id, ex.Message, "");
            }

        }

        public override void Start()
        {
            // An existing server for this Id makes Start return without opening another listener
            // or subscribing the handler again.
            if (TCPServerManager.ServerExist(Id))
            {
                return;
            }
             managerServer= new Communicatn.TCP.TCPServerManager(Id);
             managerServer.Start(BindPort);
             managerServer.TCPMessageReceived += manager_TCPMessageReceived;         
             // The flags are raised once the listener starts, before any relay has connected to
             // it.
             IsOnLine = true;
             ServiceState = true;
             LogHelper.Log.Write(Id, "继电器连接成功", "");
        }

        public override void Stop()
        {
            try
            {
                // If Stop throws, the flags keep their previous values and only the message is
                // logged.
                managerServer.Stop();
                ServiceState = false;
                IsOnLine = false;
            }
            catch (Exception e)
            {
                LogHelper.Log.Write(Id, e.Message, "");
            }
        }
        public void manager_TCPMessageReceived(string csID, TCPMessageReceivedEventArgs args)
        {
            try
            {
                RemoteAddress = args.End;
                bool[] channels = new bool[4];
                if (args.Data[3] != 0x41) //功能码 A  读继电器状态返回值 其他应答查询函数码是 52  PUT函数码是 70
                {

                    return;
                }
                
                // Bytes 4 to 7 map to x1 to x4, and only the value 1 is True, so bytes 1,1,0,3
                // yield x1:True,x2:True,x3:False,x4:False.
                for (int i = 0; i < args.Data.Length; i++)
                {
                    if (i >= 4&&i<=7)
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
                string message = "x1:" + channels[0] + ",x2:" + channels[1] + ",x3:" + channels[2] + ",x4:" + channels[3];
                // If the entry is not an Action<string>, the cast gives null and no callback runs.
                var cmdEvent = EventTable["UpCmd" + Id] as Action<string>;
                if (cmdEvent != null) cmdEvent(message);
                Message = message ?? "";
                LogHelper.Log.Write(Id, "继电器下发：" + message, "");                          
            }
            catch (Exception e)
            {
                LogHelper.Log.Write(Id, e.Message, "");
            }
        }
      
   

        public override void CheckState()
        {
            ping = new PingIp(Ip);
            ping.pingEvent += ping_pingEvent;
        }

        private void ping_pingEvent(string ip, bool flag)
        {
            if (flag)
            {
                // A restart happens only after a failed ping has cleared both flags; pings while
                // the server is up do nothing.
                if (!IsOnLine && !ServiceState)
                {
                    // The old server is stopped first, so Start begins from a stopped listener.
                    managerServer.Stop();
                   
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
