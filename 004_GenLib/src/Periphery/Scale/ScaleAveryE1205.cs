/*
 * Turns one line of Avery E1205 output into a weight reading. The constructor records the scale
 * type and sets the provider's line separator from LineDelimiter. ParseTextPayload, the
 * ScaleDevice parse override, splits the line on SpaceDelimiter and passes the last two tokens to
 * WeightData.TryParse. On success it raises OnWeightUpdated; otherwise it returns false with a
 * reason.
 */
using System;
using System.Diagnostics;
using GenLib.Periphery.DataSource;
using GenLib.Utils;

namespace GenLib.Periphery.Scale
{
    public class ScaleAveryE1205 : ScaleDevice
    {
        static readonly string LogSource = "ScaleAveryE1205";

        public ScaleAveryE1205(DataProvider provider)
            : base(provider, "AveryE1205")
        {
            this.ScaleType = ScaleType.AveryE1205;
            provider.LineSeparator = new string(LineDelimiter);
        }

        //<NUL>1H    000005831EX9.125 lbN0g
        protected override bool ParseTextPayload(string payload, out string failReason)
        {
            // Only lines of 2 to 50 characters are parsed; anything else is rejected before
            // splitting.
            if (payload.Length < 2 || payload.Length > 50)
            {
                failReason = string.Format("Invalid length ({0})", payload.Length);
                return false;
            }
            failReason = string.Empty;
            // RemoveEmptyEntries stops runs of delimiters from producing empty tokens that would
            // shift the last two positions.
            string[] parts = payload.Split(SpaceDelimiter, StringSplitOptions.RemoveEmptyEntries);
            int count = parts.Length;
            if (count < 2)
            {
                failReason = string.Format("Expecting at least 2 parts but got {0}", count);
                return false;
            }

            WeightData data;
            // Only the last two tokens count, so any number of leading tokens is ignored; for
            // example tokens [a, b, c] pass b and c.
            if (!WeightData.TryParse(parts[count - 2], parts[count - 1], out data))
            {
                failReason = string.Format("Unable to parse data: \"{0}\"", payload);
                return false;
            }
            Logger.Debug(LogSource, string.Format("Weight:{0}", data));
            WeightUpdatedEventArgs e = new WeightUpdatedEventArgs(data);
            // The event is raised only after a successful parse; failures return false and raise
            // no event.
            OnWeightUpdated(e);
            return true;
        }
    }
}
