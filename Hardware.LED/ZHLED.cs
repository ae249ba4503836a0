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
    internal class ZHLED : Base
    {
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
               // Field 32 is the screen number written into the packet; a parse failure is caught
               // below and only logged.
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

        public static byte[] Ledbytes(string Sendstr, short Uid)
        {
            try
            {
                //找到Sendstr对应的LED的ASCII码
                Dictionary<int, byte[]> dictionary = new Dictionary<int, byte[]>();
                byte[] ASCII12 = new byte[2];
                int ASCII12num = 0;

                //头协议内容
                byte[] HeadByte = new byte[] { 0xFF, 0xFF, 0xFF, 0xFF, 0xFF, 0xFF, 0x00, 0x00, 0, 0, 0x78,0x34, 0x01, 0x00, 0x29, 0x00, 0x00, 0, 0, 0, 0, 0, 0 };

                //屏号
                ASCII12 = BitConverter.GetBytes(Uid);
                //固定
                byte[] gudgingprotc = new byte[]
                                        { 0x01,0x02,0x06,0x01};

                //解析Sendstr的实际内容
                char[] singlechar = Sendstr.ToCharArray();
                byte[] ASCII123 = new byte[singlechar.Length * 2];
                //数据实际内容
                byte[] dataab = new byte[4];

                for (int i = 0; i < Sendstr.Length; i++)
                {

                    if ((singlechar[i] >= 'a' && singlechar[i] <= 'z') || (singlechar[i] >= 'A' && singlechar[i] <= 'Z') || singlechar[i] == ' ')
                    {
                        dataab = Encoding.Unicode.GetBytes(singlechar[i].ToString());
                        // Encoding.Unicode is little-endian, so reversing gives the big-endian
                        // form; for 'A' the bytes 41 00 become 00 41.
                        Array.Reverse(dataab);
                        dictionary[i] = dataab;
                    }
                    else if (singlechar[i] >= '0' && singlechar[i] <= '9')
                    {
                        dataab = Encoding.Unicode.GetBytes(singlechar[i].ToString());
                        Array.Reverse(dataab);
                        dictionary[i] = dataab;
                    }
                    else
                    {
                        // GB2312 bytes keep their natural order and are not reversed like the
                        // Unicode branch above. A character that GB2312 gives one byte, such as
                        // ASCII punctuation, takes the two-byte form of that branch.
                        dataab = Encoding.GetEncoding("gb2312").GetBytes(singlechar[i].ToString());
                        if (dataab.Length < 2)
                        {
                            dataab = Encoding.Unicode.GetBytes(singlechar[i].ToString());
                            Array.Reverse(dataab);
                        }
                        dictionary[i] = dataab;
                    }

                }

                // Each character contributes exactly two bytes.
                for (int i = 0; i < dictionary.Count; i++)
                {
                    for (int j = 0; j < 2; j++)
                    {
                        // ElementAt walks the dictionary in insertion order, which matches
                        // character order here because keys are added once each from 0 upward.
                        ASCII123[ASCII12num] = dictionary.ElementAt(i).Value[j];
                        ASCII12num++;
                    }
                }

                // The text length is twice the character count; "AB12" gives 8.
                short len1 = short.Parse(ASCII123.Length.ToString());
                byte[] lenString = BitConverter.GetBytes(len1);

                byte[] HeadByte11 = new byte[HeadByte.Length + ASCII12.Length + gudgingprotc.Length + lenString.Length + ASCII123.Length + 2];

                //cmdlen
                int cmdlen1 = ASCII12.Length + gudgingprotc.Length + lenString.Length + ASCII123.Length;
                Array.Copy(HeadByte, HeadByte11, HeadByte.Length);
                //长度实际的int 转短
                byte[] w = BitConverter.GetBytes(short.Parse(cmdlen1.ToString()));

                // Field order after the fixed header is: inner length, screen number, fixed bytes,
                // text length, text, each written little-endian by BitConverter.
                Array.Copy(w, 0, HeadByte11, HeadByte.Length, w.Length);
                Array.Copy(ASCII12, 0, HeadByte11, HeadByte.Length + w.Length, ASCII12.Length);
                Array.Copy(gudgingprotc, 0, HeadByte11, HeadByte.Length + ASCII12.Length + w.Length, gudgingprotc.Length);
                Array.Copy(lenString, 0, HeadByte11, HeadByte.Length + ASCII12.Length + gudgingprotc.Length + w.Length, lenString.Length);
                Array.Copy(ASCII123, 0, HeadByte11, HeadByte.Length + ASCII12.Length + gudgingprotc.Length + lenString.Length + w.Length, ASCII123.Length);

                //数据的实际内容下标10开始
                byte[] crcbytes = new byte[HeadByte11.Length - 10];
                for (int i = 0; i < crcbytes.Length; i++)
                {
                    crcbytes[i] = HeadByte11[10 + i];
                }
                //截位的两个字节
                byte[] crcbytestotail = CRC.CRC16(crcbytes);

                //最后加上包尾表示一个数据包的结束
                byte[] tail = new byte[] { 0xA5 };

                byte[] resultstr = new byte[HeadByte11.Length + crcbytestotail.Length + tail.Length];
                //数据包前半段
                Array.Copy(HeadByte11, resultstr, HeadByte11.Length);
                //crc
                Array.Copy(crcbytestotail, 0, resultstr, HeadByte11.Length, crcbytestotail.Length);
                //包尾
                
                Array.Copy(tail, 0, resultstr, HeadByte11.Length + crcbytestotail.Length, tail.Length);
              
                return resultstr;
               
            }
            catch (Exception)
            {
                // An encoding or length failure reaches the caller, which logs it and sends
                // nothing.
                throw;
            }
        }

        public override void CheckState()
        {
            // Each call creates a new pinger and subscribes again, so repeated calls add more
            // event sources.
            ping = new CheckComm.PingIp(Ip);
            ping.pingEvent += ping_pingEvent;
        }
        private void ping_pingEvent(string ip, bool flag)
        {
            if (flag)
            {
                // Both flags are set together only when both were false, so a mixed state is left
                // unchanged by a successful ping.
                if (!IsOnLine && !ServiceState)
                {
                    IsOnLine = true;
                    ServiceState = true;
                }
                isSend = true;
            }          
            else
            {
                // A failed ping always clears both states and suppresses sending until the next
                // success.
                IsOnLine = false;
                ServiceState = false;
                isSend = false;
            }        
        }
        #endregion
    }

}
