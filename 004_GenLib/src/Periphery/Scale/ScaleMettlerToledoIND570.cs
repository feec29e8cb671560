/*
 * Mettler Toledo IND570 in standard continuous output:
 *   <STX><SWA><SWB><SWC><displayed weight, 6 digits><tare, 6 digits><CR>[<checksum>]
 * The digits carry no sign and no decimal point. SWA bits 0-2 place the decimal point
 * (0 = two zeros added, 1 = one zero added, 2 = none, 3..7 = 1..5 decimals). SWB: bit 0 net,
 * bit 1 negative, bit 2 out of range, bit 3 motion, bit 4 kg (else lb). SWC bits 0-2 the unit:
 * 0 = lb/kg by SWB, 1 = g, 2 = t, 6 = ton. Lines end at CR; an optional checksum after it stays in
 * front of the next STX and is skipped. Out-of-range frames and other units give no weight.
 */
using System;
using GenLib.Periphery.DataSource;
using GenLib.Utils;

namespace GenLib.Periphery.Scale
{
    public class ScaleMettlerToledoIND570 : ScaleDevice
    {
        static readonly string LogSource = "ScaleMettlerToledoIND570";

        public ScaleMettlerToledoIND570(DataProvider provider)
            : base(provider, "Mettler Toledo IND570")
        {
            ScaleType = ScaleType.MettlerToledoIND570;
            provider.LineSeparator = "\r";
        }

        public ScaleMettlerToledoIND570Setting Settings { get; set; } = new ScaleMettlerToledoIND570Setting();

        protected override bool ParseTextPayload(string payload, out string failReason)
        {
            failReason = null;
            int start = payload.LastIndexOf('\x02');
            int digits;
            if (start < 0 || payload.Length - start != 16 || !int.TryParse(payload.Substring(start + 4, 6), out digits))
            {
                failReason = string.Format("Invalid frame (length {0})", payload.Length);
                return false;
            }
            int swa = payload[start + 1], swb = payload[start + 2], swc = payload[start + 3];
            if ((swb & 0x04) != 0)
            {
                failReason = "Weight out of range";
                return false;
            }
            UnitOfMessure unit;
            switch (swc & 0x07)
            {
                case 0: unit = (swb & 0x10) != 0 ? UnitOfMessure.Kg : UnitOfMessure.Lb; break;
                case 1: unit = UnitOfMessure.Gramme; break;
                case 2: unit = UnitOfMessure.Tonne; break;
                case 6: unit = UnitOfMessure.Ton; break;
                default:
                    failReason = string.Format("Unsupported unit code {0}", swc & 0x07);
                    return false;
            }
            float amount = (float)(digits * Math.Pow(10, 2 - (swa & 0x07))) * ((swb & 0x02) != 0 ? -1 : 1);
            var data = new WeightData(amount, unit) { WeightType = (swb & 0x01) != 0 ? WeightType.Net : WeightType.Gross };
            Logger.Debug(LogSource, string.Format("Weight:{0}", data));
            OnWeightUpdated(new WeightUpdatedEventArgs(data) { IsMotion = (swb & 0x08) != 0 });
            return true;
        }
    }
}
