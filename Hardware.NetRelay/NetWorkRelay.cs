/*
 * Drives a four-channel network relay as a TCP client. Start connects to Ip:Port through a
 * TCPClientManager registered under Id, subscribes to its received-message event and raises
 * ServiceState and IsOnLine. TopPutMsg turns text commands into fixed 10-byte frames whose fifth
 * byte carries the channel digit, and sends a 15-byte status request for "x1". Status replies come
 * back through manager_TCPMessageReceived, which turns bytes 4 to 7 into an "x1:...,x4:..." string
 * for the UpCmd callback held in EventTable. CheckState hooks a PingIp on the same Ip, whose
 * results either clear the flags or trigger a reconnect.
 */
using System;
using Communicatn.TCP;
using LogHelper;
using Communicatn;
using System.Threading;
using CheckComm;
namespace Hardware.NetRelay
{
    //开关量(继电器下行)
    public class NetWorkRelay : Base
    {
     
        #region Properties
        /// <summary>
        /// Created by CheckState; its pingEvent drives the reconnect logic in ping_pingEvent.
        /// </summary>
        private PingIp ping { get; set; }

        /// <summary>
        /// Created in Start, and every send and disconnect goes through it, so TopPutMsg and Stop
        /// need Start to have run first.
        /// </summary>
        public TCPClientManager managerTCP;

        #endregion
        #region COMMANDS
        /// <summary>
        /// Request frame sent unchanged for the "x1" command; a reply is turned into channel states
        /// only if its fourth byte is 0x41.
        /// </summary>
        private byte[] data = new byte[15] { 0x48, 0x3A, 0x01, 0x52, 0, 0, 0, 0, 0, 0, 0, 0, 0xD5, 0x45, 0x44 };
        #endregion


        /// <summary>
        /// The channel is the single character after the command letter, so "u3" gives number "3"
        /// and frames whose byte 4 is 3. Text shorter than two characters, or a non-digit second
        /// character, throws inside the try and is only logged.
        /// </summary>
        public void TopPutMsg(object obj)//命令下发事件
        {
            try
            {
               
                string msg = obj.ToString();
                string number=msg.Substring(1, 1);
                byte bytenumber = byte.Parse(number);

                // The two frames differ only in byte 5, which is 0x01 in upData and 0x00 in
                // downData.
                byte[] upData = new byte[10] { 0x48, 0x3A, 0x01, 0x70, bytenumber, 0x01, 0x00, 0x00, 0x45, 0x44 };
                byte[] downData = new byte[10] { 0x48, 0x3A, 0x01, 0x70, bytenumber, 0x00, 0x00, 0x00, 0x45, 0x44 };

                // "y" pulses the channel: on, 500 ms, off, then 200 ms more, so the caller's
                // thread is held about 700 ms.
                if (msg == "y" + number)
                {
                    managerTCP.Send(Msg.MsgDefault, upData);
                    Thread.Sleep(500);
                    managerTCP.Send(Msg.MsgDefault, downData);
                    Thread.Sleep(200);
                }
                if (msg == "u" + number)
                {
                    managerTCP.Send(Msg.MsgDefault, upData);
                }
                if (msg == "d" + number)
                {
                    managerTCP.Send(Msg.MsgDefault, downData);
                }
                if (msg=="x1")
                {
                    managerTCP.Send(Msg.MsgDefault, data);
                }
               
                // Message and the log are updated for any text that got past parsing, even when no
                // branch matched, such as "z1".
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
            // A client already registered under this Id makes Start a no-op, so repeated calls
            // don't open a second connection.
            if (TCPClientManager.ClientExist(Id))
            {
                return;
            }
            managerTCP = new TCPClientManager(Id);
            managerTCP.Connect(Ip, Port);
            LogHelper.Log.Write(Id, "继电器连接成功", "");

            //启动线程
            thread = new Thread(new ThreadStart(SendData)); 
            thread.Start();

            managerTCP.TCPMessageReceived += manager_TCPMessageReceived;         
            ServiceState = true;
            IsOnLine = true;
        }

        Thread thread;

        public void SendData()
        {
          
        }

        public override void Stop()
        {
            try
            {
                // If DisConnect throws, the exception is swallowed and both flags keep their
                // previous values.
                managerTCP.DisConnect();
                ServiceState = false;
                IsOnLine = false;
            }
            catch (Exception e)
            {
               
            }
            
        }
        public void manager_TCPMessageReceived(string csID, TCPMessageReceivedEventArgs args)
        {
            try
            {
                // Channels whose bytes are missing from a short frame stay false.
                bool[] channels = new bool[4];
                if (args.Data[3] != 0x41) //功能码 A  读继电器状态返回值 其他应答查询函数码是 52  PUT函数码是 70
                {

                    return;
                }
                
                // Only bytes 4 to 7 are read, one per channel, and any value other than 1 counts
                // as off. For example, bytes 1,0,2,1 give x1:True,x2:False,x3:False,x4:True.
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
                string message = "x1:" + channels[0] + ",x2:" + channels[1] + ",x3:" + channels[2] + ",x4:" + channels[3];
                // If the table entry is not an Action<string>, the cast yields null and only
                // Message and the log are updated.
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
            // Each call builds a new PingIp and subscribes to it.
            ping = new PingIp(Ip);
            ping.pingEvent += ping_pingEvent;
        }

        private void ping_pingEvent(string ip, bool flag)
        {
            // Reconnect runs only after a failed ping has cleared both flags, so successful pings
            // while connected change nothing.
            if (flag)
            {
                if (!IsOnLine && !ServiceState)
                {
                    managerTCP.DisConnect();

                    Start();
                    IsOnLine = true;
                    ServiceState = true;
                }
            }
            else
            {
                // Clearing both flags here is what arms the reconnect on the next successful ping.
                IsOnLine = false;
                ServiceState = false;
            }
        }

       
    }
}
