/*
 * Drives a text LED board by passing each display row to the vendor library's network call.
 * TopPutMsg stores the latest message. After Start, a one-second timer resends that message
 * through SendMsg, which lays out the comma-separated fields, reads the colour from field 4 and
 * hands up to four rows to QySendLed. QySendLed measures each row in width units (2 for a CJK
 * ideograph or a listed symbol, 1 otherwise), cuts it to 16 and sends it with its own Uid through
 * QingYuanSendMessage. Ping results wired up by CheckState turn sending off and clear the message
 * when the board stops answering.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;

namespace Hardware.LED
{
    internal class QyLed : Base
    {
        private CheckComm.PingIp ping;

        /// <summary>
        /// Latest message, read on every timer tick. A ping failure empties it, so ticks send
        /// nothing until TopPutMsg sets it again.
        /// </summary>
        private string msgInfo;
        private string oldMsgInfo;
        private System.Threading.Timer sendTimer;

        /// <summary>
        /// Gate checked by SendMsg. Only ping_pingEvent changes it.
        /// </summary>
        private bool isSend = true;
        /// <summary>
        /// Maximum row width in units: a CJK ideograph or listed symbol counts 2, any other
        /// character 1.
        /// </summary>
        private int rowLength = 16;

        public void TopPutMsg(string SendMsg)
        {
            // Only stores the text. The next timer tick sends it, and later ticks resend it
            // unchanged.
            msgInfo = SendMsg;
            LogHelper.Log.Write(this.Id, "led下发：" + SendMsg, "");
        }

        /// <summary>
        /// async void: callers cannot await it, and all failures are swallowed.
        /// </summary>
        public async void QySendLed(string Content, int Uid, int color, int fontSize = 0)
        {
            try
            {
                // Only Uid 40 is handled. Each comma field goes out with Uid 41, 42 and so on, one
                // per row.
                if (Uid == 40)
                {
                    StringBuilder row = new StringBuilder();
                    string[] fields = Content.Split(',');
                    foreach (string c in fields)
                    {
                        int width = 0;
                        row.Clear();

                        // This set includes the space and the full-width comma, so here they count
                        // as width 2.
                        Regex wideSymbols = new Regex("[ ：，￥）（。》《！【】]");


                        if (!string.IsNullOrEmpty(c))
                        {
                            foreach (char x in c)
                            {
                                if ((x >= 0x4E00 && x <= 0x9fbb) || wideSymbols.IsMatch(x.ToString()))
                                {
                                    width += 2;
                                }
                                else { width += 1; }
                            }
                        }

                        // A field wider than 16 units is cut at the last character that still
                        // fits, with no padding.
                        if (width > rowLength)
                        {
                            int fitWidth = 0;
                            for (int i = 0; i < c.Length; i++)
                            {
                                if ((c[i] >= 0x4E00 && c[i] <= 0x9fbb) || wideSymbols.IsMatch(c[i].ToString()))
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

                                row.Append(c[i]);
                            }
                        }
                        else row.Append(c);

                        QingYuanSendMessage(this.Ip, row.ToString(), ++Uid, color, fontSize);
                    }
                }
            }
            catch (Exception)
            {

            }
            finally
            {
                // An async method runs synchronously up to its first await, so every row has
                // already been handed to QingYuanSendMessage before control returns to SendMsg.
                // This delay only postpones the end of the method.
                await Task.Delay(10);
            }
        }

        /// <summary>
        /// Exceptions from the library call are swallowed, so a failing row does not stop QySendLed
        /// from sending the rows after it.
        /// </summary>
        public void QingYuanSendMessage(string ip, string Sendcontent, int UID, int color, int fontSize = 0)
        {
            try
            {
                // A nonzero return from the vendor library is ignored apart from an early return.
                if (QYLED_DLL.SendCollectionData_Net(Sendcontent, ip, 1, UID, color, 1, fontSize) != 0)
                    return;
            }
            catch (Exception)
            {

            }
        }

        public override void Start()
        {
            ServiceState = true;

            // Created paused, then started at once with a one-second period. Stop uses this timer,
            // so Start must run before Stop.
            sendTimer = new System.Threading.Timer(SendMsg, null, Timeout.Infinite, 1000);
            sendTimer.Change(0, 1000);
        }

        public override void Stop()
        {
            // An infinite due time halts the timer, and the period of 500 then has no effect.
            sendTimer.Change(Timeout.Infinite, 500);
            ServiceState = false;
        }

        private void SendMsg(object value)
        {
            string strMsg = "";
            try
            {
                if (this.isSend)
                {
                    if (string.IsNullOrEmpty(msgInfo))
                    {
                        return;
                    }

                    strMsg = msgInfo;

                    int fieldCount = strMsg.Split(',').Length;
                    int colour = 0;
                    int fontSize = 0;

                    // Pads to at least five fields by inserting commas before the last character
                    // of the text, then drops the last two characters. What is sent depends on
                    // that exact layout.
                    if (fieldCount <= 5)
                    {
                        // Example: "a,b,c,1" has four fields, so one comma goes before the final
                        // character, giving "a,b,c,,1". Field 4 is then "1", and removing the last
                        // two characters leaves "a,b,c,", which is sent as three rows plus an
                        // empty fourth. With exactly five fields, as in "a,b,c,d,1", nothing is
                        // inserted and "a,b,c,d" remains.
                        for (int i = 0; i < (5 - fieldCount); i++)
                        {
                            strMsg = strMsg.Insert((strMsg.Length - 1), ",");
                        }

                        // Field 4 of the padded text must parse as an int, or the tick is
                        // abandoned.
                        colour = int.Parse(strMsg.Split(',')[4]);

                        strMsg = strMsg.Remove(strMsg.Length - 2, 2);

                        QySendLed(strMsg, 40, colour, fontSize);
                        Message = "led下发：" + msgInfo;
                    }
                    else if(fieldCount > 5)
                    {
                        // With more than five fields, only the first four are sent as rows.
                        string rows = "";
                        // Example: "a,b,c,d,1,x" becomes "a,b,c,d", and the colour still comes
                        // from field 4, here 1.
                        for (int i = 0; i < 4; i++)
                        {
                            rows = rows + strMsg.Split(',')[i];
                            if (i < 3)
                            {
                                rows = rows + ",";
                            }
                        }

                        colour = int.Parse(strMsg.Split(',')[4]);

                        QySendLed(rows, 40, colour, fontSize);
                        Message = "led下发：" + msgInfo;
                    }

                    oldMsgInfo = msgInfo;
                }
            }
            catch (Exception ex)
            {
                // The timer keeps running, so the next tick retries with the same msgInfo.
                LogHelper.Log.Write(this.Id, ex.ToString(), "");
            }
        }

        public override void CheckState()
        {
            // Each call creates a new PingIp and subscribes ping_pingEvent to it.
            ping = new CheckComm.PingIp(this.Ip);
            ping.pingEvent += new CheckComm.PingIp.PingHandle(ping_pingEvent);
        }

        private void ping_pingEvent(string ip, bool flag)
        {
            if (flag)
            {
                // A success changes nothing unless the board is marked both offline and stopped.
                // It only sets flags and leaves the timer as it is.
                if (!IsOnLine && !ServiceState)
                {
                    IsOnLine = true;
                    ServiceState = true;
                    isSend = true;
                }
            }
            else
            {
                // Because msgInfo is cleared here, sending resumes only after a new TopPutMsg,
                // even once pings succeed again.
                IsOnLine = false;
                ServiceState = false;
                isSend = false;
                msgInfo = "";
                oldMsgInfo = "";
            }
        }
    }
}
