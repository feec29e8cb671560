/*
 * Keeps one shared SQLite connection for the module. Init opens or creates the database file,
 * creates a table for each model type and installs two Ticket triggers that keep RowVersion
 * increasing. Other code then uses Conn directly or wraps work in RunInTransactionThreadSafe,
 * which serializes transactions through a single lock. Close disposes the connection and sets it
 * to null, so a later Init opens a new one. A debug path starts self-rescheduling timers that
 * bulk-write random DebugItem rows under the same lock, and StopDebugInsert stops the most
 * recently started timer.
 */
using GenLib.Utils;
using MjpegProcessor;
using SQLite;
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using WeighbridgeModule.Model;

namespace WeighbridgeModule.Repository
{
    static class SQLiteDb
    {
        private static readonly String LogSource = "SQLiteDb";

        public static SQLiteConnection Conn { get; private set; }

        private static object _transationLock = new object();

        public static bool Init()
        {
            // Repeated calls return true without touching the database; only after Close has
            // cleared Conn does Init open it again.
            if (Conn != null) return true;

            try
            {
                var dbFile = Path.Combine(Program.AppDataPath, Program.DatabaseFilename);
                Logger.Info(LogSource, string.Format("Creating / opening database at \"{0}\"", dbFile));

                // DateTime values are stored as integer ticks rather than text.
                Conn = new SQLiteConnection(dbFile, storeDateTimeAsTicks:true);
                Logger.Info(LogSource, string.Format("LibVersionNumber: \"{0}\"", Conn.LibVersionNumber));
                
                Conn.CreateTable<SessionInfo>();
                Conn.CreateTable<InvoiceSetting>();
                Conn.CreateTable<Branch>();
                Conn.CreateTable<TermsCode>();
                Conn.CreateTable<User>();
                Conn.CreateTable<Truck>();
                Conn.CreateTable<TruckTrailer>();
                Conn.CreateTable<VehicleClass>();
                Conn.CreateTable<Customer>();
                Conn.CreateTable<Ticket>();
                Conn.CreateTable<SyncInfo>();
                Conn.CreateTable<Photo>();
                Conn.CreateTable<LogItem>();
                Conn.CreateTable<ServiceCode>();
                Conn.CreateTable<ServiceType>();
                Conn.CreateTable<ContainerType>();
                Conn.CreateTable<WasteType>();
                Conn.CreateTable<NoteType>();
                Conn.CreateTable<Suburb>();
                Conn.CreateTable<Vendor>();
                Conn.CreateTable<VendorDisposalRate>();
                Conn.CreateTable<WasteInventory>();
                Conn.CreateTable<Booking>();
                Conn.CreateTable<BillingInfo>();
                Conn.CreateTable<RouteSummary>();
                Conn.CreateTable<DebugItem>();
                Conn.CreateTable<ExtDriver>();
                Conn.CreateTable<ExtDriverInduction>();
                
                // The update trigger fires only when an update leaves RowVersion not above its old
                // value, then sets it to old plus one, so old 4 written as 4 becomes 5, while an
                // update that writes 6 is kept. The insert trigger adds one to the inserted value,
                // so a row inserted with 0 ends at 1.
                var commands = new[]
                {
                    @"DROP TRIGGER IF EXISTS IncreaseRowVersion;",
                    @"
                    CREATE TRIGGER IncreaseRowVersion
                             AFTER UPDATE
                                ON Ticket
                          FOR EACH ROW
                              WHEN NEW.RowVersion <= OLD.RowVersion
                    BEGIN
                        UPDATE Ticket
                           SET RowVersion = OLD.RowVersion + 1
                         WHERE TicketNumber = NEW.TicketNumber;
                    END;
                    ",

                    @"DROP TRIGGER IF EXISTS IncreaseRowVersionOnInsert;",
                    @"
                    CREATE TRIGGER IncreaseRowVersionOnInsert
                             AFTER INSERT
                                ON Ticket
                          FOR EACH ROW
                    BEGIN
                        UPDATE Ticket
                           SET RowVersion = NEW.RowVersion + 1
                         WHERE TicketNumber = NEW.TicketNumber;
                    END;
                    "
                };

                // Each trigger is dropped before it is created, so running Init again replaces the
                // definitions instead of failing on an existing trigger.
                foreach (var cmd in commands)
                {
                    Conn.Execute(cmd);
                }
            }
            catch (Exception e)
            {
                Logger.Error(LogSource, string.Format("Failed to init database: {0}", e.Message));
                return false;
            }

            Logger.Info(LogSource, "Database created succ.");
            return true;
        }
        
