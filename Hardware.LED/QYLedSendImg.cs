/*
 * Turns a comma-separated text message into a 192 by 32 bitmap and pushes it to an LED panel over
 * UDP once a second. TopPutMsg stores the message in msgInfo. The timer started by Start calls
 * SendMsg, which lays the fields out in fixed-width columns with StrMsgToStr and renders them to a
 * BMP file with TextToBitmap. QingYuanSendBitmap then reloads that file, packs its pixels into
 * per-channel bit bytes with BmpToLedBuf and splits them into datagrams with LedPackets. The file
 * path and colour pass between these steps through the filename and ledColor fields, and ping
 * results from CheckState turn sending on and off.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Hardware.LED
{

    internal class QyLedSendImg : Base
    {
        /// <summary>
        /// Created by CheckState; its event drives ping_pingEvent.
        /// </summary>
        private CheckComm.PingIp ping;

        private static readonly string RootPath = Environment.CurrentDirectory;

        /// <summary>
        /// Set by TextToBitmap on every render and read back by SendMsg, so the BMP path is only
        /// valid after a successful render.
        /// </summary>
        private string filePath = "";
        private string filename = "";

        /// <summary>
        /// Latest message to display. TopPutMsg writes it, ping_pingEvent clears it, and SendMsg
        /// reads it on the timer thread; while it is empty every tick returns without sending.
        /// </summary>
        private string msgInfo;
        private StringBuilder strMsg = new StringBuilder();
        private string oldMsgInfo;
        private StringBuilder strType = new StringBuilder();
        private StringBuilder strColor = new StringBuilder();

        private System.Threading.Timer sendTimer;

        /// <summary>
        /// Chosen by the colour field of the message: "1" gives red, "4" gives blue, and any other
        /// code keeps the previous colour.
        /// </summary>
        private Color ledColor = Color.Red;

        /// <summary>
        /// Width budget per column in half-width units. A character in the 0x4E00–0x9FBB range or
        /// in wideSymbols counts as 2 and anything else counts as 1; rowMaxLength * 2 = 32 is where
        /// TextToBitmap breaks the line.
        /// </summary>
        private readonly int rowLength = 16;
        private readonly int rowMaxLength = 16;

        private Font font = new Font("宋体", 12, GraphicsUnit.Pixel);

        /// <summary>
        /// Same 192 by 32 size that QingYuanSendBitmap passes to BmpToLedBuf, so the two must
        /// change together.
        /// </summary>
        private Rectangle rectangle = new Rectangle(0, 0, 192, 32);

        private Regex wideSymbols = new Regex("[：￥）（。》《！【】]");

        /// <summary>
        /// Cleared when a ping fails and set again when the host answers; while it is false SendMsg
        /// does nothing.
        /// </summary>
        private bool isSend = true;

        /// <summary>
        /// QingYuanSendBitmap replaces this with a new UDP socket whenever a send throws.
        /// </summary>
        public Socket areasocket = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp);

        public void TopPutMsg(string SendMsg)
        {
            // The timer picks this value up on its next tick; nothing is sent here.
            msgInfo = SendMsg;
            LogHelper.Log.Write(this.Id, msgInfo, "");
        }

        public override void Start()
        {
            ServiceState = true;

            // Created with an infinite due time so it cannot fire early; Change then starts it at
            // once with a 1000 ms period.
            sendTimer = new System.Threading.Timer(SendMsg, null, Timeout.Infinite, 1000);
            sendTimer.Change(0, 1000);
        }

        public override void Stop()
        {
            // Start must have run first, since sendTimer is only created there. An infinite due
            // time halts further ticks.
            sendTimer.Change(Timeout.Infinite, 500);
            ServiceState = false;
        }

        /// <summary>
        /// Runs on the timer once a second and resends msgInfo every tick, even when it has not
        /// changed. An exception is logged and the next tick tries again.
        /// </summary>
        private void SendMsg(object value)
        {
            try
            {
                if (this.isSend)
                {
                    // A message cleared by a failed ping, or one that was never set, skips the
                    // tick.
                    if (string.IsNullOrEmpty(msgInfo))
                    {
                        return;
                    }

                    // A message with fewer than five comma-separated fields throws here, and
                    // nothing is rendered.
                    strMsg = StrMsgToStr(msgInfo);

                    // If rendering returns false no packets go out, but Message and oldMsgInfo are
                    // still updated below.
                    if (TextToBitmap(strMsg.ToString(), font, rectangle, ledColor, Color.Black))
                    {
                        QingYuanSendBitmap(filename);
                    }

                    Message = "led下发：" + msgInfo;

                    oldMsgInfo = msgInfo;
                }
            }
            catch (Exception ex)
            {
                LogHelper.Log.Write(this.Id, ex.ToString(), "");
            }
        }

        /// <summary>
        /// 将文本转为bmp图片
        /// </summary>
        /// <param name="text">文本</param>
        /// <param name="mfont">字体</param>
        /// <param name="rect">文本大小</param>
        /// <param name="fontcolor">文本颜色</param>
        /// <param name="backColor">背景颜色</param>
        /// <returns></returns>
        private bool TextToBitmap(string text, Font mfont, Rectangle rect, Color fontcolor, Color backColor)
        {
            try
            {
                Graphics g;
                Bitmap bmp;

                StringFormat strFormat = new StringFormat(StringFormatFlags.NoClip);

                int sum = 0;
                // Example: with sixteen 2-unit characters, sum reaches 32 at i = 15. A newline is
                // inserted after that character and the loop stops, so this loop adds at most one
                // break. With StrMsgToStr output, the first two 16-unit columns fill the first
                // line and the last two columns fill the second.
                for (int i = 0; i < text.Length; i++)
                {
                    if ((text[i] >= 0x4E00 && text[i] <= 0x9fbb) || wideSymbols.IsMatch(text[i].ToString()))
                    {
                        sum += 2;
                    }
                    else { sum++; }
                    if (sum >= this.rowMaxLength * 2)
                    {
                        text = text.Insert(i + 1, "\n");
                        break;
                    }
                }

                // An empty rectangle falls back to a fixed 11 by 11 bitmap. Otherwise the bitmap
                // takes rect's size, which is 192 by 32 when called from SendMsg.
                if (rect == Rectangle.Empty)
                {
                    bmp = new Bitmap(1, 1);
                    g = Graphics.FromImage(bmp);

                    SizeF sizef = g.MeasureString(text, mfont, PointF.Empty, strFormat);

                    int width = 11;
                    int height = 11;

                    rect = new Rectangle(0, 0, width, height);
                    bmp.Dispose();
                    bmp = new Bitmap(width, height, PixelFormat.Format24bppRgb);
                }
                else
                {
                    bmp = new Bitmap(rect.Width, rect.Height, PixelFormat.Format24bppRgb);
                }

                g = Graphics.FromImage(bmp);

                g.TextRenderingHint = System.Drawing.Text.TextRenderingHint.ClearTypeGridFit;

                // Paints the background over the full rectangle before the text is drawn on top.
                using (SolidBrush brush = new SolidBrush(backColor)) g.FillRectangle(brush, rect);

                // Text is drawn only for red or blue, using the font field rather than the mfont
                // argument, and it is shifted 2 pixels left and 1 pixel down. Any other colour
                // leaves just the background.
                if (fontcolor == Color.Red)
                {
                    g.DrawString(text, font, Brushes.Red, new PointF() { X = -2, Y = 1 });
                }
                else if (fontcolor == Color.Blue)
                {
                    g.DrawString(text, font, Brushes.Blue, new PointF() { X = -2, Y = 1 });
                }

                //根目录下按编号创建LEDImage文件夹
                filePath = RootPath + "\\LEDImage\\" + this.Id;
                // The folder path includes the panel Id, so each panel writes its own led.bmp.
                if (Directory.Exists(filePath))
                {
                }
                else
                {
                    Directory.CreateDirectory(filePath);
                }

                // The file is overwritten on every tick, and QingYuanSendBitmap reads it back from
                // disk.
                filename = filePath + "\\led.bmp";
                bmp.Save(filename, ImageFormat.Bmp);
                g.Dispose();
                bmp.Dispose();

                return true;
            }
            catch (Exception ex)
            {
                // Returns false so SendMsg does not send.
                LogHelper.Log.Write(this.Id, ex.ToString(), "");
                return false;
            }

        }

        private void QingYuanSendBitmap(string imageFilePath)
        {
            // Loading from the saved file gives a Bitmap whose RawFormat is BMP. ImageToBytes then
            // returns a BMP file layout, and BmpToLedBuf expects the pixel data to start after 54
            // header bytes.
            Bitmap bitMap = new Bitmap(imageFilePath);

            byte[] bmpBytes = ImageToBytes(bitMap);
            // For 192 by 32 with three channels this yields 192 * 3 / 8 = 72 bytes per row, or
            // 2304 bytes in all.
            byte[] ledBytes = BmpToLedBuf(bmpBytes, 192, 32, 3);

            // The 2304 bytes become two full 960-byte payloads and a last payload of 384 bytes.
            List<byte[]> packets = LedPackets(ledBytes);
            int i = 0;
            while (i < packets.Count)
            {
                try
                {
                    // Each datagram goes to port 8800 on the configured Ip. BeginSendTo returns at
                    // once without a callback, and the 5 ms sleep spaces the datagrams apart.
                    areasocket.BeginSendTo(packets[i], 0, packets[i].Length, SocketFlags.None, new IPEndPoint(IPAddress.Parse(this.Ip), 8800), null, areasocket);
                }
                catch (Exception ex)
                {
                    // A failing send closes and replaces the socket, and the loop moves on to the
                    // next packet; the failed packet is not resent.
                    LogHelper.Log.Write(this.Id, ex.ToString(), "");
                    areasocket.Close();

                    areasocket = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp);
                }
                Thread.Sleep(5);
                i++;
            }
            bitMap.Dispose();
        }

        public static byte[] ImageToBytes(Bitmap image)
        {
            // Saves in the image's own format when it is JPEG, PNG, BMP, GIF or icon. Any other
            // format writes nothing, and an empty array comes back.
            ImageFormat format = image.RawFormat;
            using (MemoryStream ms = new MemoryStream())
            {
                if (format.Equals(ImageFormat.Jpeg))
                {
                    image.Save(ms, ImageFormat.Jpeg);
                }
                else if (format.Equals(ImageFormat.Png))
                {
                    image.Save(ms, ImageFormat.Png);
                }
                else if (format.Equals(ImageFormat.Bmp))
                {
                    image.Save(ms, ImageFormat.Bmp);
                }
                else if (format.Equals(ImageFormat.Gif))
                {
                    image.Save(ms, ImageFormat.Gif);
                }
                else if (format.Equals(ImageFormat.Icon))
                {
                    image.Save(ms, ImageFormat.Icon);
                }
                byte[] buffer = new byte[ms.Length];
                //Image.Save()会改变MemoryStream的Position，需要重新Seek到Begin
                ms.Seek(0, SeekOrigin.Begin);
                ms.Read(buffer, 0, buffer.Length);
                return buffer;
            }
        }

        private byte[] BmpToLedBuf(byte[] buf, int width, int height, int ledcolour)
        {
            // Fixed 102400-byte scratch area; the result is copied into an array sized to the
            // bytes actually produced.
            byte[] ledDispBuf = new byte[102400];
            byte Red = 0;
            byte Green = 0;
            byte Blue = 0;
            int color_r = 0;
            int color_g = 0;
            int color_b = 0;
            int j = 0;
            int k = 0;
            // Each pass takes 24 bytes, which is 8 pixels of 3 bytes. It emits one byte per
            // enabled channel, with the leftmost pixel in the highest bit. BMP stores each pixel
            // as blue, green, red, so offset +2 is red, +1 is green and +0 is blue. For 192 by 32
            // the pixel data is 18432 bytes, giving 768 passes and 2304 bytes when ledcolour is 3.
            for (int i = 0; i < (buf.Length - 54) / 24; i++)
            {
                for (int pixel = 0; pixel < 8; pixel++)
                {
                    int x = 54 + 2 + 3 * pixel + 8 * i * 3;
                    // A channel byte below 0x50 sets the bit to 1; a byte of 0x50 or above sets it
                    // to 0.
                    if (buf[x] < 0x50)
                    { color_r = 1; }
                    else
                    { color_r = 0; }
                    // Red, Green and Blue are not reset between groups, but eight left shifts
                    // through a byte cast push out the previous group's bits.
                    Red = (byte)((Red << 1) + color_r);
                    if (ledcolour > 1)
                    {
                        int x1 = 54 + 1 + 3 * pixel + 8 * i * 3;
                        if (buf[x1] < 0x50)
                        { color_g = 1; }
                        else
                        { color_g = 0; }
                        Green = (byte)((Green << 1) + color_g);
                    }
                    if (ledcolour > 2)
                    {
                        int x2 = 54 + 0 + 3 * pixel + 8 * i * 3;
                        if (buf[x2] < 0x50)
                        { color_b = 1; }
                        else
                        { color_b = 0; }
                        Blue = (byte)((Blue << 1) + color_b);
                    }
                }
                // Output interleaves the channels per group: the red byte first, then green if
                // ledcolour > 1, then blue if ledcolour > 2.
                ledDispBuf[j++] = Red;
                if (ledcolour > 1) ledDispBuf[j++] = Green;
                if (ledcolour > 2) ledDispBuf[j++] = Blue;
            }
            byte[] flippedByt = new byte[j];
            // BMP rows are stored bottom-up, so rows are copied from the last to the first to give
            // top-down order. Each row is width * ledcolour / 8 bytes, which is 72 here.
            for (int i = height; i > 0; i--)
            {
                for (int x = 0; x < (width * ledcolour / 8); x++)
                {
                    flippedByt[k++] = ledDispBuf[(i - 1) * width * ledcolour / 8 + x];
                }
            }
            return flippedByt;
        }

        private List<byte[]> LedPackets(byte[] buf)
        {
            List<byte[]> ls = new List<byte[]>();
            // Payloads are cut into 960-byte chunks, and a non-zero remainder becomes one extra,
            // shorter packet.
            int count = buf.Length / 960;
            int idx = buf.Length % 960;
            for (int i = 0; i < count; i++)
            {
                {
                    int num = 0;
                    // Each full packet is 987 bytes: a 25-byte header, 960 payload bytes and two
                    // trailing 0xFF bytes.
                    byte[] bufDst = new byte[987];
                    bufDst[num++] = 0xFE;
                    bufDst[num++] = 0x5C;
                    bufDst[num++] = 0x4B;
                    bufDst[num++] = 0x89;
                    bufDst[num++] = 0xDB;
                    bufDst[num++] = 0x03;
                    bufDst[num++] = 0x00;
                    bufDst[num++] = 0x00;

                    bufDst[num++] = 0x6C;
                    bufDst[num++] = 0x19;
                    bufDst[num++] = 0x32;
                    bufDst[num++] = 0x5E;
                    bufDst[num++] = 0x00;
                    bufDst[num++] = 0xC8;
                    bufDst[num++] = 0x03;
                    bufDst[num++] = 0x00;
                    bufDst[num++] = 0x00;

                    bufDst[num++] = 0x01;
                    bufDst[num++] = 0xFF;
                    bufDst[num++] = 0x00;
                    bufDst[num++] = 0x00;
                    // Byte 21 carries the total packet count, including any trailing short packet,
                    // and byte 23 carries the zero-based index of this packet. Both are single
                    // bytes. For 2304 bytes the count is 3 and the indexes run from 0 to 2.
                    if (idx > 0)
                    {
                        bufDst[num++] = (byte)(count + 1);
                    }
                    else
                    {
                        bufDst[num++] = (byte)count;
                    }
                    bufDst[num++] = 0x00;
                    bufDst[num++] = (byte)i;
                    bufDst[num++] = 0x00;

                    for (int j = 0; j < 960; j++)
                    {
                        bufDst[num++] = buf[i * 960 + j];
                    }

                    bufDst[num++] = 0xFF;
                    bufDst[num++] = 0xFF;

                    ls.Add(bufDst);
                }
            }
            if (idx > 0)
            {
                int num = 0;
                // The short packet writes its total length, idx + 27, and also idx + 8, both
                // little-endian, at the positions where full packets hold fixed bytes. For a
                // 384-byte remainder these values are 411 and 392.
                int idataLen = idx + 27;
                int ilen = idx + 8;
                byte[] bufDst = new byte[idx + 27];
                bufDst[num++] = 0xFE;
                bufDst[num++] = 0x5C;
                bufDst[num++] = 0x4B;
                bufDst[num++] = 0x89;
                bufDst[num++] = (byte)idataLen;
                bufDst[num++] = (byte)(idataLen >> 8);
                bufDst[num++] = (byte)(idataLen >> 16);
                bufDst[num++] = (byte)(idataLen >> 24);

                bufDst[num++] = 0x6C;
                bufDst[num++] = 0x19;
                bufDst[num++] = 0x32;
                bufDst[num++] = 0x5E;
                bufDst[num++] = 0x00;
                bufDst[num++] = (byte)(ilen);
                bufDst[num++] = (byte)(ilen >> 8);
                bufDst[num++] = (byte)(ilen >> 16);
                bufDst[num++] = (byte)(ilen >> 24);

                bufDst[num++] = 0x01;
                bufDst[num++] = 0xFF;
                bufDst[num++] = 0x00;
                bufDst[num++] = 0x00;
                // Its index equals count, so it follows the full packets in order.
                bufDst[num++] = (byte)(count + 1);
                bufDst[num++] = 0x00;
                bufDst[num++] = (byte)(count);
                bufDst[num++] = 0x00;

                // Copies the tail of buf, starting right after the last full chunk.
                for (int j = 0; j < idx; j++)
                {
                    bufDst[num++] = buf[count * 960 + j];
                }

                bufDst[num++] = 0xFF;
                bufDst[num++] = 0xFF;

                ls.Add(bufDst);
            }
            return ls;
        }

        /// <summary>
        /// 解析json字符串
        /// </summary>
        private StringBuilder JsonMsgToStr(string json)
        {
            StringBuilder sb = new StringBuilder();

            // Expects an object with type, color and data keys. A missing key makes the indexer
            // return null, and the ToString call below then throws.
            JObject jo = (JObject)JsonConvert.DeserializeObject(json);
            strType.Clear();
            strType.Append(jo["type"].ToString());

            strColor.Clear();
            strColor.Append(jo["color"].ToString());
            // Uses the same colour codes as StrMsgToStr: "1" for red, "4" for blue, and anything
            // else keeps ledColor.
            if ("1".Equals(strColor.ToString()))
            {
                ledColor = Color.Red;
            }
            else if ("4".Equals(strColor.ToString()))
            {
                ledColor = Color.Blue;
            }

            string strData = jo["data"].ToString();

            // Type "0" lays out comma-separated fields as 16-unit columns, type "1" passes data
            // through untouched, and any other type returns an empty builder.
            if ("0".Equals(strType.ToString()))
            {
                string[] str = strData.Split(',');
                foreach (string s in str)
                {
                    int sum = 0;
                    // Example: "AB12" is 4 units and gets 12 spaces of padding. A field of nine
                    // non-ASCII characters is 18 units, so its first eight characters (16 units)
                    // are kept and no padding follows.
                    Regex rexNum = new Regex("^\\d+$");
                    Regex rexEnglish = new Regex("^[a-zA-Z]");
                    foreach (char c in s)
                    {
                        // Here only digits and ASCII letters count as width 1, unlike StrMsgToStr.
                        if (rexNum.IsMatch(c.ToString()) || rexEnglish.IsMatch(c.ToString()))
                        {
                            sum = sum + 1;
                        }
                        else
                        {
                            sum = sum + 2;
                        }
                    }

                    if (sum < rowMaxLength)
                    {
                        sb.Append(s);

                        for (int i = 0; i < rowMaxLength - sum; i++)
                        {
                            sb.Append(" ");
                        }
                    }
                    else
                    {
                        // Characters are appended until the next one would pass rowLength. A
                        // 2-unit character that would take the width from 15 to 17 is dropped, and
                        // one space fills the gap.
                        int fitWidth = 0;
                        for (int i = 0; i < s.Length; i++)
                        {
                            if (rexNum.IsMatch(s[i].ToString()) || rexEnglish.IsMatch(s[i].ToString()))
                            {
                                fitWidth = fitWidth + 1;
                                if (fitWidth > rowLength)
                                {
                                    fitWidth = fitWidth - 1;
                                    break;
                                }
                            }
                            else
                            {
                                fitWidth = fitWidth + 2;
                                if (fitWidth > rowLength)
                                {
                                    fitWidth = fitWidth - 2;
                                    break;
                                }
                            }

                            sb.Append(s[i]);
                        }

                        if (fitWidth < rowLength)
                        {
                            for (int i = 0; i < rowLength - fitWidth; i++)
                            {
                                sb.Append(" ");
                            }
                        }
                    }
                }
            
            }
            else if ("1".Equals(strType.ToString()))
            {
                sb.Append(strData);
            }

            return sb;
        }

        /// <summary>
        /// 解析message字符串
        /// </summary>
        private StringBuilder StrMsgToStr(string message)
        {
            int sum = 0;
            StringBuilder sb = new StringBuilder();

            // Needs at least five comma-separated fields, or the indexing below throws; fields
            // after the fifth are ignored.
            string[] fields = message.Split(',');
            string[] ordered = new string[5];

            // Fields 1 and 2 swap places: "A,B,C,D,1" is laid out as A, C, B, D with colour code
            // 1.
            ordered[0] = fields[0];
            ordered[1] = fields[2];
            ordered[2] = fields[1];
            ordered[3] = fields[3];
            ordered[4] = fields[4];

            strColor.Clear();
            strColor.Append(ordered[4]);
            if ("1".Equals(strColor.ToString()))
            {
                ledColor = Color.Red;
            }
            else if ("4".Equals(strColor.ToString()))
            {
                ledColor = Color.Blue;
            }

            // Only the first four entries are displayed; the fifth serves only as the colour code.
            string[] str = new string[4];
            for (int i = 0; i < str.Length; i++)
            {
                str[i] = ordered[i];
            }

            foreach (string s in str)
            {
                sum = 0;
                // An empty field counts as 0 units and becomes 16 spaces.
                if (!string.IsNullOrEmpty(s))
                {
                    foreach (char c in s)
                    {
                        if ((c >= 0x4E00 && c <= 0x9fbb) || wideSymbols.IsMatch(c.ToString()))
                        {
                            sum += 2;
                        }
                        else { sum += 1; }
                    }
                }
                else
                {
                    sum = 0;
                }

                // Every field comes out at exactly 16 units, so the four fields make 64 units,
                // which TextToBitmap splits into two lines of 32.
                if (sum < rowLength)
                {
                    sb.Append(s);

                    for (int i = 0; i < rowLength - sum; i++)
                    {
                        sb.Append(" ");
                    }
                }
                else
                {
                    // A field of exactly 16 units also lands here and is copied whole, with no
                    // padding.
                    int fitWidth = 0;
                    for (int i = 0; i < s.Length; i++)
                    {
                        if ((s[i] >= 0x4E00 && s[i] <= 0x9fbb) || wideSymbols.IsMatch(s[i].ToString()))
                        {
                            fitWidth = fitWidth + 2;
                            if (fitWidth > rowLength)
                            {
                                fitWidth = fitWidth - 2;
                                break;
                            }
                        }
                        else
                        {
                            fitWidth = fitWidth + 1;
                            if (fitWidth > rowLength)
                            {
                                fitWidth = fitWidth - 1;
                                break;
                            }
                        }

                        sb.Append(s[i]);
                    }

                    if (fitWidth < rowLength)
                    {
                        for (int i = 0; i < rowLength - fitWidth; i++)
                        {
                            sb.Append(" ");
                        }
                    }
                }
            }
            return sb;
        }

        public override void CheckState()
        {
            // Each call builds a new PingIp and subscribes again.
            ping = new CheckComm.PingIp(this.Ip);
            ping.pingEvent += new CheckComm.PingIp.PingHandle(ping_pingEvent);
        }

        private void ping_pingEvent(string ip, bool flag)
        {
            if (flag)
            {
                // A successful ping turns sending back on only when the panel was marked both
                // offline and out of service; if IsOnLine is already true, nothing changes.
                if (!IsOnLine && !ServiceState)
                {
                    IsOnLine = true;
                    ServiceState = true;
                    isSend = true;
                }
            }
            else
            {
                // A failed ping also drops the pending message, so after recovery nothing is shown
                // until TopPutMsg supplies a new one.
                IsOnLine = false;
                ServiceState = false;
                isSend = false;
                msgInfo = "";
                oldMsgInfo = "";
            }
        }
    }
}
