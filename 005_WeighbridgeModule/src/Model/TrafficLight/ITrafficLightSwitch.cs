using System;
using System.Threading.Tasks;

namespace WeighbridgeModule.Model.TrafficLight
{
    /// <summary>
    /// The device that switches a traffic light. The Turn methods return null on success, else the error.
    /// </summary>
    public interface ITrafficLightSwitch : IDisposable
    {
        Task<TrafficLightStatusResult> GetCurrentStatusAsync();

        Task<string> TurnGreenAsync();

        Task<string> TurnRedAsync();
    }
}
