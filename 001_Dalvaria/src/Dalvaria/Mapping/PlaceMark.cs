/*
 * A mark on the map at a lat/long: its icon (drawn with IconOffset at the position), an optional
 * shadow, overlay icon and short icon text, and the details a host shows for it.
 */
using System.Drawing;
using Cydelio;

namespace Dalvaria.Mapping
{
    public class PlaceMark
    {
        public PlaceMark()
        {
        }

        public PlaceMark(mvLatLongPos location)
        {
            Location = location;
        }

        public mvLatLongPos Location { get; set; }

        public bool Visible { get; set; } = true;

        public Image Icon { get; set; }

        /// <summary>
        /// The icon's pixel that sits on the location.
        /// </summary>
        public Point IconOffset { get; set; }

        public Image ShadowIcon { get; set; }

        /// <summary>
        /// The shadow's pixel that sits on the location.
        /// </summary>
        public Point ShadowOffset { get; set; }

        /// <summary>
        /// Drawn over the icon, with the same offset.
        /// </summary>
        public Image OverlayIcon { get; set; }

        public Image LargeIcon { get; set; }

        public Color IconTextColor { get; set; } = Color.Black;

        /// <summary>
        /// Short text drawn centred on the icon, such as a stop number.
        /// </summary>
        public string IconText { get; set; }

        public string Title { get; set; }

        public string Description { get; set; }

        public string Alert { get; set; }

        public mvAddressMatch? Address { get; set; }
    }
}
