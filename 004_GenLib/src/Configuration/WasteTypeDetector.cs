/*
 * Declares WasteTypeDetector with two values, HopperSwith and ArmLift; the first is the default.
 */
namespace GenLib.Configuration
{
	public enum WasteTypeDetector
	{
        HopperSwith,
		ArmLift,
		ByHopperSwitch = HopperSwith,
		None = HopperSwith,
		Sensor = ArmLift
	}
}
