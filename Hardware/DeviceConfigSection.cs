/*
 * Maps a configuration section holding a "devices" collection of add, remove and clear entries.
 * Each entry is a DeviceConfigElement keyed by its Name, and DeviceAbility.Load walks these
 * entries in order.
 */
using System;
using System.Configuration;

namespace Hardware
{
    internal class DeviceSection : ConfigurationSection
    {
        [ConfigurationProperty("devices", IsDefaultCollection = false)]
        [ConfigurationCollection(typeof(DeviceCollection), AddItemName = "add", ClearItemsName = "clear", RemoveItemName = "remove")]
        public DeviceCollection Devices
        {
            get
            {
                // The collection is read from the base property bag under "devices", the name
                // declared in the attribute above.
                return (DeviceCollection)base["devices"];
            }
            set
            {
                DeviceCollection deviceConfigCollection = value;
            }
        }

        public DeviceSection()
        {
            Devices.Add(new DeviceConfigElement());
        }
    }

    internal class DeviceCollection : ConfigurationElementCollection
    {
        public DeviceCollection()
        {
        }

        public override ConfigurationElementCollectionType CollectionType
        {
            get
            {
                // AddRemoveClearMap lets the configuration file use add, remove and clear
                // elements. Entries are matched by the key that GetElementKey returns.
                return ConfigurationElementCollectionType.AddRemoveClearMap;
            }
        }

        protected override ConfigurationElement CreateNewElement()
        {
            return new DeviceConfigElement();
        }

        protected override Object GetElementKey(ConfigurationElement element)
        {
            // Name is the key that the string indexer and Remove(string) use, and that
            // DeviceAbility uses for Abilities.
            return ((DeviceConfigElement)element).Name;
        }

        public DeviceConfigElement this[int index]
        {
            get
            {
                return (DeviceConfigElement)BaseGet(index);
            }
            set
            {
                // Replaces the entry at that position: any existing element is removed first, then
                // the new one is inserted at the same index.
                if (BaseGet(index) != null)
                {
                    BaseRemoveAt(index);
                }
                BaseAdd(index, value);
            }
        }

        public DeviceConfigElement this[String Name]
        {
            get
            {
                return (DeviceConfigElement)BaseGet(Name);
            }
        }

        public int IndexOf(DeviceConfigElement device)
        {
            return BaseIndexOf(device);
        }

        public void Add(DeviceConfigElement device)
        {
            BaseAdd(device);
        }

        public void Remove(DeviceConfigElement device)
        {
            // Does nothing when the element is not in the collection; otherwise removes it by its
            // Name key.
            if (BaseIndexOf(device) >= 0)
            {
                BaseRemove(device.Name);
            }
        }

        public void RemoveAt(int index)
        {
            BaseRemoveAt(index);
        }

        public void Remove(String name)
        {
            BaseRemove(name);
        }

        public void Clear()
        {
            BaseClear();
        }
    }
}
