/*
 * The Lantatix site's checks of fuel stops and tip visits; they are the default site's rules.
 */
namespace RMSLib.Sites
{
    public class Lantatix
    {
        public static bool rqFuel_Add(string psLocId, string psOdom, string psCost, string psRec, string psLitres, ref string psError)
        {
            return Default.rqFuel_Add(psLocId, psOdom, psCost, psRec, psLitres, ref psError);
        }

        public static bool rqTip_Save(string psVendor, string psWTUOM, string psWeightIn, string psWeightOut,
            string psNetWeight, string psDocketNo, string psJobNumber, string psOdometer, ref string psError)
        {
            return Default.rqTip_Save(psVendor, psWTUOM, psWeightIn, psWeightOut, psNetWeight, psDocketNo, psJobNumber, psOdometer, ref psError);
        }
    }
}
