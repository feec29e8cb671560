/*
 * Declares an enum of four message levels, from Normal to Critical.
 */
using WeighbridgeModule.Service;
using WeighbridgeModule.Model;

namespace WeighbridgeModule.ViewModel
{
    public enum WarningMessageType
    {
        Normal,
        Loading,
        Warning,
        Critical
    }
}
