/*
 * Shows a fixed dialog with a marquee progress bar and no title-bar buttons, closed from any
 * thread through InvokeClose. A volatile flag carries the request: InvokeClose sets it and, once
 * the window handle exists, posts Close; OnShown closes at once if the flag was already set, then
 * checks it every 100 ms until the form closes.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace ProgressbarEx
{
    /// <summary>
    /// 处理中窗口：显示一个滚动进度条，由InvokeClose从其他线程关闭
    /// </summary>
    public class FrmProgress : Form
    {
        private volatile bool closeRequested;

        public FrmProgress()
        {
            var label = new Label { Text = "正在处理，请稍候...", AutoSize = true, Location = new Point(20, 15) };
            var bar = new ProgressBar { Style = ProgressBarStyle.Marquee, Location = new Point(20, 45), Size = new Size(300, 20) };
            Controls.Add(label);
            Controls.Add(bar);
            ClientSize = new Size(340, 85);
            FormBorderStyle = FormBorderStyle.FixedDialog;
            ControlBox = false;
            ShowInTaskbar = false;
            StartPosition = FormStartPosition.CenterScreen;
            Text = "请稍候";
        }

        /// <summary>
        /// 关闭窗口，可在任意线程调用；窗口尚未显示时，显示后立即关闭
        /// </summary>
        public void InvokeClose()
        {
            closeRequested = true;
            if (IsHandleCreated)
            {
                // BeginInvoke queues Close on the UI thread without waiting; before a handle
                // exists, OnShown acts on the flag instead.
                BeginInvoke(new Action(Close));
            }
        }

        protected override void OnShown(EventArgs e)
        {
            base.OnShown(e);
            if (closeRequested)
            {
                Close();
            }
            // A close asked for while the window was still being shown can be lost under Mono, so
            // the window also looks for it itself.
            var check = new Timer { Interval = 100 };
            check.Tick += delegate { if (closeRequested) Close(); };
            FormClosed += delegate { check.Dispose(); };
            check.Start();
        }
    }
}
