/*
 * Names the four channels a data provider can read from.
 */
namespace GenLib.Configuration
{
    public enum DataProviderType
    {
        SerialPort,
        MTDataShell,
        Keyboard,
        TcpConnection,
        Tcp = TcpConnection,
        TcpServer = TcpConnection
    }
}
