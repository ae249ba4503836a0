/*
 * Drives one S7-200 SMART PLC through HslCommunication's SiemensS7Net, taking comma-separated
 * "address,value,mode" commands and uploading readings as "address:value". CheckState subscribes
 * to a ping. The ping handler calls Start, which replaces the client and connects, when the device
 * is neither online nor running. The handler also opens or closes the gate that TopPutMsg checks.
 * TopPutMsg sends writes to typed write helpers and reads to Read, which turns the result into a
 * string and passes it to the action stored in EventTable under "UpCmd" plus Id. The outcome of
 * every write lands in the static isWrite.
 */
using System;
using System.Net;
using System.Threading.Tasks;
using HslCommunication.Profinet.Siemens;
using HslCommunication;
using System.Text.RegularExpressions;
using System.Net.Sockets;
using System.IO.Ports;
using CheckComm;
namespace Hardware.SimPlc
{
    class Plc200 : Base
    {
        public SiemensS7Net siemensTcpNet = null;
        public SiemensPLCS siemensPLCSelected = SiemensPLCS.S200Smart;
        public delegate void DataReceive(string redata);
        public bool isConnect;
        public static bool isWrite;
        public static bool isRead;
        public string ReceivedData;
        private PingIp ping;
        bool isSend = false;
        private int pollCount = 0;
        /// <summary>
        /// Commands are dropped silently until a ping has succeeded, because isSend is only set by
        /// the ping handler. The bool check ignores case, so "True" and "TRUE" match it; a string
        /// is written as it came.
        /// </summary>
        public void TopPutMsg(object obj)
        {
            try
            {

                Message = "PLC下发：" + obj.ToString();
                if (isSend)
                {
                    string SendMsg = obj.ToString();

                    // Parts are split on commas with no trimming, so "DB1.0, true" keeps its space
                    // and falls to the string branch. A message with fewer than three parts throws
                    // here, and the outer catch puts the exception text in Message.
                    string address = SendMsg.Split(new char[] { ',' })[0];
                    string value = SendMsg.Split(new char[] { ',' })[1];
                    bool isNumber = IsNumeric(value);
                    string mode = SendMsg.Split(new char[] { ',' })[2];

                    if (mode == "Write")
                    {
                        if (value.ToLower() == "true" || value.ToLower() == "false")
                        {
                            Write(address, value);
                            LogHelper.Log.Write(Id, "写入地址:" + Ip + "," + "写入bool:" + value, "");
                        }
                        else
                        {
                            // Every value the pattern accepts goes to a float write, whole numbers
                            // included, so "5" is written as 5.0f. The pattern also accepts "",
                            // "+" and ".", for which float.Parse throws inside WriteResultRender
                            // and the write counts as failed.
                            if (isNumber)
                            {
                                WriteFloat(address, value);
                            }
                            else
                            {
                                WriteString(address, value);
                                LogHelper.Log.Write(Id, "写入地址:" + Ip + "," + "写入字符串:" + value, "");
                            }
                        }
                        Message = "PLC下发：" + SendMsg;
                    }
                    else
                    {
                      
                        // A read command triggers one read and one upload per message; sending the
                        // command again reads again.
                        Read(address, value);
                    }
                }
            }
            catch (Exception ex)
            {
                Message = "PLC下发：" + ex.ToString();
            }
        }

        public bool IsNumeric(string value)
        {
            return Regex.IsMatch(value, @"^[+-]?\d*[.]?\d*$");
        }

        public async void Read(string address, string dataspec)
        {
            Action<string> upload = EventTable["UpCmd" + Id] as Action<string>;// 定时上传信息
            // Any code other than "1", "2" or "3" skips the read, so the upload below resends
            // whatever ReceivedData held before; on the first call it is null, which concatenates
            // as empty.
            switch (dataspec)//设置每次获取数据的类型//判断
            {
                case "1":
                    ReceivedData = ReadResultRender(siemensTcpNet.ReadBool(address), address);
                    break;
                case "2":
                    ReceivedData = ReadResultRender(siemensTcpNet.ReadFloat(address), address);
                    break;
                case "3":
                    ReceivedData = ReadResultRender(siemensTcpNet.ReadInt32(address), address);
                    break;
            }
            upload?.Invoke(address + ":" + ReceivedData);
            pollCount++;
            // Message shows only every 100th reading: the count runs from 1 to 100, and at 100 it
            // reports and resets to 0.
            if (pollCount%100==0)
            {
                Message = "PLC数据：" + address + ":" + ReceivedData;
                pollCount = 0;
            }
            await Task.Delay(300);
        }

