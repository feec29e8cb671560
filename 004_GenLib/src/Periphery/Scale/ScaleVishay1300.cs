using System;
using System.Linq;
using System.Windows.Forms;
using GenLib.Periphery.DataSource;
using GenLib.Utils;

namespace GenLib.Periphery.Scale
{
	/// <summary>
	/// This class is to support VISHAY 1155 / 1300 truck scale.
	/// Use binary mode, baud rate:2400, 8-N-1.
	/// Provider data packet format:
	/// 01 00 03 80 44 06 CKS ==> ACK ot NAK to indicator
	/// 
	/// Indicator data packet format:
	/// 01 00 0A 81 00  SQ    
	///            RC RV WI ST  13 07 00  CKS
	/// 
	/// Example:
	/// 01 00 A  81 00 SQ 00 00 40 00 00 0E B4 00 CKS
	/// 01 00 A  81 00 SQ 04 00 40 00 00 09 99 00 CKS
	/// Total Packet count = 14
	/// Body:
	///		packet[0] = 1 - SOH= packet preamble character (always 0x01)
	///		packet[1] = 0 - HB = MSB of byte count
	///		packet[2] = A - LB = LSB of byte count
	///		packet[3] = 0x81 - MTYP = indicator transmit message (always 0x81)
	///		packet[4] = 0 - HB = MSB of byte count
	///		packet[5] = 1 - SQ = sequence number
	///		packet[6] = 0 - RC = record ID (always 0)
	///		packet[7] = 0 - RV = record version (always 0)
	///		packet[8] = 0 - WI = weight ID ( 0 = Net; 1 = Gross)	// @see P25 of 1155_1300 Manual.pdf
	///		packet[9] = 0x40  status bits
	///				mask 0x01 = alarm enabled		on=1
	///				mask 0x02 = in alarm			on=1
	///				mask 0x04 = weight error		on=1
	///				mask 0x08 = weight distribution	on=1
	///				mask 0x10 = stability angle alarm on=1
	///				mask 0x20 = stability angle right on=1
	///				mask 0x40 = system fault		on=1
	///				mask 0x80 = not used
	///		packet[10] = 0x00 - weight HB LSB
	///		packet[11] = 0x0E - weight LB
	///		packet[12] = 0xB4 - weight LSB
	///		packet[13] = 0x00 - measurement units ( 0x00 = pounds; 0x01 = kilogram)
	///		packet[14] = CKS = the modulo 256 sum of the bytes in the data block. 
	///							(from index = 1 to 13 by default)
	/// </summary>
	public class ScaleVishay1300: ScaleDevice
	{
		static private readonly string									LogSource					= "ScaleVishay1300";
		static private readonly int										_packetSize					= 14;
	
		//=============================================================================================================
		#region - Constructors-

		public ScaleVishay1300(DataProvider dataProvider):
			base(dataProvider, "VISHAY 1155 / 1300")
		{
			ScaleType = ScaleType.Vishay1300;
			IsUnderbodyScale = true;
			// The provider delivers raw bytes, so ParseBinaryPayload is called instead of a text
			// parser.
			DataProvider.IsBinaryFormat = true;
		}
		#endregion
		//=============================================================================================================
		#region - Public Methods -

