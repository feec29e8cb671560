using System;
using System.Text;
using GenLib.Periphery.DataSource;

namespace GenLib.Periphery.Scale
{
	/// <summary>
	/// This class is to support Vishay PM1800 scale.
	/// Use ASCII mode, 19200-8-N-1.
	/// Data packet format:
	/// <STX>D 4-Digit-Weight-Value <CR>									<ETX>	(Protocol B). 
	/// <STX>D <Plus Sign> 4-Digit-Weight-Value Measurement Units <CR>		<ETX>	(Protocol A). 
	/// 
	/// Example: 
	/// <STX>D54331kg<CR><ETX>												(12 Characters) 
	/// <STX>D+5433 kg<CR><ETX>												(14 Characters) 
	/// NOTE: THERE IS NO SPACE BETWEEN THE VALUE AND UNITS IN PROTOCOL B. 
	/// 
	/// Protocol A: 
	/// Field #		Definition 
	///	0			Character - Start of Text (HEX 02) 
	///	1			'D' Message ID (44 HEX) 
	///	2			Sign Character Position. Ascii + (43 Hex) 
	///	3,4,5,6		Character 0-9 characters, Ascii (30-39 Hex) 
	///	7			Space 
	///	8,9,(10)	Character - Units "lb" or Character - Units "kg" 3rd character optional space. 
	///	10			Carriage Return Character (0D Hex) 
	///	11			Character - End of Text character. (03 Hex) 
	///	12			Message Length = 14 
	///	
	/// Protocol B: 
	///	Field #		Definition 
	///	0			Character - Start of Text (HEX 02) 
	///	1			Character 'G' or 'N' (Gross or Net) 
	///	2,3,4,5		 Character 0-9 characters, Ascii (30-39 Hex) 
	///	6,7,(8)		Character - Units "lb" or Character - Units "kg" 3rd character optional space. 
	///	8			Carriage Return Character (0D Hex) 
	///	9			Character - End of Text character. (03 Hex) 
	/// 
	/// </summary>
	public class ScaleVishayPM1800 : ScaleDevice
	{
		static private readonly string LogSource = "VishayPM1800Scale";

		#region Constructors
		public ScaleVishayPM1800(DataProvider provider):
			base(provider, "Vishay PM1800")
        {
			ScaleType = ScaleType.VishayPM1800;
			// STX and ETX are used together as the line separator.
			provider.LineSeparator = ((Char)0x02) + ""+ ((Char)0x03);
		}
		#endregion


		#region Overrides
		protected override bool ParseTextPayload(string payload, out string failReason)
		{
			// Only the 12-character form is parsed; 14-character messages are rejected by length.
			if(payload.Length == 12)
			{
				return ParseFormatB(payload, out failReason);
			}
			else
			{
				failReason = string.Format("Invalid length ({0})", payload.Length);
				return false;
			}
		}

		private bool ParseFormatB(string payload, out string failReason)
		{
			failReason = string.Empty;

			WeightData wd;
			// The first character is a status code, and the rest is left to WeightData.TryParse.
			if(!WeightData.TryParse(payload.Substring(1), out wd))
			{
				failReason = string.Format("Unable to parse data: \"{0}\"", payload);
				return false;
			}

			WeightType wt = WeightType.Unknown;
			bool stable = true;
			LoadFlags laod = LoadFlags.Normal;
			bool error = false;

			// Only 'G' and 'N' set a weight type; 'U', 'O', 'M' and 'E' set flags and leave the
			// type Unknown, and any other character leaves everything at its default.
			switch(payload[0])
			{
				case 'G':
					wt = WeightType.Gross;
					break;
				case 'N':
					wt = WeightType.Net;
					break;
				case 'U':
					laod = LoadFlags.Underload;
					break;
				case 'O':
					laod = LoadFlags.Overload;
					break;
				case 'M':
					stable = false;
					break;
				case 'E':
					error = true;
					break;
			}

			wd.WeightType = wt;

			Utils.Logger.Info(LogSource, string.Format("Weight:{0}", wd));

			PM1800WeightUpdatedEventArgs  e = new PM1800WeightUpdatedEventArgs(wd);
			e.IsStable = stable;
			e.IsMotion = !stable;
			e.LoadFlag = laod;
			e.IsError = error;

			base.OnWeightUpdated(e);
			return true;
		}
		#endregion 

		#region - Nested Class-
		public enum LoadFlags
		{ 
			Normal,
			Underload,
			Overload
		}

		public class PM1800WeightUpdatedEventArgs : WeightUpdatedEventArgs
		{
			public PM1800WeightUpdatedEventArgs(WeightData weight): base(weight)
			{
				IsStable = true;
				LoadFlag = LoadFlags.Normal;
			}

			public bool IsStable
			{
				get;
				set;
			}

			public LoadFlags LoadFlag
			{
				get;
				set;
			}
			public bool IsError
			{
				get;
				set;
			}
		}
		#endregion

	}
}
