using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace Hardware
{
    /// <summary>
    /// 设备存储
    /// </summary>
    public static class DeviceStore
    {
        private static bool _isLoad;
        public static string DbFile { get; private set; }
        public static List<DeviceMeta> Devices { get; private set; }

        /// <summary>
        /// 加载设备列表
        /// </summary>
        /// <param name="dbFile">文件路径</param>
        public static void Load(string dbFile)
        {
            DbFile = dbFile;
            // A bare file name has no folder to create: it is read from the working folder.
            if (Path.GetDirectoryName(DbFile) != "" && !Directory.Exists(Path.GetDirectoryName(DbFile)))
            {
                // A null directory name means a root path or an invalid path.
                // Path.GetDirectoryName throws on an empty string before this check runs.
                if (Path.GetDirectoryName(DbFile) == null) throw new Exception("设备列表配置文件路径不正确");
                Directory.CreateDirectory(Path.GetDirectoryName(DbFile));
            }
            var json = "";
            if (File.Exists(DbFile))
            {
                json = File.ReadAllText(DbFile);
            }
            // A missing file or empty text deserializes to null, which becomes an empty list.
            Devices = JsonConvert.DeserializeObject<List<DeviceMeta>>(json) ?? new List<DeviceMeta>();
            _isLoad = true;
        }

        public static bool Exist(DeviceMeta device)
        {
            return Devices.Exists(item => item.Id == device.Id);
        }

        /// <summary>
        /// 添加设备
        /// </summary>
        /// <param name="device">设备</param>
        public static void Add(DeviceMeta device)
        {
            if (device == null) throw new ArgumentNullException(nameof(device));
            if (Devices.Exists(item => item.Id == device.Id))
            {
                throw new Exception("存在相同编号" + device.Id + "的设备");
            }
            Devices.Add(device);
        }

        /// <summary>
        /// 移除设备
        /// </summary>
        /// <param name="device">设备</param>
        public static void Remove(DeviceMeta device)
        {
            if (device == null) throw new ArgumentNullException(nameof(device));
            if (!Devices.Exists(item => item.Id == device.Id))
            {
                throw new Exception("不存在编号为" + device.Id + "的设备");
            }
            // This check matches by Id, but List.Remove uses Equals, so the device is removed only
            // if it equals an entry, by reference unless DeviceMeta overrides Equals.
            Devices.Remove(device);
        }

        /// <summary>
        /// 更新设备元数据
        /// </summary>
        /// <param name="oldDevice">原设备元数据</param>
        /// <param name="newDevice">新设备元数据</param>
        public static void Update(DeviceMeta oldDevice, DeviceMeta newDevice)
        {
            if (oldDevice == null) throw new ArgumentNullException(nameof(oldDevice));
            if (newDevice == null) throw new ArgumentNullException(nameof(newDevice));
            if (!Devices.Exists(item => item.Id == oldDevice.Id))
            {
                throw new Exception("不存在编号为" + oldDevice.Id + "的设备");
            }
            // IndexOf also uses Equals; if oldDevice is an equal Id but a different object, index
            // is -1 and RemoveAt throws.
            var index = Devices.IndexOf(oldDevice);
            Devices.RemoveAt(index);
            Devices.Insert(index, newDevice);
        }

        /// <summary>
        /// 保存设备列表至文件
        /// </summary>
        public static void Save()
        {
            // Save requires Load to have run first, so that DbFile is set.
            if (!_isLoad) throw new Exception("未加载设备列表文件");
            var jsonText = JsonConvert.SerializeObject(Devices, Formatting.Indented);
            // Written as UTF-8 straight away (WriteAllText's encoding): a round trip through the
            // system code page would lose what that page cannot hold.
            File.WriteAllText(DbFile, jsonText);
        }
    }
}
