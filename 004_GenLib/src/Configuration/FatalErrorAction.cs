/*
 * Chooses whether a fatal error restarts the program or reboots the device.
 */
namespace GenLib.Configuration
{
	public enum FatalErrorAction
	{
		RestartProgram,
		RebootDevice
	}
}
