/*
 * The driver's session: who is logged in with which truck, route and run date, since when, and the
 * server's session key that marks the queued requests of this session. StoreLoginDetail keeps the
 * login request's values and the login reply's (session key "s", truck not empty "NotEmp");
 * StoreRouteDetail keeps the route reply's route, shift and job numbers. SaveSession writes the
 * session to session.xml.txt and the run's tables to run.xml.txt in General.DataPath and Restore
 * reads them back, so a session survives a restart (CanResume says whether it may be picked up
 * again). SetQueue hands the session key to the server queue. Clear ends the session, with true also the run's data, and raises OnClear.
 */
using System;
using System.Collections;
using System.Data;
using System.IO;
using GenLib.Threads;
using GenLib.Utils;

namespace RMSLib.App
{
    public class aSession
    {
        private static readonly string LogSource = "aSession";
        private const string FileName = "session.xml.txt";
        private const string RunFileName = "run.xml.txt";
        /// <summary>
        /// Device-added jobs are numbered from here on, so their numbers have at least three digits.
        /// </summary>
        private const int FirstJobNumber = 900;

        public delegate void OnClearDelegate();
        public static event OnClearDelegate OnClear;

        public static bool HasActiveSession = false;
        public static bool HasLoggedIn = false;
        public static bool CanResume = false;
        public static bool TruckNotEmpty = false;
        public static string SessionKey = "";
        public static string DriverID = "";
        public static string DriverPIN = "";
        public static string TruckNumber = "";
        public static string StartOdometer = "";
        public static string RouteNumber = "";
        public static string ShiftNumber = "";
        public static string JobNumber = "";
        public static string Version = "";
        public static DateTime RunDate = DateTime.MinValue;
        public static int RunDateOffset = 0;
        public static DateTime LoginTime = DateTime.MinValue;
        private static int _iLastJobNumber = FirstJobNumber - 1;

        /// <summary>
        /// Keeps the values the login was sent with (DrvId, PIN, VehNo, Odom, RD, RDInc, RteNo,
        /// ShfNo) and the session key and truck state of the reply.
        /// </summary>
        public static void StoreLoginDetail(Hashtable pht, XmlLib pxlReply)
        {
            DriverID = Text(pht, "DrvId");
            DriverPIN = Text(pht, "PIN");
            TruckNumber = Text(pht, "VehNo");
            StartOdometer = Text(pht, "Odom");
            if (pht.ContainsKey("RteNo")) RouteNumber = Text(pht, "RteNo");
            if (pht.ContainsKey("ShfNo")) ShiftNumber = Text(pht, "ShfNo");
            RunDate = Text(pht, "RD") != "" ? General.FromProgressDateTime(Text(pht, "RD")) : DateTime.MinValue;
            int.TryParse(Text(pht, "RDInc"), out RunDateOffset);

            SessionKey = pxlReply.GetXmlAttribute("s") ?? "";
            TruckNotEmpty = pxlReply.GetXmlAttribute("NotEmp") == "T";
            HasLoggedIn = true;
        }

        /// <summary>
        /// Keeps the route, shift and job numbers of a route reply (attributes RteNo, ShfNo, JobNo);
        /// an attribute the reply lacks leaves its value as it was.
        /// </summary>
        public static void StoreRouteDetail(XmlLib pxlRoute)
        {
            string s = pxlRoute.GetXmlAttribute("RteNo");
            if (!string.IsNullOrEmpty(s)) RouteNumber = s;
            s = pxlRoute.GetXmlAttribute("ShfNo");
            if (!string.IsNullOrEmpty(s)) ShiftNumber = s;
            s = pxlRoute.GetXmlAttribute("JobNo");
            if (!string.IsNullOrEmpty(s)) JobNumber = s;
        }

        /// <summary>
        /// Records the application version the session ends with.
        /// </summary>
        public static void StoreVersion()
        {
            if (GenLib.Environment.MainAssembly != null)
                Version = GenLib.Environment.MainAssembly.GetName().Version.ToString();
        }

        public static int GetNextJobNumber()
        {
            _iLastJobNumber++;
            SaveSession();
            return _iLastJobNumber;
        }

        public static void SaveSession(bool pbCanResume)
        {
            CanResume = pbCanResume;
            SaveSession();
        }

        public static void SaveSession()
        {
            DataTable dt = NewTable();
            dt.Rows.Add(SessionKey, DriverID, DriverPIN, TruckNumber, StartOdometer, RouteNumber, ShiftNumber, JobNumber,
                Version, General.ToProgressDateTime(RunDate), RunDateOffset, General.ToProgressDateTime(LoginTime),
                TruckNotEmpty, CanResume, _iLastJobNumber);
            try
            {
                dt.WriteXml(General.DataPath + FileName, XmlWriteMode.WriteSchema);
                DataSet ds = new DataSet("run");
                DataTable[] tables = RunTables();
                for (int i = 0; i < tables.Length; i++)
                {
                    DataTable copy = tables[i].Copy();
                    copy.TableName = "t" + i;
                    ds.Tables.Add(copy);
                }
                ds.WriteXml(General.DataPath + RunFileName, XmlWriteMode.WriteSchema);
            }
            catch (Exception ex)
            {
                Log.Add("Unable to save the session: " + ex.Message, LogSource);
            }
        }

