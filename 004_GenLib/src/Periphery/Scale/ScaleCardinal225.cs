/*
 * Turns one line of Cardinal 225 output into a weight reading. The constructor records the scale
 * type and sets the provider's line separator from LineDelimiter. ParseTextPayload accepts lines
 * of 2 to 50 characters and passes the whole line to the single-argument WeightData.TryParse. On
 * success it raises OnWeightUpdated.
 */
using System.Diagnostics;
using GenLib.Periphery.DataSource;
using GenLib.Utils;

namespace GenLib.Periphery.Scale
{
    //<STX><ETX><CR><LF>
    //"^As U  17620 lb  \x03\x0D\x0A" sent immediately
    //^As\nU  17480 lb  \x03\r\n
    //^As\nU  17480 lb ID: 12345                     \x03\r\n
    //^As\nU  17480 lb ID: 07-F0-CF-00-00-07-B8-89   \x03\r\n

    public class ScaleCardinal225 : ScaleDevice
    {
        static readonly string LogSource = "ScaleCardinal225";

        public ScaleCardinal225(DataProvider provider)
            : base(provider, "Cardinal225")
        {
            this.ScaleType = ScaleType.Cardinal225;
            provider.LineSeparator = new string(LineDelimiter);
        }

        protected override bool ParseTextPayload(string payload, out string failReason)
        {
            // A successful parse leaves failReason null, not the empty string the other scales
            // return.
            failReason = null;
            if (payload.Length < 2 || payload.Length > 50)
            {
                failReason = string.Format("Invalid length ({0})", payload.Length);
                return false;
            }

            WeightData data;
            // Unlike the Avery parser, the line is not split; the entire text, including any
            // prefix or ID field, goes to WeightData.TryParse.
            if (!WeightData.TryParse(payload, out data))
            {
                failReason = string.Format("Unable to parse data: \"{0}\"", payload);
                return false;
            }
            Logger.Debug(LogSource, string.Format("Weight:{0}", data));
            WeightUpdatedEventArgs e = new WeightUpdatedEventArgs(data);
            // Subscribers receive the parsed data only after a successful parse.
            OnWeightUpdated(e);
            return true;
        }
    }
}
