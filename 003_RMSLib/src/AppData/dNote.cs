/*
 * Describes the "note" table, used both locally and for input. Fields gives the column order,
 * FieldOut the outgoing field names, and Link what a note can be attached to.
 */
using System;
using GenLib.Utils;
using static GenLib.Config;

namespace RMSLib.AppData
{
	// dsNote
	//
	public class dNote: _base
	{
		// ---------------------------------------------------------------------
		public dNote()
		{
			TableIn="note";
			TableLocal="note";
		}
		#region FieldName
		// ---------------------------------------------------------------------
		// _base.FieldName
		public override string FieldName(int piNum)
		{
			// Maps a column index to its Fields name, so 3 gives "MsgText"; an index with no
			// member gives its digits as text.
			return(((Fields)piNum).ToString());
		}
		#endregion
		
		#region Enumerations
		// ---------------------------------------------------------------------
		public enum Link
		{
			None=0,
			Customer=1,
			Job=2,
			Driver=3,
			DeviceStatus=4
		}

		public struct FieldOut
		{
			public const string Link="Link";
			public const string Type="Type";
			public const string SubType="SubType";
			public const string MsgText="MsgText";
			public const string Time="Time";
			public const string JobNo="JobNo";
		}

		public enum Fields: int
		{
			Link,
			Type,
			SubType,
			MsgText,
			Time,
			JobNo
		}
		#endregion
	}
}
