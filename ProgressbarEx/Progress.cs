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


        FrmProgress myProcessBar;

        /// <summary>
        /// Set once the window thread has created myProcessBar, so that closing never misses it.
        /// </summary>
        ManualResetEvent created = new ManualResetEvent(false);


        /// <summary>
        /// 显示处理窗口
        /// </summary>
        private void ShowProcessBar()
        {
            myProcessBar = new FrmProgress();
            created.Set();
            myProcessBar.TopLevel = true;
            myProcessBar.TopMost = true;
            myProcessBar.BringToFront();
            try
            {
                myProcessBar.ShowDialog(); //显示窗口
            }
            catch (Exception ex)
            {
            }

        }

        /// <summary>
        /// 执行处理操作
        /// </summary>
        public static void StartProgessBar(ShowProgess _progess)
        {
            Progress pg = new Progress();
            try
            {
                // The window needs its own thread because ShowDialog blocks until it closes, and
                // the task must run here at the same time.
                new Thread(pg.ShowProcessBar).Start();
                _progess.Invoke();
            }
            catch (Exception ex)
            {
                MessageBox.Show("1" + ex.Message);
            }
            finally
            {
                // The task may finish before the other thread has assigned myProcessBar, so this
                // waits until the window exists before closing it.
                pg.created.WaitOne();
                if (pg.myProcessBar != null)
                {
                    pg.myProcessBar.InvokeClose();
                }
            }
        }


        /// <summary>
        /// 执行处理操作
        /// </summary>
        public static bool StartProgessBar(ShowProgessAndRet _progess)
        {
            try
            {
                Progress pg = new Progress();
                new Thread(pg.ShowProcessBar).Start();
                bool r = false;
                try
                {
                    r = _progess.Invoke();
                }
                catch (Exception ex)
                {
                    MessageBox.Show("2" + ex.Message);
                }
                finally
                {
                    // As in the other overload, this waits until the window exists before closing
                    // it, so that a task that returns fast still closes it.
                    pg.created.WaitOne();
                    if (pg.myProcessBar != null)
                    {
                        pg.myProcessBar.InvokeClose();
                    }
                }
                // Stays false when the task threw.
                return r;
            }
            catch (Exception ex)
            {
                MessageBox.Show("8" + ex.Message);
                return false;
            }
        }
    }

    public delegate void ShowProgess();
    public delegate bool ShowProgessAndRet();
}
