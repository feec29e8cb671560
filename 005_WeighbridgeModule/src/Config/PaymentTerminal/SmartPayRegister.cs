using System;

namespace WeighbridgeModule.Config.PaymentTerminal
{
    /// <summary>
    /// The POS register a SmartPay terminal is paired with, as sent with each SmartPay request.
    /// </summary>
    [Serializable]
    public class SmartPayRegister
    {
        public string Name { get; set; }
        public string RegisterID { get; set; } = Guid.NewGuid().ToString();
        public string BusinessName { get; set; }
        public string VendorName { get; set; }
        public string Address { get; set; }
        public string City { get; set; }
        public string State { get; set; }
        public string ZipCode { get; set; }
        public string Email { get; set; }
        public string Phone { get; set; }
    }
}
