/*
 * A one-line status strip: an icon-like mark and a message, for a view that is loading something
 * or has failed to. The host sets it with SetStatus and shows or hides it.
 */
using System.Drawing;
using System.Windows.Forms;

namespace GenLib.UI
{
    public class CommonStatusView : UserControl
    {
        public enum CommonStatus
        {
            Loading,
            Error,
        }

        private readonly Label labIcon = new Label();
        private readonly Label labMessage = new Label();
        private CommonStatus m_status;

        public CommonStatusView()
        {
            labIcon.Dock = DockStyle.Left;
            labIcon.Width = 24;
            labIcon.TextAlign = ContentAlignment.MiddleCenter;
            labIcon.Font = new Font(SystemFonts.DefaultFont.FontFamily, 10f, FontStyle.Bold);
            labMessage.Dock = DockStyle.Fill;
            labMessage.AutoEllipsis = true;
            labMessage.TextAlign = ContentAlignment.MiddleLeft;
            Controls.Add(labMessage);
            Controls.Add(labIcon);
            Status = CommonStatus.Loading;
        }

        public string Message
        {
            get { return labMessage.Text; }
            set { labMessage.Text = value; }
        }

        public CommonStatus Status
        {
            get { return m_status; }
            set
            {
                m_status = value;
                labIcon.Text = value == CommonStatus.Error ? "!" : "…";
                labIcon.ForeColor = labMessage.ForeColor = value == CommonStatus.Error ? Color.Red : Color.DimGray;
            }
        }

        public void SetStatus(CommonStatus status, string message)
        {
            Status = status;
            Message = message;
        }
    }
}
