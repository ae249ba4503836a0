/*
 * Pushes four lines of text to a networked LED sign through HkLed calls, resending the latest
 * stored message every five seconds. TopPutMsg stores a message only while isSend is true. The
 * timer callback SendMsg hands it to HKangSendLed, which builds one program of four text areas for
 * the device at Ip and sends it. CheckState hooks ping results that set IsOnLine, ServiceState and
 * isSend, so new messages are not stored while the device is unreachable. Stop uses the timer that
 * Start creates, so Start must run first.
 */
using System;
using System.Threading;
using CheckComm;
using LogHelper;

namespace Hardware.LED
{
    /// <summary>海康LED上下行</summary>
    class HKangLed : Base
    {
        private System.Threading.Timer sendTimer;
        private bool isSend = true;
        /// <summary>
        /// Last stored message; each timer tick resends it, so one message repeats every five
        /// seconds until replaced.
        /// </summary>
        private string mSendMsg = string.Empty;
        private PingIp ping;

        /// <summary>顶层接收消息接口</summary>
        /// <param name="obj"></param>
        public void TopPutMsg(object obj)
        {
            if (isSend)
                this.mSendMsg = obj.ToString();
        }

        public override void Start()
        {
            this.ServiceState = true;
            //消息下发线程
            sendTimer = new Timer(new TimerCallback(SendMsg), null, Timeout.Infinite, 5000);
            // The timer is created disabled and started here with due time 0, so the first send
            // happens at once, then every 5000 ms.
            sendTimer.Change(0, 5000);
        }

        public override void Stop()
        {
            // A due time of Infinite disables further ticks, so the 500 period has no effect.
            sendTimer.Change(Timeout.Infinite, 500);
            this.ServiceState = false;
        }

        private void SendMsg(object value)
        {
            if (string.IsNullOrEmpty(mSendMsg))
                return;
            this.HKangSendLed(mSendMsg, "0");
            base.Message = "led下发：" + mSendMsg;
        }

        public void HKangSendLed(string Content, string Uid)
        {
            try
            {               
                // Content needs at least four comma-separated parts, or indexing throws and the
                // error is logged; the timer goes on. Parts after the fourth are ignored.
                string line1 = Content.Split(',')[0];
                string line2 = Content.Split(',')[1];
                string line3 = Content.Split(',')[2];
                string line4 = Content.Split(',')[3];

                int nLEDID = HkLed.StartSend();

                HkLed.SetTransMode(nLEDID, 1, 0, 2, 1);
                HkLed.SetNetworkPara(nLEDID, 1, this.Ip);
                HkLed.AddControl(nLEDID, 1, 1);
                HkLed.AddProgram(nLEDID, 1, 0);
                HkLed.AddNeiMaTxtArea1(nLEDID, 1, 1, 0, 0, 64, 16, line1, 16, 0, 1, 1, 255, 30, 5);
                HkLed.AddNeiMaTxtArea1(nLEDID, 1, 1, 0, 16, 64, 16, line2, 16, 0, 1, 1, 255, 30, 5);
                HkLed.AddNeiMaTxtArea1(nLEDID, 1, 1, 0, 32, 64, 16, line3, 16, 0, 1, 1, 255, 30, 5);
                HkLed.AddNeiMaTxtArea1(nLEDID, 1, 1, 0, 48, 64, 16, line4, 16, 0, 1, 1, 255, 30, 5);
                HkLed.SendControl(nLEDID, 1, IntPtr.Zero);

                Log.Write(Id, "海康LED下发：" + Content, "");
            }
            catch (Exception ex)
            {
                Log.Write(this.Id, "海康LED发送错误：" + ex, "");
            }
        }

        public override void CheckState()
        {
            this.ping = new PingIp(this.Ip);
            this.ping.pingEvent += new PingIp.PingHandle(ping_pingEvent);
        }

        private void ping_pingEvent(string ip, bool flag)
        {
            //如果ping状态为通，检测设备状态
            if (flag)
            {
                // State is restored only when both flags were false, so a successful ping while
                // already online changes nothing.
                if (!this.IsOnLine && !this.ServiceState)
                {
                    this.IsOnLine = true;
                    this.ServiceState = true;
                    this.isSend = true;
                }
            }
            else
            {
                this.IsOnLine = false;
                this.ServiceState = false;
                this.isSend = false;
            }
        }
    }
}
