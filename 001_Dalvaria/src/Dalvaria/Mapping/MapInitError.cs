using System.Windows.Forms;

namespace Dalvaria.Mapping
{
	/// <summary>Map initialization error.</summary>
	public enum MapInitError
	{
		/// <summary>No error.</summary>
		None,

		/// <summary>Invalid key.</summary>
		InvalidKey,

		/// <summary>Invalid map data.</summary>
		InvalidMapData,

		/// <summary>Invalid Cydelio dll.</summary>
		InvalidDll
	}
}
