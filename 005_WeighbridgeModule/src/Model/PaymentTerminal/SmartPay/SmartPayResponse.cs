/*
 * Defines the JSON shape of SmartPay replies and a converter that turns the textual transaction
 * result into an enum. Newtonsoft deserializes a whole reply into SmartPayResponse, with the inner
 * payload in SmartPayResponseData. The JsonConverter attributes send the status, result and
 * function-result strings through custom converters instead of default enum handling.
 * SmartPayTerminal then reads TransactionStatus, Data and Error to build its own result objects.
 */
using Newtonsoft.Json;
using System;

namespace WeighbridgeModule.Model.PaymentTerminal.SmartPay
{
    [Serializable]
    public class SmartPayResponse
    {
        public string TransactionId { get; set; }
        public string TransactionTimeStamp { get; set; }
        public string MerchantId { get; set; }
        public string DeviceId { get; set; }
        [JsonConverter(typeof(SmartPayTransactionStatusEnumConverter))]
        public SmartPayTransactionStatusEnum TransactionStatus { get; set; }
        public SmartPayResponseData Data { get; set; }
        /// <summary>
        /// Besides any value in the JSON, SmartPayTerminal fills this itself when deserialization
        /// yields null. It then holds the HTTP status code and reason phrase.
        /// </summary>
        public string Error { get; set; }
    }
    [Serializable]
    public class SmartPayResponseData
    {
        /// <summary>
        /// This is part of Terminal.GetStatus
        /// </summary>
        public TerminalStatus Status;
        [JsonConverter(typeof(TransactionResultEnumConverter))]
        public TransactionResultEnum TransactionResult { get; set; }
        public string Receipt { get; set; }
        public string RequestId { get; set; }
        public string AcquirerRef { get; set; }
        public string AccountType { get; set; }
        public string Timestamp { get; set; }
        [JsonConverter(typeof(SmartPayFunctionResultConverter))]
        public SmartPayFunctionResult Result { get; set; }
        public string Function { get; set; }
        public string AuthId { get; set; }
        public string CardPan { get; set; }
        public string AmountTotal { get; set; }
        public string Merchant { get; set; }
        public string CardType { get; set; }
        public string TerminalRef { get; set; }
        public string PosData { get; set; }
        public string AmountSurcharge { get; set; }
        public string AmountTip { get; set; }
        /// <summary>
        /// GetStatusAsync compares this with "TERMINAL" to decide whether a Cancelled reply is
        /// really a status answer.
        /// </summary>
        public string StatusType { get; set; }
    }

    public class TransactionResultEnumConverter : Newtonsoft.Json.JsonConverter
    {
        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            // Writes the enum member name, such as OkAccepted, which is what the indented log in
            // ParseReponse shows.
            writer.WriteValue(value.ToString());
        }
        /// <summary>
        /// Accepts only the six known result strings, compared after upper-casing and trimming, so
        /// " ok-declined " gives OkDeclined. Null, empty or any other text yields Unknown rather
        /// than an exception.
        /// </summary>
        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            String value = (string)reader.Value;
            if(!string.IsNullOrEmpty(value))
            {
                value = value.ToUpper().Trim();
                switch(value)
                {
                    case "OK-ACCEPTED":
                        return TransactionResultEnum.OkAccepted;
                    case "OK-DECLINED":
                        return TransactionResultEnum.OkDeclined;
                    case "OK-UNAVAILABLE":
                        return TransactionResultEnum.OkUnavailable;
                    case "CANCELLED":
                        return TransactionResultEnum.Cancelled;
                    case "FAILED":
                        return TransactionResultEnum.Failed;
                    case "FAILED-INTERFACE":
                        return TransactionResultEnum.FailedInterface;
                    default:
                        break;
                }
            }
            return TransactionResultEnum.Unknown;
        }
        public override bool CanConvert(Type objectType)
        {
            return objectType == typeof(System.String);
        }
    }

}
