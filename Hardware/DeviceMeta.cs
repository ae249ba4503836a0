/*
 * Plain data record for one device, holding its identity, type, address, two ports and three topic
 * strings, with no behaviour or checks of its own.
 */
namespace Hardware
{
    /// <summary>
    /// 设备元数据，保存在device.json中
    /// </summary>
    public class DeviceMeta
    {
        public string Id { get; set; }

        public string Type { get; set; }

        public string Ip { get; set; }

        public int Port { get; set; }

        public int BindPort { get; set; }

        public string plateNumTop { get; set; }

        public string SendTop { get; set; }

        public string ReciveTop { get; set; }
    }
}
