/*
 * Keeps one TCP connection to a relay open and polls it for state. Start connects, subscribes the
 * reply handler and launches a thread that sends the read-state frame every 3 s.
 * manager_TCPMessageReceived turns each reply into two-channel text for the Action stored in
 * EventTable under "UpCmd" plus Id. TopPutMsg sends open, close, pulse or raw custom commands over
 * the same connection, but only while its socket reports Connected. Stop ends the polling loop by
 * clearing the thread field, then disconnects. A ping started by CheckState restarts the
 * connection after an outage.
 */
using System;
using System.Text;
using CheckComm;
using Communicatn;
using Communicatn.TCP;
using LogHelper;

namespace Hardware.NetRelay
{
    class NetRelayKXingSer : Device
    {
        PingIp ping;
        /// <summary>
        /// Created and connected in Start; until Start runs it is null, and TopPutMsg's access then
        /// throws into its catch.
        /// </summary>
        public TCPClientManager managerTCP;
        private byte[] data = { 0x04, 0xff, 0xff, 0xff };//读状态
        /// <summary>
        /// Identifies the live polling thread; SendData loops only while this field still refers to
        /// its own thread.
        /// </summary>
        private System.Threading.Thread thread;
        /// <summary>
        /// 继电器接收指令
        /// </summary>
        /// <param name="obj"></param>
        public async void TopPutMsg(object obj)
        {
            try
            {
                string topValue = obj.ToString();
                string channel = topValue.Substring(1, 1);

                // A single digit passes and is parsed. "+", "-" or "." also match the pattern, and
                // byte.Parse then throws into the catch.
                if (IsNumeric(channel))   //强类型使用正则表达式。如果使用弱类型语言，使用数值转换函数是否成功判断 
                {
                    byte b = byte.Parse(channel);
                    // Frames differ only in the first byte, 0x01 open, 0x03 close, 0x02 pulse,
                    // followed by the channel and two 0xff bytes.
                    byte[] openFrame = new byte[] { 0x01, b, 0xff, 0xff };//继电器打开
                    byte[] closeFrame = new byte[] { 0x03, b, 0xff, 0xff };//继电器关闭 
                    byte[] pulseFrame = new byte[] { 0x02, b, 0xff, 0xff };//继电器点动   
                    if (topValue == ("y" + channel))
                    {
                        // When the socket is not connected the frame is dropped silently, yet
                        // Message and the log still record the command.
                        if (managerTCP.SocketClient.Connected)
                        {
                            managerTCP.Send(Msg.djy, openFrame);
                            System.Threading.Thread.Sleep(500);
                        }
                    }
                    else if (topValue == ("u" + channel))
                    {
                        if (managerTCP.SocketClient.Connected)
                        {
                            managerTCP.Send(Msg.djg, closeFrame);
                            System.Threading.Thread.Sleep(500);
                        }
                    }
                    else if (topValue == ("d" + channel))
                    {
                        if (managerTCP.SocketClient.Connected)
                        {
                            managerTCP.Send(Msg.djg, pulseFrame);
                            System.Threading.Thread.Sleep(500);
                        }
                    }
                }
                else         //定制指令
                {
                    // Custom text is encoded with Encoding.Default and sent raw, with no hold
                    // afterwards.
                    byte[] msg = System.Text.Encoding.Default.GetBytes(topValue);    
                    if (managerTCP.SocketClient.Connected)
                    {
                        managerTCP.Send(Msg.djg, msg);
                    }
                }
                //第二家电继电器无延时脉冲，故休眠500毫秒等二继电器脉冲完毕断开。
                await System.Threading.Tasks.Task.Delay(500);
                // Set after the awaited 500 ms delay, possibly on a different thread from the one
                // that sent.
                Message = "继电器下发：" + topValue;
                Log.Write(Id, "继电器下发:" + topValue,"");

            }
            catch (System.Exception ex)
            {
                Log.Write(Id, ex.Message ,"");
            }
        }


        public bool IsNumeric(string value)
        {
            // The pattern accepts an optional sign, digits and at most one dot, so it also matches
            // an empty string.
            return System.Text.RegularExpressions.Regex.IsMatch(value, @"^[+-]?\d*[.]?\d*$");
        }

        public override void Start()
        {
            // If a client is already registered under Id, Start returns without connecting,
            // starting polling or changing any flags.
            if (TCPClientManager.ClientExist(Id))
            {
                return;
            }
            // Order: connect, start polling, then subscribe the handler, so the first poll can go
            // out before the handler is attached.
            managerTCP = new TCPClientManager(Id);
            managerTCP.Connect(Ip, Port);
            thread = new System.Threading.Thread(SendData);
            thread.Start();
            managerTCP.TCPMessageReceived += manager_TCPMessageReceived;
            ServiceState = true;
            IsOnLine = true;
        }

        public void SendData()
        {
            // Sends the read-state frame every 3000 ms until Stop, or a new Start, takes this
            // thread out of the field.
            while (thread == System.Threading.Thread.CurrentThread)
            {
                managerTCP.Send(Msg.djg, data);
                System.Threading.Thread.Sleep(3000);
            }
        }

        public void manager_TCPMessageReceived(string csID, TCPMessageReceivedEventArgs args)
        {
            try
            {
                // channels[0] and channels[3] are never set; only indexes 1 and 2 are reported.
                bool[] channels = { false, false, false, false };
                // Only replies whose first byte is 0x04 are parsed; an empty reply throws and is
                // logged.
                if (args.Data[0] != 0x04)
                {
                    return;
                }
                // Bytes 1 and 2 are read as channel states, equal to 1 meaning on; a reply
                // 0x04,1,0 gives "x1:True,x2:False".
                if (args.Data[1] == 1)
                {
                    channels[1] = true;
                }
                else
                {
                    channels[1] = false;
                }
                if (args.Data[2] == 1)
                {
                    channels[2] = true;
                }
                else
                {
                    channels[2] = false;
                }
                string state = "x1:" + channels[1] + ",x2:" + channels[2];
                // With no Action registered under "UpCmd" plus Id, the method returns before
                // Message or the log is updated.
                System.Action<string> cmd = this.EventTable[@"UpCmd" + Id] as System.Action<string>;
                if (cmd == null) return;
                cmd(state);
                Message = state??"";
                Log.Write(Id, "继电器上传:" + state, "" );

            }
            catch (System.Exception ex)
            {
                Log.Write(Id, ex.Message, "");
            }
        }

        public override void Stop()
        {
            try
            {
                
                // Clearing the field makes SendData's loop exit after its current 3 s sleep; the
                // socket is closed right away.
                thread = null;
                managerTCP.DisConnect(); 
                ServiceState = false;
                IsOnLine=false;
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
                if (!IsOnLine && !ServiceState)
                {
                    // Once a failed ping has cleared both flags, the device stops, waits 2 s and
                    // starts again. Start still returns early if a client remains registered under
                    // Id.
                    Stop();
                    System.Threading.Thread.Sleep(2000);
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
