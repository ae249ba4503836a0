/*
 * Appends timestamped lines to a per-day text file, with an optional id suffix that gives each
 * source its own file. All overloads funnel into Append, which swallows every error, so logging
 * never throws to callers.
 */
using System;
using System.IO;

namespace LogHelper
{
    /// <summary>
    /// 日志：按天写入程序目录下的Log文件夹，文件名以yyyyMMdd开头（清理程序按此日期删除旧日志）
    /// </summary>
    public static class Log
    {
        private static readonly object locker = new object();

        public static void Write(string msg)
        {
            Append("", msg);
        }

        public static void Write(string id, string msg)
        {
            Append(id, msg);
        }

        public static void Write(string id, string msg, string extra)
        {
            Append(id, string.IsNullOrEmpty(extra) ? msg : msg + " " + extra);
        }

        public static void WriteDebug(string title, string msg)
        {
            Append("debug", title + "：" + msg);
        }

        private static void Append(string id, string msg)
        {
            try
            {
                var dir = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Log");
                // For id "debug", the file becomes "<yyyyMMdd>_debug.log"; with an empty id it is
                // just "<yyyyMMdd>.log".
                var file = Path.Combine(dir, DateTime.Now.ToString("yyyyMMdd") + (string.IsNullOrEmpty(id) ? "" : "_" + id) + ".log");
                // One process-wide lock serialises appends from the many background threads that
                // log.
                lock (locker)
                {
                    Directory.CreateDirectory(dir);
                    File.AppendAllText(file, DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff ") + msg + Environment.NewLine);
                }
            }
            catch (Exception)
            {
            }
        }
    }
}
