using System;

namespace WeighbridgeModule.Config.TrafficLight
{
    /// <summary>
    /// A traffic light switched by two relay channels of a Moxa ioLogik controller.
    /// </summary>
    [Serializable]
    public class TrafficLightSettings
    {
        public string Id { get; set; } = Guid.NewGuid().ToString();

        public string Name { get; set; }

        public string RedLightChannel { get; set; }

        public string GreenLightChannel { get; set; }

        public MoxaIoLogikSettings MoxaIoLogikSettings { get; set; } = new MoxaIoLogikSettings();

        /// <summary>
        /// Null when the settings can be used, otherwise what is wrong.
        /// </summary>
        public string Validate()
        {
            if (MoxaIoLogikSettings == null || string.IsNullOrWhiteSpace(MoxaIoLogikSettings.IpAddr))
            {
                return "The IP address of the controller is empty.";
            }
            int channel;
            if (!int.TryParse(RedLightChannel, out channel) || channel < 0)
            {
                return string.Format("Invalid red light channel: \"{0}\".", RedLightChannel);
            }
            if (!int.TryParse(GreenLightChannel, out channel) || channel < 0)
            {
                return string.Format("Invalid green light channel: \"{0}\".", GreenLightChannel);
            }
            return null;
        }
    }
}
