/*
 * Checks a fuel stop or a tip visit before it is stored and sent, with the rules the server applies
 * to them (its errors 016-023): a fuel stop needs a location, a receipt number and a quantity above
 * zero; a tip visit needs a tip site, a waste type/unit pair and a docket number. Weights, cost and
 * odometer, when given, must be numbers. The first rule broken sets the error text and gives false.
 */
using GenLib.Utils;

namespace RMSLib.Sites
{
    public class Default
    {
        public static bool rqFuel_Add(string psLocId, string psOdom, string psCost, string psRec, string psLitres, ref string psError)
        {
            if (string.IsNullOrEmpty(psLocId))
                psError = "Please select the fuel location";
            else if (!General.IsDecimal(psLitres) || decimal.Parse(psLitres) <= 0)
                psError = "Please enter the fuel quantity (more than zero)";
            else if (string.IsNullOrEmpty(psRec))
                psError = "Please enter the fuel receipt number";
            else if (!string.IsNullOrEmpty(psCost) && !General.IsDecimal(psCost))
                psError = "Please enter a valid cost";
            else if (!string.IsNullOrEmpty(psOdom) && !General.IsInteger(psOdom))
                psError = "Please enter a valid odometer reading";
            else
                return true;
            return false;
        }

        public static bool rqTip_Save(string psVendor, string psWTUOM, string psWeightIn, string psWeightOut,
            string psNetWeight, string psDocketNo, string psJobNumber, string psOdometer, ref string psError)
        {
            if (string.IsNullOrEmpty(psVendor))
                psError = "Please select the tip site";
            else if (string.IsNullOrEmpty(psWTUOM))
                psError = "Please select the waste type and unit";
            else if (string.IsNullOrEmpty(psDocketNo))
                psError = "Please enter the docket number";
            else if (!NumberOrEmpty(psWeightIn) || !NumberOrEmpty(psWeightOut) || !NumberOrEmpty(psNetWeight))
                psError = "Please enter valid weights";
            else if (!string.IsNullOrEmpty(psOdometer) && !General.IsInteger(psOdometer))
                psError = "Please enter a valid odometer reading";
            else
                return true;
            return false;
        }

        private static bool NumberOrEmpty(string psValue)
        {
            return string.IsNullOrEmpty(psValue) || General.IsDecimal(psValue);
        }
    }
}
