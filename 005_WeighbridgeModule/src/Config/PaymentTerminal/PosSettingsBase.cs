using System;

namespace WeighbridgeModule.Config.PaymentTerminal
{
    /// <summary>
    /// What every payment terminal setting has; Settings.PosTerminals holds the derived kinds.
    /// </summary>
    [Serializable]
    public abstract class PosSettingsBase
    {
        public string Guid { get; set; } = System.Guid.NewGuid().ToString();

        public string Name { get; set; }

        public string Description { get; set; }
    }
}
