/*
 * Turns one line of Gedge GS600 output into a weight reading that also records gross or net. The
 * line separator is set to STX, ETX, CR and LF. ParseTextPayload parses all but the last character
 * as the weight, then maps that final character to WeightType: 'G' is gross, 'N' is net, and
 * anything else is unknown. Each successful parse raises OnWeightUpdated.
 */
using System.Diagnostics;
using GenLib.Periphery.DataSource;
using GenLib.Utils;

namespace GenLib.Periphery.Scale
{
    public class ScaleGedgeGS600 : ScaleDevice
    {
        static readonly string LogSource = "ScaleGedgeGS600";

        public ScaleGedgeGS600(DataProvider provider)
            : base(provider, "GedgeGS600")
        {
            this.ScaleType = ScaleType.GedgeGS600;
            provider.LineSeparator = new string(new char[] { '\x02', '\x03', '\x0D', '\x0A' });
        }

        protected override bool ParseTextPayload(string payload, out string failReason)
        {
            // The minimum is 1, so a one-character line passes an empty string to
            // WeightData.TryParse.
            if (payload.Length < 1 || payload.Length > 50)
            {
                failReason = string.Format("Invalid length ({0})", payload.Length);
                return false;
            }
            failReason = string.Empty;

            WeightData data;
            // Example: "1234G" sends "1234" to TryParse and keeps 'G' for the switch below.
            if (!WeightData.TryParse(payload.Substring(0, payload.Length - 1), out data))
            {
                failReason = string.Format("Unable to parse data: \"{0}\"", payload);
                return false;
            }

            WeightType wtype = WeightType.Unknown;
            // The match is case-sensitive, so a lowercase 'g' or 'n' leaves the type Unknown.
            switch (payload[payload.Length - 1])
            {
                case 'G':
                    wtype = WeightType.Gross;
                    break;
                case 'N':
                    wtype = WeightType.Net;
                    break;
                default:
                    break;
            }
            // This overwrites any weight type that TryParse may have set from the numeric part.
            data.WeightType = wtype;

            Logger.Debug(LogSource, string.Format("Weight:{0}", data));
            WeightUpdatedEventArgs e = new WeightUpdatedEventArgs(data);
            OnWeightUpdated(e);
            return true;
        }
    }
}
