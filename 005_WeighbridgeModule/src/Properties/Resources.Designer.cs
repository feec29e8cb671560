/*
 * Strongly typed access to the program's images (Properties/Resources.resx). The art is a blank
 * placeholder for each name the windows use.
 */
using System.Drawing;
using System.Globalization;
using System.Resources;

namespace WeighbridgeModule.Properties
{
    internal class Resources
    {
        private static ResourceManager resourceMan;
        private static CultureInfo resourceCulture;

        internal static ResourceManager ResourceManager
        {
            get
            {
                if (resourceMan == null)
                {
                    resourceMan = new ResourceManager("WeighbridgeModule.Properties.Resources", typeof(Resources).Assembly);
                }
                return resourceMan;
            }
        }

        internal static CultureInfo Culture
        {
            get { return resourceCulture; }
            set { resourceCulture = value; }
        }

        internal static Bitmap AddPhoto
        {
            get { return (Bitmap)ResourceManager.GetObject("AddPhoto", resourceCulture); }
        }

        internal static Bitmap Attach
        {
            get { return (Bitmap)ResourceManager.GetObject("Attach", resourceCulture); }
        }

        internal static Bitmap BrokenImage
        {
            get { return (Bitmap)ResourceManager.GetObject("BrokenImage", resourceCulture); }
        }

        internal static Bitmap Camera
        {
            get { return (Bitmap)ResourceManager.GetObject("Camera", resourceCulture); }
        }

        internal static Bitmap Checkmark2
        {
            get { return (Bitmap)ResourceManager.GetObject("Checkmark2", resourceCulture); }
        }

        internal static Bitmap CommonSmallError
        {
            get { return (Bitmap)ResourceManager.GetObject("CommonSmallError", resourceCulture); }
        }

        internal static Bitmap CommonSmallInfo
        {
            get { return (Bitmap)ResourceManager.GetObject("CommonSmallInfo", resourceCulture); }
        }

        internal static Bitmap CommonSmallNotAvail
        {
            get { return (Bitmap)ResourceManager.GetObject("CommonSmallNotAvail", resourceCulture); }
        }

        internal static Bitmap CommonSmallSucc
        {
            get { return (Bitmap)ResourceManager.GetObject("CommonSmallSucc", resourceCulture); }
        }

        internal static Bitmap CommonSmallWarn
        {
            get { return (Bitmap)ResourceManager.GetObject("CommonSmallWarn", resourceCulture); }
        }

        internal static Bitmap CommonWarn
        {
            get { return (Bitmap)ResourceManager.GetObject("CommonWarn", resourceCulture); }
        }

        internal static Bitmap DeviceConnected
        {
            get { return (Bitmap)ResourceManager.GetObject("DeviceConnected", resourceCulture); }
        }

        internal static Bitmap DeviceError
        {
            get { return (Bitmap)ResourceManager.GetObject("DeviceError", resourceCulture); }
        }

        internal static Bitmap Edit
        {
            get { return (Bitmap)ResourceManager.GetObject("Edit", resourceCulture); }
        }

        internal static Bitmap Erase
        {
            get { return (Bitmap)ResourceManager.GetObject("Erase", resourceCulture); }
        }

        internal static Bitmap Error
        {
            get { return (Bitmap)ResourceManager.GetObject("Error", resourceCulture); }
        }

        internal static Bitmap File
        {
            get { return (Bitmap)ResourceManager.GetObject("File", resourceCulture); }
        }

        internal static Bitmap InfoSmall
        {
            get { return (Bitmap)ResourceManager.GetObject("InfoSmall", resourceCulture); }
        }

        internal static Bitmap Key_24
        {
            get { return (Bitmap)ResourceManager.GetObject("Key_24", resourceCulture); }
        }

        internal static Bitmap Loading
        {
            get { return (Bitmap)ResourceManager.GetObject("Loading", resourceCulture); }
        }

        internal static Bitmap LoadingSquares
        {
            get { return (Bitmap)ResourceManager.GetObject("LoadingSquares", resourceCulture); }
        }

        internal static Bitmap Print
        {
            get { return (Bitmap)ResourceManager.GetObject("Print", resourceCulture); }
        }

        internal static Bitmap Printer
        {
            get { return (Bitmap)ResourceManager.GetObject("Printer", resourceCulture); }
        }

        internal static Bitmap Refresh
        {
            get { return (Bitmap)ResourceManager.GetObject("Refresh", resourceCulture); }
        }

        internal static Bitmap Save
        {
            get { return (Bitmap)ResourceManager.GetObject("Save", resourceCulture); }
        }

        internal static Bitmap Server
        {
            get { return (Bitmap)ResourceManager.GetObject("Server", resourceCulture); }
        }

        internal static Bitmap Settings_24
        {
            get { return (Bitmap)ResourceManager.GetObject("Settings_24", resourceCulture); }
        }

        internal static Bitmap SyncFailed
        {
            get { return (Bitmap)ResourceManager.GetObject("SyncFailed", resourceCulture); }
        }

        internal static Bitmap Trash
        {
            get { return (Bitmap)ResourceManager.GetObject("Trash", resourceCulture); }
        }

        internal static Bitmap User_24
        {
            get { return (Bitmap)ResourceManager.GetObject("User_24", resourceCulture); }
        }

        internal static Bitmap WeightGross
        {
            get { return (Bitmap)ResourceManager.GetObject("WeightGross", resourceCulture); }
        }

        internal static Bitmap WeightGrossCombined
        {
            get { return (Bitmap)ResourceManager.GetObject("WeightGrossCombined", resourceCulture); }
        }

        internal static Bitmap WeightGrossTrailer
        {
            get { return (Bitmap)ResourceManager.GetObject("WeightGrossTrailer", resourceCulture); }
        }

        internal static Bitmap WeightTare
        {
            get { return (Bitmap)ResourceManager.GetObject("WeightTare", resourceCulture); }
        }

        internal static Bitmap WeightTareCombined
        {
            get { return (Bitmap)ResourceManager.GetObject("WeightTareCombined", resourceCulture); }
        }

        internal static Bitmap WeightTareTrailer
        {
            get { return (Bitmap)ResourceManager.GetObject("WeightTareTrailer", resourceCulture); }
        }
    }
}
