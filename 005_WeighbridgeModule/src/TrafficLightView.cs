using System;
using System.Drawing;
using System.Windows.Forms;
using GenLib.Periphery;
using GenLib.Utils;
using WeighbridgeModule.Config.Scale;
using WeighbridgeModule.Model.TrafficLight;

namespace WeighbridgeModule
{
    /// <summary>
    /// Shows the traffic lights before and after the scale for one direction: the light each one
    /// shows and, while a light is not connected or its last switch failed, its connection status and last error. The rows
    /// follow the lights' change events.
    /// </summary>
    public class TrafficLightView : UserControl
    {
        private readonly Label labBefore = new Label();
        private readonly Label labAfter = new Label();
        private TrafficLight m_before;
        private TrafficLight m_after;

        public TrafficLightView()
        {
            BackColor = Color.Gray;
            Height = 65;
            foreach (var lab in new[] { labAfter, labBefore })
            {
                // Two lines high, so an error message wraps instead of being cut.
                lab.Dock = DockStyle.Top;
                lab.Height = 30;
                lab.AutoEllipsis = true;
                lab.TextAlign = ContentAlignment.MiddleLeft;
                lab.Font = new Font(SystemFonts.DefaultFont.FontFamily, 8.25f, FontStyle.Bold);
                Controls.Add(lab);
            }
        }

        public ScaleDirectionSettings Settings { private get; set; }

        /// <summary>
        /// Finds the lights of the direction again (they are created by Device.ConnectAll) and shows them.
        /// </summary>
        public void RefreshViews()
        {
            Unsubscribe();
            m_before = Settings == null ? null : Device.Instance.FindTrafficLight(Settings.IdOfTrafficLightBeforeScale);
            m_after = Settings == null ? null : Device.Instance.FindTrafficLight(Settings.IdOfTrafficLightAfterScale);
            foreach (var light in new[] { m_before, m_after })
            {
                if (light == null)
                    continue;
                light.LigthStatusChanged += Light_Changed;
                light.StatusChanged += Light_Changed;
                light.ErrorOccurred += Light_Changed;
            }
            UpdateView();
        }

        private void Light_Changed(object sender, EventArgs e)
        {
            if (IsDisposed)
                return;
            if (InvokeRequired)
            {
                BeginInvoke(new MethodInvoker(UpdateView));
                return;
            }
            UpdateView();
        }

        private void UpdateView()
        {
            UpdateRow(labBefore, "Entry", m_before);
            UpdateRow(labAfter, "Exit", m_after);
        }

        private static void UpdateRow(Label lab, string place, TrafficLight light)
        {
            lab.Visible = light != null;
            if (light == null)
                return;

            if (light.Status != PeripheryDeviceStatus.Connected || !string.IsNullOrEmpty(light.LastError))
            {
                // The error says more than the status, in the little room there is.
                lab.Text = string.Format("● {0} \"{1}\": {2}", place, light.Name,
                    string.IsNullOrEmpty(light.LastError) ? light.Status.ToString().ToUpper() : light.LastError);
                lab.ForeColor = Color.Orange;
                return;
            }

            lab.Text = string.Format("● {0} \"{1}\": {2}", place, light.Name, light.LightStatus.ToString().ToUpper());
            lab.ForeColor = light.LightStatus == TrafficLightStatus.Red ? Color.Red
                : light.LightStatus == TrafficLightStatus.Green ? Color.Lime : Color.White;
        }

        private void Unsubscribe()
        {
            EventHelper.RemoveAllEventHandlersdSubscribedBySubscriber(m_before, this);
            EventHelper.RemoveAllEventHandlersdSubscribedBySubscriber(m_after, this);
        }

        protected override void Dispose(bool disposing)
        {
            Unsubscribe();
            base.Dispose(disposing);
        }
    }
}
