/*
 * Deletes old dated log and image files. When the form loads, it reads retention settings from a
 * JSON file into the shared SetingInfor instance, cleans the Log folder once, then starts an
 * hourly timer that cleans the image folder. Both cleaners list every file under their root with
 * GetAllFile and take the date from the first eight characters of each file name. They delete
 * files whose age in days reaches the configured keep count. Settings must be loaded before either
 * cleaner runs, because both parse their keep count from SetingInfor.
 */
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Text;
using System.Timers;
using System.Windows.Forms;

using Newtonsoft.Json;

namespace FileManage
{
    public class FormMain : Form
    {
        /// <summary>
        /// Scratch values shared by both cleaners, overwritten for each file examined.
        /// </summary>
        private DateTime fileDate;
        private int logSpan;
        private int imageSpan;
        private string strLogPath = "";
        /// <summary>
        /// Image root scanned by RunImageClean; the log root is instead computed from the startup
        /// folder at load.
        /// </summary>
        private string imageFilePath = "D:\\CameraI";

        private StringBuilder logFileName = new StringBuilder();
        private StringBuilder imageFileName = new StringBuilder();
        private System.ComponentModel.IContainer components = null;
        public FormMain()
        {
            InitializeComponent();
        }

        private void FormMain_Load(object sender, EventArgs e)
        {
            // Must run first, because the cleaners parse LogKeepDays and ImageKeepDays from the
            // values it stores.
            LoadSetingInfor();

            strLogPath = GetLogFilePath();
            // Log cleaning happens only here, once per load.
            RunLogClean();

            // System.Timers.Timer raises Elapsed on a thread-pool thread, so RunImageClean runs
            // off the UI thread; the first tick comes one hour after load, not at once.
            System.Timers.Timer imageCleanTimer = new System.Timers.Timer();
            imageCleanTimer.Interval = 60 * 60 * 1000;
            imageCleanTimer.Enabled = true;
            imageCleanTimer.Elapsed += new System.Timers.ElapsedEventHandler(RunImageClean);
        }

        /// <summary>
        /// 读取设置信息
        /// </summary>
        private void LoadSetingInfor()
        {
            //根据当前启动路径，获取基本路径并返回值
            string startupPath = Application.StartupPath;
            int nIndex = startupPath.LastIndexOf(Path.DirectorySeparatorChar);
            // The Config folder is a sibling of the startup folder; for example, startup
            // C:\App\bin gives C:\App\Config\SetInfor.json.
            string settingsPath = startupPath.Substring(0, nIndex) + @"\Config\SetInfor.json";

            if (!File.Exists(settingsPath))
            {
                // With no settings file the values stay null, so the later Int32.Parse calls throw
                // and are caught, and no file is deleted.
                return;
            }
            string json = File.ReadAllText(settingsPath);
            if (!string.IsNullOrEmpty(json))
            {
                // Each of the four keys must be present; a missing key yields null and ToString
                // throws out of the load handler.
                JObject jo = (JObject)JsonConvert.DeserializeObject(json);
                SetingInfor.Instance.SleepTime = jo["SleepTime"].ToString();
                SetingInfor.Instance.LogKeepDays = jo["LogKeepDays"].ToString();
                SetingInfor.Instance.ImageKeepDays = jo["ImageKeepDays"].ToString();
                SetingInfor.Instance.IsHadSetingSelfStart = jo["IsHadSetingSelfStart"].ToString();
            }
        }

