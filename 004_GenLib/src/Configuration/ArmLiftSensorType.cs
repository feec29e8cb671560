/*
 * Names the arm-lift sensor sources, including Keyboard and Test values.
 */
namespace GenLib.Configuration
{
    public enum ArmLiftSensorType
    {
		GenV,
		Switch,
		MTDataShell,
		Keyboard,
		Test
	}
}
