/*
 * Holds the application type as one static field and derives boolean checks and a one-letter code
 * from it. It starts as Unassigned, so every check is false and AppTypeCode is empty until
 * something assigns AppType.
 */
namespace RMSLib
{
    public class AppConfig
    {
        /// <summary>
        /// Monikers for the available application types
        /// </summary>
        public enum AppTypeEnum
        {
            Unassigned
            , Bulk
            , Regular
            , Residential
            , ResidentialNotes
        }

        public static AppTypeEnum AppType = AppTypeEnum.Unassigned;

        public static bool Bulk { get { return AppType == AppTypeEnum.Bulk; } }
        public static bool Regular { get { return AppType == AppTypeEnum.Regular; } }
        public static bool Residential { get { return AppType == AppTypeEnum.Residential; } }
        public static bool ResidentialNotes { get { return AppType == AppTypeEnum.ResidentialNotes; } }

        public static string AppTypeCode
        {
            get
            {
                if (Bulk) return "B";
                if (Regular) return "R";
                if (Residential) return "S";
                if (ResidentialNotes) return "N";
                // Reached for Unassigned, or for any value none of the checks above match.
                return "";
            }
        }
    }
}
