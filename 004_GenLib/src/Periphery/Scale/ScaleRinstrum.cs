/*
 * Rinstrum indicator in automatic transmit mode, frames between STX and ETX:
 *   format A: <SIGN><WEIGHT(7)><STATUS>                  e.g. " 12345.0G"
 *   format B: <SIGN><WEIGHT(7)><S1><S2><S3><S4><UNITS(3)> e.g. "-   12.5N   - kg"
 * SIGN is a space or '-'; the weight carries its decimal point. STATUS / S1 is G(ross), N(et),
 * U(nderload), O(verload), M(otion) or E(rror); S2 is M while moving. Format A sends no unit and
 * format B blanks the unit while moving, so the last unit seen (at first kg) is used then.
 * Underload, overload and error frames give no weight.
 */
using GenLib.Periphery.DataSource;
using GenLib.Utils;

namespace GenLib.Periphery.Scale
{
    public class ScaleRinstrum : ScaleDevice
    {
        static readonly string LogSource = "ScaleRinstrum";
        private UnitOfMessure m_unit = UnitOfMessure.Kg;

        public ScaleRinstrum(DataProvider provider)
            : base(provider, "Rinstrum")
        {
            ScaleType = ScaleType.Rinstrum;
            provider.LineSeparator = new string(LineDelimiter);
        }

        protected override bool ParseTextPayload(string payload, out string failReason)
        {
            failReason = null;
            if (payload.Length != 9 && payload.Length != 15)
            {
                failReason = string.Format("Invalid length ({0})", payload.Length);
                return false;
            }
            float amount;
            if (!WeightData.TryParseWeightAmount(payload.Substring(0, 8), out amount))
            {
                failReason = string.Format("Unable to parse weight: \"{0}\"", payload);
                return false;
            }
            char status = payload[8];
            if ("GNM".IndexOf(status) < 0)
            {
                failReason = string.Format("Indicator status '{0}'", status);
                return false;
            }
            string unitText = payload.Length == 15 ? payload.Substring(12).Trim() : string.Empty;
            UnitOfMessure unit = m_unit;
            if (unitText.Length > 0 && !WeightData.TryParseUnitOfMeasurement(unitText, out unit))
            {
                failReason = string.Format("Unknown unit \"{0}\"", unitText);
                return false;
            }
            m_unit = unit;
            var data = new WeightData(amount, m_unit);
            data.WeightType = status == 'G' ? WeightType.Gross : status == 'N' ? WeightType.Net : WeightType.Unknown;
            Logger.Debug(LogSource, string.Format("Weight:{0}", data));
            OnWeightUpdated(new WeightUpdatedEventArgs(data) { IsMotion = status == 'M' || payload.Length == 15 && payload[9] == 'M' });
            return true;
        }
    }
}
