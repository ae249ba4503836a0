using System.Windows.Forms;
using LogHelper;
namespace ServiceManager
{
    public delegate void DataReceived(string data);

    enum MessageLevel
    {
        /// <summary>
        /// Declaration order sets the values, Error=0 to Normal=3; reordering changes them.
        /// </summary>
        Error, Success, Warning, Normal
    }
}
