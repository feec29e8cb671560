/*
 * Wraps billing text together with a BillingInfo snapshot and converts it to and from JSON with
 * Json.NET, logging failures instead of throwing them. TryParse and ToJSON form the round trip,
 * and FormatField builds fixed-width label and value lines.
 */
using GenLib.Utils;
using Newtonsoft.Json;
using System;

namespace WeighbridgeModule.Model
{
    public class BillingDetail
    {
        static readonly string LogSource = "BillingDetail";

        public string Detail { get; set; }

        public BillingInfo BillingInfoSnapshot { get; set; }

        /// <summary>
        /// Text that is not valid JSON is kept as the raw Detail of an otherwise empty object, so
        /// the caller still gets something to show.
        /// </summary>
        public static BillingDetail TryParse(string json)
        {
            var detail = new BillingDetail();
            try
            {
                detail = JsonConvert.DeserializeObject<BillingDetail>(json);
            }
            catch (Exception ex)
            {
                Logger.Warn(LogSource, string.Format("Failed to parse billing info: {0}", ex.Message));
                detail.Detail = json;
            }
           
            return detail;
        }

        /// <summary>
        /// Returns an empty string when serialization throws.
        /// </summary>
        public static string ToJSON(BillingDetail obj)
        {
            try
            {
                return JsonConvert.SerializeObject(obj);
            }
            catch (Exception ex)
            {
                Logger.Warn(LogSource, string.Format("Failed to convert billing info to JSON: {0}", ex.Message));
            }
            return string.Empty;
        }

        public static string FormatField(string fieldName, object value)
        {
            return FormatField(fieldName, value, string.Empty);
        }

        /// <summary>
        /// Pads the name left-aligned to 20 characters and right-aligns the value in 25. A decimal
        /// is shown as currency in the current culture, so 12.5m becomes $12.50 under en-US, and a
        /// null value prints as blank.
        /// </summary>
        public static string FormatField(string fieldName, object value, object extra)
        {
            if (value == null) value = string.Empty;
            string valueString = value.ToString();
            if (value is Decimal)
                valueString = string.Format("{0:c}", value);
            return string.Format("{0,-20}: {1,25} {2}", fieldName, valueString, extra);
        }
    }
}
