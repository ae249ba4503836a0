// Stand-in for the HslCommunication PLC library (not served here). What it drives is a device, a Siemens PLC,
// so this is a plain stand-in with only what Hardware.SimPlc calls: the PLC's memory is kept inside the process
// by PLC address and memory address; a write stores the value, a read returns what was stored there (the
// type's zero where nothing was written), and ConnectServer succeeds for a valid IP address.
using System.Collections.Concurrent;
using System.Net;

namespace HslCommunication
{
    public class OperateResult
    {
        public bool IsSuccess { get; set; }

        public string Message { get; set; }
    }

    public class OperateResult<T> : OperateResult
    {
        public T Content { get; set; }
    }
}

namespace HslCommunication.Profinet.Siemens
{
    public enum SiemensPLCS
    {
        S1200 = 1,
        S300 = 2,
        S400 = 3,
        S1500 = 4,
        S200Smart = 5,
        S200 = 6
    }

    public class SiemensS7Net
    {
        private static readonly ConcurrentDictionary<string, object> Memory = new ConcurrentDictionary<string, object>();

        public SiemensS7Net(SiemensPLCS plc)
        {
            Plc = plc;
        }

        public SiemensPLCS Plc { get; }

        public string IpAddress { get; set; }

        public byte Rack { get; set; }

        public byte Slot { get; set; }

        public OperateResult ConnectServer()
        {
            var ok = System.Net.IPAddress.TryParse(IpAddress, out IPAddress _);
            return new OperateResult { IsSuccess = ok, Message = ok ? "" : "invalid address" };
        }

        public OperateResult ConnectClose()
        {
            return new OperateResult { IsSuccess = true };
        }

        public OperateResult<bool> ReadBool(string address) => Read<bool>(address);

        public OperateResult<float> ReadFloat(string address) => Read<float>(address);

        public OperateResult<int> ReadInt32(string address) => Read<int>(address);

        public OperateResult Write(string address, bool value) => Write(address, (object)value);

        public OperateResult Write(string address, float value) => Write(address, (object)value);

        public OperateResult Write(string address, int value) => Write(address, (object)value);

        public OperateResult Write(string address, string value) => Write(address, (object)value);

        private OperateResult<T> Read<T>(string address)
        {
            Memory.TryGetValue(IpAddress + "/" + address, out var value);
            return new OperateResult<T> { IsSuccess = true, Content = value is T t ? t : default(T) };
        }

        private OperateResult Write(string address, object value)
        {
            Memory[IpAddress + "/" + address] = value;
            return new OperateResult { IsSuccess = true };
        }
    }
}
