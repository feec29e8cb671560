/*
 * Shows one scale as a compact tile whose labels follow a ScaleViewModel. Setting ViewModel moves
 * the StatusChanged and WeightUpdated subscriptions to the new model. Those handlers then copy
 * name, status, weight, motion and printer state into the labels. The constructor forwards Click,
 * MouseDown and DoubleClick from the child labels to the tile's own events, so a click anywhere on
 * the tile reaches its subscribers.
 */
using System;
using System.Windows.Forms;
using GenLib.Periphery;
using WeighbridgeModule.ViewModel;

namespace WeighbridgeModule
{
    public partial class ScaleView : UserControl
    {
        ScaleViewModel _scaleViewModel = null;
        
        public ScaleView()
        {
            InitializeComponent();

            // Only the labels created by InitializeComponent are wired; controls added later are
            // not.
            foreach (Control ctrl in this.Controls)
            {
                ctrl.Click += Item_Click;
                ctrl.MouseDown += Item_MouseDown;
                ctrl.DoubleClick += Item_DoubleClick;
            }
        }

        void Item_MouseDown(object sender, MouseEventArgs e)
        {
            OnMouseDown(e);
        }

        void Item_DoubleClick(object sender, EventArgs e)
        {
            OnDoubleClick(e);
        }

        void Item_Click(object sender, EventArgs e)
        {
            OnClick(e);
        }
        
        /// <summary>
        /// The value must not be null, because the setter subscribes to it directly.
        /// </summary>
        internal ScaleViewModel ViewModel
        {
            get
            {
                return _scaleViewModel;
            }
            set
            {
                // The view model's events are subscribed on each set, after unsubscribing from any
                // previous view model.
                if (_scaleViewModel != null)
                {
                    _scaleViewModel.StatusChanged -= ScaleViewModel_StatusChanged;
                    _scaleViewModel.WeightUpdated -= ScaleViewModel_WeightUpdated;
                }
                _scaleViewModel = value;
                _scaleViewModel.StatusChanged += ScaleViewModel_StatusChanged;
                _scaleViewModel.WeightUpdated += ScaleViewModel_WeightUpdated;
            }
        }

        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
            // OnLoad calls Refresh only if a view model was assigned before load.
            if (_scaleViewModel == null)
                return;
            _scaleViewModel.Refresh();
        }

        void ScaleViewModel_WeightUpdated(object sender, EventArgs e)
        {
            labScaleWeight.Text = _scaleViewModel.WeightText;
            // A moving weight takes labMotion's color, orange from the designer; a still weight is
            // orange when selected and white otherwise.
            labScaleWeight.ForeColor = _scaleViewModel.WeightIsMotion ? labMotion.ForeColor : (_scaleViewModel.IsSelected ? System.Drawing.Color.Orange : System.Drawing.Color.White);
            labMotion.Visible = _scaleViewModel.WeightIsMotion;
            // The "ON" label follows the scale's WeightIsOverThreshold flag.
            labTruckIsOn.Visible = _scaleViewModel.Scale.WeightIsOverThreshold;
        }

        void ScaleViewModel_StatusChanged(object sender, EventArgs e)
        {
            // Index is the 1-based position assigned in Program.LoadSettings.
            labIndex.Text = _scaleViewModel.Settings.Index.ToString();
            labIndex.ForeColor = _scaleViewModel.BackgroundColor;
            labName.Text = _scaleViewModel.Name;
            labScaleStatus.Text = _scaleViewModel.StatusText;
            labScaleStatus.ForeColor = _scaleViewModel.StatusTextColor;
            // This ignores motion; the next WeightUpdated applies the motion color again.
            labScaleWeight.ForeColor = _scaleViewModel.IsSelected ? System.Drawing.Color.Orange : System.Drawing.Color.White;
            this.BackColor = _scaleViewModel.BackgroundColor;

            // Every status other than Connected shows the error icon.
            if(_scaleViewModel.Scale.Status == PeripheryDeviceStatus.Connected)
            {
                labStatusIcon.Image = Properties.Resources.DeviceConnected;
            }
            else
            {
                labStatusIcon.Image = Properties.Resources.DeviceError;
            }

            // The printer icon is hidden when LinkedPrinter is null or empty.
            labLinkedPrinter.Visible = !string.IsNullOrEmpty(_scaleViewModel.LinkedPrinter);
        }
    }
}
