// Stand-in for Microsoft.Office.Interop.Excel (Excel's COM interop, not served here): only the member that
// ServiceManager's FormMain.Kill uses.
namespace Microsoft.Office.Interop.Excel
{
    public class Application
    {
        /// <summary>The handle of Excel's main window.</summary>
        public int Hwnd { get; set; }
    }
}
