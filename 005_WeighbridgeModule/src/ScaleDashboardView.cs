/*
 * Shows the side panel for one scale. Callers set Settings and ScaleSettings, then call
 * InitSubViews, which discards the old child controls and builds new ones. It adds a ScaleView
 * tile for the matching device, then for each valid direction a titled group of camera views and a
 * traffic light view. GetContentHeight afterwards reports how tall the built content is.
 * Take-photo clicks from ANPR camera views come back out as CameraTakePhotoClicked.
 */
using System.Windows.Forms;
using GenLib.Periphery.Scale;
using WeighbridgeModule.Config;
using WeighbridgeModule.Config.Scale;
using WeighbridgeModule.ViewModel;

namespace WeighbridgeModule
{
    public partial class ScaleDashboardView : UserControl
    {
        /// <summary>
        /// Kept so the next InitSubViews can detach this tile's view model from the scale.
        /// </summary>
        ScaleView m_scaleView;
        
        public ScaleDashboardView()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Both properties must be set before InitSubViews; if either is null, the panel is only
        /// cleared.
        /// </summary>
        public Config.Scale.ScaleSettings ScaleSettings { get; set; }
        public Settings Settings { get; set; }

        public void InitSubViews()
        {
            // The scale outlives this panel: the old tile's view model stops listening to it.
            if (m_scaleView != null && m_scaleView.ViewModel != null)
                GenLib.Utils.EventHelper.RemoveAllEventHandlersdSubscribedBySubscriber(m_scaleView.ViewModel.Scale, m_scaleView.ViewModel);
            m_scaleView = null;
            // The controls are copied out first because Clear empties the collection before they
            // are disposed.
            var oldControls = new Control[Controls.Count];
            Controls.CopyTo(oldControls, 0);
            Controls.Clear();
            foreach (var oldControl in oldControls)
            {
                // Title labels get a new Font on every rebuild; it is read before Dispose and
                // freed right after its label.
                var oldFont = oldControl is Label ? oldControl.Font : null;
                oldControl.Dispose();
                oldFont?.Dispose();
            }

            if (Settings == null || ScaleSettings == null)
            {
                return;
            }

            // With no device matching the configured Id, the panel stays empty and m_scaleView
            // stays null.
            ScaleDevice scaleDevice = Device.Instance.Scales.Find(e => e.Id == ScaleSettings.Id);
            if (scaleDevice == null)
            {
                return;
            }

            m_scaleView = new ScaleView();

            var svm = new ScaleViewModel(scaleDevice, ScaleSettings);
            // In ScaleView, a selected model shows the still weight in orange instead of white.
            svm.IsSelected = true;
            m_scaleView.ViewModel  = svm;

            m_scaleView.Dock = DockStyle.Top;
            m_scaleView.Height = 80;
            Controls.Add(m_scaleView);

            // init cameras by scale directions
            if( ScaleSettings.ValidDirections.HasFlag(ScaleDirection.Inbound))
            {
                InitScaleDirectionViews(ScaleSettings.InboundSettings, this);
            }

            if(ScaleSettings.ValidDirections.HasFlag(ScaleDirection.Outbound))
            {
                InitScaleDirectionViews(ScaleSettings.OutboundSettings, this);
            }
        }

        /// <summary>
        /// Returns the largest Bottom among the children, or 0 when there are none; a lone scale
        /// tile docked at the top with height 80 gives 80.
        /// </summary>
        public int GetContentHeight()
        {
            int maxBottom = 0;
            foreach (Control ctrl in Controls)
            {
                if(ctrl.Bottom>maxBottom)
                {
                    maxBottom = ctrl.Bottom;
                }
            }

            return maxBottom;
        }

        void InitScaleDirectionViews(ScaleDirectionSettings dir, Control container)
        {
            var viewList = new System.Collections.Generic.List<Control>();

            foreach (var linkedCameraInfo in dir.LinkedCameras)
            {
                // A camera is shown only if it serves ANPR or is marked for the side panel.
                if( !linkedCameraInfo.ForANPR && !linkedCameraInfo.ShowInSidePanel )
                {
                    continue;
                }

                var id = linkedCameraInfo.CameraDevicePath;
                var camera = Device.Instance.FindCamera(id);
                // The camera settings match by device path, ignoring case; a missing entry leaves
                // view.Settings null.
                var camSettings = Settings.Cameras.Find(e => e.DevicePath.Equals(id, System.StringComparison.OrdinalIgnoreCase));
                // A linked camera with no device found is skipped, even if it is configured.
                if (camera != null)
                {
                    var view = new CameraView();
                    view.Settings = camSettings;
                    view.ShowTakeButton = linkedCameraInfo.ForANPR;
                    view.ShowIndex = false;
                    view.Camera = camera;
                    view.ScaleId = ScaleSettings.Id;
                    view.ScaleDirection = dir.Direction;
                    view.Selectable = false;
                    view.Dock = DockStyle.Top;
                    view.Padding = new Padding(10, 0, 10, 3);

                    // Only ANPR camera views get a take button and are hooked to
                    // CamView_TakePhotoClicked.
                    if (linkedCameraInfo.ForANPR)
                    {
                        view.TakePhotoClicked += CamView_TakePhotoClicked;
                    }

                    viewList.Add(view);
                }
            }

            var beforeLight = Settings.FindTrafficLight(dir.IdOfTrafficLightBeforeScale);
            var afterLight = Settings.FindTrafficLight(dir.IdOfTrafficLightAfterScale);
            // The traffic light view is added if either the before-scale or the after-scale light
            // id resolves.
            if (beforeLight != null || afterLight != null)
            {
                var trafficLightView = new TrafficLightView();
                trafficLightView.Dock = DockStyle.Top;
                trafficLightView.Padding = new Padding(10, 0, 10, 5);
                trafficLightView.Settings = dir;
                trafficLightView.RefreshViews();
                viewList.Add(trafficLightView);
            }

            // A direction with no camera or light view gets no title either.
            if( viewList.Count > 0 )
            {
                var labTitle = new Label();
                if (dir.Direction == ScaleDirection.Inbound)
                {
                    labTitle.Text = $" INBOUND >>>>>";
                }
                else
                {
                    labTitle.Text = $" OUTBOUND <<<<<";
                }

                labTitle.ForeColor = System.Drawing.Color.White;
                labTitle.Font = new System.Drawing.Font(System.Drawing.SystemFonts.DefaultFont.FontFamily, 10f, System.Drawing.FontStyle.Bold);
                labTitle.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
                labTitle.AutoSize = false;
                labTitle.AutoEllipsis = false;
                labTitle.Dock = DockStyle.Top;
                labTitle.Height = 30;
                viewList.Add(labTitle);

                // BringToFront moves each view to the front of the z-order, which Dock Top lays
                // out below the views already docked. After Reverse, the group therefore reads:
                // title, then traffic light, then cameras.
                viewList.Reverse();
                
                foreach (var view in viewList)
                {
                    container.Controls.Add(view);
                    view.BringToFront();
                }
            }
        }

        /// <summary>
        /// Re-raised with the panel as sender; args.Camera is the camera view that was clicked.
        /// </summary>
        void CamView_TakePhotoClicked(object sender, System.EventArgs e)
        {
            if (CameraTakePhotoClicked != null)
            {
                var args = new ScaleCameraEventArgs();
                args.Camera = sender as CameraView;
                CameraTakePhotoClicked.Invoke(this, args);
            }
        }

        public event System.EventHandler<ScaleCameraEventArgs> CameraTakePhotoClicked;
    }

    public class ScaleCameraEventArgs
    {
        public CameraView Camera { get; set; } 
    }
}
