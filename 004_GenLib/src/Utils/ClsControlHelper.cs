/*
 * Status message severity levels, plus ListView window message codes for getting and setting a
 * list view's extended style.
 */
using System.Windows.Forms;

namespace GenLib.Utils
{
    public enum StatusMessageType
    {
        Loading,
        Info,
        Normal,
        Warning,
        Error,
        Critical,
        None
    }

    public enum ListViewMessages
    {
        // ListView messages
        First = 0x1000,
        SetExtendedStyle = (First + 54),
        GetExtendedStyle = (First + 55)
    }
}