        /// <summary>
        /// Log日志清理
        /// </summary>
        private void RunLogClean()
        {
            try
            {
                DirectoryInfo _directoryInfo = new DirectoryInfo(strLogPath);
                if (!_directoryInfo.Exists)
                {
                    return;
                }

                // GetAllFile recurses into subfolders, so dated files at any depth are cleaned; an
                // error while listing falls to the outer catch and ends the pass.
                Dictionary<string, long> fileList = GetAllFile(strLogPath, new Dictionary<string, long>());
                foreach (KeyValuePair<string, long> item in fileList)
                {
                    try
                    {
                        logFileName.Clear();
                        // The first eight characters of the file name must be a yyyyMMdd date; a
                        // shorter name or a non-date prefix throws, and that file is skipped.
                        logFileName.Append(item.Key.Substring(item.Key.LastIndexOf(Path.DirectorySeparatorChar) + 1, 8));
                        fileDate = DateTime.ParseExact(logFileName.ToString(), "yyyyMMdd", System.Globalization.CultureInfo.CurrentCulture);
                        // Age in whole days between calendar dates, so the time of day does not
                        // affect it.
                        logSpan = (DateTime.Now.Date - fileDate.Date).Days;

                        // Deletes when the age is at least the keep count: with LogKeepDays "7", a
                        // file named for seven days ago is removed and one from six days ago is
                        // kept.
                        if (!(logSpan < Int32.Parse(SetingInfor.Instance.LogKeepDays)))
                        {
                            if (File.Exists(item.Key))
                            {
                                File.Delete(item.Key);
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
            }
        }

        /// <summary>
        /// Image日志(图片)清理
        /// </summary>
        /// <param name="source"></param>
        /// <param name="e"></param>
        private void RunImageClean(object source, System.Timers.ElapsedEventArgs e)
        {
            DirectoryInfo _directoryInfo = new DirectoryInfo(imageFilePath);
            if (!_directoryInfo.Exists)
            {
                return;
            }


            Dictionary<string, long> fileList = GetAllFile(imageFilePath, new Dictionary<string, long>());
            // The timer ticks hourly, so only about one tick per day falls in this window and
            // deletes anything; the file list is still built on every tick.
            if (DateTime.Now.Hour >= 3 && DateTime.Now.Hour < 4)
            {
                foreach (KeyValuePair<string, long> item in fileList)
                {
                    try
                    {
                        imageFileName.Clear();
                        // Same yyyyMMdd name rule as log files: a file whose name has no date is
                        // skipped, and the pass goes on to the next one.
                        imageFileName.Append(item.Key.Substring(item.Key.LastIndexOf(Path.DirectorySeparatorChar) + 1, 8));
                        fileDate = DateTime.ParseExact(imageFileName.ToString(), "yyyyMMdd", System.Globalization.CultureInfo.CurrentCulture);
                        imageSpan = (DateTime.Now.Date - fileDate.Date).Days;

                        // Same rule as for logs, using ImageKeepDays: an age equal to or above the
                        // count deletes the file.
                        if (!(imageSpan < Int32.Parse(SetingInfor.Instance.ImageKeepDays)))
                        {
                            if (File.Exists(item.Key))
                            {
                                File.Delete(item.Key);
                            }
                        }
                    }
                    catch (Exception)
                    {
                    }
                }
            }

        }
        /// <summary>
        /// 获取Log基本路径
        /// </summary>
        /// <returns> string类型，Log基本路径  </returns>
        private string GetLogFilePath()
        {
            //根据当前启动路径，获取基本路径并返回值
            string startupPath = Application.StartupPath;
            int nIndex = startupPath.LastIndexOf(Path.DirectorySeparatorChar);
            // Drops the last segment of the startup folder and appends Log, so C:\App\bin becomes
            // C:\App\Log.
            return startupPath.Substring(0, nIndex) + @"\Log";
        }

        /// <summary>
        /// 输出文件列表
        /// 字典 key 是文件绝对路径，value 是文件大小
        /// </summary>
        /// <param name="path">文件夹路径</param>
        public static Dictionary<string, long> GetAllFile(string path, Dictionary<string, long> fileList)
        {
            // Fills and returns the dictionary passed in, depth first: the files of this folder,
            // then each subfolder in turn. Keys are full paths, so each file appears once; an
            // error reading a folder propagates to the caller.
            DirectoryInfo dir = new DirectoryInfo(path);
            FileInfo[] files = dir.GetFiles();//文件
            DirectoryInfo[] dirs = dir.GetDirectories();//文件夹

            foreach (FileInfo file in files)
            {
                fileList.Add(file.FullName, file.Length);
            }

            foreach (DirectoryInfo itemDir in dirs)
            {
                GetAllFile(itemDir.FullName, fileList);
            }

            return fileList;
        }
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// The Load handler attached here is what starts the whole settings-then-cleaning sequence.
        /// </summary>
        private void InitializeComponent()
        {
            this.SuspendLayout();
            // 
            // FormMain
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 12F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(321, 149);
            this.Name = "FormMain";
            this.SizeGripStyle = System.Windows.Forms.SizeGripStyle.Hide;
            this.Text = "Form1";
            this.Load += new System.EventHandler(this.FormMain_Load);
            this.ResumeLayout(false);

        }
    }
}
