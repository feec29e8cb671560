/*
 * Values a traffic light switch can report; Unknown (0) is the default.
 */
namespace WeighbridgeModule.Model.TrafficLight
{
    public enum TrafficLightStatus
    {
        Unknown = 0,
        Red,
        Green,
    }
}
