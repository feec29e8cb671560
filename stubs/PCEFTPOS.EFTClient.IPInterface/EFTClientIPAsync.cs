// Stands in for PC-EFTPOS's PCEFTPOS.EFTClient.IPInterface library (not served on NuGet): the asynchronous
// TCP client of a PC-EFTPOS EFT-Client, with the requests, responses and enums the weighbridge code uses.
// Framing on the socket: '#', the whole message's length as 4 digits, a command code, then the fields
// separated by '|'. Requests: M (transaction: type|txnRef|amtPurchase|amtCash|application|autoPrint),
// Y (send key: key), 5 (control panel: type|returnType|cutMode|printMode). Answers: M (transaction:
// success 1/0|responseCode|responseText|stan|rrn|txnRef|amtPurchase), 3 (receipt: prePrint 1/0|line|line...),
// S (display: ok|cancel|yes|no|auth flags 1/0|line|line...), 5 (control panel: success 1/0).
// Amounts are in cents; enums are sent by name.
using System;
using System.Globalization;
using System.Linq;
using System.Net.Sockets;
using System.Runtime.Serialization;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace PCEFTPOS.EFTClient.IPInterface
{
    /// <summary>
    /// Each request class turns itself into a command character followed by '|'-joined fields, with
    /// enums sent by name. Cents converts amounts to whole cents with decimal.Round's default
    /// banker's rounding, so 12.345 becomes 1234. EFTClientIPAsync holds one TcpClient.
    /// WriteRequestAsync prefixes the payload with '#' and a length that also counts those five
    /// header characters, so a 10-character payload goes out as #0015. ReadResponseAsync reads five
    /// characters, then the remainder, and picks the response type from its first character,
    /// falling back to a bare EFTResponse whose Success is false. Cancelling the token disconnects
    /// the socket, and the failed read that follows is rethrown as TaskCanceledException.
    /// </summary>
    public enum LogLevel { Trace, Debug, Info, Warn, Error, Fatal }
    public enum TransactionType { PurchaseCash, CashOut, Refund }
    public enum ReceiptPrintModeType { POSPrinter, EFTClientPrinter, BothPrinters }
    public enum ReceiptCutModeType { DontCut, Cut }
    public enum TerminalApplication { EFTPOS }
    public enum ControlPanelType { Full, Settlement, JournalViewer, PINPadSetup, StatusReport }
    public enum ControlPanelReturnType { Immediately, WhenClosed }
    public enum EFTPOSKey { OkCancel, YesAccept, NoDecline, Authorise }
    public enum LogonType { Standard, RSA, TMS }

    public class LogEventArgs : EventArgs
    {
        public LogLevel LogLevel { get; set; }
        public string Message { get; set; }
    }

    public class ConnectionException : Exception
    {
        public ConnectionException(string message) : base(message) { }
    }

    [DataContract]
    public class EFTBasketItem
    {
        [DataMember(Name = "id")]
        public string Id { get; set; }
    }

    public abstract class EFTRequest
    {
        internal abstract string Encode();
    }

    public class EFTTransactionRequest : EFTRequest
    {
        public TransactionType TxnType { get; set; }
        public string TxnRef { get; set; }
        public decimal AmtPurchase { get; set; }
        public decimal AmtCash { get; set; }
        public ReceiptPrintModeType ReceiptAutoPrint { get; set; }
        public TerminalApplication Application { get; set; }

        internal override string Encode()
        {
            return string.Join("|", "M" + TxnType, TxnRef, EFTClientIPAsync.Cents(AmtPurchase), EFTClientIPAsync.Cents(AmtCash), Application, ReceiptAutoPrint);
        }
    }

    public class EFTSendKeyRequest : EFTRequest
    {
        public EFTPOSKey Key { get; set; }

        internal override string Encode()
        {
            return "Y" + Key;
        }
    }

    public class EFTControlPanelRequest : EFTRequest
    {
        public ControlPanelType ControlPanelType { get; set; }
        public ReceiptCutModeType ReceiptCutMode { get; set; }
        public ReceiptPrintModeType ReceiptPrintMode { get; set; }
        public ControlPanelReturnType ReturnType { get; set; }

        internal override string Encode()
        {
            return string.Join("|", "5" + ControlPanelType, ReturnType, ReceiptCutMode, ReceiptPrintMode);
        }
    }

    public class EFTResponse
    {
        public bool Success { get; set; }
    }

    public class EFTReceiptResponse : EFTResponse
    {
        public bool IsPrePrint { get; set; }
        public string[] ReceiptText { get; set; } = new string[0];
    }

    public class EFTDisplayResponse : EFTResponse
    {
        public string[] DisplayText { get; set; } = new string[0];
        public bool OKKeyFlag { get; set; }
        public bool CancelKeyFlag { get; set; }
        public bool AcceptYesKeyFlag { get; set; }
        public bool DeclineNoKeyFlag { get; set; }
        public bool AuthoriseKeyFlag { get; set; }
    }

    public class EFTTransactionResponse : EFTResponse
    {
        public decimal AmtPurchase { get; set; }
        public string ResponseCode { get; set; }
        public string ResponseText { get; set; }
        public int Stan { get; set; }
        public string RRN { get; set; }
        public string TxnRef { get; set; }
    }

    public class EFTControlPanelResponse : EFTResponse
    {
    }

    public interface IEFTClientIPAsync : IDisposable
    {
        event EventHandler<LogEventArgs> OnLog;
        Task<bool> ConnectAsync(string hostName, int hostPort, bool useSSL, bool useKeepAlive);
        void Disconnect();
        Task<bool> WriteRequestAsync(EFTRequest request, string member = "");
        Task<EFTResponse> ReadResponseAsync(CancellationToken token);
    }

    public class EFTClientIPAsync : IEFTClientIPAsync
    {
        private TcpClient _client;
        private NetworkStream _stream;

        public event EventHandler<LogEventArgs> OnLog;

        internal static string Cents(decimal amount)
        {
            return decimal.ToInt64(decimal.Round(amount * 100)).ToString(CultureInfo.InvariantCulture);
        }

        private void Log(LogLevel level, string message)
        {
            OnLog?.Invoke(this, new LogEventArgs { LogLevel = level, Message = message });
        }

        public async Task<bool> ConnectAsync(string hostName, int hostPort, bool useSSL, bool useKeepAlive)
        {
            Disconnect();
            // The published library can connect over SSL/TLS, whereas this stub throws
            // NotSupportedException whenever useSSL is true, before any socket is opened.
            if (useSSL)
            {
                throw new NotSupportedException("SSL is not supported.");
            }
            _client = new TcpClient();
            await _client.ConnectAsync(hostName, hostPort);
            _client.Client.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.KeepAlive, useKeepAlive);
            _stream = _client.GetStream();
            Log(LogLevel.Info, string.Format("Connected to {0}:{1}", hostName, hostPort));
            return true;
        }

        public void Disconnect()
        {
            _stream?.Dispose();
            _client?.Close();
            _stream = null;
            _client = null;
        }

        public void Dispose()
        {
            Disconnect();
        }

        public async Task<bool> WriteRequestAsync(EFTRequest request, string member = "")
        {
            if (_stream == null)
            {
                throw new ConnectionException("Not connected");
            }
            string payload = request.Encode();
            string message = "#" + (payload.Length + 5).ToString("0000") + payload;
            Log(LogLevel.Debug, string.Format("TX ({0}): {1}", member, message));
            byte[] bytes = Encoding.ASCII.GetBytes(message);
            await _stream.WriteAsync(bytes, 0, bytes.Length);
            return true;
        }

        public async Task<EFTResponse> ReadResponseAsync(CancellationToken token)
        {
            if (_stream == null)
            {
                throw new ConnectionException("Not connected");
            }
            using (token.Register(Disconnect))
            {
                try
                {
                    string header = await ReadExactly(5);
                    int length;
                    if (header[0] != '#' || !int.TryParse(header.Substring(1), out length) || length < 6)
                    {
                        throw new ConnectionException("Invalid message header: " + header);
                    }
                    string message = await ReadExactly(length - 5);
                    Log(LogLevel.Debug, "RX: " + header + message);
                    return Decode(message);
                }
                catch (Exception x) when (token.IsCancellationRequested && !(x is TaskCanceledException))
                {
                    throw new TaskCanceledException("Timed out waiting for the EFT-Client.");
                }
            }
        }

        private async Task<string> ReadExactly(int count)
        {
            var buffer = new byte[count];
            int read = 0;
            while (read < count)
            {
                NetworkStream stream = _stream;
                if (stream == null) throw new ConnectionException("Socket closed");
                int n = await stream.ReadAsync(buffer, read, count - read);
                if (n == 0) throw new ConnectionException("Socket closed");
                read += n;
            }
            return Encoding.ASCII.GetString(buffer);
        }

        private static EFTResponse Decode(string message)
        {
            string[] f = message.Substring(1).Split('|');
            switch (message[0])
            {
                case 'M':
                    return new EFTTransactionResponse
                    {
                        Success = f[0] == "1",
                        ResponseCode = f[1],
                        ResponseText = f[2],
                        Stan = int.Parse(f[3], CultureInfo.InvariantCulture),
                        RRN = f[4],
                        TxnRef = f[5],
                        AmtPurchase = decimal.Parse(f[6], CultureInfo.InvariantCulture) / 100,
                    };
                case '3':
                    return new EFTReceiptResponse { Success = true, IsPrePrint = f[0] == "1", ReceiptText = f.Skip(1).ToArray() };
                case 'S':
                    return new EFTDisplayResponse
                    {
                        Success = true,
                        OKKeyFlag = f[0] == "1", CancelKeyFlag = f[1] == "1", AcceptYesKeyFlag = f[2] == "1", DeclineNoKeyFlag = f[3] == "1", AuthoriseKeyFlag = f[4] == "1",
                        DisplayText = f.Skip(5).ToArray(),
                    };
                case '5':
                    return new EFTControlPanelResponse { Success = f[0] == "1" };
            }
            return new EFTResponse();
        }
    }
}
