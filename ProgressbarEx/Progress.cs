using System;
using System.Windows.Forms;
using System.Threading;

namespace ProgressbarEx
{
    /// <summary>
    /// Runs a caller's task on the calling thread while a modal progress window runs on a separate
    /// thread, and closes that window when the task ends.
    /// </summary>
    public class Progress
    {


        FrmProgress progressWindow;

        /// <summary>
        /// Set once the window thread has created progressWindow, so that closing never misses it.
        /// </summary>
        ManualResetEvent created = new ManualResetEvent(false);


        /// <summary>
        /// 显示处理窗口
        /// </summary>
        private void ShowProgressWindow()
        {
            progressWindow = new FrmProgress();
            created.Set();
            progressWindow.TopLevel = true;
            progressWindow.TopMost = true;
            progressWindow.BringToFront();
            try
            {
                progressWindow.ShowDialog(); //显示窗口
            }
            catch (Exception)
            {
            }

        }

        /// <summary>
        /// 执行处理操作
        /// </summary>
        public static void StartProgressBar(ShowProgress task)
        {
            Progress progress = new Progress();
            try
            {
                // The window needs its own thread because ShowDialog blocks until it closes, and
                // the task must run here at the same time.
                new Thread(progress.ShowProgressWindow).Start();
                task.Invoke();
            }
            catch (Exception ex)
            {
                MessageBox.Show("1" + ex.Message);
            }
            finally
            {
                // The task may finish before the other thread has assigned progressWindow, so this
                // waits until the window exists before closing it.
                progress.created.WaitOne();
                if (progress.progressWindow != null)
                {
                    progress.progressWindow.InvokeClose();
                }
            }
        }


        /// <summary>
        /// 执行处理操作
        /// </summary>
        public static bool StartProgressBar(ShowProgressAndRet task)
        {
            try
            {
                Progress progress = new Progress();
                new Thread(progress.ShowProgressWindow).Start();
                bool result = false;
                try
                {
                    result = task.Invoke();
                }
                catch (Exception ex)
                {
                    MessageBox.Show("2" + ex.Message);
                }
                finally
                {
                    // As in the other overload, this waits until the window exists before closing
                    // it, so that a task that returns fast still closes it.
                    progress.created.WaitOne();
                    if (progress.progressWindow != null)
                    {
                        progress.progressWindow.InvokeClose();
                    }
                }
                // Stays false when the task threw.
                return result;
            }
            catch (Exception ex)
            {
                MessageBox.Show("8" + ex.Message);
                return false;
            }
        }
    }

    public delegate void ShowProgress();
    public delegate bool ShowProgressAndRet();
}
