/*
 * A scale without hardware: Connect starts playing Settings.DemoData, one entry (e.g. "1900 kg" or
 * "2.1 t") every Settings.DataIntervalInMs, round and round, as if an indicator had sent it. The
 * data provider it is given is never opened.
 */
using System.Threading;
using GenLib.Periphery.DataSource;

namespace GenLib.Periphery.Scale
{
    public class ScaleDemo : ScaleDevice
    {
        private Timer m_timer;
        private int m_next;

        public ScaleDemo(DataProvider provider)
            : base(provider, "Demo")
        {
            ScaleType = ScaleType.Demo;
        }

        public ScaleDemoSetting Settings { get; set; } = new ScaleDemoSetting();

        public override void Connect()
        {
            if (Status == PeripheryDeviceStatus.Connected) return;
            Status = PeripheryDeviceStatus.Connected;
            m_timer = new Timer(OnTimer, null, 0, Settings.DataIntervalInMs);
        }

        public override void Disconnect()
        {
            m_timer?.Dispose();
            m_timer = null;
            Status = PeripheryDeviceStatus.Disconnected;
        }

        private void OnTimer(object state)
        {
            var data = Settings.DemoData;
            if (data.Count == 0) return;
            string failReason;
            ParseTextPayload(data[m_next++ % data.Count], out failReason);
        }

        protected override bool ParseTextPayload(string payload, out string failReason)
        {
            failReason = null;
            WeightData weight;
            if (!WeightData.TryParse(payload, out weight))
            {
                failReason = string.Format("Unable to parse data: \"{0}\"", payload);
                return false;
            }
            OnWeightUpdated(new WeightUpdatedEventArgs(weight));
            return true;
        }
    }
}
