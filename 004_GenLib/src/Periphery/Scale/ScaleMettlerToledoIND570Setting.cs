/*
 * Settings of the Mettler Toledo IND570 kept with a scale's configuration. The standard continuous
 * output describes itself (decimal point, unit, gross/net in its status bytes), so the driver
 * needs no option yet.
 */
using System;

namespace GenLib.Periphery.Scale
{
    [Serializable]
    public class ScaleMettlerToledoIND570Setting
    {
    }
}
