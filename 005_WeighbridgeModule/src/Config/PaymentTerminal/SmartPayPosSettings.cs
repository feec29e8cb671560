using System;

namespace WeighbridgeModule.Config.PaymentTerminal
{
    /// <summary>
    /// A SmartPay terminal, reached through the SmartPay cloud as the register below.
    /// </summary>
    [Serializable]
    public class SmartPayPosSettings : PosSettingsBase
    {
        public SmartPayRegister Register { get; set; } = new SmartPayRegister();

        /// <summary>
        /// The SmartPay cloud's address, handed to SmartPayTerminal.Url.
        /// </summary>
        public string Url { get; set; } = "https://api.smart-connect.cloud/";
    }
}
