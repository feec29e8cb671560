/*
 * Carries the light colour read from a switch and the error message of that read.
 */
namespace WeighbridgeModule.Model.TrafficLight
{
    public class TrafficLightStatusResult
    {
        public TrafficLightStatus LightStatus { get; set; }
        public string ErrorMessage { get; set; }
    }
}
