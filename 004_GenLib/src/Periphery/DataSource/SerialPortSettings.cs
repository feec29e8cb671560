/*
 * Holds the line settings used to build a serial port, plus static lists of accepted baud rates,
 * data bits and stop bits; nothing in this class checks the properties against those lists.
 */
using System.IO.Ports;

namespace GenLib.Periphery.DataSource
{
    public class SerialPortSettings
    {
        public string PortName { get; set; } = "COM1";

        public int BaudRate { get; set; } = 9600;

        public StopBits StopBits { get; set; } = StopBits.One;
        
        public SerialPortSettings()
        {
        }
        /// <summary>
        /// Defaults to 8 data bits. With the parameterless constructor, DataBits stays 0 and Parity
        /// stays Parity.None unless they are set.
        /// </summary>
        public SerialPortSettings(string portName, int baudRate) : this(portName, baudRate, 8)
        {
        }
        public SerialPortSettings(string portName, int baudRate, int dataBits)
        {
            PortName = portName;
            BaudRate = baudRate;
            DataBits = dataBits;
        }
        
        public static int[] ValidBaudRate => _validBaudRate;

        public static int[] ValidDataBits => _validDataBits;

        public static StopBits[] ValidStopBits => _validStopBits;

        public int DataBits { get; set; }
        public Parity Parity { get; set; }

        private static readonly int[] _validBaudRate = new[]
            {110, 300, 1200, 2400, 4800, 9600, 19200, 38400, 57600, 115200};

        private static readonly int[] _validDataBits = new[] {8, 7, 6, 5};

        private static readonly StopBits[] _validStopBits = new[] {StopBits.One, StopBits.Two};

    }
}
