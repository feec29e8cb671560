/*
 * Treats site numbers as decimal values, so numerically equal strings match and blank or
 * unparsable text counts as zero, which is the empty value.
 */
namespace WeighbridgeModule.Helper
{
    internal static class SiteNumHelper
    {
        /// <summary>
        /// Site Num is empty when it has value of 0
        /// </summary>
        public static bool IsEmpty(string siteNum)
        {
            return IsEmpty(ConverToDec(siteNum));
        }

        public static bool IsEmpty(decimal siteNum)
        {
            return siteNum == 0;
        }

        public static decimal ConverToDec(string siteNum)
        {
            if (string.IsNullOrWhiteSpace(siteNum)) return 0;

            decimal result = new decimal();
            // On parse failure TryParse leaves result at zero, so text like "abc" is reported as
            // empty.
            decimal.TryParse(siteNum, out result);

            return result;
        }

        public static bool IsSame(string num1, string num2)
        {
            // "01", "1.0" and "1" all parse to 1 and compare equal.
            return SiteNumHelper.ConverToDec(num1) == SiteNumHelper.ConverToDec(num2);
        }
    }
}