        /// <summary>
        /// Executes <see cref="SQLite.SQLiteConnection.RunInTransaction(System.Action)"/> under a lock
        /// </summary>
        /// <param name="action"></param>
        static public void RunInTransactionThreadSafe(Action action, [System.Runtime.CompilerServices.CallerMemberName] string memberName = "")
        {
            // Only callers of this method are serialized; transactions opened on Conn elsewhere do
            // not take this lock.
            lock (_transationLock)
            {
                var t = new System.Diagnostics.Stopwatch();
                t.Start();

                Logger.Debug(LogSource, "TRANSACTION BEGIN ({0}) >>> ", memberName);
                // sqlite-net commits when the action returns and rolls back and rethrows if it
                // throws; the lock statement still releases on the exception.
                Conn.RunInTransaction(action);
                Logger.Debug(LogSource, "TRANSACTION DONE. Took {0} ms. <<<", t.ElapsedMilliseconds);
            }
        }
    
        /// <summary>
        /// Release resources
        /// </summary>
        public static void Close()
        {
            if (Conn != null)
            {
                Conn.Dispose();
                Conn = null;
                Logger.Info(LogSource, "Connection disposed");
            }
        }

        /// <summary>
        /// Clear debug table
        /// </summary>
        public static void ClearDebugTable()
        {
            Conn.DeleteAll<DebugItem>();
        }

        /// <summary>
        /// Stop StartDebugInsert
        /// </summary>
        public static void StopDebugInsert()
        {
            // An empty stack is a no-op, and each call stops only the latest timer that was
            // started, in reverse order of starting.
            if (_debugTimers.Count == 0) return;

            var timer = _debugTimers.Pop();
            if (timer != null)
            {
                // Disabling the timer before disposing it keeps it from being scheduled again.
                timer.Change(-1, -1);
                timer.Dispose();
            }
        }

        private static Stack<Timer> _debugTimers = new Stack<Timer>();
        private static int _debugWriteInterval = 1000; // ms

        /// <summary>
        /// Start inserting debug entries to database
        /// </summary>
        public static void StartDebugInsert()
        {
            // One-shot timer whose callback re-arms itself at the end, so the next run starts one
            // interval after the previous one finished and runs never overlap. An exception before
            // the re-arm step ends the cycle.
            var timer = new Timer((x) =>
            {
                var myTimer = x as Timer;
                var myId = "SQLiteDb " + myTimer.GetHashCode().ToString("X");

                // Ids are drawn from 0 to 99999 and may repeat, so InsertOrReplace overwrites
                // earlier rows and the table holds at most 100000 rows.
                var debugMaxPk = 100000;
                var count = 500;

                var rnd = new Random();
                var items = new List<DebugItem>();

                for (int i = 0; i < count; i++)
                {
                    var iterVal = rnd.Next(0, debugMaxPk);
                    var lastUpdated = DateTime.Now;

                    var item = new DebugItem()
                    {
                        Id = rnd.Next(0, debugMaxPk),
                        Data = iterVal.ToString(),
                        LastUpdatedTime = lastUpdated
                    };

                    items.Add(item);
                }

                Logger.Info(myId, string.Format("** DEBUG Writing {0} debug items...", count));
                var t = new System.Diagnostics.Stopwatch();
                t.Start();
                // Wait until no other transaction is running
                {
                    var waitTime = 0;
                    // Polls every 100 ms, so a logged wait of 3 means roughly 300 ms spent
                    // waiting.
                    while (Conn.IsInTransaction) { waitTime++; Thread.Sleep(100); }
                    if (waitTime > 0) Logger.Info(myId, string.Format("!! DEBUG waited: {0}", waitTime));
                }

                RunInTransactionThreadSafe(() =>
                {
                    foreach (var item in items)
                    {
                        Conn.InsertOrReplace(item);
                    }
                });
                Logger.Info(myId, string.Format("** DEBUG finished writing {0} debug items, took {1} ms.", count, t.ElapsedMilliseconds));

                try
                {
                    // After StopDebugInsert has disposed this timer, Change throws; the exception
                    // is logged, and the cycle ends there.
                    myTimer.Change(_debugWriteInterval, -1);
                }
                catch (Exception ex)
                {
                    Logger.Info(myId, string.Format("err: {0}", ex.Message));
                }
            });

            // First run is 1000 ms from now; a period of -1 means the timer fires once until the
            // callback re-arms it.
            timer.Change(_debugWriteInterval, -1);
            _debugTimers.Push(timer);
        }
	
	    /// <summary>
        /// For escaping string to sqlite sql safe string
        /// </summary>
        /// <param name="s"></param>
        /// <returns></returns>
        public static string Escape(string s)
        {
            // Null and empty input both give an empty string.
            if (string.IsNullOrEmpty(s)) return string.Empty;

            // Doubles each single quote, so it's becomes it''s, which is only valid inside a
            // single-quoted SQL literal.
            return s.Replace("'", "''");
        }
    }
    
    [Serializable]
    public class DebugItem
    {
        /// <summary>
        /// InsertOrReplace in the debug writer matches rows on this key.
        /// </summary>
        [PrimaryKey]
        [Unique]
        public int Id { get; set; }
        public string Data { get; set; }

        public DateTime? LastUpdatedTime { get; set; }
    }
}
