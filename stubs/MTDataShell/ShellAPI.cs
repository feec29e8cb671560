/*
 * Stand-in for the MTData .NET Shell API (MTData.Transport.PC.Shell.API.ShellAPI and
 * MTData.Sys.GPS.GPRMCPosition; the vendor SDK is not served by any registry): the members
 * MTDataShellWrapper and MTDataLocationProvider call. ShellAPI connects over TCP to the box at the
 * address it is given, on the port in the environment variable MTDATA_SHELL_PORT (default 5506),
 * and raises the box's lines as events: "GPS <lat> <lon> <km/h> <heading> <satellites> <altitude>
 * <yyyyMMddHHmmss>" (signed degrees and decimal minutes, ddmm.mmmm), "INPUT <1|0> x4" and
 * "SERIAL <hex bytes>" (COM B1 pass-through). A lost link is reopened every two seconds until
 * Dispose. The simulated box is Box.cs in this project.
 */
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace MTData.Sys.GPS
{
    public class GPSCoordinate
    {
        public GPSCoordinate(double degreesDecimalMinutes) { DegreesDecimalMinutes = degreesDecimalMinutes; }
        /// <summary>
        /// Degrees and decimal minutes as one signed number: -3745.5 is 37°45.5' south (or west).
        /// </summary>
        public double DegreesDecimalMinutes { get; }
    }

    public class GPRMCPosition
    {
        public GPSCoordinate Latitude { get; set; }
        public GPSCoordinate Longitude { get; set; }
        public double SpeedAsKmh { get; set; }
        public double Heading { get; set; }
        public int SatelliteCount { get; set; }
        public double Altitude { get; set; }
        public DateTime UTCDateTime { get; set; }
    }
}

namespace MTData.Transport.PC.Shell.API
{
    using MTData.Sys.GPS;

    public class ShellAPI : IDisposable
    {
        public delegate void GPSValueChangedHandler(object sender, GPRMCPosition position);
        public delegate void InputStatusChangedHandler(object sender, bool input1, bool input2, bool input3, bool input4);
        public delegate void SerialIOErrorHandler(object sender, Exception ex);
        public delegate void SerialDataReceivedHandler(object sender, byte[] data);

        public event GPSValueChangedHandler GPSValueChanged;
        public event InputStatusChangedHandler InputStatusChanged;
        public event SerialIOErrorHandler SerialIOComB1Error;
        public event SerialDataReceivedHandler SerialDataComB1Received;

        static readonly CultureInfo Inv = CultureInfo.InvariantCulture;
        readonly IPEndPoint m_box;
        TcpClient m_client;
        volatile bool m_disposed;

        /// <summary>
        /// Throws when the box does not answer.
        /// </summary>
        public ShellAPI(IPAddress box)
        {
            int port;
            if (!int.TryParse(Environment.GetEnvironmentVariable("MTDATA_SHELL_PORT"), out port)) port = 5506;
            m_box = new IPEndPoint(box, port);
            m_client = Open();
            new Thread(Run) { IsBackground = true, Name = "MTData shell" }.Start();
        }

        TcpClient Open()
        {
            var client = new TcpClient();
            try
            {
                client.Connect(m_box);
                return client;
            }
            catch (Exception)
            {
                client.Close();
                throw;
            }
        }

        void Run()
        {
            while (!m_disposed)
            {
                try
                {
                    if (m_client == null) m_client = Open();
                    using (var reader = new StreamReader(m_client.GetStream()))
                    {
                        string line;
                        while (!m_disposed && (line = reader.ReadLine()) != null) Handle(line.Trim().Split(' '));
                    }
                }
                catch (Exception) { }
                m_client?.Close();
                m_client = null;
                if (!m_disposed) Thread.Sleep(2000);
            }
        }

        void Handle(string[] p)
        {
            try
            {
                switch (p[0])
                {
                    case "GPS":
                        GPSValueChanged?.Invoke(this, new GPRMCPosition
                        {
                            Latitude = new GPSCoordinate(double.Parse(p[1], Inv)),
                            Longitude = new GPSCoordinate(double.Parse(p[2], Inv)),
                            SpeedAsKmh = double.Parse(p[3], Inv),
                            Heading = double.Parse(p[4], Inv),
                            SatelliteCount = int.Parse(p[5], Inv),
                            Altitude = double.Parse(p[6], Inv),
                            UTCDateTime = DateTime.SpecifyKind(DateTime.ParseExact(p[7], "yyyyMMddHHmmss", Inv), DateTimeKind.Utc)
                        });
                        break;
                    case "INPUT":
                        InputStatusChanged?.Invoke(this, p[1] == "1", p[2] == "1", p[3] == "1", p[4] == "1");
                        break;
                    case "SERIAL":
                        SerialDataComB1Received?.Invoke(this, p.Skip(1).Select(h => byte.Parse(h, NumberStyles.HexNumber, Inv)).ToArray());
                        break;
                    case "SERIALERROR":
                        SerialIOComB1Error?.Invoke(this, new IOException(string.Join(" ", p.Skip(1))));
                        break;
                }
            }
            catch (Exception ex) when (ex is FormatException || ex is IndexOutOfRangeException)
            {
                Console.Error.WriteLine("ShellAPI: bad line from box: " + string.Join(" ", p));
            }
        }

        public void Dispose()
        {
            m_disposed = true;
            m_client?.Close();
        }
    }
}
