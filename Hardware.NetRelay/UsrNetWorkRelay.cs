/*
 * Controls a relay reached through a TCP listener, using a CRC-checked frame format that differs
 * from the other relay classes, and reports eight channel states. Start opens a TCPServerManager
 * on BindPort. Each received message stores its sender in RemoteAddress, which DownData then uses
 * as the target for every command frame. TopPutMsg maps "u", "d" and "y" text commands onto
 * DownData calls, and manager_TCPMessageReceived decodes byte 7 of 11-byte replies into an
 * "x1:...,x8:..." string for the UpCmd callback in EventTable. CheckState hooks a PingIp whose
 * results either clear the flags or stop, pause and restart the server.
 */
using System;
using System.Collections.Generic;
using CheckComm;
using Communicatn.TCP;
using LogHelper;
using System.Threading;
using Communicatn;
namespace Hardware.NetRelay
{
   internal class UsrNetWorkRelay:Base
    {


        private PingIp ping { get; set; }

        public TCPServerManager managerServer;

        /// <summary>
        /// Overwritten by every received message, even ones later rejected for their length, and
        /// DownData sends to whatever it holds.
        /// </summary>
        private TCPEndPoint RemoteAddress;

        public void TopPutMsg(object obj)//命令下发事件
        {
            try
            {
                 string msg = obj.ToString();
                // int.Parse of one character gives 0 to 9. Text shorter than two characters, or a
                // non-digit, throws and is only logged. There is no status-query branch here, so
                // "x1" only updates Message and the log.
                int number =int.Parse(msg.Substring(1, 1));    
                if (msg == "y" + number.ToString())
                {
                    // "y" pulses the channel: on, 200 ms, off, then 200 ms more, blocking the
                    // caller about 400 ms.
                    DownData(true, number );
                    Thread.Sleep(200);
                    DownData(false, number);
                    Thread.Sleep(200);
                }
                if (msg == "u" + number.ToString())
                {
                    DownData(true, number);
                }
                if (msg == "d" + number.ToString())
                {
                    DownData(false, number);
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
            // An existing server for this Id turns Start into a no-op.
            if (TCPServerManager.ServerExist(Id))
            {
                return;
            }
            managerServer = new Communicatn.TCP.TCPServerManager(Id);
            managerServer.Start(BindPort);

            managerServer.TCPMessageReceived += manager_TCPMessageReceived;

            ServiceState = true;
            IsOnLine = true;
            LogHelper.Log.Write(Id, "继电器连接成功", "");
        }
        /// <summary>
        /// Builds a frame of three fixed header bytes, the channel as a zero-based index (i - 1),
        /// and one state byte, 0xFF for on or 0x00 for off. The sixth byte stays 0. For example, i
        /// = 2 and isOn = true give 11 05 00 01 FF 00. Because the cast is unchecked, i = 0 wraps
        /// to index 0xFF.
        /// </summary>
        public void DownData(bool isOn,int i)
        {
            
            byte[] data = new byte[6];
            byte[] result = new byte[8];
            byte[] head = new byte[3] { 0x11, 0x05, 0x00 };
            byte[] num = new byte[1] { (byte)(i - 1) };
            byte[] offByte = new byte[1];
            byte[] onByte = new byte[1] { 0xff };
            head.CopyTo(data, 0);
            num.CopyTo(data, head.Length);
            if (isOn)
            {
                onByte.CopyTo(data, head.Length + num.Length);
            }
            else
            {
                offByte.CopyTo(data, head.Length + num.Length);
            }
            
            // The CRC covers all six data bytes, including the trailing zero, and is copied in at
            // offset 6, filling the eight-byte result.
            byte[] crc = CRC.CRC16(data);
            data.CopyTo(result, 0);
            crc.CopyTo(result, data.Length);
            managerServer.Send(Msg.MsgDefault, result, RemoteAddress);

        }
        public override void Stop()
        {
            try
            {
                // If Stop throws, the exception is logged and both flags keep their previous
                // values.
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
                string message =string.Empty;
                string byteMessage = string.Empty;
                string byteAdd=string.Empty;

                // Only 11-byte frames are decoded; byte 7 holds one bit per channel.
                if (args.Data.Length!=11)
                {

                    return;
                }
                // Looked up before decoding; if the entry is not an Action<string>, the cast gives
                // null.
                var cmdEvent = EventTable["UpCmd" + Id] as Action<string>;
               
                // Convert.ToString with base 2 drops leading zeros and returns one to eight digits
                // for a byte, so the padding restores eight: 5 gives "101", which becomes
                // "00000101".
                byteMessage = Convert.ToString(args.Data[7],2);
               if(0<byteMessage.Length&&byteMessage.Length<8)
               {  
                   for (int i = 0; i < 8 - byteMessage.Length; i++)
                   {
                       byteAdd+="0";
                   }
                   byteMessage = byteAdd + byteMessage;
               }
               else
               {

               }
                char[] str = byteMessage.ToCharArray();
                // Reversing puts the least significant bit first, so bit 0 becomes x1. "00000101"
                // becomes "10100000", giving x1:True,x2:False,x3:True, with x4 to x8 False.
                ArrayReverse(str);
                // Only the last entry lacks a trailing comma, and with eight digits the string
                // always lists x1 to x8.
                for (int i = 0; i < str.Length; i++ )
	            {
                    switch (str[i])
                    {
                        case '0' :
                           if(i==str.Length-1)
                           {
                               message += "x" + (i + 1).ToString() + ":False";
                           }
                           else
                           {
                               message += "x" + (i + 1).ToString() + ":False,";
                           }
                            
                            break;
                        case '1':
                            if (i == str.Length - 1)
                            {
                                message += "x" + (i + 1).ToString() + ":True";
                            }
                            else
                            {
                                message += "x" + (i + 1).ToString() + ":True,";
                            }
                            break;
                    }   
	            }
                // With no subscriber nothing is handed on; Message and the log are still updated.
                cmdEvent?.Invoke(message);
                Message = message ?? "";
                LogHelper.Log.Write(Id, "继电器下发：" + message, "");        
            }
            catch (Exception e)
            {
                LogHelper.Log.Write(Id, e.Message, "");
            }
        }

        /// <summary>
        /// Swaps pairs from both ends toward the middle, in place; for an odd length the middle
        /// element stays where it is.
        /// </summary>
        public void ArrayReverse(char[] str)
        {
            for (int i = 0; i < str.Length/2;i++ )
            {
    
              char temp=str[i];
                    str[i]=str[str.Length-1-i];
                    str[str.Length-1-i]=temp;
            }
        }

        public override void CheckState()
        {
            // Each call creates a new PingIp and subscribes to it.
            ping = new PingIp(Ip);
            ping.pingEvent += ping_pingEvent;
        }

        private void ping_pingEvent(string ip, bool flag)
        {
            if (flag)
            {
                // A restart happens only after a failed ping has cleared both flags.
                if (!IsOnLine && !ServiceState)
                {

                    // The server is stopped, then after a 2000 ms pause Start reopens the listener
                    // on BindPort; the thread running this handler is blocked for that time.
                    Stop();
                    Thread.Sleep(2000);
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