		protected override bool ParseBinaryPayload(BinaryDataReadyEventArgs args, out string failReason)
		{
			byte[] data	= args.Data;
			int length	= args.Data.Length;
			failReason	= null;

			VerboseLogOutput("ParseBinaryPayload", data);

			const byte startCharacter = 1;
			int idx = 0;
			// Scans for the 4-byte header SOH, 0x00, 0x0A, 0x81. A packet whose checksum fails
			// advances the scan by one byte, so a false header match inside the data does not lose
			// sync.
			while(idx + 4 < data.Length)//need at least idx + 4 to check:SOH, LBH, LBL, MTYP
			{
				if((data[idx] == startCharacter) &&//SOH
					(data[idx + 1] == 0) &&//LBH
					(data[idx + 2] == 10) &&//LBL
					(data[idx + 3] == 0x81))//MTYP
				{
					if(idx + _packetSize > data.Length) 
					{
						// Stops at a partial packet, leaving LengthParsed at its start so the
						// remaining bytes are kept for the next call; returns false here.
						failReason = "Packet is not completed. Expecting more data.";
						break;
					}

					Packet p = ParsePacket(data, idx, _packetSize);
					if(p == null || !p.IsValid)//state error, abandon this byte so we can move to next byte.
					{
						idx++;
						continue;
					}
					else
					{
						idx += _packetSize;
						args.LengthParsed = idx;
						continue;
					}					
				}
				//Shift 1 byte to try to find START BYTES in next loop.
				idx++;
			}
			// Bytes before idx are consumed. When no packet is incomplete, the last four bytes are
			// never scanned but are still counted as consumed.
			args.LengthParsed = idx;
			return string.IsNullOrEmpty(failReason);
		}
		#endregion

		//=============================================================================================================
		#region - Inner Types-
		[Flags]
		public enum StatusFlags : byte
		{
			AlarmEnabled = 0x01,
			InAlarm = 0x02,
			WeightError = 0x04,
			WeightDistributionAlarm = 0x08,
			StabilityAngleAlarm = 0x10,
			StabilityAngleRight = 0x20,
			SystemFault = 0x40
		}

		public enum WeighIDs : byte
		{
			Net = 0x00,
			Gross = 0x01,
			Axle1 = 0x02,
			Axle2 = 0x03,
			Axle3 = 0x04,
			Axle4 = 0x05,
			FrontSensorGroup = 0x06,
			RearSensorGroup = 0x07,
			Stability = 0x08
		}

		public class VishayWeightEventArgs: WeightUpdatedEventArgs
		{
			public VishayWeightEventArgs(WeightData weight, Packet rawPacket): base(weight)
			{
				IsAccumulatedWeight = true;
				RawPacket = rawPacket;
			}

			public readonly Packet RawPacket;
		}

		public class Packet
		{
			public short		ByteCount;		// byte count, half word
			public byte			MessageType;	// type of data packet, byte
			public byte			SequenceNumber;	// sequence number, byte
			public DataSection	Data;			// data block
			public byte			CheckSum;		// checksum, byte
			public byte			CheckSumCalculated;

			public bool IsValid
			{
				get
				{
					return CheckSum == CheckSumCalculated;
				}
			}
		}
		public class DataSection
		{
			public byte RecordID;		// byte
			public byte RecordVersion;	// byte
			public WeighIDs WeighID;	// byte
			public StatusFlags Status;	// byte

			public int Weight;			// 24 bits
			public UnitOfMessure Unit;	// byte

			public short DegreesOfRowInt;
			public float DegreesOfRow;
			public short DegreesOfPitchInt;
			public float DegreesOfPitch;
		}
		#endregion

		#region -Private Methods-

