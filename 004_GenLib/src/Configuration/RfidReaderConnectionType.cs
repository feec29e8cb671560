/*
 * Selects whether an RFID reader is reached by serial port or network.
 */
namespace GenLib.Configuration
{
    public enum RfidReaderConnectionType
    {
        SerialPort,
        Network
    }
}
