/*
 * Stand-in for a PC-EFTPOS EFT-Client with its card terminal, on a loopback TCP port. It speaks the framing
 * stubs/PCEFTPOS.EFTClient.IPInterface documents: '#', the message length as 4 digits (header included), a
 * command code and '|'-separated fields, amounts in cents.
 *   M (transaction: type|txnRef|amtPurchase|amtCash|application|autoPrint) is answered with two display
 *     messages (S), the receipt (3) and the transaction result (M: success|code|text|stan|rrn|txnRef|amtPurchase).
 *   5 (control panel) is answered with 5 (success); Y (a key) is taken and needs no answer.
 * Rule: an amount whose cents are 51 (purchase plus cash, e.g. 12.51) is declined with code 05; every other
 * amount is approved with code 00. STAN counts up from 1.
 * Usage: mono PcEftposClient.exe [port]   (default 2011, the EFT-Client's; 0 picks a free one). Point a
 * PC-EFTPOS terminal's address at 127.0.0.1 and that port. Each transaction is printed; Enter stops it.
 */
using System;
using System.Globalization;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace PcEftposClient
{
    public class PcEftposClientServer : IDisposable
    {
        public const string Rule = "amounts ending in .51 are declined (05 DECLINED), all others approved (00 APPROVED)";

        TcpListener m_listener;
        int m_stan;

        public int Port { get; private set; }

        public event Action<string> Transaction;

        public void Start(int port)
        {
            m_listener = new TcpListener(IPAddress.Loopback, port);
            m_listener.Start();
            Port = ((IPEndPoint)m_listener.LocalEndpoint).Port;
            new Thread(Accept) { IsBackground = true }.Start();
        }

        public void Dispose()
        {
            if (m_listener != null) m_listener.Stop();
            m_listener = null;
        }

        void Accept()
        {
            var listener = m_listener;
            while (true)
            {
                TcpClient client;
                try { client = listener.AcceptTcpClient(); }
                catch (Exception) { return; }
                new Thread(() => Serve(client)) { IsBackground = true }.Start();
            }
        }

        void Serve(TcpClient client)
        {
            using (client)
            using (NetworkStream stream = client.GetStream())
            {
                try
                {
                    string message;
                    while ((message = Read(stream)) != null)
                    {
                        string[] f = message.Substring(1).Split('|');
                        if (message[0] == 'M')
                            DoTransaction(stream, f);
                        else if (message[0] == '5')
                            Write(stream, "51");
                    }
                }
                catch (Exception) { }
            }
        }

        void DoTransaction(NetworkStream stream, string[] f)
        {
            string type = f[0], txnRef = f[1];
            long purchase = long.Parse(f[2], CultureInfo.InvariantCulture), cash = long.Parse(f[3], CultureInfo.InvariantCulture);
            bool approved = (purchase + cash) % 100 != 51;
            int stan = Interlocked.Increment(ref m_stan);
            string rrn = DateTime.Now.ToString("yyMMdd") + stan.ToString("000000");
            string code = approved ? "00" : "05", text = approved ? "APPROVED" : "DECLINED";

            Write(stream, "S0|1|0|0|0|PRESENT CARD|" + Money(purchase + cash));
            Write(stream, "S0|0|0|0|0|PROCESSING|PLEASE WAIT");
            Write(stream, string.Join("|", "30", "PC-EFTPOS STAND-IN", DateTime.Now.ToString("dd/MM/yyyy HH:mm:ss"), type.ToUpperInvariant(),
                "PURCHASE " + Money(purchase), "CASH " + Money(cash), "REF " + txnRef, "STAN " + stan, "RRN " + rrn, code + " " + text));
            Write(stream, string.Join("|", "M" + (approved ? "1" : "0"), code, text, stan.ToString(CultureInfo.InvariantCulture), rrn, txnRef,
                (approved ? purchase : 0).ToString(CultureInfo.InvariantCulture)));
            Transaction?.Invoke(string.Format("{0} {1} purchase {2} cash {3}: {4} {5} (STAN {6})", type, txnRef, Money(purchase), Money(cash), code, text, stan));
        }

        static string Money(long cents)
        {
            return (cents / 100m).ToString("0.00", CultureInfo.InvariantCulture);
        }

        static string Read(NetworkStream stream)
        {
            string header = ReadExactly(stream, 5);
            if (header == null) return null;
            int length;
            if (header[0] != '#' || !int.TryParse(header.Substring(1), out length) || length < 6) return null;
            return ReadExactly(stream, length - 5);
        }

        static string ReadExactly(NetworkStream stream, int count)
        {
            var buffer = new byte[count];
            int read = 0;
            while (read < count)
            {
                int n = stream.Read(buffer, read, count - read);
                if (n == 0) return null;
                read += n;
            }
            return Encoding.ASCII.GetString(buffer);
        }

        static void Write(NetworkStream stream, string payload)
        {
            byte[] bytes = Encoding.ASCII.GetBytes("#" + (payload.Length + 5).ToString("0000") + payload);
            stream.Write(bytes, 0, bytes.Length);
        }

        static void Main(string[] args)
        {
            using (var server = new PcEftposClientServer())
            {
                server.Transaction += t => Console.WriteLine("{0:HH:mm:ss} {1}", DateTime.Now, t);
                server.Start(args.Length > 0 ? int.Parse(args[0]) : 2011);
                Console.WriteLine("PC-EFTPOS EFT-Client stand-in on 127.0.0.1:{0}; {1}. Enter stops it.", server.Port, Rule);
                Console.ReadLine();
            }
        }
    }
}
