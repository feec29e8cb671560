/*
 * Value holders for parsed GPS data: movement, position and per-satellite details. Some setters
 * fill companion fields. Setting speed in knots refreshes the mph and kph copies. Setting a
 * fractional latitude or longitude refreshes its sexagesimal and decimal forms. Setting a decimal
 * coordinate converts it back to fractional first, so the three forms of one coordinate always
 * come from a single stored fractional value.
 */
using System;

namespace OpenNETCF.IO.Serial.GPS
{
	public class objMovement
	{ 
		private decimal speedknots;
		private decimal speedmph; 
		private decimal speedkph; 
		private decimal track; 
		private decimal magneticvariation;
        /// <summary>
        /// Until a value is assigned, the magnetic direction reads as West.
        /// </summary>
        private CardinalDirection directionmagnetic = CardinalDirection.West;

		public decimal MagneticVariation 
		{
			get {return magneticvariation;}
			set {magneticvariation = value;}
		}

		public CardinalDirection DirectionMagnetic 
		{ 
			get { return directionmagnetic; } 
			set { directionmagnetic = value; }
		}

		/// <summary>
		/// Knots is the only settable speed. On every set, mph and kph are recomputed through the
		/// Misc conversions and rounded to one decimal place, so they cannot drift from the knots
		/// value.
		/// </summary>
		public decimal SpeedKnots 
		{ 
			get { return speedknots; } 
			set
			{
				speedknots = value;
				speedmph = Math.Round(Misc.KnotsToMph(speedknots),1);
				speedkph = Math.Round(Misc.KnotsToKph(speedknots),1);
			}
		}

		public decimal SpeedMph 
		{ 
			get { return speedmph; } 
		}

		public decimal SpeedKph 
		{ 
			get { return speedkph; } 
		}  

		/// <summary>
		/// The raw value is stored and rounded only when read. For example, a set of 123.46 reads
		/// back as 123.5, while the field keeps 123.46.
		/// </summary>
		public decimal Track 
		{ 
			get { return Math.Round(track,1); } 
			set { track = value; }
		} 
	}
}

namespace OpenNETCF.IO.Serial.GPS
{
	/// <summary>
	/// Latitude and longitude each keep three linked forms. Only the fractional and decimal forms
	/// are settable, and both routes end in the fractional setter.
	/// </summary>
	public class objPosition
	{
		private decimal latitude_fractional;  
		private decimal latitude_decimal; 
		private string latitude_sexagesimal = "";
		private CardinalDirection latitude_direction;   

		private decimal longitude_fractional;  
		private decimal longitude_decimal;  
		private string longitude_sexagesimal = "";
        /// <summary>
        /// Longitude direction starts as West, while latitude direction starts at the enum's
        /// default value.
        /// </summary>
        private CardinalDirection longitude_direction = CardinalDirection.West;

		private decimal altitude;
        /// <summary>
        /// Until a fix time is assigned, SatTime holds DateTime.MinValue.
        /// </summary>
        private DateTime sattime = DateTime.MinValue;
        private int satsUsed;
          
		public string Latitude_Sexagesimal 
		{ 
			get { return latitude_sexagesimal; } 
		} 

		public string Longitude_Sexagesimal 
		{ 
			get { return longitude_sexagesimal; } 
		} 

		public CardinalDirection DirectionLongitude 
		{ 
			get { return longitude_direction; } 
			set { longitude_direction = value; } 
		}

		public CardinalDirection DirectionLatitude 
		{ 
			get { return latitude_direction; }
			set { latitude_direction = value; }
		} 

		/// <summary>
		/// The fractional value is the stored source. The sexagesimal text and the decimal value
		/// are rebuilt from it on each set.
		/// </summary>
		public decimal Latitude_Fractional  
		{ 
			get 
			{ 
				return latitude_fractional; 
			} 
			set 
			{
                latitude_fractional = value;
				latitude_sexagesimal = Misc.DecimalToSexagesimal(value);
				latitude_decimal = Misc.FractionalToDecimalDegrees(value);  
			}
		}

		public decimal Latitude_Decimal  
		{ 
			get 
			{ 
				return latitude_decimal; 
			}
            // The value goes through DecimalToFractionalDegrees and then back through the
            // fractional setter. Reading Latitude_Decimal afterwards therefore returns the
            // round-tripped result, which need not equal the value assigned.
            set { Latitude_Fractional = Misc.DecimalToFractionalDegrees(value); } 
		}

		public decimal Longitude_Fractional  
		{ 
			get 
			{ 
				return longitude_fractional; 
			} 
			set 
			{ 
                longitude_fractional = value;
				longitude_sexagesimal = Misc.DecimalToSexagesimal(value); 
				longitude_decimal = Misc.FractionalToDecimalDegrees(value); 
			} 
		}

		public decimal Longitude_Decimal  
		{ 
			get 
			{ 
				return longitude_decimal; 
			} 
            set { Longitude_Fractional = Misc.DecimalToFractionalDegrees(value); } 
		}
		

		public decimal Altitude  
		{ 
			get { return altitude; } 
			set { altitude = value; }
		}
            
		public DateTime SatTime  
		{ 
			get { return sattime; } 
			set { sattime = value; }
		}
		
		public int Satellites_Used 
		{ 
			get { return satsUsed; } 
			set { satsUsed = value; }
		} 
	}
}

namespace OpenNETCF.IO.Serial.GPS
{
	/// <summary>
	/// Plain per-satellite record with no derived values. Channel starts at 0 and the other numbers
	/// at their type defaults.
	/// </summary>
	public class objSatellite 
	{
		private int id;
		private int snr;
		private int elevation;
		private int azimuth;
		private bool active;
        private int channel = 0;
		
		public int ID 
		{ 
			get { return id; } 
			set { id = value; } 
		}

		public int SNR 
		{ 
			get { return snr; } 
			set { snr = value; } 
		}

		public int Elevation 
		{ 
			get { return elevation; } 
			set { elevation = value; } 
		}

		public int Azimuth 
		{ 
			get { return azimuth; } 
			set { azimuth = value; } 
		}

		public bool Active 
		{ 
			get { return active; } 
			set { active = value; } 
		}

		public int Channel 
		{ 
			get { return channel; } 
			set { channel = value; } 
		}

	}
} 
