using System;
using System.Collections.Concurrent;
using System.Linq;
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
    /// <summary>
    /// Shared base for both controller types; Start and Stop do nothing here and each subclass
    /// supplies its own connection handling.
    /// </summary>
    abstract class Base : Device
    {
        public Base()
        {
        }

        public override void Start()
        {
        }
        public override void Stop()
        {
        }
      
    }
    class Plc : Base
    {
        public SiemensS7Net siemensTcpNet = null;
        public SiemensPLCS siemensPLCSelected = SiemensPLCS.S1500;
        public delegate void DataReceive(string redata);
        public bool isConnect;
        public static bool isWrite;
        public static bool isRead;
        public string ReceivedData;
        private PingIp ping;
        private int pollCount = 0;
        /// <summary>
        /// The addresses being polled, each with the read type its loop uses.
        /// </summary>
        private readonly ConcurrentDictionary<string, string> polls = new ConcurrentDictionary<string, string>();
        /// <summary>
        /// Expects "address,value,mode". When the third field is "Write", the second field is the
        /// value to write. Any other third field starts a polling read, and the second field then
        /// picks the read type. Fewer than three fields throw an index error, which the catch only
        /// logs.
        /// </summary>
        public void TopPutMsg(string SendMsg)
        {
            LogHelper.Log.Write("2022", "PLC数据put消息：" + SendMsg);
            try
            {
                Message = "PLC下发：" + SendMsg;
                string address = SendMsg.Split(new char[] { ',' })[0];
                string value = SendMsg.Split(new char[] { ',' })[1];
                // The pattern also matches an empty string and a bare "." or "+". Those go down
                // the numeric path, where float.Parse or Int32.Parse throws inside the write
                // wrapper and the error is swallowed.
                bool isNumber = IsNumeric(value);
                string mode = SendMsg.Split(new char[] { ',' })[2];

                    // The value's type is chosen by shape: numeric text with a dot becomes a
                    // float, other numeric text becomes an Int32, and anything else is parsed as a
                    // bool. "1.5" writes a float, "15" an Int32 and "True" a bool.
                    if (mode == "Write")
                    {
                        if (isNumber)
                        {
                            if (value.Contains('.'))
                            {
                                WriteFloat(address, value);
                            }
                            else
                            {
                                WriteInt(address, value);
                            }
                        }
                        else
                        {
                            WriteBool(address, value);
                        }
                        Message = "PLC下发：" + SendMsg;
                        LogHelper.Log.Write(Id, "PLC数据put消息：" + SendMsg, "");
                    }
                    else
                    {
                        // One loop an address: a repeated read command only changes the type
                        // that the loop reads.
                        if (polls.TryAdd(address, value))
                        {
                            Read(address, value);
                        }
                        else
                        {
                            polls[address] = value;
                        }
                    }
            }
            catch (Exception ex)
            {
                LogHelper.Log.Write("2022", "PLC数据put消息：" + ex.ToString() );
            }
        }

        public bool IsNumeric(string value)
        {
            return Regex.IsMatch(value, @"^[+-]?\d*[.]?\d*$");
        }

        /// <summary>
        /// Polls one address every 500 ms without end. Each pass awaits the delay and then calls
        /// itself again with the type that polls holds for the address. While the service is
        /// stopped the loop reads and uploads nothing, and it goes on when the service starts
        /// again.
        /// </summary>
        public async void Read(string address, string dataspec)
        {
            Action<string> upload = EventTable["UpCmd" + Id] as Action<string>;// 定时上传信息
            if (ServiceState)
            {
                // "1" reads a bool, "2" a float and "3" an Int32. Any other code leaves ReceivedData
                // holding the previous reading, which is then sent again.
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
                // Listeners registered under "UpCmd" plus Id get "address:value" on every poll. A
                // failed read sends "address:" with an empty value.
                upload?.Invoke(address + ":" + ReceivedData);
                // The counter i is shared by every running read loop on this object, so with
                // several loops the tenth-poll cadence is spread across all of them.
                pollCount++;
                // Only every tenth poll is shown and logged, about every 5 seconds at the 500 ms
                // delay, so the log is not flooded.
                if (pollCount % 10 == 0)
                {
                    Message = "PLC数据：" + address + ":" + ReceivedData;
                    LogHelper.Log.Write(Id, "PLC数据上传：" +address + ":" + ReceivedData, "");
                    pollCount = 0;
                }
            }
            await Task.Delay(500);
            
            Read(address, polls.TryGetValue(address, out var spec) ? spec : dataspec);
        }

        /// <summary>
        /// Builds a new S7 client on each call. The ping handler calls this again to reconnect
        /// after the controller comes back online.
        /// </summary>
        public override void Start()//重新上电，strat开启服务//设备会初始化一次
        {
            try
            {
                siemensPLCSelected = SiemensPLCS.S1500;
                // A restart replaces the client, so the old one's connection is closed first.
                siemensTcpNet?.ConnectClose();
                siemensTcpNet = new SiemensS7Net(SiemensPLCS.S1500);
                IPAddress address;
                if (!IPAddress.TryParse(Ip, out address))
                {
                    return;
                }
                siemensTcpNet.IpAddress = Ip;//路由器连接的ip地址
                try
                {
                    // Rack and slot are set to 0 for every model except S200Smart. Here the
                    // selection is always S1500, so they are always set.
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
        public async void WriteBool(string address, string value)
        {
            WriteResultRender(() => siemensTcpNet.Write(address, Boolean.Parse(value)), address);
            await Task.Delay(500);

        }
        public void WriteFloat(string address, string value)
        {
            WriteResultRender(() => siemensTcpNet.Write(address, float.Parse(value)), address);
        }
        public void WriteInt(string address, string value)
        {
            WriteResultRender(() => siemensTcpNet.Write(address,Int32.Parse(value)), address);
        }

        /// <summary>
        /// Returns an empty string when the read fails, so callers cannot tell a failure apart from
        /// an empty value.
        /// </summary>
        private static string ReadResultRender<T>(OperateResult<T> result, string address)
        {
            string str="";
            
            if (result.IsSuccess)
            {
                str = Convert.ToString(result.Content);
            }
            return str;
        }
        /// <summary>
        /// Stores the outcome in the static isWrite, which all Plc instances share. A write that
        /// throws counts as failed.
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
        /// <summary>
        /// Each call makes a new PingIp and subscribes to it again, so calling this more than once
        /// means more than one handler reacts to pings.
        /// </summary>
        public override void CheckState()
        {
            ping = new PingIp(Ip);
            ping.pingEvent += ping_pingEvent;

        }

        private void ping_pingEvent(string ip, bool flag)
        {
            if (flag)
                {
                    // Restarts only when the device is both marked offline and marked as not
                    // running. Start sets ServiceState; the device counts as online once it
                    // connected, so a failed start is tried again at the next ping.
                    if (!IsOnLine && !ServiceState)
                    {
                        Start();
                        IsOnLine = isConnect;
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
