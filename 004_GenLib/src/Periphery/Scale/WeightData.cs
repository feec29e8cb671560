/*
 * A weight: amount, unit and kind (gross, net, tare). Its text form "1234.5 kg" (ToString) is what
 * TryParse reads back, and also what TryParse finds in an indicator's line: the first number, with
 * optional sign, spaces and thousands commas, and the unit word right after it; a line without a
 * unit is in kg. Units convert through kilograms; + and - give the left side's unit (or the right
 * side's when the left is zero), and comparisons compare kilograms. TimedWeightData adds the time a
 * reading arrived, WeightUpdatedEventArgs carries a reading from a scale driver.
 */
using System;
using System.Globalization;
using System.Text.RegularExpressions;

namespace GenLib.Periphery.Scale
{
    [Serializable]
    public struct WeightData
    {
        public static readonly WeightData Zero = new WeightData();

        private static readonly Regex TextPattern = new Regex(
            @"^\D*?(?<amount>[-+]?\s*\d[\d,]*(?:\.\d+)?)\s*(?<unit>[A-Za-z]*)(?:\s.*)?$", RegexOptions.Singleline);

        public WeightData(float amount) : this(amount, UnitOfMessure.Kg)
        {
        }

        public WeightData(float amount, UnitOfMessure unit)
        {
            Amount = amount;
            Unit = unit;
            WeightType = WeightType.Unknown;
        }

        public WeightData(decimal amount, UnitOfMessure unit) : this((float)amount, unit)
        {
        }

        public float Amount { get; set; }
        public UnitOfMessure Unit { get; set; }
        public WeightType WeightType { get; set; }

        public float AmountInKg => Amount * KgPerUnit(Unit);

        public bool IsZero => Amount == 0;

        public WeightData ConvertTo(UnitOfMessure unit)
        {
            return new WeightData(AmountInKg / KgPerUnit(unit), unit) { WeightType = WeightType };
        }

        private static float KgPerUnit(UnitOfMessure unit)
        {
            switch (unit)
            {
                case UnitOfMessure.Lb: return 0.45359237f;
                case UnitOfMessure.Ton: return 907.18474f;
                case UnitOfMessure.Tonne: return 1000f;
                case UnitOfMessure.Gramme: return 0.001f;
                default: return 1f;
            }
        }

        public static bool TryParse(string text, out WeightData weight)
        {
            weight = Zero;
            var m = TextPattern.Match(text ?? string.Empty);
            if (!m.Success) return false;
            var unit = UnitOfMessure.Kg;
            float amount;
            if (!TryParseWeightAmount(m.Groups["amount"].Value, out amount)) return false;
            if (m.Groups["unit"].Length > 0 && !TryParseUnitOfMeasurement(m.Groups["unit"].Value, out unit)) return false;
            weight = new WeightData(amount, unit);
            return true;
        }

        public static bool TryParse(string amount, string unit, out WeightData weight)
        {
            weight = Zero;
            float value;
            UnitOfMessure uom;
            if (!TryParseWeightAmount(amount, out value) || !TryParseUnitOfMeasurement(unit, out uom)) return false;
            weight = new WeightData(value, uom);
            return true;
        }

        /// <summary>
        /// Accepts a sign apart from the digits, e.g. "-   12.5", and thousands commas.
        /// </summary>
        public static bool TryParseWeightAmount(string text, out float amount)
        {
            var s = Regex.Replace(text ?? string.Empty, @"[\s,]", string.Empty);
            return float.TryParse(s, NumberStyles.AllowLeadingSign | NumberStyles.AllowDecimalPoint, CultureInfo.InvariantCulture, out amount);
        }

        /// <summary>
        /// Case-insensitive unit words; anything else (e.g. "M3") gives false and Kg.
        /// </summary>
        public static bool TryParseUnitOfMeasurement(string text, out UnitOfMessure unit)
        {
            unit = UnitOfMessure.Kg;
            switch ((text ?? string.Empty).Trim().ToLowerInvariant())
            {
                case "kg": case "kgs": case "kilo": case "kilogram": case "kilograms":
                    return true;
                case "lb": case "lbs": case "pound": case "pounds":
                    unit = UnitOfMessure.Lb; return true;
                case "t": case "mt": case "tonne": case "tonnes":
                    unit = UnitOfMessure.Tonne; return true;
                case "ton": case "tons": case "tn":
                    unit = UnitOfMessure.Ton; return true;
                case "g": case "gr": case "gram": case "grams": case "gramme": case "grammes":
                    unit = UnitOfMessure.Gramme; return true;
                default:
                    return false;
            }
        }

        public static string GetStandardUomText(UnitOfMessure unit)
        {
            switch (unit)
            {
                case UnitOfMessure.Lb: return "lb";
                case UnitOfMessure.Ton: return "ton";
                case UnitOfMessure.Tonne: return "t";
                case UnitOfMessure.Gramme: return "g";
                default: return "kg";
            }
        }

        /// <summary>
        /// Up to three decimals and the unit, e.g. "12,345.5 kg", or "12345.5 kg" without the
        /// thousands separator.
        /// </summary>
        public static string GetStandardWeightText(WeightData weight, bool thousandsSeparator)
        {
            return weight.Amount.ToString(thousandsSeparator ? "#,##0.###" : "0.###", CultureInfo.InvariantCulture)
                + " " + GetStandardUomText(weight.Unit);
        }

        public override string ToString()
        {
            return GetStandardWeightText(this, false);
        }

        public static WeightData operator +(WeightData a, WeightData b)
        {
            var unit = a.IsZero ? b.Unit : a.Unit;
            return new WeightData(a.ConvertTo(unit).Amount + b.ConvertTo(unit).Amount, unit);
        }

        public static WeightData operator -(WeightData a, WeightData b)
        {
            var unit = a.IsZero ? b.Unit : a.Unit;
            return new WeightData(a.ConvertTo(unit).Amount - b.ConvertTo(unit).Amount, unit);
        }

        public static bool operator >(WeightData a, WeightData b) => a.AmountInKg > b.AmountInKg;
        public static bool operator <(WeightData a, WeightData b) => a.AmountInKg < b.AmountInKg;
        public static bool operator ==(WeightData a, WeightData b) => a.AmountInKg == b.AmountInKg;
        public static bool operator !=(WeightData a, WeightData b) => !(a == b);
        public override bool Equals(object obj) => obj is WeightData && this == (WeightData)obj;
        public override int GetHashCode() => AmountInKg.GetHashCode();
    }

    [Serializable]
    public struct TimedWeightData
    {
        public static readonly TimedWeightData Zero = new TimedWeightData(WeightData.Zero);

        public TimedWeightData(WeightData weight)
        {
            Weight = weight;
            Time = DateTime.Now;
        }

        public WeightData Weight { get; }
        public DateTime Time { get; }
    }

    public class WeightUpdatedEventArgs : EventArgs
    {
        public WeightUpdatedEventArgs(WeightData weight)
        {
            Weight = weight;
        }

        /// <summary>
        /// A field, so a driver can set parts of it in place.
        /// </summary>
        public WeightData Weight;

        public bool IsAccumulatedWeight { get; set; }

        /// <summary>
        /// The indicator reports the load as still moving.
        /// </summary>
        public bool IsMotion { get; set; }
    }
}
