/*
 * Drives a networked LED text display. TopPutMsg takes a comma-separated record and drops it when
 * fields 13 and 8 form either of two rejected combinations. Otherwise it passes the address, port,
 * text and screen number from fields 31, 7, 36 and 32 to SendLED. SendLED opens a TCP connection,
 * sends the packet Ledbytes builds, logs the text and disconnects. Ledbytes is static and touches
 * no object state: it frames the text and screen number with a length, CRC and end byte.
 * CheckState starts a ping watcher whose callback keeps the online and service flags in step with
 * reachability.
 */
using CheckComm;
using Communicatn;
using Communicatn.TCP;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Net.Sockets;

namespace Hardware.LED
{
    /// <summary>
    /// Ip, Id, IsOnLine and ServiceState are not declared here; this class adds only the display
    /// protocol and the ping handling.
    /// </summary>
    internal class ZHLED : Base
    {
        /// <summary>
        /// Replaced on every CheckState call, so only the latest watcher is held in this field.
        /// </summary>
        CheckComm.PingIp ping;
        bool isSend = true;
        #region 联立单片机显示屏

        /// <summary>
        /// 上方信息预览
        /// </summary>
        /// <param name="obj"></param>
        async public void TopPutMsg(object obj)
        {
            //获取下发的内容
            string[] markContent = ((string)obj).Split(',');

            #region 判断下发的信息是否需要下发
            //二次认真 不符
            if ((markContent[13] == "2" || markContent[13] == "3") && markContent[8] == "2")
                return;
            //二次认真  不符
            if ((markContent[13] == "1") && markContent[8] == "3")
                return;
            #endregion
            string ip = markContent[31];
            string port = markContent[7];
            string SendTxt = markContent[36];
            try
            {
               // short.Parse throws on a non-numeric or out-of-range screen number. That failure,
               // like a connection or send failure, ends in the catch below and is only logged.
               SendLED(ip, port, SendTxt, short.Parse(markContent[32]));
                
            }
            catch (Exception ex)
            {
                LogHelper.Log.WriteDebug("联立点阵TopPutMsg", ex.Message);
            }
                     

        }
        public void SendLED(string ip, string port, string SendTxt, short ID)
        {
            Communicatn.TCP.TCPClientManager tcp = new Communicatn.TCP.TCPClientManager(ip);
            // A new connection is opened and closed for every message, so each send pays connect
            // cost. It is closed also when the packet cannot be built.
            tcp.Connect(ip, int.Parse(port));
            try
            {
                tcp.Send(Msg.LED, Ledbytes(SendTxt, ID));
                LogHelper.Log.Write(this.Id, "led下发：" + SendTxt, "");
            }
            finally
            {
                tcp.DisConnect();
            }
        }

