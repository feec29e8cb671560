using System;

namespace WeighbridgeModule.Config.PaymentTerminal
{
    /// <summary>
    /// A PC-EFTPOS terminal, reached through its EFT-Client on IpAddress:Port.
    /// </summary>
    [Serializable]
    public class PcEftPOSSettings : PosSettingsBase
    {
        public string IpAddress { get; set; }

        public int Port { get; set; } = 2011;

        public bool Validate()
        {
            return !string.IsNullOrWhiteSpace(IpAddress) && Port > 0 && Port <= 65535;
        }
    }
}
