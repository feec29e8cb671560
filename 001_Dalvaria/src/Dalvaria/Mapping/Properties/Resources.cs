/*
 * The map control's images (blank placeholders for the original art), embedded as PNG files from
 * Properties/Images and read by name; each call gives a new Bitmap, as a designer-generated
 * resource class does.
 */
using System.Drawing;

namespace Dalvaria.Mapping.Properties
{
    internal class Resources
    {
        static Bitmap Load(string name)
        {
            return new Bitmap(typeof(Resources).Assembly.GetManifestResourceStream("Dalvaria.Mapping.Properties.Images." + name + ".png"));
        }

        internal static Bitmap GpsArrow { get { return Load("GpsArrow"); } }
        internal static Bitmap PlaceMarker { get { return Load("PlaceMarker"); } }
        internal static Bitmap shadow { get { return Load("shadow"); } }
        internal static Bitmap mvNAVTURN_LEFT { get { return Load("mvNAVTURN_LEFT"); } }
        internal static Bitmap mvNAVTURN_RIGHT { get { return Load("mvNAVTURN_RIGHT"); } }
        internal static Bitmap mvNAVTURN_STRAIGHT { get { return Load("mvNAVTURN_STRAIGHT"); } }
        internal static Bitmap mvNAVTURN_VEER_LEFT { get { return Load("mvNAVTURN_VEER_LEFT"); } }
        internal static Bitmap mvNAVTURN_VEER_RIGHT { get { return Load("mvNAVTURN_VEER_RIGHT"); } }
        internal static Bitmap mvNAVTURN_UTURN { get { return Load("mvNAVTURN_UTURN"); } }
    }
}
