/*
 * Queues a "weight" request from a scale reading, always in kilograms and stamped with UTC time;
 * it always returns true.
 */
using System;
using System.Collections;
using GenLib.Periphery.Scale;
using GenLib.Threads;
using GenLib.Utils;
using RMSLib.AppData;

namespace RMSLib.AppRequests
{
    public class rqWeight
    {
        public static bool Add(WeightData weight)
        {
            var ht = new Hashtable();
            // Any type other than Net is sent as Gross, and the amount uses three decimals with a
            // dot, e.g. 1234.5 gives "1234.500".
            ht["Type"] = weight.WeightType == WeightType.Net ? "Net" : "Gross";
            ht["Weight"] = string.Format(System.Globalization.CultureInfo.InvariantCulture, "{0:F3}", weight.AmountInKg);
            ht["WeightUom"] = "Kg";
            ht["Time"] = General.ToProgressDateTime(DateTime.UtcNow);

            //weights might be dependent on the location
            tQueue.AddRequest("weight", ht, "gps");
            return true;
        }
    }
}
