using System;

namespace WeighbridgeModule.Config.Scale
{
    /// <summary>
    /// Directions a truck can cross a scale. Flags: a scale may allow both (Inbound | Outbound).
    /// </summary>
    [Flags]
    public enum ScaleDirection
    {
        Inbound = 1,
        Outbound = 2,
    }
}
