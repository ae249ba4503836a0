/*
 * Maps one configuration element to three string attributes, each stored through the base
 * ConfigurationElement indexer under the same attribute name; only name is required and marked as
 * the element key.
 */
using System.Configuration;

namespace Hardware
{
    /// <summary>
    /// SupportDevice配置节中的一个插件：name为设备类型，assembly为插件文件，ns为类型全名
    /// </summary>
    public class DeviceConfigElement : ConfigurationElement
    {
        [ConfigurationProperty("name", IsKey = true, IsRequired = true)]
        public string Name
        {
            get { return (string)base["name"]; }
            set { base["name"] = value; }
        }

        [ConfigurationProperty("assembly")]
        public string Assembly
        {
            get { return (string)base["assembly"]; }
            set { base["assembly"] = value; }
        }

        [ConfigurationProperty("ns")]
        public string Ns
        {
            get { return (string)base["ns"]; }
            set { base["ns"] = value; }
        }
    }
}
