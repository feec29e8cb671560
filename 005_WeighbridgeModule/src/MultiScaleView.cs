using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using GenLib.Utils;
using WeighbridgeModule.ViewModel;

namespace WeighbridgeModule.TicketEditorViews
{
    /// <summary>
    /// A row of scale tiles, one per configured scale that has a device, in settings order. When
    /// Selectable, a click on a tile selects that scale; SelectScale selects one by id from code.
    /// Without settings or scales (in the designer, or before the devices are connected) it stays empty.
    /// </summary>
    public class MultiScaleView : UserControl
    {
        private readonly List<ScaleView> m_views = new List<ScaleView>();

        public MultiScaleView()
        {
            BackColor = Color.Gray;
            var settings = Program.Settings;
            var device = Device.Instance;
            if (settings == null || device == null)
                return;

            foreach (var scaleSettings in settings.Scales)
            {
                var scale = device.FindScale(scaleSettings.Id);
                if (scale == null)
                    continue;

                var view = new ScaleView();
                view.ViewModel = new ScaleViewModel(scale, scaleSettings);
                view.Dock = DockStyle.Left;
                view.Click += ScaleView_Click;
                m_views.Add(view);
                Controls.Add(view);
                // Docked left in the order added: the first scale on the left.
                view.BringToFront();
            }
        }

        public bool Selectable { get; set; } = true;

        internal ScaleViewModel SelectedScale
        {
            get
            {
                var view = m_views.Find(e => e.ViewModel.IsSelected);
                return view == null ? null : view.ViewModel;
            }
        }

        public event EventHandler SelectedScaleChanged;

        /// <summary>
        /// Selects the scale with this id (ignoring case); null or an unknown id clears the selection.
        /// </summary>
        public void SelectScale(string scaleId)
        {
            var view = m_views.Find(e => string.Equals(e.ViewModel.Scale.Id, scaleId, StringComparison.OrdinalIgnoreCase));
            Select(view == null ? null : view.ViewModel);
        }

        private void ScaleView_Click(object sender, EventArgs e)
        {
            if (!Selectable)
                return;
            Select(((ScaleView)sender).ViewModel);
        }

        private void Select(ScaleViewModel selected)
        {
            if (selected == SelectedScale)
                return;
            foreach (var view in m_views)
            {
                view.ViewModel.IsSelected = view.ViewModel == selected;
            }
            SelectedScaleChanged?.Invoke(this, EventArgs.Empty);
        }

        protected override void Dispose(bool disposing)
        {
            // The scales outlive this view (one per ticket window): its tiles stop listening to them.
            foreach (var view in m_views)
            {
                EventHelper.RemoveAllEventHandlersdSubscribedBySubscriber(view.ViewModel.Scale, view.ViewModel);
            }
            base.Dispose(disposing);
        }
    }
}
