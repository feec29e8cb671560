/*
 * A SerialPort whose Dispose logs any exception raised while releasing the port, together with the
 * port name, and swallows it, so disposing never throws to the caller.
 */
using System;
using System.IO.Ports;
using GenLib.Utils;

namespace GenLib.Periphery.DataSource
{
    /// <summary>
    /// Make sure that the port is freed when serial port excpetion occured.        
    /// </summary>
    class SafeSerialPort :SerialPort
    {
        public SafeSerialPort(): base()
        {

        }
        public SafeSerialPort(string portName, int baudRate): base(portName, baudRate)
        {

        }
        protected override void Dispose(bool disposing)
        {
            try
            {
                base.Dispose(disposing);

            }
            catch (Exception ex)
            {
                Log.Add(string.Format("Error when dispoing \"{0}\": {1}", PortName, ex.Message),"SafeSerialPort");
            }
        }
    }
}