        /// <summary>
        /// An encoding or length failure reaches the caller, which logs it and sends nothing.
        /// </summary>
        public static byte[] Ledbytes(string Sendstr, short Uid)
        {
            //找到Sendstr对应的LED的ASCII码
            Dictionary<int, byte[]> encoded = new Dictionary<int, byte[]>();
            // Write position in textBytes while the per-character pairs are flattened.
            int textIndex = 0;

            //头协议内容
            byte[] head = new byte[] { 0xFF, 0xFF, 0xFF, 0xFF, 0xFF, 0xFF, 0x00, 0x00, 0, 0, 0x78,0x34, 0x01, 0x00, 0x29, 0x00, 0x00, 0, 0, 0, 0, 0, 0 };

            //屏号
            byte[] screenNoBytes = BitConverter.GetBytes(Uid);
            //固定
            byte[] fixedBytes = new byte[]
                                    { 0x01,0x02,0x06,0x01};

            //解析Sendstr的实际内容
            char[] chars = Sendstr.ToCharArray();
            // Sized for two bytes per character, matching the two bytes taken from each encoded
            // entry below.
            byte[] textBytes = new byte[chars.Length * 2];

            for (int i = 0; i < Sendstr.Length; i++)
            {

                if ((chars[i] >= 'a' && chars[i] <= 'z') || (chars[i] >= 'A' && chars[i] <= 'Z') || chars[i] == ' ')
                {
                    // UTF-16LE bytes reversed give big-endian order, so 'A' becomes 0x00 0x41.
                    byte[] charBytes = Encoding.Unicode.GetBytes(chars[i].ToString());
                    Array.Reverse(charBytes);
                    encoded[i] = charBytes;
                }
                else if (chars[i] >= '0' && chars[i] <= '9')
                {
                    byte[] charBytes = Encoding.Unicode.GetBytes(chars[i].ToString());
                    Array.Reverse(charBytes);
                    encoded[i] = charBytes;
                }
                else
                {
                    // GB2312 bytes keep their natural order and are not reversed like the
                    // Unicode branch above. A character that GB2312 gives one byte, such as
                    // ASCII punctuation, takes the two-byte form of that branch.
                    byte[] charBytes = Encoding.GetEncoding("gb2312").GetBytes(chars[i].ToString());
                    if (charBytes.Length < 2)
                    {
                        charBytes = Encoding.Unicode.GetBytes(chars[i].ToString());
                        Array.Reverse(charBytes);
                    }
                    encoded[i] = charBytes;
                }

            }

            // Each character contributes exactly two bytes.
            for (int i = 0; i < encoded.Count; i++)
            {
                for (int j = 0; j < 2; j++)
                {
                    textBytes[textIndex] = encoded.ElementAt(i).Value[j];
                    textIndex++;
                }
            }

            // A byte count, not a character count: "AB" gives 4.
            short textLength = (short)textBytes.Length;
            byte[] textLengthBytes = BitConverter.GetBytes(textLength);

            // The extra 2 bytes hold the command length, which sits right after the head.
            byte[] body = new byte[head.Length + screenNoBytes.Length + fixedBytes.Length + textLengthBytes.Length + textBytes.Length + 2];

            //cmdlen
            int cmdLength = screenNoBytes.Length + fixedBytes.Length + textLengthBytes.Length + textBytes.Length;
            Array.Copy(head, body, head.Length);
            //长度实际的int 转短
            byte[] cmdLengthBytes = BitConverter.GetBytes((short)cmdLength);

            // Layout from index 0: the head takes 23 bytes, the command length sits at 23, the
            // screen number at 25, the fixed bytes at 27, the text length at 31 and the text from
            // 33. For "AB" the command length is 2+4+2+4 = 12 and the body is 37 bytes. The
            // numeric fields use BitConverter's machine byte order.
            Array.Copy(cmdLengthBytes, 0, body, head.Length, cmdLengthBytes.Length);
            Array.Copy(screenNoBytes, 0, body, head.Length + cmdLengthBytes.Length, screenNoBytes.Length);
            Array.Copy(fixedBytes, 0, body, head.Length + screenNoBytes.Length + cmdLengthBytes.Length, fixedBytes.Length);
            Array.Copy(textLengthBytes, 0, body, head.Length + screenNoBytes.Length + fixedBytes.Length + cmdLengthBytes.Length, textLengthBytes.Length);
            Array.Copy(textBytes, 0, body, head.Length + screenNoBytes.Length + fixedBytes.Length + textLengthBytes.Length + cmdLengthBytes.Length, textBytes.Length);

            //数据的实际内容下标10开始
            byte[] crcInput = new byte[body.Length - 10];
            // The CRC covers the body from index 10 onward, skipping the first ten head bytes; for
            // "AB" that is 27 bytes.
            for (int i = 0; i < crcInput.Length; i++)
            {
                crcInput[i] = body[10 + i];
            }
            //截位的两个字节
            byte[] crc = CRC.CRC16(crcInput);

            //最后加上包尾表示一个数据包的结束
            byte[] tail = new byte[] { 0xA5 };

            // The final packet is the body, then the CRC, then the 0xA5 end byte; for "AB" with a
            // two-byte CRC that is 40 bytes.
            byte[] packet = new byte[body.Length + crc.Length + tail.Length];
            //数据包前半段
            Array.Copy(body, packet, body.Length);
            //crc
            Array.Copy(crc, 0, packet, body.Length, crc.Length);
            //包尾
            
            Array.Copy(tail, 0, packet, body.Length + crc.Length, tail.Length);
          
            return packet;
        }

        /// <summary>
        /// Each call builds a new watcher and subscribes ping_pingEvent; status changes then arrive
        /// only through that event.
        /// </summary>
        public override void CheckState()
        {
            ping = new CheckComm.PingIp(Ip);
            ping.pingEvent += ping_pingEvent;
        }
        private void ping_pingEvent(string ip, bool flag)
        {
            if (flag)
            {
                // The flags are set only when both were false, so a reply while just one of them
                // is set leaves both unchanged.
                if (!IsOnLine && !ServiceState)
                {
                    IsOnLine = true;
                    ServiceState = true;
                }
                isSend = true;
            }          
            else
            {
                // Any failed ping clears all three flags at once.
                IsOnLine = false;
                ServiceState = false;
                isSend = false;
            }        
        }
        #endregion
    }

}
