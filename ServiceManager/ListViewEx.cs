/*
 * Provides layout helpers for the program's WinForms dialogs. ListViewEx splits a list view's
 * width evenly among its columns and repeats that whenever the owning form is resized. FormFields
 * places label and input rows on a fixed 32-pixel grid, then adds OK and Cancel buttons below the
 * last row and sizes the dialog to fit.
 */
using System.Drawing;
using System.Windows.Forms;

namespace ServiceManager
{
    public static class ListViewEx
    {
        /// <summary>
        /// 列宽平分列表宽度，窗口大小改变时重新计算
        /// </summary>
        public static void AutoResizeColumnWidth(ListView listView, Form form)
        {
            Resize(listView);
            // Hooks the form's SizeChanged rather than the list's, so the list must resize along
            // with the form.
            form.SizeChanged += delegate { Resize(listView); };
        }

        private static void Resize(ListView listView)
        {
            if (listView.Columns.Count == 0) return;
            // Integer division: 500 px over 3 columns gives 166 each, leaving 2 px unused; zero
            // columns returns early above.
            var width = listView.ClientSize.Width / listView.Columns.Count;
            foreach (ColumnHeader column in listView.Columns)
            {
                column.Width = width;
            }
        }
    }

    /// <summary>
    /// 对话框中的一行：左侧标签，右侧输入控件
    /// </summary>
    internal static class FormFields
    {
        public static T Add<T>(Form form, string label, T box, int row) where T : Control
        {
            // Row 2 puts the label at y 82 and the box at y 79, keeping the label text level with
            // the box.
            form.Controls.Add(new Label { Text = label, Location = new Point(15, 18 + row * 32), Size = new Size(90, 20) });
            box.Location = new Point(110, 15 + row * 32);
            box.Size = new Size(200, 23);
            form.Controls.Add(box);
            return box;
        }

        /// <summary>
        /// 确定、取消按钮放在最后一行之下
        /// </summary>
        public static Button Buttons(Form form, int rows)
        {
            // For 8 rows the buttons sit at y 276 and the client height below is 321.
            var ok = new Button { Name = "btn_OK", Text = "确定", Location = new Point(110, 20 + rows * 32), Size = new Size(90, 28) };
            // Cancel closes a modal dialog through its DialogResult; OK has none, so its Click
            // handler must close the form.
            var cancel = new Button { Name = "btn_Cancel", Text = "取消", Location = new Point(220, 20 + rows * 32), Size = new Size(90, 28), DialogResult = DialogResult.Cancel };
            form.Controls.Add(ok);
            form.Controls.Add(cancel);
            form.AcceptButton = ok;
            form.CancelButton = cancel;
            form.ClientSize = new Size(330, 65 + rows * 32);
            form.FormBorderStyle = FormBorderStyle.FixedDialog;
            form.MaximizeBox = false;
            form.MinimizeBox = false;
            form.StartPosition = FormStartPosition.CenterParent;
            return ok;
        }
    }
}
