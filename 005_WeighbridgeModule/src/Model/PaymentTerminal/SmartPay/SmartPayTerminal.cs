/*
 * Talks to the SmartPay cloud REST API for one POS register, sending form-encoded requests over a
 * lazily created HttpClient and turning the JSON replies into TransactionResult or
 * TerminalStatusResult objects. Instances come from Create, which copies the register settings and
 * URL. Each request method calls InitHttpClient first, builds its fields starting from
 * GetMandatoryFields, sends them and hands the reply to ParseReponse. Exceptions inside the try
 * blocks become Unknown results carrying the exception message, while invalid amounts throw before
 * any request is made. Dispose drops the client, and the next request creates a new one.
 */
using GenLib.Utils;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using WeighbridgeModule.Config.PaymentTerminal;
using WeighbridgeModule.Utils;

namespace WeighbridgeModule.Model.PaymentTerminal.SmartPay
{
    public class LoggingHandler : DelegatingHandler
    {
        public LoggingHandler(HttpMessageHandler innerHandler)
            : base(innerHandler)
        {
        }

        /// <summary>
        /// Prints the request and its body to the console, awaits the inner handler, then prints
        /// the response and its body before returning the response unchanged.
        /// </summary>
        protected async override Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, System.Threading.CancellationToken cancellationToken)
        {
            Console.WriteLine("Request:");
            Console.WriteLine(request.ToString());
            if (request.Content != null)
            {
                Console.WriteLine(await request.Content.ReadAsStringAsync());
            }
            Console.WriteLine();

            HttpResponseMessage response = await base.SendAsync(request, cancellationToken);
            Console.WriteLine("Response:");
            Console.WriteLine(response.ToString());
            if (response.Content != null)
            {
                string body = await response.Content.ReadAsStringAsync();
                Console.WriteLine(body);
            }
            Console.WriteLine();

            return response;
        }
    }

    public class SmartPayTerminal : IPaymentTerminal, IDisposable
    {
        private static readonly string LogSource = "SmartPayTerminal";
        private static readonly string TransactionPath = "/POS/Transaction";

        private HttpClient m_httpClient;

        /// <summary>
        /// Protected so that instances are built through Create, which replaces this default Url
        /// with the value from settings.
        /// </summary>
        protected SmartPayTerminal()
        {
            Url = "https://api.smart-connect.cloud/";
        }

        /// <summary>
        /// Prefers the configured register name and falls back to "SmartPay" when the name is null,
        /// empty or whitespace.
        /// </summary>
        public string GetName()
        {
            if(!string.IsNullOrWhiteSpace(RegisterInfo.Name))
            {
                return RegisterInfo.Name;
            }
            return "SmartPay";
        }
        public string Url { get; set; }

        /// <summary>
        /// Creates the client only once, so BaseAddress is taken from Url at first use. Changing
        /// Url later has no effect until Dispose clears the client.
        /// </summary>
        private void InitHttpClient()
        {
            if (m_httpClient == null)
            {
                Logger.Info(LogSource, string.Format("Creating HttpClient with URL \"{0}\".", Url));
                m_httpClient = new HttpClient(new HttpLoggingHandler(new HttpClientHandler()));
                m_httpClient.BaseAddress = new Uri(Url);
            }
        }

        /// <summary>
        /// Returns null instead of throwing when settings or its Register is missing, so callers
        /// must check the result before using it.
        /// </summary>
        public static SmartPayTerminal Create(SmartPayPosSettings settings)
        {
            if(settings == null || settings.Register == null)
            {
                Logger.Warn(LogSource, string.Format("Unable to create SmartPayTerminal because setting is empty."));
                return null;
            }

            return new SmartPayTerminal { RegisterInfo = settings.Register, Url = settings.Url };
        }

        public SmartPayRegister RegisterInfo { get; private set; }

        /// <summary>
        /// Every request carries the register ID, business name and vendor name. TransactionType is
        /// added only for a non-empty argument, which lets PairAsync pass null to leave it out. A
        /// fresh dictionary is returned on each call, so callers can add fields freely.
        /// </summary>
        private Dictionary<string, string> GetMandatoryFields(string transactionType)
        {
            SmartPayRegister info = RegisterInfo;
            Dictionary<string, string> values = new Dictionary<string, string>();
            values["POSRegisterID"] = info.RegisterID;
            values["POSBusinessName"] = info.BusinessName;
            values["POSVendorName"] = info.VendorName;
            if(!string.IsNullOrEmpty(transactionType))
            {
                values["TransactionType"] = transactionType;
            }
            return values;
        }

        /// <summary>
        /// Blocks while reading the body, then deserializes it. When deserialization yields null,
        /// it returns a response whose Error holds the status code and reason phrase, such as
        /// "Error (StatusCode: 404, Message: "Not Found")", so callers never get null. Otherwise
        /// the parsed object is logged as indented JSON.
        /// </summary>
        private SmartPayResponse ParseReponse(HttpResponseMessage response)
        {
            string strResult = response.Content.ReadAsStringAsync().Result;

            SmartPayResponse result = JsonConvert.DeserializeObject<SmartPayResponse>(strResult);
            if (result == null)
            {
                string msg = string.Format(@"Error (StatusCode: {0}, Message: ""{1}"")", (int)response.StatusCode, response.ReasonPhrase);
                Logger.Warn(LogSource, string.Format("{0}\nResult:\"{1}\"\n", msg, strResult));
                result = new SmartPayResponse { Error = msg };
            }
            else
            {
                string resultJson = JsonConvert.SerializeObject(result, Newtonsoft.Json.Formatting.Indented);
                Logger.Info(LogSource, string.Format("ParseResponse: \n{0}", resultJson));
            }

            return result;
        }

        /// <summary>
        /// Registers this POS with a terminal by PUTting the register details to a path that embeds
        /// the pairing code. The outcome comes from Data.TransactionResult, or is Unknown when the
        /// reply has no Data.
        /// </summary>
        public async Task<TransactionResult> PairAsync(string pairingCode)
        {
            InitHttpClient();

            SmartPayRegister info = this.RegisterInfo;
            Dictionary<string, string> values = GetMandatoryFields(null);
            values["POSRegisterName"] = info.Name;
            values["Address"] = info.Address;
            values["City"] = info.City;
            values["State"] = info.State;
            values["ZipCode"] = info.ZipCode;
            values["Email"] = info.Email;
            values["Phone"] = info.Phone;

            try
            {
                HttpContent content = new FormUrlEncodedContent(values);
                string url = string.Format("/POS/Pairing/{0}", pairingCode);
                HttpResponseMessage response = await m_httpClient.PutAsync(url, content);
                SmartPayResponse result = ParseReponse(response);

                return new TransactionResult(result.Data == null ? TransactionResultEnum.Unknown : result.Data.TransactionResult, result.Error, result);
            }
            catch (Exception ex)
            {
                return new TransactionResult(TransactionResultEnum.Unknown, ex.Message, ex);
            }
        }

        /// <summary>
        /// Asks the terminal for its state and caches it in CurrentStatus. If an exception occurs,
        /// the cached value is left unchanged and Unknown is returned instead.
        /// </summary>
        public async Task<TerminalStatusResult> GetStatusAsync()
        {
            InitHttpClient();

            Dictionary<string, string> values = GetMandatoryFields("Terminal.GetStatus");
            HttpContent content = new FormUrlEncodedContent(values);

            try
            {
                HttpResponseMessage response = await m_httpClient.PostAsync(TransactionPath, content);
                SmartPayResponse result = ParseReponse(response);

                // Special case here
                if (result.TransactionStatus == SmartPayTransactionStatusEnum.Completed && result.Data != null && result.Data.TransactionResult == TransactionResultEnum.Cancelled && result.Data.StatusType == "TERMINAL")
                {
                    // A completed, Cancelled reply whose StatusType is "TERMINAL" is read as a
                    // status answer. A function result of Ok means Ready and anything else means
                    // Offline, and either value overwrites the Status parsed from the JSON.
                    if(result.Data.Result == SmartPayFunctionResult.Ok)
                    {
                        result.Data.Status = TerminalStatus.Ready;
                    }
                    else
                    {
                        result.Data.Status = TerminalStatus.Offline;
                    }
                }
                // A reply without Data gives Unknown even when Error is also null.
                CurrentStatus = result.Data == null ? TerminalStatus.Unknown : result.Data.Status;
                return new TerminalStatusResult(CurrentStatus, result.Error);
            }
            catch(Exception ex)
            {
                return new TerminalStatusResult(TerminalStatus.Unknown, ex.Message);
            }
        }

        public TerminalStatus CurrentStatus { get; private set; }

        public async Task<string> LogonAsync()
        {
            InitHttpClient();
            Dictionary<string, string> values = GetMandatoryFields("Acquirer.Logon");
            HttpContent content = new FormUrlEncodedContent(values);
            string url = string.Format(TransactionPath, content);
            HttpResponseMessage response = await m_httpClient.PostAsync(url, content);
            return null;
        }

        /// <summary>
        /// Converts to cents and truncates toward zero, so 12.345 becomes 1234.5 and then "1234",
        /// and 10.00 becomes "1000".
        /// </summary>
        private string GetFormattedAmount(decimal amount)
        {
            return ((int)(amount * 100)).ToString();
        }

        private async Task<string> SimulatePayment()
        {
            var rnd = new Random();
            await Task.Delay(rnd.Next(1, 3) * 1000);
            if (rnd.Next(10) > 3)
            {
                return null;
            }
            return "Testing error.";
        }

        /// <summary>
        /// Logs the target and each form field at debug level before a transaction is sent.
        /// </summary>
        private void LogDebugInfo(string path, Dictionary<string, string> values)
        {
            StringBuilder sb = new StringBuilder();
            sb.AppendLine(string.Format(@"PATH: ""{0}/{1}""", Url, path));
            foreach(var v in values)
            {
                sb.AppendLine(string.Format("\t{0}=\"{1}\"", v.Key, v.Value));
            }
            Logger.Debug(LogSource, string.Format("Sending request:\n{0}", sb.ToString()));
        }

        /// <summary>
        /// Shared by the purchase, refund and reprint calls, which must already have called
        /// InitHttpClient. transRef and the server's TransactionId are copied into the result only
        /// when a reply was parsed, not on the exception path.
        /// </summary>
        private async Task<TransactionResult> DoTransactionAsync(string transRef, Dictionary<string, string> values)
        {
            LogDebugInfo(TransactionPath, values);
            try
            {
                HttpContent content = new FormUrlEncodedContent(values);
                HttpResponseMessage response = await m_httpClient.PostAsync(TransactionPath, content);
                SmartPayResponse result = ParseReponse(response);

                return new TransactionResult(result.Data == null ? TransactionResultEnum.Unknown : result.Data.TransactionResult, result.Error, result) { TransactionRef = transRef, TransactionId = result.TransactionId };
            }
            catch (Exception ex)
            {
                return new TransactionResult(TransactionResultEnum.Unknown, ex.Message, ex);
            }
        }

        public async Task<TransactionResult> PurchaseByCardAsync(string transRef, decimal amountTotal)
        {
            // Validation throws before any client setup or request, unlike network failures, which
            // come back as results.
            if (amountTotal <= 0) { throw new ArgumentOutOfRangeException("amount must be positive."); }

            InitHttpClient();
            Dictionary<string, string> values = GetMandatoryFields("Card.Purchase");
            values["AmountTotal"] = GetFormattedAmount(amountTotal);
            
            return await DoTransactionAsync(transRef, values);
        }

        public async Task<TransactionResult> PurchaseByCardAndCashAsync(string transRef, decimal amountTotal, decimal amountCash)
        {
            if (amountTotal <= 0) { throw new ArgumentOutOfRangeException("amountTotal must be positive."); }
            if (amountCash <= 0) { throw new ArgumentOutOfRangeException("amountCash must be positive."); }
            // Equal amounts pass this check, so the whole total may be cash. For example, a total
            // of 50 with cash of 20 sends AmountTotal "5000" and AmountCash "2000".
            if (amountTotal < amountCash) { throw new ArgumentOutOfRangeException("amountTotal must be greater than amountCash."); }

            InitHttpClient();
            Dictionary<string, string> values = GetMandatoryFields("Card.PurchasePlusCash");
            values["AmountTotal"] = GetFormattedAmount(amountTotal);
            values["AmountCash"] = GetFormattedAmount(amountCash);
            
            return await DoTransactionAsync(transRef, values);
        }

        public async Task<TransactionResult> RefundAsync(string transRef, decimal amount)
        {
            if (amount <= 0) { throw new ArgumentOutOfRangeException("amount must be positive."); }

            InitHttpClient();
            Dictionary<string, string> values = GetMandatoryFields("Card.Refund");
            values["AmountTotal"] = GetFormattedAmount(amount);

            return await DoTransactionAsync(transRef, values);
        }

        /// <summary>
        /// Sends only the mandatory fields with the Journal.ReprintReceipt type. transRef is not
        /// sent and only ends up on the returned result.
        /// </summary>
        public async Task<TransactionResult> ReprintReceipt(string transRef)
        {
            InitHttpClient();
            Dictionary<string, string> values = GetMandatoryFields("Journal.ReprintReceipt");

            return await DoTransactionAsync(transRef, values);
        }

        /// <summary>
        /// Nulling the field makes a second call do nothing, and a later request rebuilds the
        /// client through InitHttpClient.
        /// </summary>
        public void Dispose()
        {
            if (m_httpClient != null)
            {
                m_httpClient.Dispose();
                m_httpClient = null;
                Logger.Info(LogSource, "HttpClient is disposed.");
            }
        }
    }
}
