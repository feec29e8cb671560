/*
 * Reads the number plate on a photo from a camera (opened from the camera preview): it takes a photo when
 * shown, shows it and runs ANPRLib's OpenAlprApiProvider on it, then shows the plate and its confidence, or the
 * error. "Take again" repeats this with a new photo. The photos are kept in the data folder's ArpnImages.
 * OK, enabled once a plate has been read, closes the form with that plate in PlateNumber.
 */
namespace WeighbridgeModule.Config
{
    using System;
    using System.Drawing;
    using System.IO;
    using System.Windows.Forms;
    using ANPRLib;
    using GenLib.Camera;
    using GenLib.Utils;

    public class AnprForm : Form
    {
        private static readonly string LogSource = "AnprForm";
        private readonly PictureBox m_picture = new PictureBox { Dock = DockStyle.Fill, SizeMode = PictureBoxSizeMode.Zoom, BackColor = Color.Gray };
        private readonly Label m_result = new Label { Name = "labResult", Dock = DockStyle.Fill, TextAlign = ContentAlignment.MiddleLeft, Font = new Font("Microsoft Sans Serif", 14F) };
        private readonly Button m_again = new Button { Name = "btnTakeAgain", Text = "&Take again", Dock = DockStyle.Right, Width = 130 };
        private readonly Button m_ok = new Button { Name = "btnOK", Text = "&OK", Dock = DockStyle.Right, Width = 130, DialogResult = DialogResult.OK, Enabled = false };
        private readonly OpenAlprApiProvider m_provider = new OpenAlprApiProvider { ImagePath = Path.Combine(Program.AppDataPath, "ArpnImages") };

        public AnprForm()
        {
            var close = new Button { Name = "btnClose", Text = "&Close", Dock = DockStyle.Right, Width = 130, DialogResult = DialogResult.Cancel };
            var bottom = new Panel { Dock = DockStyle.Bottom, Height = 90, Padding = new Padding(8) };
            bottom.Controls.Add(m_result);
            bottom.Controls.Add(m_again);
            bottom.Controls.Add(m_ok);
            bottom.Controls.Add(close);
            this.Controls.Add(m_picture);
            this.Controls.Add(bottom);
            this.CancelButton = close;
            this.ClientSize = new Size(672, 560);
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.StartPosition = FormStartPosition.CenterParent;
            this.Text = "Number Plate Recognition";
            m_again.Click += (s, e) => Recognize();
        }

        public CameraBase Camera { private get; set; }

        /// <summary>
        /// The plate read from the last photo; null when none was read.
        /// </summary>
        public string PlateNumber { get; private set; }

        protected override void OnShown(EventArgs e)
        {
            base.OnShown(e);
            Recognize();
        }

        private async void Recognize()
        {
            m_again.Enabled = false;
            m_ok.Enabled = false;
            PlateNumber = null;
            var photo = Camera == null ? null : Camera.TakePhoto(false);
            if (photo == null || photo.Image == null)
            {
                m_result.Text = "Unable to take a photo: the camera is not connected.";
            }
            else
            {
                m_picture.Image = photo.Image;
                m_result.Text = "Reading the number plate...";
                AnprResult result = await m_provider.RecognizeAsync(photo.Image);
                if (IsDisposed) return;
                m_result.Text = string.IsNullOrEmpty(result.Error)
                    ? string.Format("Plate: {0} (confidence {1:0.#}%)", result.PlateNumber, result.Confidence)
                    : result.Error;
                Logger.Info(LogSource, m_result.Text);
                if (string.IsNullOrEmpty(result.Error) && !string.IsNullOrEmpty(result.PlateNumber))
                {
                    PlateNumber = result.PlateNumber;
                    m_ok.Enabled = true;
                    this.AcceptButton = m_ok;
                }
            }
            m_again.Enabled = true;
        }
    }
}
