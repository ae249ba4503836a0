/*
 * Loads broker settings as a JSON list from a file into a static list. Load copies the first entry
 * into MqttClit's static settings, Add puts in a new entry and Save writes the list back to the
 * same file. Load must run first, since Add and Save use the list and file path it sets.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Text;

namespace Mqtt
{
    public class MqttOpt
    {
        [Description("地址")]
        public string Ip;
        [Description("端口")]
        public int Port;
        [Description("超时时间")]
        public int TimeOut;
        [Description("用户名")]
        public string User;
        [Description("密码")]
        public string Passwd;
    }
    public class MqttStore
    {
        public static JObject list;
        public static string DbFile { get; private set; }
        public static List<MqttOpt> Mqlist { get; private set; }

        private static bool _isLoad;
       

        /// <summary>
        /// A missing or empty file gives an empty list and leaves MqttClit's settings unchanged.
        /// </summary>
        public static void Load(string dbFile)
        {
            DbFile = dbFile;

            // 确认文件存在
            // A bare file name has no folder to create: it is read from the working folder.
            if (System.IO.Path.GetDirectoryName(DbFile) != "" && !System.IO.Directory.Exists(System.IO.Path.GetDirectoryName(DbFile)))
            {
                // A root path such as "C:\" has a null directory name, so it reaches this throw.
                if (System.IO.Path.GetDirectoryName(DbFile) == null)
                    throw new Exception("设备列表配置文件路径不正确");

                System.IO.Directory.CreateDirectory(System.IO.Path.GetDirectoryName(DbFile));
            }

            string json = "";
            if (System.IO.File.Exists(DbFile))
            {
                json = System.IO.File.ReadAllText(DbFile);
            }

            // Deserializing an empty string returns null, which is replaced by an empty list.
            Mqlist = JsonConvert.DeserializeObject<List<MqttOpt>>(json)
                     ?? new List<MqttOpt>();

            if (Mqlist.Count > 0)
            {
                MqttClit.ServerIp = Mqlist[0].Ip;

                MqttClit.ServerPort = Mqlist[0].Port;

                MqttClit.ServerUser = Mqlist[0].User;

                MqttClit.ServerPasswd = Mqlist[0].Passwd;
            }

            _isLoad = true;
        }

        /// <summary>
        /// The list stays the same length once it has entries: [A, B] becomes [B, mq], so the new
        /// entry lands last. MqttClit's settings are not updated until the next Load.
        /// </summary>
        public static void Add(MqttOpt mq)
        {
           
            if (mq == null) throw new ArgumentNullException("mq");           
            if (Mqlist.Count < 1)
            {
                Mqlist.Add(mq);
            }
            else
            {
                Mqlist.RemoveAt(0);
                Mqlist.Add(mq);
            }
        }
        /// <summary>
        /// Overwrites the whole file with the indented list.
        /// </summary>
        public static void Save()
        {

            // 用格式化的方式将数据从内存中写回数据库文件中
            string json = JsonConvert.SerializeObject(Mqlist, Formatting.Indented);
            // Written as UTF-8 straight away (WriteAllText's encoding): a round trip through the
            // system code page would lose what that page cannot hold.
            System.IO.File.WriteAllText(DbFile, json);
        }
    }
}
