/*
 * Launches the Windows Forms app by running FormMain, and declares a string callback delegate and
 * a message-level enum.
 */
using System.Windows.Forms;
namespace ServiceManager
{
    public delegate void DataReceived(string data);

    static class Program
    {
        /// <summary>
        /// 应用程序的主入口点。
        /// </summary>
        [System.STAThread]
        static void Main()
        {
            Application.EnableVisualStyles();
            // Must run before any window is created, so it precedes constructing FormMain.
            Application.SetCompatibleTextRenderingDefault(false);
            Application.Run(new FormMain());
        }
    }

    enum MessageLevel
    {
        Error, Success, Warning, Normal
    }
}
