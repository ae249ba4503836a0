/*
 * Sends short four-byte commands to a relay over a fresh TCP connection per command. TopPutMsg
 * takes the second character of the command as the channel. If that character matches the numeric
 * pattern, the command's first letter selects an open, close or pulse frame. Any other command
 * text is encoded and sent as raw bytes. There is no reply handling. A ping started by CheckState
 * sets IsOnLine and ServiceState and restarts the device when it comes back.
 */
using System;
using System.Text;
using CheckComm;
using Communicatn;
using Communicatn.TCP;
using LogHelper;

namespace Hardware.NetRelay
{
    class NetRelayKXing : Device
    {
        PingIp ping;

        private TCPClientManager managerTCP;

        /// <summary>
        /// 继电器接收指令
        /// </summary>
        /// <param name="obj"></param>
        public async void TopPutMsg(object obj)
        {
            try
            {
                // A manager is created only when none is registered under Id; otherwise managerTCP
                // keeps its previous value.
                if (!TCPClientManager.ClientExist(Id))
                {
                    managerTCP = new TCPClientManager(Id);
                }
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
                    
                    // Here "y" sends open, "u" sends close and "d" sends pulse; a digit channel
                    // with any other first letter sends nothing.
                    if (topValue == ("y" + channel))
                    {
                        managerTCP.Connect(Ip, Port);
                        managerTCP.Send(Msg.djy, openFrame);
                        System.Threading.Thread.Sleep(500);
                        managerTCP.DisConnect();
                    }
                    else if (topValue == ("u" + channel))
                    {
                        managerTCP.Connect(Ip, Port);
                        managerTCP.Send(Msg.djg, closeFrame);
                        System.Threading.Thread.Sleep(500);
                        managerTCP.DisConnect();
                    }
                    else if (topValue == ("d" + channel))
                    {
                        managerTCP.Connect(Ip, Port);
                        managerTCP.Send(Msg.djg, pulseFrame);
                        System.Threading.Thread.Sleep(500);
                        managerTCP.DisConnect();
                    }  
                }
                else       //定制指令
                {
                    // Custom commands are encoded with Encoding.Default and sent without the 500
                    // ms hold used by the frame branches.
                    byte[]  msg = System.Text.Encoding.Default.GetBytes(topValue); 
                    managerTCP.Connect(Ip, Port);
                    managerTCP.Send(Msg.djg, msg);
                    managerTCP.DisConnect();
                }
                //第二家电继电器无延时脉冲，故休眠500毫秒等二继电器脉冲完毕断开。
                await System.Threading.Tasks.Task.Delay(500);   
                // These lines run after the awaited delay; everything before the await runs on the
                // caller's thread.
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
            // Start opens no connection; it sets ServiceState only when no client is registered
            // under Id.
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
                if (!IsOnLine && !ServiceState)
                {
                    // Runs only once a failed ping has cleared both flags. Stop, a 2 s pause and
                    // Start precede restoring the flags.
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
