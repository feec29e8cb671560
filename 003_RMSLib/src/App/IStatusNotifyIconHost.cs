/*
 * Contract for a host that supplies the balloon window for a StatusNotifyIcon.
 */
using System.Windows.Forms;

namespace RMSLib.App
{
    public interface IStatusNotifyIconHost
    {
        Form GetBallonWindow(StatusNotifyIcon icon, Control content);
    }
}
