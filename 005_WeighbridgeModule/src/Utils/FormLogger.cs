using GenLib.Utils;
using System.Windows.Forms;

namespace WeighbridgeModule.Utils
{
    /// <summary>
    /// Writes what the user does in a window to the log: the window opening and closing, the
    /// buttons clicked and the message boxes shown with the answer given.
    /// </summary>
    public class FormLogger
    {
        private readonly string _logSource;

        public FormLogger(string logSource)
        {
            _logSource = logSource;
        }

        public void AttachFormLifeCycleLogging(Form form)
        {
            form.Shown += (s, e) => Logger.Info(_logSource, $"Window \"{form.Text}\" opened.");
            form.FormClosed += (s, e) => Logger.Info(_logSource, $"Window \"{form.Text}\" closed ({form.DialogResult}).");
        }

        /// <summary>
        /// Every button in the control's tree at the time of the call.
        /// </summary>
        public void AttachButtonLogging(Control control)
        {
            if (control is ButtonBase)
                control.Click += (s, e) => Logger.Info(_logSource, $"Button \"{control.Text}\" ({control.Name}) clicked.");
            foreach (Control child in control.Controls)
                AttachButtonLogging(child);
        }

        public DialogResult ShowMessageBox(IWin32Window owner, string text, string caption, MessageBoxButtons buttons, MessageBoxIcon icon, MessageBoxDefaultButton defaultButton)
        {
            return ShowMessageBoxWithLog(owner, text, caption, buttons, icon, defaultButton, _logSource);
        }

        public static DialogResult ShowMessageBoxWithLog(IWin32Window owner, string text, string caption, MessageBoxButtons buttons, MessageBoxIcon icon, MessageBoxDefaultButton defaultButton, string logSource)
        {
            Logger.Info(logSource, $"Message box \"{caption}\": {text}");
            DialogResult result = MessageBox.Show(owner, text, caption, buttons, icon, defaultButton);
            Logger.Info(logSource, $"Message box \"{caption}\" answered {result}.");
            return result;
        }
    }
}
