/*
 * A WinForms control that shows one camera's live picture or a status image beneath a title bar
 * with an index, a name and a "Take" button. Assigning Camera subscribes to its status changes,
 * and to frames when it is an IpCamera; each status change re-runs UpdateView, which redraws the
 * title bar and picks the image for the current status. Left clicks on child windows arrive
 * through WM_PARENTNOTIFY in WndProc and toggle selection, or when the control is not selectable
 * they are paired into double clicks that press Take. Take presses reach the host through
 * TakePhotoClicked.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using GenLib.Camera;
using WeighbridgeModule.Properties;

namespace WeighbridgeModule
{
    public partial class CameraView : UserControl
    {
        private GenLib.Camera.CameraBase _camera;

        public bool ShowTakeButton { get; set; } = true;
        /// <summary>
        /// Docked into panel1 by the constructor; it receives IpCamera frames and status images,
        /// and is handed to GenLib.Camera.Camera as its video window control.
        /// </summary>
        private PictureBox _videoWindow = new PictureBox();

        bool m_selectable = true;
        /// <summary>
        /// Starts true, so a new view appears selected until toggled.
        /// </summary>
        bool m_selected = true;
        /// <summary>
        /// Time of the first click of a possible double click when not selectable; reset to
        /// MinValue after a double click is raised, so a third click starts a new pair.
        /// </summary>
        DateTime m_doubleClickFirstTime = DateTime.MinValue;

        public CameraView()
        {
            InitializeComponent();

            _videoWindow.Dock = DockStyle.Fill;
            _videoWindow.SizeMode = PictureBoxSizeMode.Zoom;
            panel1.Controls.Add(_videoWindow);
            panel1.SizeChanged += Panel1_SizeChanged;
        }

        public CameraView(CameraBase camera) : this()
        {
            Camera = camera;
        }

        private void Item_MouseDown(object sender, MouseEventArgs e)
        {
            OnMouseDown(e);
        }

        private void Item_DoubleClick(object sender, EventArgs e)
        {
            OnDoubleClick(e);
        }

        private void Item_Click(object sender, EventArgs e)
        {
            OnClick(e);
        }

        public CameraBase Camera
        {
            get => _camera;
            set
            {
                // Re-assigning the same camera returns early, so handlers are not attached twice.
                if (value == _camera)
                    return;

                if (_camera != null)
                {
                    // Detaches every handler this view added to the previous camera, so it no
                    // longer updates this control after the switch.
                    GenLib.Utils.EventHelper.RemoveAllEventHandlersdSubscribedBySubscriber(_camera, this);
                }

                _camera = value;

                if (_camera != null)
                {
                    _camera.StatusChanged += Camera_StatusChanged;
                    if (_camera is IpCamera ipCamera)
                    {
                        ipCamera.FrameReady += IpCamera_FrameReady;
                    }
                }

                UpdateView();
            }
        }

        private void IpCamera_FrameReady(object sender, MjpegProcessor.FrameReadyEventArgs e)
        {
            // The previous bitmap is disposed only after the new one is displayed, so the picture
            // box never holds a disposed image.
            var img = _videoWindow.Image;
            _videoWindow.Image = e.Bitmap;
            _videoWindow.Visible = true;

            img?.Dispose();
        }

        

        public bool Selectable
        {
            get { return m_selectable; }
            set
            {
                m_selectable = value;
                // Making the control unselectable also clears the selection, which raises
                // SelectedChanged if it was selected.
                if (!m_selectable)
                    Selected = false;
            }
        }

        public bool Selected
        {
            get { return m_selected; }
            set
            {
                // Only real changes repaint the title bar and raise SelectedChanged.
                if (m_selected == value)
                    return;

                m_selected = value;

                UpdateTitleBar();

                SelectedChanged?.Invoke(this, EventArgs.Empty);
            }
        }
        public event EventHandler SelectedChanged;
        void ToggleSelectStatus()
        {
            if (!Selectable)
                return;

            Selected = !Selected;
        }

        public Config.CameraSettings Settings { get; set; }
        public string ScaleId { get; set; }
        public Config.Scale.ScaleDirection ScaleDirection { get; set; }
        private void Camera_StatusChanged(object sender, CameraStatusEventArgs e)
        {
            // Status events may arrive off the UI thread; BeginInvoke queues UpdateView on the UI
            // thread without making the camera's thread wait.
            if (InvokeRequired)
            {
                BeginInvoke(new MethodInvoker(UpdateView));
                return;
            }

            UpdateView();
        }

        public void UpdateTitleBar()
        {
            if (DesignMode)
                return;

            btnTakePhoto.Visible = ShowTakeButton;
            // Enabled only while the camera reports Ready; with no camera the comparison is false
            // and the button is disabled.
            btnTakePhoto.Enabled = _camera?.Status == CameraStatus.Ready;

            // DisplayName wins over DeviceName when non-empty; with no Settings the index shows
            // "0" and the name is null.
            var name = Settings?.DeviceName;
            var indexName = "0";
            var settings = Settings;
            if (settings != null)
            {
                if (!string.IsNullOrEmpty(settings.DisplayName))
                    name = settings.DisplayName;
                indexName = settings.Index.ToString();
            }
            labIndex.Text = indexName;
            labName.Text = name;
            labIndex.Visible = ShowIndex;
            labIndex.Image = Selected ? Resources.Checkmark2 : null;
            labIndex.BackColor = Selected ? Color.White : Color.LightGray;
            labName.BackColor = Selected ? Color.SteelBlue : Color.DarkGray;
            // Selected: white text (the index label's background); unselected: the video panel's
            // dark gray on a DarkGray label.
            labName.ForeColor = Selected ? labIndex.BackColor : panel1.BackColor;
        }

        public void UpdateView()
        {
            // With no camera, or in the designer, only the picture is cleared; the title bar keeps
            // its previous text.
            if (DesignMode || Camera == null)
            {
                _videoWindow.Image = null;
                return;
            }

            UpdateTitleBar();

            // Ready shows the last IpCamera frame zoomed and hands the picture box to
            // GenLib.Camera.Camera; Pending shows a loading image and any other status an error
            // image, both centered at natural size.
            if (_camera.Status == CameraStatus.Ready)
            {
                if (_camera is IpCamera ipCamera)
                {
                    _videoWindow.Image = ipCamera.LastFrameImage;
                }
                _videoWindow.SizeMode = PictureBoxSizeMode.Zoom;

                if (_camera is GenLib.Camera.Camera camera)
                {
                    camera.VideoWindowControl = _videoWindow;
                    camera.VideoWindowVisible = true;
                }
            }
            else if (_camera.Status == CameraStatus.Pending)
            {
                _videoWindow.Image = Resources.LoadingSquares;
                _videoWindow.SizeMode = PictureBoxSizeMode.CenterImage;
            }
            else
            {
                _videoWindow.Image = Resources.Error;
                _videoWindow.SizeMode = PictureBoxSizeMode.CenterImage;
            }
            // Re-applies the video window binding, which takes effect only when ShowCameraVideo is
            // set.
            Panel1_SizeChanged(null,null);
        }

        public bool ShowCameraVideo { get; set; }
        public bool ShowIndex { get; internal set; }

        protected override void Dispose(bool disposing)
        {
            // Handlers are removed and the video window released whether or not disposing is true.
            if (Camera != null)
            {
                GenLib.Utils.EventHelper.RemoveAllEventHandlersdSubscribedBySubscriber(Camera, this);

                if (Camera is GenLib.Camera.Camera camera)
                {
                    camera.VideoWindowControl = null;
                }
            }

            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);

            // Only direct children (the tool panel and video panel) are wired, so their clicks
            // surface as this control's own Click, MouseDown and DoubleClick.
            foreach (Control c in Controls)
            {
                c.Click += Item_Click;
                c.MouseDown += Item_MouseDown;
                c.DoubleClick += Item_DoubleClick;
            }

            UpdateView();
        }

        protected override void OnDoubleClick(EventArgs e)
        {
            base.OnDoubleClick(e);
            // Reached both from forwarded child double clicks and from the click pairing in
            // WndProc.
            if (ShowTakeButton && btnTakePhoto.Enabled)
                btnTakePhoto.PerformClick();
        }

        protected override void WndProc(ref Message m)
        {
            const int WM_PARENTNOTIFY = 0x0210;
            const int WM_LBUTTONDOWN = 0x0201;
            // Left presses inside child windows are reported to this control as WM_PARENTNOTIFY,
            // so clicks on the picture or labels are seen here even though the children handle the
            // mouse.
            if (m.Msg == WM_PARENTNOTIFY &&
                m.WParam.ToInt32() == WM_LBUTTONDOWN)
            {
                if (Selectable)
                {
                    ToggleSelectStatus();
                }
                else
                {
                    // If the system double-click time is 500 ms, clicks at 0 ms and 300 ms raise
                    // OnDoubleClick; a click at 700 ms instead becomes the new first click.
                    if ((DateTime.Now - m_doubleClickFirstTime).TotalMilliseconds <= SystemInformation.DoubleClickTime)
                    {
                        OnDoubleClick(EventArgs.Empty);
                        m_doubleClickFirstTime = DateTime.MinValue;
                    }
                    else
                    {
                        m_doubleClickFirstTime = DateTime.Now;
                    }
                }
            }
            base.WndProc(ref m);
        }

        private void Panel1_SizeChanged(object sender, EventArgs e)
        {
            // Only GenLib.Camera.Camera instances get the picture box as their video window, and
            // only when ShowCameraVideo is true.
            if (Camera != null && ShowCameraVideo)
            {
                if (Camera is GenLib.Camera.Camera camera)
                {
                    camera.VideoWindowControl = _videoWindow;
                    camera.VideoWindowVisible = true;
                }
            }
        }

        private void btnTakePhoto_Click(object sender, EventArgs e)
        {
            TakePhotoClicked?.Invoke(this, EventArgs.Empty);
        }

        public event EventHandler TakePhotoClicked;

        private void panel1_DoubleClick(object sender, EventArgs e)
        {
            // Goes through the button's click handler, so the host receives TakePhotoClicked.
            btnTakePhoto.PerformClick();
        }
    }
}