        /// <summary>
        /// Reads the saved session back; returns false (and changes nothing) when there is none.
        /// </summary>
        public static bool Restore()
        {
            string sFile = General.DataPath + FileName;
            if (!File.Exists(sFile))
                return false;
            DataTable dt = NewTable();
            try
            {
                dt.ReadXml(sFile);
            }
            catch (Exception ex)
            {
                Log.Add("Unable to read the saved session: " + ex.Message, LogSource);
                return false;
            }
            if (dt.Rows.Count == 0)
                return false;

            DataRow dr = dt.Rows[0];
            SessionKey = dr["SessionKey"].ToString();
            DriverID = dr["DriverID"].ToString();
            DriverPIN = dr["DriverPIN"].ToString();
            TruckNumber = dr["TruckNumber"].ToString();
            StartOdometer = dr["StartOdometer"].ToString();
            RouteNumber = dr["RouteNumber"].ToString();
            ShiftNumber = dr["ShiftNumber"].ToString();
            JobNumber = dr["JobNumber"].ToString();
            Version = dr["Version"].ToString();
            RunDate = General.FromProgressDateTime(dr["RunDate"].ToString());
            RunDateOffset = (int)dr["RunDateOffset"];
            LoginTime = General.FromProgressDateTime(dr["LoginTime"].ToString());
            TruckNotEmpty = (bool)dr["TruckNotEmpty"];
            CanResume = (bool)dr["CanResume"];
            _iLastJobNumber = (int)dr["LastJobNumber"];
            HasLoggedIn = SessionKey != "";

            DataSet ds = new DataSet();
            try
            {
                if (File.Exists(General.DataPath + RunFileName))
                    ds.ReadXml(General.DataPath + RunFileName, XmlReadMode.ReadSchema);
            }
            catch (Exception ex)
            {
                Log.Add("Unable to read the saved run: " + ex.Message, LogSource);
            }
            DataTable[] tables = RunTables();
            for (int i = 0; i < tables.Length; i++)
            {
                if (!ds.Tables.Contains("t" + i))
                    continue;
                tables[i].Clear();
                foreach (DataRow row in ds.Tables["t" + i].Rows)
                    tables[i].ImportRow(row);
                tables[i].AcceptChanges();
            }
            if (ds.Tables.Count > 0)
                AppVars.RefreshStops();
            return true;
        }

        /// <summary>
        /// Ends the session: forgets its values and the saved file; with pbClearRunData also empties
        /// the run's tables (stops, bins, tips, fuel, messages, notes, tags, tip sites, sections). Raises OnClear.
        /// </summary>
        public static void Clear(bool pbClearRunData)
        {
            HasActiveSession = false;
            HasLoggedIn = false;
            CanResume = false;
            TruckNotEmpty = false;
            SessionKey = DriverID = DriverPIN = TruckNumber = StartOdometer = "";
            RouteNumber = ShiftNumber = JobNumber = "";
            RunDate = DateTime.MinValue;
            RunDateOffset = 0;
            LoginTime = DateTime.MinValue;
            _iLastJobNumber = FirstJobNumber - 1;
            try
            {
                File.Delete(General.DataPath + FileName);
                File.Delete(General.DataPath + RunFileName);
            }
            catch (Exception ex)
            {
                Log.Add("Unable to delete the saved session: " + ex.Message, LogSource);
            }

            if (pbClearRunData)
            {
                foreach (DataTable dt in RunTables())
                    dt.Clear();
            }

            OnClearDelegate handler = OnClear;
            if (handler != null)
                handler();
        }

        public static void SetQueue()
        {
            SetQueue(true);
        }

        /// <summary>
        /// Hands this session's key to the queue. false sends the queue without wanting the
        /// server's replies (o=F), as when an old session's queue is closed; true wants them.
        /// </summary>
        public static void SetQueue(bool pbWantReplies)
        {
            tQueue.SessionKey = SessionKey;
            tQueue.IgnoreServerResponse = !pbWantReplies;
        }

        /// <summary>
        /// The run's tables: stops, bins, tips, fuel, messages, notes, tags and lifted bins, and the
        /// tip sites and sections of the run reply, which a resumed run gets from no login.
        /// </summary>
        private static DataTable[] RunTables()
        {
            return new[] { AppVars.dataStops.DataTable, AppVars.dataBins.DataTable, AppVars.dataTip.DataTable,
                AppVars.dataFuel.DataTable, AppVars.dataMsgDispatch.DataTable, AppVars.dataMsgTruck.DataTable,
                AppVars.dataNotes.DataTable, AppVars.dataRfidTag.DataTable, AppVars.BinItems.DataTable,
                AppVars.dataTipLocations.DataTable, AppVars.dataSections.DataTable };
        }

        private static string Text(Hashtable pht, string psKey)
        {
            return pht.ContainsKey(psKey) && pht[psKey] != null ? pht[psKey].ToString() : "";
        }

        private static DataTable NewTable()
        {
            DataTable dt = new DataTable("session");
            foreach (string s in new[] { "SessionKey", "DriverID", "DriverPIN", "TruckNumber", "StartOdometer", "RouteNumber",
                "ShiftNumber", "JobNumber", "Version", "RunDate" })
                dt.Columns.Add(s, typeof(string));
            dt.Columns.Add("RunDateOffset", typeof(int));
            dt.Columns.Add("LoginTime", typeof(string));
            dt.Columns.Add("TruckNotEmpty", typeof(bool));
            dt.Columns.Add("CanResume", typeof(bool));
            dt.Columns.Add("LastJobNumber", typeof(int));
            return dt;
        }
    }
}
