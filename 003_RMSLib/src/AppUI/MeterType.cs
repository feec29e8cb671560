/*
 * Kinds of vehicle meter reading: distance by odometer or hours.
 */
namespace RMSLib.AppUI
{
    public enum MeterType { Odometer, Hourmeter };
}
