/*
 * Deletes old log and image files, keeping each for a configured number of days. The constructor
 * reads the keep-day settings from Config\SetInfor.json under the startup folder into the shared
 * SetingInfor object, then fixes the log root as Log under the same folder. FileManageStart runs
 * the log pass. That pass first collects every file under the root with GetAllFile, then deletes
 * each file whose date is older than the configured span. The image pass does the same under its
 * own root, but takes the date from the parent folder name.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using Newtonsoft.Json.Linq;
namespace Hardware.FileManage
{
    public class FileManage
    {
        /// <summary>
        /// Scratch fields, overwritten for every file checked and holding no state between passes.
        /// </summary>
        private DateTime fileDate;
        private int logSpan;
        private int imageSpan;

        private string strLogPath = "";

        private string imageFilePath = @"D:\CamerI";

        /// <summary>
        /// Reused for every file, so each loop clears it before appending.
        /// </summary>
        StringBuilder logFileName = new StringBuilder();
        StringBuilder imageFileName = new StringBuilder();

        /// <summary>
        /// Settings must load before any pass, because both passes parse the keep-day strings from
        /// SetingInfor.Instance.
        /// </summary>
        public FileManage()
        {
            //读取配置文件中关于文件删除配置项
            LoadSetingInfor();

            strLogPath = GetLogFilePath();

        }
        /// <summary>
        /// Any failure is swallowed, so a caller cannot tell whether anything was deleted.
        /// </summary>
        public void FileManageStart()
        {
            try
            {
                RunLogClean();
            }
            catch
            {
                return;
            }
        }

        /// <summary>
        /// With no config file, or an empty one, the settings stay null; int.Parse then throws for
        /// every file and the per-file catch skips it, so nothing is deleted.
        /// </summary>
        private void LoadSetingInfor()
        {
            try
            {
                string appPath = Application.StartupPath;
                string fileName = appPath + "\\Config\\SetInfor.json";//json配置文件路径
                if (!File.Exists(fileName)) { return; }

                string settingsText = File.ReadAllText(fileName);//读取json配置文件
                //Json格式化字符串，变成可以读取的对象
                if (!string.IsNullOrEmpty(settingsText))
                {
                    // The cast fails if the top-level JSON is not an object. A missing key gives a
                    // null token, and its ToString throws. The keys are set in order, so those
                    // read before the failure keep their values.
                    JObject json = (JObject)JsonConvert.DeserializeObject(settingsText);//反序列化
                    SetingInfor.Instance.LogKeepDays = json["LogKeepDays"].ToString();//获得配置参数中的日志的文件保存时间
                    SetingInfor.Instance.ImageKeepDays = json["ImageKeepDays"].ToString();//获得配置参数中的图像保存文件时间
                    SetingInfor.Instance.IsHadSetingSelfStart = json["IsHadSetingSelfStart"].ToString();
                }
            }
            catch (Exception)
            {
                return;
            }
        }

        private void RunLogClean()
        {
            //处理系统日志中保存文件时间超出配置的删除
            try
            {
                DirectoryInfo directory = new DirectoryInfo(strLogPath);
                //如果不存在也就返回
                if (!directory.Exists) { return; }

                // The whole list is built before any deletion. An exception while walking, such as
                // a denied subfolder, reaches the outer catch and ends the pass having deleted
                // nothing.
                Dictionary<string, long> fileList = GetAllFile(strLogPath, new Dictionary<string, long>());
                
                foreach (KeyValuePair<string, long> kvp in fileList)
                {
                    try
                    {

                        // Without clearing, the text from earlier files would stay in front, and
                        // the 8-character parse would fail.
                        logFileName.Clear();
                        //获取文件中保存的时间
                        logFileName.Append(kvp.Key.Substring(kvp.Key.LastIndexOf(Path.DirectorySeparatorChar) + 1, 8));//从文件名中获取时间
                        // Throws FormatException when the first 8 characters of the file name are not
                        // a valid yyyyMMdd date, and also when the name is shorter than 8 characters
                        // (from Substring). That file is then skipped and the pass goes on.
                        fileDate = DateTime.ParseExact(logFileName.ToString(), "yyyyMMdd", CultureInfo.CurrentCulture);//确切转换
                        //获取间隔天数
                        logSpan = (DateTime.Now - fileDate).Days;
                        // Days is the whole number of days, rounded down. A file dated day D,
                        // checked at 10:00 on D+7, gives 7; with LogKeepDays "7", 7 > 7 is false,
                        // so it is deleted only from D+8.
                        if (logSpan > int.Parse(SetingInfor.Instance.LogKeepDays))
                        {
                            // Guards against a file removed after the list was built; File.Delete
                            // itself does not throw for a missing file.
                            if (File.Exists(kvp.Key))
                            {
                                File.Delete(kvp.Key);
                            }

                        }
                    }
                    catch (Exception)
                    {
                    }
                }


            }
            catch (Exception)
            {
                return;
            }
        }

        private void RunImageClean()
        {
            //处理系统监控图像中保存的文件时间超出配置的删除

            try
            {
                // The root is a fixed absolute path, not relative to the startup folder.
                DirectoryInfo directory = new DirectoryInfo(imageFilePath);
                //不存在则返回
                if (!directory.Exists) { return; }

                Dictionary<string, long> fileList = GetAllFile(imageFilePath, new Dictionary<string, long>());

                foreach (KeyValuePair<string, long> kvp in fileList)
                {
                    try
                    {
                        imageFileName.Clear();
                        // Takes the 8 characters just before the last path separator, so the date comes
                        // from the end of the parent folder name, not the file name; for
                        // "...\20240105\a.jpg" it reads "20240105". A file in a folder not so named is
                        // skipped, and the pass goes on.
                        int index = kvp.Key.LastIndexOf(Path.DirectorySeparatorChar) - 8;

                        imageFileName.Append(kvp.Key.Substring(index, 8));
                        fileDate = DateTime.ParseExact(imageFileName.ToString(), "yyyyMMdd", CultureInfo.CurrentCulture);

                        imageSpan = (DateTime.Now - fileDate).Days;
                        // Uses the same strict greater-than rule as the log pass, with
                        // ImageKeepDays as the limit.
                        if (imageSpan > int.Parse(SetingInfor.Instance.ImageKeepDays))
                        {
                            if (File.Exists(kvp.Key))
                            {
                                File.Delete(kvp.Key);
                            }

                        }
                    }
                    catch (Exception)
                    {
                    }
                }

            }
            catch
            {
                return;
            }
        }

        private string GetLogFilePath()
        {
            string appPath = Application.StartupPath;//获取可执行文件路径，当前路径下
            return appPath + "\\Log";//日志文件根目录
        }


        //遍历所有文件
        public static Dictionary<string, long> GetAllFile(string path, Dictionary<string, long> fileList)
        {
            //定义一个DirectoryInfo对象
            DirectoryInfo di = new DirectoryInfo(path);

            //通过GetFiles方法，获取di目录中的所有文件
            FileInfo[] files = di.GetFiles();

            DirectoryInfo[] dirs = di.GetDirectories();

            foreach (FileInfo fi in files)
            {
                fileList.Add(fi.FullName, fi.Length);
            }

            //如果该文件夹下还存在其他文件夹目录
            foreach (DirectoryInfo d in dirs)
            {
                GetAllFile(d.FullName, fileList);
            }
            return fileList;

        }


    }


    /// <summary>
    /// Holds the settings as raw strings; callers parse them when used.
    /// </summary>
    class SetingInfor
    {
        private static SetingInfor instance = null;
        public string SleepTime = null;
        public string LogKeepDays = null;
        public string ImageKeepDays = null;
        public string IsHadSetingSelfStart = null;
        /// <summary>
        /// Created on first access and shared by every FileManage, so each constructor's load
        /// overwrites the values.
        /// </summary>
        public static SetingInfor Instance
        {
            get
            {
                if (instance == null)
                {
                    instance = new SetingInfor();
                }
                return instance;
            }
        }
    }
}