        public override void Start()//重新上电，strat开启服务//设备会初始化一次
        {
            try
            {
                siemensPLCSelected = SiemensPLCS.S200Smart;
                // A restart replaces the client, so the old one's connection is closed first.
                siemensTcpNet?.ConnectClose();
                siemensTcpNet = new SiemensS7Net(SiemensPLCS.S200Smart);
                IPAddress address;
                // An Ip that does not parse leaves the new client unconnected and returns without
                // touching ServiceState, isConnect or Error, so those keep their earlier values.
                if (!IPAddress.TryParse(Ip, out address))
                {
                    return;
                }
                siemensTcpNet.IpAddress = Ip;//路由器连接的ip地址
                try
                {
                    // siemensPLCSelected was set to S200Smart just above, so this branch does not
                    // run and Rack and Slot keep the client's own values for that model.
                    if (siemensPLCSelected != SiemensPLCS.S200Smart)//如果部位s200smart按f下面的执行
                    {
                        siemensTcpNet.Rack = 0;
                        siemensTcpNet.Slot = 0;
                    }
                    OperateResult connectTcp = siemensTcpNet.ConnectServer();
                    if (connectTcp.IsSuccess)
                    {
                        isConnect = true;
                        ServiceState = true;
                    }
                    else
                    {
                        ServiceState = false;
                        isConnect = false;
                        return;
                    }
                }
                catch (System.Exception ex)
                {
                    Error = ex.Message;
                    ServiceState = false;
                    isConnect = false;
                    return;
                }
            }
            catch (Exception ex)
            {
                Error = ex.Message;
                ServiceState = false;
                return;
            }

            Console.WriteLine("设备 " + Id + " 启动成功");
        }

        public override void Stop()
        {
            try
            {
                siemensTcpNet.ConnectClose();
                this.isConnect = false;
                ServiceState = false;
            }
            catch { }

            Console.WriteLine("设备 " + Id + " 停止成功");//log日志
        }
        public async void Write(string address, string value)
        {
            // Boolean.Parse accepts "true" and "false" in any case, which matches the lowercase
            // check in TopPutMsg. The parse runs inside the lambda, so a parse exception is caught
            // by WriteResultRender.
            WriteResultRender(() => siemensTcpNet.Write(address, Boolean.Parse(value)), address);
            await Task.Delay(100);


        }
        public void WriteFloat(string address, string value)
        {
            WriteResultRender(() => siemensTcpNet.Write(address, float.Parse(value)), address);
        }
        public async void WriteString(string address, string str)
        {
            WriteResultRender(() => siemensTcpNet.Write(address, str), address);
            await Task.Delay(100);
        }
        public async void WriteInt(string address, string value)
        {
            WriteResultRender(() => siemensTcpNet.Write(address, Int32.Parse(value)), address);
            await Task.Delay(100);
        }

        private static string ReadResultRender<T>(OperateResult<T> result, string address)
        {
            string str = "";

            // A failed read yields an empty string rather than an error, so the upload then sends
            // the address with nothing after the colon.
            if (result.IsSuccess)
            {
                str = Convert.ToString(result.Content);
            }
            return str;
        }
        /// <summary>
        /// The static isWrite is shared across all Plc200 instances. A write that throws counts as
        /// failed.
        /// </summary>
        private static bool WriteResultRender(Func<OperateResult> write, string address)
        {
            try
            {
                isWrite = write().IsSuccess;
            }
            catch { isWrite = false; }
            return isWrite;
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
                // Start sets ServiceState; the device counts as online once it connected, so a
                // failed start is tried again at the next ping.
                if (!IsOnLine && !ServiceState)
                {

                    Start();
                    IsOnLine = isConnect;
                }
                // isSend follows each ping result, so commands pass after a good ping even when
                // the Start above failed to connect.
                isSend = true;
            }
            else
            {
                isSend = false;
                IsOnLine = false;
                ServiceState = false;
            }
        }
    }
}
