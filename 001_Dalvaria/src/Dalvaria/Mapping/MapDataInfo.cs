/*
 * Holds descriptive details of installed map data and saves or loads them as XML with
 * XmlSerializer. SaveToFile and FromFile catch every exception, log it, and report failure as
 * false or null instead of throwing.
 */
using System;
using System.Linq;
using System.IO;
using System.Xml;
using System.Xml.Serialization;

namespace Dalvaria.Mapping
{
	/// <summary>
	/// Map Data Information
	/// </summary>
	[Serializable]
	public class MapDataInfo
	{
		private static readonly string LogSource = "MapDataInfo";

		/// <summary>
		/// Version of spatila data
		/// </summary>
		public int Version = -1;
		/// <summary>
		/// Read-only, so XmlSerializer leaves it out of the file and only Version is stored.
		/// </summary>
		public string VersionText
		{
			get
			{
                // Both 0 and the default -1 display as "Unknown".
                if (Version > 0)
                    return Version.ToString();
                else
                    return "Unknown";
			}
		}
		/// <summary>
		/// Map Country
		/// </summary>
		public string Country = "Unknown";
		/// <summary>
		/// Data Path
		/// </summary>
		[NonSerialized()]
		[XmlIgnore]
		public string DataPath;
		/// <summary>
		/// Description
		/// </summary>
		public string Description = "None";

		public override string ToString()
		{
			return	string.Format("Version:{0}, Country:{1}, Description:{2}",
								 VersionText,Country,Description);							 
		}
		/// <summary>
		/// serialize to file
		/// </summary>
		/// <param name="filename"></param>
		public bool SaveToFile(string filename)
		{
			bool bRes = true;
			try
			{
				XmlSerializer xs_serializer = new XmlSerializer(typeof(MapDataInfo));
				// StreamWriter creates the file or overwrites an existing one.
				using (StreamWriter sw = new StreamWriter(filename))
				{
					xs_serializer.Serialize(sw, this);
				}
			}
			catch (Exception e)
			{
				bRes = false;
				GenLib.Utils.Log.Add(String.Format("Error when writing MapDataInfo to file \"{0}\": {1}", filename, e.Message), LogSource);
			}
			return bRes;
		}
		/// <summary>
		/// deserialize
		/// </summary>
		/// <param name="filename">file name</param>
		/// <returns>Return null when failed</returns>
		public static MapDataInfo FromFile(string filename)
		{
			MapDataInfo res = null;
			try
			{
				XmlSerializer xs_serializer = new XmlSerializer(typeof(MapDataInfo));
				XmlReaderSettings settings = new XmlReaderSettings();
				// A file containing a DTD makes the read fail, which is logged and returns null,
				// and no external resources are resolved.
				settings.DtdProcessing = DtdProcessing.Prohibit;
				settings.XmlResolver = null;
				using (StreamReader sr = new StreamReader(filename))
				using (XmlReader xr = XmlReader.Create(sr, settings))
				{
					// The as cast yields null rather than throwing if the result is not a
					// MapDataInfo.
					res = xs_serializer.Deserialize(xr) as MapDataInfo;
				}
			}
            catch (Exception e)
            {
                GenLib.Utils.Log.Add(String.Format("Error when reading MapDataInfo from file \"{0}\": {1}", filename, e.Message), LogSource);
            }
			return res;
		}
	}
}
