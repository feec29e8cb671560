/*
 * Takes photos for a ticket from the cameras linked to the ticket's scale: one live tile per connected
 * camera, whose Take button (or a double-click) adds that camera's photo to the list below. OK hands the
 * photos taken to the caller in Photos; Cancel drops them.
 */
namespace WeighbridgeModule.PictureViews
{
    using System;
    using System.Collections.Generic;
    using System.Drawing;
    using System.Linq;
    using System.Windows.Forms;
    using GenLib.Camera;
    using GenLib.Utils;
    using WeighbridgeModule.Config;

    /// <summary>
    /// Callers set Settings and SelectedScaleId before the form loads. After an OK result they own
    /// the Photo objects in Photos, which the form leaves undisposed.
    /// </summary>
    public class PictureForm : Form
    {
        private static readonly string LogSource = "PictureForm";
        private readonly FlowLayoutPanel m_cameras = new FlowLayoutPanel { Name = "panelCameras", Dock = DockStyle.Top, Height = 250, AutoScroll = true, BackColor = Color.Gray };
        private readonly ListView m_photos = new ListView { Name = "listPhotos", Dock = DockStyle.Fill, View = View.LargeIcon };
        private readonly Label m_status = new Label { Name = "labStatus", Dock = DockStyle.Fill, TextAlign = ContentAlignment.MiddleLeft };
        /// <summary>
        /// Holds the photos in the order they were taken. The ImageList and the list items hold
        /// their images at the same positions.
        /// </summary>
        private readonly List<Photo> m_taken = new List<Photo>();

        public PictureForm()
        {
            var ok = new Button { Name = "btnOK", Text = "&OK", Dock = DockStyle.Right, Width = 110, DialogResult = DialogResult.OK };
            var cancel = new Button { Name = "btnCancel", Text = "&Cancel", Dock = DockStyle.Right, Width = 110, DialogResult = DialogResult.Cancel };
            var bottom = new Panel { Dock = DockStyle.Bottom, Height = 46, Padding = new Padding(8) };
            bottom.Controls.Add(m_status);
            bottom.Controls.Add(ok);
            bottom.Controls.Add(cancel);
            // The ImageList scales each thumbnail to 160x120. Each item refers to its thumbnail by
            // position, not by key.
            m_photos.LargeImageList = new ImageList { ColorDepth = ColorDepth.Depth32Bit, ImageSize = new Size(160, 120) };
            this.Controls.Add(m_photos);
            this.Controls.Add(m_cameras);
            this.Controls.Add(bottom);
            this.AcceptButton = ok;
            this.CancelButton = cancel;
            this.ClientSize = new Size(760, 560);
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.StartPosition = FormStartPosition.CenterParent;
            this.Text = "Add Photos";
        }

        public Settings Settings { get; set; }

        public string SelectedScaleId { get; set; }

        /// <summary>
        /// The photos taken, in the order they were taken.
        /// </summary>
        public IEnumerable<Photo> Photos
        {
            get { return m_taken; }
        }

        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
            // With no Settings or an unknown scale id the path list is empty. No tile is built,
            // and the status reports that no camera is linked.
            var scale = Settings == null ? null : Settings.FindScale(SelectedScaleId);
            // A camera linked to the scale more than once gets a single tile, because paths are
            // de-duplicated ignoring case.
            var paths = scale == null ? new List<string>() : scale.LinkedCameras.Select(c => c.CameraDevicePath).Distinct(StringComparer.OrdinalIgnoreCase).ToList();
            foreach (string path in paths)
            {
                var camera = Device.Instance.FindCamera(path);
                // A linked path that Device.Instance cannot resolve to a camera gets no tile.
                if (camera == null)
                {
                    continue;
                }
                // Settings stays null when no camera setting matches the path. The photo
                // description then falls back to the camera's own DisplayName.
                var view = new CameraView
                {
                    Settings = Settings.Cameras.Find(c => string.Equals(c.DevicePath, path, StringComparison.OrdinalIgnoreCase)),
                    ShowTakeButton = true,
                    Selectable = false,
                    ShowIndex = false,
                    Size = new Size(300, 230),
                };
                view.Camera = camera;
                view.TakePhotoClicked += CameraView_TakePhotoClicked;
                m_cameras.Controls.Add(view);
            }
            // The tile count decides the hint, so it reflects cameras actually found rather than
            // the number of links.
            m_status.Text = m_cameras.Controls.Count == 0
                ? "No camera is linked to the selected scale."
                : "Click Take on a camera to add its photo.";
        }

        private void CameraView_TakePhotoClicked(object sender, EventArgs e)
        {
            var view = (CameraView)sender;
            Photo photo = view.Camera.TakePhoto(true);
            // A null photo or image is reported as a disconnected camera, and nothing is added to
            // the list.
            if (photo == null || photo.Image == null)
            {
                m_status.Text = "Unable to take a photo: the camera is not connected.";
                return;
            }
            // The configured display name wins when it is set and not empty. Otherwise the
            // camera's own name is used.
            photo.Description = view.Settings != null && !string.IsNullOrEmpty(view.Settings.DisplayName) ? view.Settings.DisplayName : view.Camera.DisplayName;
            m_taken.Add(photo);
            m_photos.LargeImageList.Images.Add(photo.Image);
            // The new item points at the image just added, the last in the ImageList, so items,
            // thumbnails and m_taken stay in step.
            m_photos.Items.Add(new ListViewItem(photo.Description ?? string.Empty, m_photos.LargeImageList.Images.Count - 1));
            m_status.Text = string.Format("{0} photo(s) taken.", m_taken.Count);
            Logger.Info(LogSource, string.Format("Photo taken from camera \"{0}\".", photo.Description));
        }

        /// <summary>
        /// Tiles are disposed whatever the result; the photos are disposed only when the dialog did
        /// not end with OK.
        /// </summary>
        protected override void OnClosed(EventArgs e)
        {
            // The tiles only show the shared cameras, which stay connected; disposing a tile unhooks it.
            foreach (CameraView view in m_cameras.Controls.OfType<CameraView>().ToList())
            {
                view.Dispose();
            }
            // On Cancel or any close other than OK, each photo is disposed and the list is
            // cleared, so Photos is empty for the caller.
            if (DialogResult != DialogResult.OK)
            {
                m_taken.ForEach(p => p.Dispose());
                m_taken.Clear();
            }
            base.OnClosed(e);
        }
    }
}
