/*
 * General text indicator ("CustomGeneral"): one reading per line, ended by STX, ETX, CR or LF.
 * The weight is the first number in the line with the unit after it (WeightData.TryParse), e.g.
 * Avery Weigh-Tronix " G  12345 kg" or the common "ST,GS,+  1234.5kg". A separate G/GS/GROSS or
 * N/NT/NET word gives gross or net, and M or US (unstable) marks the load as moving.
 */
using System.Text.RegularExpressions;
using GenLib.Periphery.DataSource;
using GenLib.Utils;

namespace GenLib.Periphery.Scale
{
    public class ScaleAvery : ScaleDevice
    {
        static readonly string LogSource = "ScaleAvery";
        static readonly Regex Gross = new Regex(@"\b(G|GS|GROSS)\b");
        static readonly Regex Net = new Regex(@"\b(N|NT|NET)\b");
        static readonly Regex Motion = new Regex(@"\b(M|US)\b");

        public ScaleAvery(DataProvider provider)
            : this(provider, "Avery", ScaleType.Avery)
        {
        }

        protected ScaleAvery(DataProvider provider, string name, ScaleType type)
            : base(provider, name)
        {
            ScaleType = type;
            provider.LineSeparator = new string(LineDelimiter);
        }

        protected override bool ParseTextPayload(string payload, out string failReason)
        {
            failReason = null;
            if (payload.Length < 2 || payload.Length > 50)
            {
                failReason = string.Format("Invalid length ({0})", payload.Length);
                return false;
            }

            WeightData data;
            if (!WeightData.TryParse(payload, out data))
            {
                failReason = string.Format("Unable to parse data: \"{0}\"", payload);
                return false;
            }
            data.WeightType = Gross.IsMatch(payload) ? WeightType.Gross : Net.IsMatch(payload) ? WeightType.Net : WeightType.Unknown;
            Logger.Debug(LogSource, string.Format("{0} weight:{1}", Name, data));
            OnWeightUpdated(new WeightUpdatedEventArgs(data) { IsMotion = Motion.IsMatch(payload) });
            return true;
        }
    }
}
