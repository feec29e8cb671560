/*
 * Stand-in for the SmartPay cloud (SmartPay Connect, api.smart-connect.cloud) with one card terminal, on a
 * loopback HTTP port; paired registers and transactions are kept in memory.
 *   PUT  /POS/Pairing/{code}  (form: POSRegisterID, POSRegisterName, POSBusinessName, POSVendorName, ...) pairs
 *        the register when {code} is the terminal's pairing code; any other code is refused with an Error.
 *   POST /POS/Transaction     (form: POSRegisterID, POSBusinessName, POSVendorName, TransactionType, AmountTotal,
 *        AmountCash in cents) for Terminal.GetStatus, Acquirer.Logon, Card.Purchase, Card.PurchasePlusCash,
 *        Card.Refund and Journal.ReprintReceipt; only a paired register may transact.
 * Answers are JSON {TransactionId, TransactionTimeStamp, MerchantId, DeviceId, TransactionStatus, Data:{Status,
 * TransactionResult, Result, Function, Receipt, AmountTotal, ...}} or {Error} with status 400.
 * Rule: a total whose cents are 51 (e.g. 12.51) is declined (OK-DECLINED); a refund is declined when it is more
 * than the register's card purchases less its refunds; everything else is accepted (OK-ACCEPTED).
 * Usage: mono SmartPayCloud.exe [port [pairing code]]   (default 8083 and a random 6-digit code; port 0 picks a
 * free one). Set the SmartPay terminal's cloud URL to http://127.0.0.1:<port>/. Enter stops it.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Newtonsoft.Json.Linq;

namespace SmartPayCloud
{
    public class SmartPayCloudServer : IDisposable
    {
        public const string Rule = "totals ending in .51 are declined, refunds above the register's card purchases are declined, all others accepted";

        readonly Dictionary<string, Register> m_registers = new Dictionary<string, Register>();
        HttpListener m_listener;
        int m_count;

        class Register
        {
            public string Name;
            public long Balance;
            public string LastReceipt;
        }

        public SmartPayCloudServer(string pairingCode = null)
        {
            PairingCode = pairingCode ?? new Random().Next(100000, 1000000).ToString(CultureInfo.InvariantCulture);
        }

        public string PairingCode { get; private set; }

        public int Port { get; private set; }

        public event Action<string> Request;

        public void Start(int port)
        {
            if (port == 0)
            {
                var probe = new TcpListener(IPAddress.Loopback, 0);
                probe.Start();
                port = ((IPEndPoint)probe.LocalEndpoint).Port;
                probe.Stop();
            }
            Port = port;
            m_listener = new HttpListener();
            m_listener.Prefixes.Add(string.Format("http://127.0.0.1:{0}/", port));
            m_listener.Start();
            new Thread(Serve) { IsBackground = true }.Start();
        }

        public void Dispose()
        {
            if (m_listener != null) m_listener.Close();
            m_listener = null;
        }

        void Serve()
        {
            var listener = m_listener;
            while (listener != null && listener.IsListening)
            {
                HttpListenerContext context;
                try { context = listener.GetContext(); }
                catch (Exception) { return; }
                JObject answer;
                lock (m_registers)
                {
                    try { answer = Handle(context.Request); }
                    catch (Exception ex) { answer = Error(ex.Message); }
                }
                // A client that has gone, or the server stopping meanwhile, must not end the process.
                try
                {
                    context.Response.StatusCode = answer["Error"] != null ? 400 : 200;
                    byte[] data = Encoding.UTF8.GetBytes(answer.ToString());
                    context.Response.ContentType = "application/json";
                    context.Response.OutputStream.Write(data, 0, data.Length);
                    context.Response.Close();
                }
                catch (Exception ex) when (ex is IOException || ex is ObjectDisposedException || ex is HttpListenerException) { }
            }
        }

        static Dictionary<string, string> ReadForm(HttpListenerRequest request)
        {
            string text = new StreamReader(request.InputStream, Encoding.UTF8).ReadToEnd();
            return text.Split(new[] { '&' }, StringSplitOptions.RemoveEmptyEntries).Select(p => p.Split(new[] { '=' }, 2))
                .ToDictionary(p => Unescape(p[0]), p => p.Length > 1 ? Unescape(p[1]) : "");
        }

        static string Unescape(string s)
        {
            return Uri.UnescapeDataString(s.Replace('+', ' '));
        }

        static JObject Error(string message)
        {
            return new JObject(new JProperty("Error", message));
        }

        JObject Handle(HttpListenerRequest request)
        {
            var form = ReadForm(request);
            string path = request.Url.AbsolutePath, id;
            form.TryGetValue("POSRegisterID", out id);
            if (string.IsNullOrEmpty(id)) return Error("POSRegisterID is missing.");
            if (request.HttpMethod == "PUT" && path.StartsWith("/POS/Pairing/", StringComparison.Ordinal))
            {
                string code = Uri.UnescapeDataString(path.Substring("/POS/Pairing/".Length));
                if (code != PairingCode)
                {
                    Request?.Invoke(string.Format("pairing of register {0} refused: wrong code \"{1}\"", id, code));
                    return Error(string.Format("Pairing code \"{0}\" is not valid for this terminal.", code));
                }
                string name;
                form.TryGetValue("POSRegisterName", out name);
                Register register;
                if (!m_registers.TryGetValue(id, out register)) m_registers[id] = register = new Register();
                register.Name = name;
                Request?.Invoke(string.Format("register {0} (\"{1}\") paired", id, name));
                return Answer("Pairing", "OK-ACCEPTED", null, null);
            }
            if (request.HttpMethod != "POST" || path != "/POS/Transaction") return Error("Unknown request " + request.HttpMethod + " " + path);

            string type, total, cash;
            form.TryGetValue("TransactionType", out type);
            Register reg;
            m_registers.TryGetValue(id, out reg);
            if (type == "Terminal.GetStatus")
            {
                JObject status = Answer(type, "OK-ACCEPTED", null, null);
                status["Data"]["Status"] = reg == null ? "NotPaired" : "Ready";
                return status;
            }
            if (reg == null) return Error(string.Format("Register {0} is not paired with a terminal.", id));
            form.TryGetValue("AmountTotal", out total);
            form.TryGetValue("AmountCash", out cash);
            long amount = string.IsNullOrEmpty(total) ? 0 : long.Parse(total, CultureInfo.InvariantCulture);
            long cashOut = string.IsNullOrEmpty(cash) ? 0 : long.Parse(cash, CultureInfo.InvariantCulture);
            switch (type)
            {
                case "Acquirer.Logon":
                    return Answer(type, "OK-ACCEPTED", null, null);
                case "Journal.ReprintReceipt":
                    return Answer(type, reg.LastReceipt == null ? "FAILED" : "OK-ACCEPTED", reg.LastReceipt, null);
                case "Card.Purchase":
                case "Card.PurchasePlusCash":
                case "Card.Refund":
                    if (amount <= 0 || cashOut < 0 || cashOut > amount) return Error("AmountTotal or AmountCash is not valid.");
                    bool refund = type == "Card.Refund";
                    // Approval here follows two fixed rules: a total whose cents are 51 is
                    // declined, and a refund larger than the register's running card balance is
                    // declined. A real terminal gets its decision from the card's issuer instead.
                    // A declined transaction leaves the balance unchanged but still replaces the
                    // last receipt.
                    bool accepted = refund ? amount <= reg.Balance : amount % 100 != 51;
                    if (accepted) reg.Balance += refund ? -amount : amount - cashOut;
                    string txnId = "SP" + Interlocked.Increment(ref m_count).ToString("000000", CultureInfo.InvariantCulture);
                    string result = accepted ? "OK-ACCEPTED" : "OK-DECLINED";
                    reg.LastReceipt = string.Join("\n", "SMARTPAY STAND-IN", reg.Name, DateTime.Now.ToString("dd/MM/yyyy HH:mm:ss"), type.ToUpperInvariant(),
                        "TOTAL " + Money(amount), "CASH " + Money(cashOut), "TXN " + txnId, accepted ? "APPROVED" : "DECLINED");
                    Request?.Invoke(string.Format("{0} {1} total {2} cash {3}: {4} ({5})", id, type, Money(amount), Money(cashOut), result, txnId));
                    return Answer(type, result, reg.LastReceipt, txnId, total);
            }
            return Error("Unknown TransactionType \"" + type + "\".");
        }

        static string Money(long cents)
        {
            return (cents / 100m).ToString("0.00", CultureInfo.InvariantCulture);
        }

        static JObject Answer(string function, string result, string receipt, string txnId, string amountTotal = null)
        {
            return new JObject(
                new JProperty("TransactionId", txnId),
                new JProperty("TransactionTimeStamp", DateTime.UtcNow.ToString("o")),
                new JProperty("MerchantId", "STANDIN"),
                new JProperty("DeviceId", "STANDIN-1"),
                new JProperty("TransactionStatus", "COMPLETED"),
                new JProperty("Data", new JObject(
                    new JProperty("TransactionResult", result),
                    new JProperty("Result", "OK"),
                    new JProperty("Function", function),
                    new JProperty("Receipt", receipt),
                    new JProperty("AmountTotal", amountTotal))));
        }

        static void Main(string[] args)
        {
            using (var server = new SmartPayCloudServer(args.Length > 1 ? args[1] : null))
            {
                server.Request += t => Console.WriteLine("{0:HH:mm:ss} {1}", DateTime.Now, t);
                server.Start(args.Length > 0 ? int.Parse(args[0]) : 8083);
                Console.WriteLine("SmartPay cloud stand-in on http://127.0.0.1:{0}/; pairing code {1}; {2}. Enter stops it.", server.Port, server.PairingCode, Rule);
                Console.ReadLine();
            }
        }
    }
}
