/*
 * Reads the "SupportDevice" section of the executable's configuration and loads each listed plugin
 * assembly. It checks that the named type derives from Device, then records the type under the
 * configured name with its public methods. DeviceInstance.CreateInstance looks up Abilities by a
 * device's Type, so Load must run before any instance is created.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Reflection;

namespace Hardware
{
    /// <summary>
    /// 设备插件能力
    /// </summary>
    public struct Ability
    {
        /// <summary>
        /// 类型
        /// </summary>
        public Type Type;

        /// <summary>
        /// 方法列表
        /// </summary>
        public Dictionary<string, MethodInfo> Methods;
    }

    public static class DeviceAbility
    {
        /// <summary>
        /// Set only after every configured element has loaded, so a failure leaves Load free to run
        /// again.
        /// </summary>
        private static bool _isLoad = false;
        public static List<DeviceConfigElement> Devices = new List<DeviceConfigElement>();
        public static Dictionary<string, Ability> Abilities = new Dictionary<string, Ability>();

        /// <summary>
        /// 加载配置
        /// </summary>
        public static void Load()
        {
            // Load runs only once after it succeeds. If it fails partway, a retry starts again from
            // empty lists.
            if (_isLoad) return;
            Devices.Clear();
            Abilities.Clear();
            Configuration config = ConfigurationManager.OpenExeConfiguration(ConfigurationUserLevel.None);
            DeviceSection devSection = config.GetSection("SupportDevice") as DeviceSection;
            if (devSection != null)
            {
                foreach (DeviceConfigElement device in devSection.Devices)
                {
                    try
                    {
                        var assembly = Assembly.LoadFrom(device.Assembly);
                        // Passing true makes GetType throw when the type name is not found instead
                        // of returning null.
                        var type = assembly.GetType(device.Ns, true);
                        if (!type.IsSubclassOf(typeof(Device))) throw new Exception(device.Ns + "程序集加载错误，不是派生于Hardware.Device。");
                        Devices.Add(device);
                        var ability = new Ability
                        {
                            Type = type,
                            Methods = new Dictionary<string, MethodInfo>()
                        };
                        // DeclaredOnly leaves out methods the type inherits without declaring.
                        // Overloads share one name, so the last one returned wins.
                        foreach (var item in type.GetMethods(BindingFlags.DeclaredOnly | BindingFlags.Instance | BindingFlags.Public | BindingFlags.Static))
                        {
                            ability.Methods[item.Name] = item;
                        }
                        Abilities.Add(device.Name, ability);
                    }
                    catch (Exception e)
                    {
                        // The first failing entry stops the loop, and only the inner message is
                        // kept.
                        throw new Exception(device.Ns + "程序集加载失败，具体原因：" + e.Message);
                    }
                }
                _isLoad = true;
            }
            else
            {
                throw new Exception("加载硬件插件失败，缺少配置或配置格式错误，配置格式请参考README.md");
            }
        }
    }
}
