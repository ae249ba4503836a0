/*
 * Holds the running Device objects in one static dictionary keyed by Id. It builds new ones from
 * stored metadata using the types that DeviceAbility.Load registered. CreateInstance only builds
 * an object; AddInstance must be called to register it. Communication's receive callback searches
 * the registered values by Ip and Port to route packets.
 */
using System;
using System.Collections.Generic;

namespace Hardware
{
    /// <summary>
    /// 设备实例工厂
    /// 设备实例工厂，负责生产、存储、删除、更新设备实例
    /// </summary>
    public static class DeviceInstance
    {
        /// <summary>
        /// 设备实例集合，只读
        /// </summary>
        public static readonly Dictionary<string, Device> Instance = new Dictionary<string, Device>();

        /// <summary>
        /// 产生一个设备实例
        /// </summary>
        /// <param name="deviceMeta">设备元数据</param>
        /// <returns>继承自Hardware.Device的类</returns>
        public static Device CreateInstance(DeviceMeta deviceMeta)
        {
            try
            {
                // The metadata's Type is matched against the configured Name under which
                // DeviceAbility stored each plugin type.
                if (!DeviceAbility.Abilities.ContainsKey(deviceMeta.Type)) throw new Exception("不支持类型为[" + deviceMeta.Type + "]的设备");
                var ability = DeviceAbility.Abilities[deviceMeta.Type];
                try
                {
                    // Needs a public parameterless constructor. A failure here is reported as a
                    // message naming the plugin type.
                    var device = (Device)Activator.CreateInstance(ability.Type);
                    // Only the fields listed here are copied from the metadata; any other field
                    // keeps its default.
                    device.Id = deviceMeta.Id;
                    device.Type = deviceMeta.Type;
                    device.Ip = deviceMeta.Ip;
                    device.Port = deviceMeta.Port;
                    device.BindPort = deviceMeta.BindPort;
                    device.plateNumTop = deviceMeta.plateNumTop;
                    device.SendTop = deviceMeta.SendTop;
                    device.ReciveTop = deviceMeta.ReciveTop;
                    return device;
                }
                catch (Exception)
                {
                    throw new Exception("创建类型为[" + ability.Type.FullName + "]的实例失败");
                }
            }
            catch (Exception e)
            {
                // Every failure is rethrown as a plain Exception that carries only the message.
                throw new Exception(e.Message);
            }
        }

        /// <summary>
        /// 将设备实例添加到列表中
        /// </summary>
        /// <param name="instance">设备实例</param>
        /// <returns>添加是否成功，如果返回false，则说明在开启实例之前需要将已存在的设备关闭</returns>
        public static bool AddInstance(Device instance)
        {
            // An existing entry with the same Id is left in place and false is returned.
            if (Instance.ContainsKey(instance.Id)) return false;
            Instance.Add(instance.Id, instance);
            return true;
        }

        /// <summary>
        /// 移除设备实例，请在Stop之后进行移除操作
        /// </summary>
        /// <param name="deviceId">设备编号</param>
        /// <returns>移除是否成功，如果返回false，则说明该设备可能需要重新开放</returns>
        public static bool RemoveInstance(string deviceId)
        {
            // Returns false when the Id is absent. The device itself is not stopped here.
            return Instance.Remove(deviceId);
        }


        /// <summary>
        /// 获取设备实例
        /// </summary>
        /// <param name="deviceId">设备编号</param>
        /// <returns>如果不存在设备实例，返回NULL</returns>
        public static Device GetInstance(string deviceId)
        {
            // An unknown Id yields null rather than an exception.
            Instance.TryGetValue(deviceId, out var instance);
            return instance;
        }


        /// <summary>
        /// 获取设备列表
        /// </summary>
        /// <returns>继承自Hardware.Device的类列表</returns>
        public static List<Device> GetInstances()
        {
            // Returns a copy, so callers can loop over it while the registry changes.
            return new List<Device>(Instance.Values);
        }

        /// <summary>
        /// 更新实例，只能修改实例，不能创建新实例。即修改的设备需要已存在，否则返回false
        /// </summary>
        /// <param name="deviceId">原设备编号</param>
        /// <param name="instance">新设备实例</param>
        /// <returns>更新是否成功，如果返回false，则说明该设备可能需要重新开放</returns>
        public static bool UpdateInstance(string deviceId, Device instance)
        {
            if (!Instance.ContainsKey(deviceId)) return false;
            // A new Id that another instance already uses is refused before anything is removed.
            if (instance.Id != deviceId && Instance.ContainsKey(instance.Id)) return false;
            // With the same Id the entry is replaced in place. For example, UpdateInstance("A", x)
            // with x.Id "B" and "B" unused removes "A" and then adds x under "B".
            if (instance.Id == deviceId)
            {
                Instance[instance.Id] = instance;
                return true;
            }
            if (!Instance.Remove(deviceId)) return false;
            // This cannot fail on a duplicate, because a clash with the new Id was refused above.
            return AddInstance(instance);
        }
    }
}
