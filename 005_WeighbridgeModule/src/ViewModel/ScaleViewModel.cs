using System;
using System.Drawing;
using GenLib.Periphery;
using GenLib.Periphery.Scale;
using GenLib.Utils;
using WeighbridgeModule.Config.Scale;

namespace WeighbridgeModule.ViewModel
{
    /// <summary>
    /// What a scale tile shows of one scale: its live weight and motion, its connection status and
    /// its selection. The scale's events arrive on its reader threads and are passed on to the UI
    /// thread as WeightUpdated and StatusChanged.
    /// </summary>
    internal class ScaleViewModel
    {
        private bool m_isSelected;
        private bool m_weightIsMotion;

        public ScaleViewModel(ScaleDevice scale, ScaleSettings settings)
        {
            Scale = scale;
            Settings = settings;
            scale.WeightUpdated += Scale_WeightUpdated;
            scale.StatusChanged += Scale_StatusChanged;
        }

        public ScaleDevice Scale { get; private set; }
        public ScaleSettings Settings { get; private set; }

        public bool IsSelected
        {
            get { return m_isSelected; }
            set
            {
                if (m_isSelected == value)
                    return;
                m_isSelected = value;
                // The selection shows in the tile's colours, which the status refresh sets.
                ThreadMarshaller.InvokeOnMainThread(StatusChanged, this, EventArgs.Empty);
            }
        }

        public event EventHandler StatusChanged;
        public event EventHandler WeightUpdated;

        /// <summary>
        /// Raises both events, so a new view shows the current state at once.
        /// </summary>
        public void Refresh()
        {
            ThreadMarshaller.InvokeOnMainThread(StatusChanged, this, EventArgs.Empty);
            ThreadMarshaller.InvokeOnMainThread(WeightUpdated, this, EventArgs.Empty);
        }

        /// <summary>
        /// The latest reading, or "---" while the scale is not connected: its last reading is no longer live.
        /// </summary>
        public string WeightText
        {
            get { return Scale.Status == PeripheryDeviceStatus.Connected ? WeightData.GetStandardWeightText(Scale.LatestWeight.Weight, true) : "---"; }
        }

        public bool WeightIsMotion
        {
            get { return m_weightIsMotion && Scale.Status == PeripheryDeviceStatus.Connected; }
        }

        public string Name
        {
            get { return Scale.Name; }
        }

        public string LinkedPrinter
        {
            get { return Settings.LinkedPrinter; }
        }

        public Color BackgroundColor
        {
            get { return IsSelected ? Color.MidnightBlue : Color.DimGray; }
        }

        public string StatusText
        {
            get
            {
                switch (Scale.Status)
                {
                    case PeripheryDeviceStatus.Connected: return "CONNECTED";
                    case PeripheryDeviceStatus.Connecting: return "CONNECTING...";
                    case PeripheryDeviceStatus.Reconnecting: return "RECONNECTING...";
                    case PeripheryDeviceStatus.ErrorOccured: return "ERROR";
                    default: return "DISCONNECTED";
                }
            }
        }

        public Color StatusTextColor
        {
            get { return Scale.Status == PeripheryDeviceStatus.Connected ? Color.White : Color.Orange; }
        }

        private void Scale_WeightUpdated(object sender, WeightUpdatedEventArgs e)
        {
            m_weightIsMotion = e.IsMotion;
            ThreadMarshaller.InvokeOnMainThread(WeightUpdated, this, EventArgs.Empty);
        }

        private void Scale_StatusChanged(object sender, StatusChangedEventArgs e)
        {
            Refresh();
        }
    }
}
