/*
 * Names three movement signals: mouse or keyboard, arm lift, power online.
 */
namespace GenLib
{
    public enum MovementTypes
    {
        MouseOrKeyboard,
        ArmLiftSignal,
        PowerOnline
    }
}
