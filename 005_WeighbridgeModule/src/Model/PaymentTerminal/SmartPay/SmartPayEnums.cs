/*
 * Maps the terminal's transaction status and function result texts onto enums through Json.NET
 * converters. A text that is not recognised becomes Unknown rather than failing to deserialize.
 */
using System;
using Newtonsoft.Json;

namespace WeighbridgeModule.Model.PaymentTerminal.SmartPay
{
    /// <summary>
    /// SmartPay's TransactionStatus ("COMPLETED", ...).
    /// </summary>
    public enum SmartPayTransactionStatusEnum
    {
        /// <summary>
        /// 0, so a value that is never set reads as Unknown.
        /// </summary>
        Unknown = 0,
        Completed,
    }

    /// <summary>
    /// SmartPay's Data.Result ("OK", ...).
    /// </summary>
    public enum SmartPayFunctionResult
    {
        Unknown = 0,
        Ok,
    }

    /// <summary>
    /// Reads SmartPay's status text; any other text is Unknown.
    /// </summary>
    public class SmartPayTransactionStatusEnumConverter : JsonConverter
    {
        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            // Writes the enum name, such as "Completed", which ReadJson still accepts because it
            // ignores case.
            writer.WriteValue(value.ToString());
        }

        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            string value = Convert.ToString(reader.Value);
            // Trimmed and compared ignoring case, so " completed " gives Completed; a null token
            // becomes an empty string and gives Unknown.
            return string.Equals(value?.Trim(), "COMPLETED", StringComparison.OrdinalIgnoreCase) ? SmartPayTransactionStatusEnum.Completed : SmartPayTransactionStatusEnum.Unknown;
        }

        public override bool CanConvert(Type objectType)
        {
            // Claims string targets, not the enum.
            return objectType == typeof(string);
        }
    }

    /// <summary>
    /// Reads SmartPay's function result text; any other text is Unknown.
    /// </summary>
    public class SmartPayFunctionResultConverter : JsonConverter
    {
        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            writer.WriteValue(value.ToString());
        }

        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            string value = Convert.ToString(reader.Value);
            // "ok" or " OK " gives Ok; any other text gives Unknown.
            return string.Equals(value?.Trim(), "OK", StringComparison.OrdinalIgnoreCase) ? SmartPayFunctionResult.Ok : SmartPayFunctionResult.Unknown;
        }

        public override bool CanConvert(Type objectType)
        {
            return objectType == typeof(string);
        }
    }
}
