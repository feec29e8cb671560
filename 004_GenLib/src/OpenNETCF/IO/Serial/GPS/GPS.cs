/*
 * NMEA 0183 reader on a serial port. Start opens ComPort at BaudRate through a
 * SerialPortDataProvider, which reads on its own thread (Mono raises no DataReceived) and opens a
 * pty as well as a real port. Each line is checked against its checksum (sentences with a wrong or
 * missing one are dropped); GGA gives satellites used and altitude, GSV the satellites in view
 * (Satellite), and RMC the position, time and status: a valid RMC raises Fix, and every RMC raises
 * GpsStatus; a sentence that cannot be parsed raises Error. A port that cannot be opened or is lost
 * moves State to Stopped (GpsCommState).
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Threading;
using GenLib.Periphery;
using GenLib.Periphery.DataSource;

namespace OpenNETCF.IO.Serial.GPS
{
	public class GPS
	{
		public delegate void GpsStatusEventHandler(object sender, GpsStatusEventArgs e);
		public delegate void GpsCommStateEventHandler(object sender, GpsCommStateEventArgs e);
		public delegate void SatelliteEventHandler(object sender, objSatellite[] satellites);
		public delegate void FixEventHandler(object sender, objPosition pos, FixType fixtype);
		public delegate void ErrorEventHandler(object sender, Exception exception, string message, string gps_data);

		public event GpsStatusEventHandler GpsStatus;
		public event GpsCommStateEventHandler GpsCommState;
		public event SatelliteEventHandler Satellite;
		public event FixEventHandler Fix;
		public event ErrorEventHandler Error;

		static readonly CultureInfo Inv = CultureInfo.InvariantCulture;
		readonly object m_lock = new object();
		SerialPortDataProvider m_port;
		States m_state = States.Stopped;
		int m_satellitesUsed;
		decimal m_altitude;
		bool m_hasAltitude;
		readonly List<objSatellite> m_satellites = new List<objSatellite>();

		public string ComPort { get; set; } = "COM1";
		public int BaudRate { get; set; } = 4800;
		public bool TraceOn { get; set; }
		public string TraceFile { get; set; }

		public States State
		{
			get { return m_state; }
		}

		public void Start()
		{
			SerialPortDataProvider port;
			lock (m_lock)
			{
				if (m_port != null) return;
				SetState(States.Opening);
				port = m_port = new SerialPortDataProvider(ComPort, BaudRate);
				port.LineSeparator = "\r\n";
				port.TextReceived += Port_TextReceived;
				port.Connect();
			}
			if (port.Status == PeripheryDeviceStatus.Connected)
			{
				port.StatusChanged += Port_StatusChanged;
				SetState(States.Running);
			}
			else
			{
				// Reported from another thread, as a lost port is, so the caller's Start returns first.
				ThreadPool.QueueUserWorkItem(_ => { if (m_port == port) Stop(); });
			}
		}

		public void Stop()
		{
			SerialPortDataProvider port;
			lock (m_lock)
			{
				port = m_port;
				m_port = null;
				if (port == null) return;
				SetState(States.Stopping);
			}
			port.StatusChanged -= Port_StatusChanged;
			port.TextReceived -= Port_TextReceived;
			port.Disconnect();
			port.Dispose();
			SetState(States.Stopped);
		}

		void SetState(States state)
		{
			m_state = state;
			GpsCommState?.Invoke(this, new GpsCommStateEventArgs(state));
		}

		void Port_StatusChanged(object sender, GenLib.Periphery.StatusChangedEventArgs e)
		{
			if (e.NewStatus == PeripheryDeviceStatus.Disconnected || e.NewStatus == PeripheryDeviceStatus.ErrorOccured)
			{
				ThreadPool.QueueUserWorkItem(_ => { if (m_port == sender) Stop(); });
			}
		}

		void Port_TextReceived(object sender, TextReadyEventArgs e)
		{
			string line = e.Text.Trim();
			if (TraceOn && !string.IsNullOrEmpty(TraceFile))
			{
				try { File.AppendAllText(TraceFile, line + "\r\n"); }
				catch (Exception) { }
			}
			string[] f = Checked(line);
			if (f == null || f[0].Length < 5) return;
			try
			{
				switch (f[0].Substring(f[0].Length - 3))
				{
					case "GGA": ParseGga(f); break;
					case "GSV": ParseGsv(f); break;
					case "RMC": ParseRmc(f); break;
				}
			}
			catch (Exception ex) when (ex is FormatException || ex is IndexOutOfRangeException || ex is ArgumentException)
			{
				GenLib.Utils.Logger.Warn("GPS", string.Format("Bad NMEA sentence \"{0}\": {1}", line, ex.Message));
				Error?.Invoke(this, ex, "Bad NMEA sentence", line);
			}
		}

		/// <summary>
		/// The fields of "$...*hh" without '$' and checksum, or null if the checksum is wrong or missing.
		/// </summary>
		static string[] Checked(string line)
		{
			int star = line.LastIndexOf('*');
			if (!line.StartsWith("$") || star < 0 || star + 3 > line.Length) return null;
			int sum = 0;
			for (int i = 1; i < star; i++) sum ^= line[i];
			int given;
			if (!int.TryParse(line.Substring(star + 1, 2), NumberStyles.HexNumber, Inv, out given) || given != sum) return null;
			return line.Substring(1, star - 1).Split(',');
		}

		void ParseGga(string[] f)
		{
			// $GPGGA,time,lat,N,lon,E,quality,satellites,hdop,altitude,M,...
			m_satellitesUsed = f[7].Length > 0 ? int.Parse(f[7], Inv) : 0;
			m_hasAltitude = f[9].Length > 0;
			m_altitude = m_hasAltitude ? decimal.Parse(f[9], Inv) : 0;
		}

		void ParseGsv(string[] f)
		{
			// $GPGSV,messages,number,in view,(prn,elevation,azimuth,snr) x up to 4
			int count = int.Parse(f[1], Inv), number = int.Parse(f[2], Inv);
			if (number == 1) m_satellites.Clear();
			for (int i = 4; i < f.Length; i += 4)
			{
				if (f[i].Length == 0) continue;
				var s = new objSatellite { ID = int.Parse(f[i], Inv), Channel = m_satellites.Count + 1 };
				s.Elevation = Int(f, i + 1);
				s.Azimuth = Int(f, i + 2);
				s.SNR = Int(f, i + 3);
				s.Active = s.SNR > 0;
				m_satellites.Add(s);
			}
			if (number == count) Satellite?.Invoke(this, m_satellites.ToArray());
		}

		static int Int(string[] f, int i)
		{
			return i < f.Length && f[i].Length > 0 ? int.Parse(f[i], Inv) : 0;
		}

		void ParseRmc(string[] f)
		{
			// $GPRMC,hhmmss.ss,A/V,ddmm.mmm,N/S,dddmm.mmm,E/W,knots,track,ddmmyy,...
			bool valid = f[2] == "A";
			GpsStatus?.Invoke(this, new GpsStatusEventArgs(valid ? StatusType.OK : StatusType.Warning));
			if (!valid) return;
			var pos = new objPosition();
			pos.Latitude_Fractional = decimal.Parse(f[3], Inv);
			pos.DirectionLatitude = f[4] == "S" ? CardinalDirection.South : CardinalDirection.North;
			pos.Longitude_Fractional = decimal.Parse(f[5], Inv);
			pos.DirectionLongitude = f[6] == "W" ? CardinalDirection.West : CardinalDirection.East;
			pos.SatTime = DateTime.ParseExact(f[9] + f[1].Split('.')[0], "ddMMyyHHmmss", Inv,
				DateTimeStyles.AssumeUniversal | DateTimeStyles.AdjustToUniversal);
			pos.Altitude = m_altitude;
			pos.Satellites_Used = m_satellitesUsed;
			Fix?.Invoke(this, pos, m_hasAltitude ? FixType.WithAltitude : FixType.NoAltitude);
		}
	}
}