		private short BitConvertToInt16(byte[] data, int n)
		{
			return (short)((data[n] << 8) | data[n + 1]);
		}
		private int BitConvertToInt32(byte[] data, int n)
		{
			return ((data[n] << 24) | (data[n + 1] << 16) | (data[n + 2] << 8) | data[n + 3]);
		}
		/// <summary>
		/// Sign-extends a 24-bit value held in the low three bytes, e.g. 0xFFFFFE reads as -2. It
		/// reads four bytes, so the byte after the weight (the unit byte) must be zero for the
		/// value to stay correct.
		/// </summary>
		private int Bit24ConvertToInt32(byte[] data, int n)
		{
			int val = BitConvertToInt32(data, n);
			if((val & 0x00800000) > 0)
			{
				val |= unchecked((int)0xFF000000);
			}

			return val;
		}
		private Packet ParsePacket(byte[] data, int offset, int count)
		{
			VerboseLogOutput("ParsePacket", data);

			Packet p = new Packet();
			int idx = offset;
			// The pre-increment skips the SOH byte, so the count is read from bytes 1–2 of the
			// packet.
			p.ByteCount				= BitConvertToInt16(data, ++idx); idx += 2;
			p.MessageType			= data[idx++];
			p.SequenceNumber		= data[idx++];
			DataSection d			= new DataSection();
			d.RecordID				= data[idx++];
			d.RecordVersion			= data[idx++];
			d.WeighID				= (WeighIDs)data[idx++];
			d.Status				= (StatusFlags)data[idx++];

			if(d.WeighID == WeighIDs.Net || d.WeighID == WeighIDs.Gross)
			{
				d.Weight = Bit24ConvertToInt32(data, idx); 
			}
			else
			{
				// For IDs other than Net and Gross the bytes hold roll and pitch in tenths of a
				// degree, e.g. 0x0019 = 25 gives 2.5.
				d.DegreesOfRowInt		= BitConvertToInt16(data, idx); d.DegreesOfRow = (float)d.DegreesOfRowInt / 10f;
				d.DegreesOfPitchInt		= BitConvertToInt16(data, idx + 2); d.DegreesOfPitch = (float)d.DegreesOfPitchInt / 10f;
			}
			p.Data					= d;
			p.CheckSum				= data[offset + count - 1];
			// The checksum is the byte sum modulo 256 of every byte between SOH and the checksum
			// byte: 12 bytes for a 14-byte packet.
			p.CheckSumCalculated	= CalculateChecksum(data, offset + 1, count - 2);

			if(p.IsValid)
			{
				// put weight data into buffer
				WeightData  wd	= new WeightData((float)d.Weight, d.Unit);
				if(d.WeighID == WeighIDs.Net)
				{
					wd.WeightType = WeightType.Net;
				}
				else if(d.WeighID == WeighIDs.Gross)
				{
					wd.WeightType = WeightType.Gross;
				}
				else
				{
					wd.WeightType = WeightType.Unknown;
				}

				VishayWeightEventArgs  e	= new VishayWeightEventArgs(wd, p);
				OnWeightUpdated(e);
			}
			else
			{
				Logger.Warn(LogSource, string.Format("Packet checksum error (0x{0:X2} vs 0x{1:X2})",
					p.CheckSum, p.CheckSumCalculated));
			}
			VerboseLogOutput(string.Format("Packet: \n{0}",
				Utils.General.PrintObject(p, false)));

			// Every parsed packet gets a reply, an ACK or a NAK depending on the checksum, before
			// the caller decides whether to skip a byte.
			SendAck(p);
			return p;
		}
		private void SendAck(Packet p)
		{
			// No reply is sent when the record ID is 6.
			if(p.Data.RecordID == 6) return;

			byte[] _ack = new byte[7];
			int idx = 0;
			// build header
			_ack[idx++] = 0x01;		// preamble
			_ack[idx++] = 0x00;		// byte count - MSB
			_ack[idx++] = 0x03;		// byte count - LSB
			_ack[idx++] = 0x80;		// acknowledge
			_ack[idx++] = p.SequenceNumber;	// repeat

			// 0x06 is ACK and 0x15 is NAK; the sequence number is echoed so the indicator can
			// match the reply.
			_ack[idx++] = (byte)((p.IsValid) ? 0x06 : 0x15);	// ACK or NAK
			_ack[idx++] = CalculateChecksum(_ack, 1, _ack.Length - 2);

			VerboseLogOutput("SendAck", _ack);
			try
			{
				Send(_ack);
			}
			catch(InvalidOperationException ex)
			{
				Logger.Warn(LogSource, string.Format("Send failed: {0}", ex.Message));
			}
		}

		private byte CalculateChecksum(byte[] data, int offset, int count)
		{
			byte sum = 0;
			for(int i = 0; i < count; i++)
			{
				// A byte sum wraps around, which gives the modulo 256 checksum.
				sum += data[i + offset];
			}
			return sum;
		}
		#endregion
	}
}
