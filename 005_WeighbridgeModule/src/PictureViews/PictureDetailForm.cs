/*
 * Shows one attachment of the ticket at full size, from the attachment folder: PhotoIndex is its index in
 * the ticket's Photos. Previous and Next step through the ticket's other images.
 */
namespace WeighbridgeModule.PictureViews
{
    using System;
    using System.Drawing;
    using System.IO;
    using System.Windows.Forms;
    using GenLib.Utils;
    using WeighbridgeModule.ViewModel;

    /// <summary>
    /// Callers set ViewModel and PhotoIndex before the form loads. OnLoad shows that index, and
    /// ShowPhoto ignores an index outside Photos, so an out-of-range start leaves the picture empty
    /// and the buttons as built.
    /// </summary>
    public class PictureDetailForm : Form
    {
        private readonly PictureBox m_picture = new PictureBox { Name = "picture", Dock = DockStyle.Fill, SizeMode = PictureBoxSizeMode.Zoom, BackColor = Color.Black };
        private readonly Label m_description = new Label { Name = "labDescription", Dock = DockStyle.Fill, TextAlign = ContentAlignment.MiddleLeft };
        private readonly Button m_previous = new Button { Name = "btnPrevious", Text = "< &Previous", Dock = DockStyle.Left, Width = 110 };
        private readonly Button m_next = new Button { Name = "btnNext", Text = "&Next >", Dock = DockStyle.Left, Width = 110 };

        public PictureDetailForm()
        {
            var close = new Button { Name = "btnClose", Text = "&Close", Dock = DockStyle.Right, Width = 110, DialogResult = DialogResult.Cancel };
            var bottom = new Panel { Dock = DockStyle.Bottom, Height = 46, Padding = new Padding(8) };
            bottom.Controls.Add(m_description);
            bottom.Controls.Add(m_next);
            bottom.Controls.Add(m_previous);
            bottom.Controls.Add(close);
            this.Controls.Add(m_picture);
            this.Controls.Add(bottom);
            this.CancelButton = close;
            this.ClientSize = new Size(900, 700);
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.StartPosition = FormStartPosition.CenterParent;
            // When no earlier image exists, FindImage returns PhotoIndex, so ShowPhoto reloads the
            // current photo instead of moving.
            m_previous.Click += (s, e) => ShowPhoto(FindImage(PhotoIndex - 1, -1));
            m_next.Click += (s, e) => ShowPhoto(FindImage(PhotoIndex + 1, 1));
        }

        public int PhotoIndex { get; set; }

        internal TicketViewModel ViewModel { get; set; }

        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
            ShowPhoto(PhotoIndex);
        }

        /// <summary>
        /// The nearest image from index on in the given direction, or the current one when there is none.
        /// </summary>
        private int FindImage(int index, int step)
        {
            var photos = ViewModel.Ticket.Photos;
            // Attachments that ImageHelper.IsImageFile rejects are stepped over. For example, from
            // PhotoIndex 0, Next starts at 1; if index 1 is rejected and index 2 is accepted, the
            // loop returns 2.
            for (; index >= 0 && index < photos.Count; index += step)
            {
                if (ImageHelper.IsImageFile(photos[index].FileName)) return index;
            }
            // Returning PhotoIndex rather than -1 lets callers tell whether another image exists
            // by comparing the result with the index they started from.
            return PhotoIndex;
        }

        private void ShowPhoto(int index)
        {
            var photos = ViewModel.Ticket.Photos;
            // Out-of-range indexes are ignored without changing PhotoIndex, the title or the
            // picture.
            if (index < 0 || index >= photos.Count) return;
            // PhotoIndex is set first because the FindImage calls at the end of this method fall
            // back to it and compare against index.
            PhotoIndex = index;
            var photo = photos[index];
            this.Text = string.Format("Photo {0} of {1}: {2}", index + 1, photos.Count, photo.FileName);
            m_description.Text = photo.Description;

            // The old bitmap is disposed only after the new one is assigned, so the PictureBox
            // never holds a disposed image.
            var old = m_picture.Image;
            try
            {
                // Read through a copy so the file is not held open while it is shown.
                using (var image = Image.FromFile(Path.Combine(ViewModel.Session.AttachmentFileFolder, photo.FileName)))
                {
                    // Copying into a new Bitmap lets the using block release the image read from
                    // the file while the copy stays on screen.
                    m_picture.Image = new Bitmap(image);
                }
            }
            catch (Exception)
            {
                // Any failure to read the file, such as a missing file or data that is not an
                // image, shows the BrokenImage resource instead of raising an error.
                m_picture.Image = Properties.Resources.BrokenImage;
            }
            old?.Dispose();
            // Each button is enabled only when FindImage finds an image in its direction. When it
            // finds none it returns PhotoIndex, which now equals index.
            m_previous.Enabled = FindImage(index - 1, -1) != index;
            m_next.Enabled = FindImage(index + 1, 1) != index;
        }
    }
}
