using System;

namespace WeighbridgeModule.Config.TrafficLight
{
    /// <summary>
    /// Where a Moxa ioLogik controller answers its REST API: host or host:port.
    /// </summary>
    [Serializable]
    public class MoxaIoLogikSettings
    {
        public string IpAddr { get; set; }
    }
}
