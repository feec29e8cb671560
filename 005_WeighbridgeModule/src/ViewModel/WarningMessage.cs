/*
 * Holds a message, its WarningMessageType and a detail string.
 */
namespace WeighbridgeModule.ViewModel
{
    public class WarningMessage
    {
        public string Message { get; set; }
        public string Detail { get; set; }
        public WarningMessageType MessageType { get; set; }
    }
}
