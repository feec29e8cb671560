namespace GenLib.Threads
{
    #region Using Directives
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Threading;
    using System.Xml;

    using GenLib.ElvoRix;
    using GenLib.Utils;
    using System.Data;
    #endregion

    /// <summary>
    /// Queue control class
    /// </summary>
    public class tQueue
    {
        #region Fields

        /// <summary>
        /// Tag passed with every log entry so queue messages can be filtered from the shared log.
        /// </summary>
        private static readonly string LogSource = "Queue";
        private static string _sLastResponse = "";
        private static bool _bSendingQ = false;
        private static bool _bIgnoreChanged = false;
        private static bool _bHasChanged = false;

        // generated queue ID items
        private static string _sCurrentID = "";
        /// <summary>
        /// Counter appended to the timestamp in GetItemID; it restarts at 100 whenever the
        /// timestamp part changes, so suffixes always have three digits.
        /// </summary>
        private static int _iCurrentIDCount = 0;

        // Store (for restore) and load queue
        private static string _sQFile = Utils.General.DataPath + "queue.xml.txt";
        /// <summary>
        /// Previous copy of the queue file; StoreQueue moves the current file here before writing,
        /// and LoadQueue falls back to it when the main file fails to load.
        /// </summary>
        private static string _sQBakFile = Utils.General.DataPath + "queue.bak.xml.txt";

        /// <summary>
        /// Both tables are created on first access by RequestQTable and ResponseQTable; never read
        /// these fields directly or they may still be null.
        /// </summary>
        private static DataTable _dtRequestQ;
        private static DataTable _dtResponseQ;
        private static string _queryStringPrefixWithoutSessionKey;

        // Auto-send options
        private static int _iAttemptNumber = -1;
        private static bool _bQueueAbort = false;

        /// <summary>
        /// Serialises whole send, sync and remove operations; DoSendQueue re-enters it from
        /// SendQueue, which works because Monitor locks are reentrant on one thread.
        /// </summary>
        private static readonly object _qLock = new object();
        private static readonly object _oSQLock = new object();
        private static readonly object _oSULock = new object();
        private static readonly object _oQSLock = new object();
        private static readonly object _oRSQLock = new object();
        private static readonly object _oRQQLock = new object();
        private static readonly object _oDSQLock = new object();
        private static readonly object _oANLock = new object();
        private static readonly object _oQALock = new object();
        private static readonly object _oQIgnLock = new object();
        private static readonly object _oQIDLock = new object();

        /// <summary>
        /// When false, DoAddRequest drops every new request except "ack", so the server can still
        /// be told which replies arrived.
        /// </summary>
        private static bool _acceptNewRequests = true;

        /// <summary>
        /// Session key sent with each queue transmission
        /// </summary>
        public static string SessionKey = string.Empty;

        /// <summary>
        /// Tell the server that no response is expected
        /// </summary>
        public static bool IgnoreServerResponse = false;

        #endregion

        #region Events
        /// <summary>
        /// Begin Send Queue Event
        /// </summary>
        public delegate void PreSendDelegate();

        /// <summary>
        /// End Send Queue Event
        /// </summary>
        public delegate void PostSendDelegate();

        /// <summary>
        /// Queue content has changed Event
        /// </summary>
        public delegate void QueueChangedDelegate();

        /// <summary>
        /// Begin Send Queue Event
        /// </summary>
        public static event PreSendDelegate PreSend;

        /// <summary>
        /// End Send Queue Event
        /// </summary>
        public static event PostSendDelegate PostSend;

        /// <summary>
        /// Queue content has changed Event
        /// </summary>
        public static event QueueChangedDelegate QueueChanged;

        #endregion

        #region Properties
        /// <summary>
        /// Requests queue table
        /// </summary>
        public static DataTable RequestQTable
        {
            // The column order here is the positional layout used by every ItemArray in this
            // class; DoAddRequest passes ten values in this order, so adding or moving a column
            // means changing those arrays too.
            get
            {
                lock (_oRQQLock)
                {
                    if (_dtRequestQ == null)
                    {
                        _dtRequestQ = new DataTable("request");
                        _dtRequestQ.Columns.Add("queueid", typeof(string));
                        _dtRequestQ.Columns.Add("process", typeof(string));
                        _dtRequestQ.Columns.Add("params", typeof(string));
                        _dtRequestQ.Columns.Add("sendcount", typeof(int));
                        _dtRequestQ.Columns.Add("dtlastsent", typeof(DateTime));
                        _dtRequestQ.Columns.Add("syn", typeof(bool));
                        _dtRequestQ.Columns.Add("ack", typeof(bool));
                        _dtRequestQ.Columns.Add("sendfunc", typeof(string));
                        _dtRequestQ.Columns.Add("sfdata", typeof(string));
                        _dtRequestQ.Columns.Add("noSessionKey", typeof(bool));
                    }
                    return _dtRequestQ;
                }
            }
        }

        /// <summary>
        /// Also clears the whole response table and rewrites the queue file, because
        /// DoRemoveRequests does both.
        /// </summary>
        public static void RemoveRequestsGotAck()
        {
            DoRemoveRequests("ack=true", "CleanQueue");
        }

        public static bool AcceptNewRequests
        {
            get
            {
                return _acceptNewRequests;
            }

            set
            {
                _acceptNewRequests = value;
                Log.Add($"{nameof(AcceptNewRequests)}={_acceptNewRequests}", LogSource);
            }
        }

        /// <summary>
        /// Deletes rows matching a DataView row filter, clears all responses, then saves. Rows are
        /// only marked deleted inside the loop and physically removed by AcceptChanges, so the view
        /// being enumerated is not changed underneath the loop.
        /// </summary>
        private static void DoRemoveRequests(string filter, string logDesc)
        {
            lock (_qLock)
            {
                Log.Add($"DoRemoveRequests, Filter=\"{filter}\", Description={logDesc}", LogSource);
                int countRemoved = 0;
                // This sets the shared DefaultView filter; every reader resets it before use, so
                // no caller may rely on an earlier filter surviving. The request lock keeps other
                // readers from changing it before the loop ends.
                lock (_oRQQLock)
                {
                    RequestQTable.DefaultView.RowFilter = filter;
                    foreach (DataRowView drv in RequestQTable.DefaultView)
                    {
                        drv.Row.Delete();
                        countRemoved++;
                    }
                    RequestQTable.AcceptChanges();
                }

                // Responses are discarded on every removal, including ones not yet processed.
                ResponseQTable.Clear();
                ResponseQTable.AcceptChanges();

                StoreQueue();
                Log.Add($"DoRemoveRequests, {countRemoved} messages deleted.", LogSource);
            }
        }

        public static void RemoveRequestsWithoutSessionKey()
        {
            DoRemoveRequests("noSessionKey=true", "ClearRequestsWithoutSessionKey");
        }

        /// <summary>
        /// Determines whether this instance has waiting requests.
        /// </summary>
        /// <returns>
        ///   <c>true</c> if this instance has waiting requests; otherwise, <c>false</c>.
        /// </returns>
        public static bool HasWaitingRequests
        {
            get
            {
                lock (_oRQQLock)
                {
                    // Rows with a non-empty sendfunc are waiting for SetWaitingRequest to supply
                    // their data; DoSendQueue polls this before sending.
                    RequestQTable.DefaultView.RowFilter = "ack=false and sendfunc<>''";
                    return RequestQTable.DefaultView.Count > 0;
                }
            }
        }

        /// <summary>
        /// Get the waiting requests.
        /// </summary>
        public static ArrayList GetWaitingRequests(string psSendFunc)
        {
            lock (_oRQQLock)
            {
                ArrayList alReturn = new ArrayList();
                // Returns only queue IDs; the caller fills each one in later through
                // SetWaitingRequest.
                RequestQTable.DefaultView.RowFilter = "ack=false and sendfunc='" + EscapeFilterValue(psSendFunc) + "'";
                foreach (DataRowView drvQuery in RequestQTable.DefaultView)
                {
                    DataRow drRequestRow = drvQuery.Row;
                    alReturn.Add(drRequestRow["queueid"]);
                }
                return alReturn;
            }
        }

        /// <summary>
        /// Sets the waiting request.
        /// </summary>
        /// <param name="psQueueId">The queue identifier.</param>
        /// <param name="phtParams">The ph parameters.</param>
        public static void SetWaitingRequest(string psQueueId, Hashtable phtParams)
        {
            lock (_oRQQLock)
            {
                // Appends the parameters to sfdata, with a leading "&" on each, and clears
                // sendfunc so the row counts as ready; BuildRequest later joins params and sfdata
                // into one string.
                RequestQTable.DefaultView.RowFilter = "queueid='" + EscapeFilterValue(psQueueId) + "'";
                foreach (DataRowView drvQuery in RequestQTable.DefaultView)
                {
                    DataRow drRequestRow = drvQuery.Row;
                    string sUrl = "";
                    foreach (string sParmName in phtParams.Keys)
                    {
                        sUrl += "&" + sParmName + "=" + HttpUtility.UrlEncode(phtParams[sParmName].ToString());
                    }
                    drRequestRow["sfdata"] = sUrl;
                    drRequestRow["sendfunc"] = "";
                }
            }
        }

        /// <summary>
        /// Updates the items in queue with the items passed in
        /// </summary>
        /// <param name="psAckList"></param>
        private static void AckRequests(string psAckList)
        {
            lock (_oRQQLock)
            {
                // An empty list is skipped, because Split would give a single empty entry.
                if (psAckList == "")
                {
                    return;
                }

                // IDs are matched exactly, with no trimming, so "a, b" would not acknowledge "b".
                string[] sAckList = psAckList.Split(',');

                foreach (DataRow drRequestRow in RequestQTable.Rows)
                {
                    string sQueueId = (string)drRequestRow["queueid"];
                    if (Array.IndexOf(sAckList, sQueueId, 0, sAckList.Length) >= 0)
                    {
                        drRequestRow["ack"] = true;
                    }
                }
            }
        }

        /// <summary>
        /// Current number of unacknowledged items in request queue
        /// </summary>
        public static int RequestCount
        {
            get
            {
                lock (_oRQQLock)
                {
                    RequestQTable.DefaultView.RowFilter = "ack = false";
                    return RequestQTable.DefaultView.Count;
                }
            }
        }

        /// <summary>
        /// Returns the number of requests which are ready for transmission to the server 
        /// after the session key is received from the server.
        /// </summary>
        public static int RequestCountWithSessionKey
        {
            get
            {
                lock (_oRQQLock)
                {
                    // Counts only requests queued while a session key was present; requests added
                    // without a key are sent separately under the device-ID prefix.
                    RequestQTable.DefaultView.RowFilter = "ack = false and noSessionKey = false";
                    return RequestQTable.DefaultView.Count;
                }
            }
        }

        /// <summary>
        /// Copy the requests into another data table
        /// </summary>
        /// <param name="pdtDest"></param>
        public static void CopyRequests(ref DataTable pdtDest)
        {
            lock (_oRQQLock)
            {
                foreach (DataRow drRequestRow in RequestQTable.Rows)
                {
                    // Copies each row's values into pdtDest by position, so the destination must
                    // have compatible columns in the same order.
                    pdtDest.Rows.Add((object[])drRequestRow.ItemArray.Clone());
                }
            }
        }

        /// <summary>
        /// Copy all responses (processed and unprocessed) into another data table
        /// </summary>
        /// <param name="pdtDest"></param>
        public static void CopyResponses(ref DataTable pdtDest)
        {
            lock (_oRSQLock)
            {
                foreach (DataRow drResponseRow in ResponseQTable.Rows)
                {
                    pdtDest.Rows.Add((object[])drResponseRow.ItemArray.Clone());
                }
            }
        }

        /// <summary>
        /// Copy responses conditional on processed flag into another data table
        /// </summary>
        /// <param name="pdtDest"></param>
        /// <param name="pbProcessed"></param>
        public static void CopyResponses(ref DataTable pdtDest, bool pbProcessed)
        {
            lock (_oRSQLock)
            {
                // bool.ToString gives "True"/"False", which the row filter parser accepts as
                // boolean literals.
                ResponseQTable.DefaultView.RowFilter = "processed=" + pbProcessed.ToString();
                foreach (DataRowView drvQuery in ResponseQTable.DefaultView)
                {
                    DataRow drResponseRow = drvQuery.Row;
                    pdtDest.Rows.Add((object[])drResponseRow.ItemArray.Clone());
                }
            }
        }

        /// <summary>
        /// Number of unprocessed responses
        /// </summary>
        public static int ResponseCount
        {
            get
            {
                lock (_oRSQLock)
                {
                    ResponseQTable.DefaultView.RowFilter = "processed=false";
                    return ResponseQTable.DefaultView.Count;
                }
            }
        }

        /// <summary>
        /// Archive queue (for admin 'logs' function)
        /// </summary>
        public static void ArchiveQueue()
        {
            // The archive name is q_yyyyMMdd plus "_n" for the first n where neither the queue nor
            // the backup name exists yet; for example, a second archive on the same day becomes
            // q_20xxMMdd_1.
            DateTime dt = DateTime.Now;
            string sLogFile = Utils.General.DataPath + "q_" + dt.Year.ToString() +
                    dt.Month.ToString("00") + dt.Day.ToString("00");
            string sExt = "";
            int iCnt = 0;
            while (System.IO.File.Exists(sLogFile + sExt + ".xml.txt") ||
                System.IO.File.Exists(sLogFile + sExt + ".bak.xml.txt"))
            {
                iCnt++;
                sExt = "_" + iCnt.ToString();
            }
            // A queue file that has not been written yet is not archived.
            if (System.IO.File.Exists(_sQBakFile))
                System.IO.File.Move(_sQBakFile, sLogFile + sExt + ".bak.xml.txt");
            if (System.IO.File.Exists(_sQFile))
                System.IO.File.Move(_sQFile, sLogFile + sExt + ".xml.txt");

            ClearQueue(true);
            QueueChangedEvent();
        }

        /// <summary>
        /// Clear queue
        /// </summary>
        /// <param name="pbClearFiles">Clear queue files as well as tables</param>
        public static void ClearQueue(bool pbClearFiles)
        {
            // Clears the session key together with the tables; later requests are then flagged
            // noSessionKey until a new key is set.
            SessionKey = string.Empty;
            ResponseQTable.Clear();
            RequestQTable.Clear();

            if (pbClearFiles)
            {
                try
                {
                    if (System.IO.File.Exists(_sQBakFile))
                    {
                        System.IO.File.Delete(_sQBakFile);
                    }
                    if (System.IO.File.Exists(_sQFile))
                    {
                        System.IO.File.Delete(_sQFile);
                    }
                }
                catch (Exception e)
                {
                    Log.Add($"Unable to delete queue files: {e.Message}", LogSource);
                }
            }
        }

        public static DataTable ResponseQTable
        {
            get
            {
                lock (_oRSQLock)
                {
                    if (_dtResponseQ == null)
                    {
                        _dtResponseQ = new DataTable("response");
                        _dtResponseQ.Columns.Add("queueid", typeof(string));
                        _dtResponseQ.Columns.Add("process", typeof(string));
                        _dtResponseQ.Columns.Add("acklevel", typeof(int));
                        _dtResponseQ.Columns.Add("xmlstring", typeof(string));
                        _dtResponseQ.Columns.Add("syn", typeof(bool));
                        _dtResponseQ.Columns.Add("processed", typeof(bool));
                    }
                    return _dtResponseQ;
                }
            }
        }

        /// <summary>
        /// Delete responses conditional on synchronous response flag
        /// </summary>
        /// <param name="pbSync"></param>
        public static void DeleteResponses(bool pbSync)
        {
            lock (_oRSQLock)
            {
                // Removing rows while enumerating the view changes the view during the loop.
                ResponseQTable.DefaultView.RowFilter = "syn=" + pbSync.ToString();
                foreach (DataRowView drvQuery in ResponseQTable.DefaultView)
                {
                    DataRow drResponseRow = drvQuery.Row;
                    ResponseQTable.Rows.Remove(drResponseRow);
                }
            }
        }

        /// <summary>
        /// Sets the processed event for the response.
        /// </summary>
        /// <param name="psId">The p strings.</param>
        public static void ResponseProcessed(string psId)
        {
            // Marks only the first matching response, under the response lock.
            lock (_oRSQLock)
            {
                foreach (DataRow drResponseRow in ResponseQTable.Rows)
                {
                    QResponse oQResponse = new QResponse(drResponseRow.ItemArray);
                    if (oQResponse.QueueId == psId)
                    {
                        drResponseRow["processed"] = true;
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Get first unprocessed response matching process and sync mode & mark processed
        /// </summary>
        /// <param name="psProcess"></param>
        /// <param name="pbSync"></param>
        /// <returns></returns>
        public static QResponse GetResponse(string psProcess, bool pbSync)
        {
            lock (_oRSQLock)
            {
                // Takes the oldest matching row in view order, marks it processed and returns it;
                // null when none match.
                ResponseQTable.DefaultView.RowFilter = "syn=" + (pbSync ? "true" : "false") +
                " and process='" + EscapeFilterValue(psProcess) + "' and processed=false";
                foreach (DataRowView drvQuery in ResponseQTable.DefaultView)
                {
                    DataRow drResponseRow = drvQuery.Row;
                    QResponse oQResponse = new QResponse(drResponseRow.ItemArray);
                    drResponseRow["processed"] = true;
                    return oQResponse;
                }
                return null;
            }
        }

        /// <summary>
        /// Text of last (XML) response from server
        /// </summary>
        public static string LastResponseText
        {
            get
            {
                lock (_oRSQLock)
                {
                    return _sLastResponse;
                }
            }
            set
            {
                lock (_oRSQLock)
                {
                    _sLastResponse = value;
                }
            }
        }

        /// <summary>
        /// Determine whether the implementing class is sending the queue.
        /// </summary>
        public static bool SendingQueue
        {
            get
            {
                lock (_oSQLock)
                {
                    return _bSendingQ;
                }
            }
            set
            {
                lock (_oSQLock)
                {
                    _bSendingQ = value;
                }
            }
        }

        /// <summary>
        /// Gets the server URL to which the queue is sent.
        /// </summary>
        /// <value>
        /// The server URL.
        /// </value>
        public static string ServerUrl
        {
            get
            {
                lock (_oSULock)
                {
                    return Config.Vars.QueueUrl;
                }
            }
        }

        /// <summary>
        /// Gets the server SYNC URL.
        /// </summary>
        /// <value>
        /// The server SYNC URL.
        /// </value>
        public static string ServerSyncUrl
        {
            get
            {
                lock (_oSULock)
                {
                    return Config.Vars.QueueSyncUrl;
                }
            }
        }

        /// <summary>
        /// Current queue send opening string (s=sessionkey)
        /// </summary>
        public static string QueryStringPrefix
        {
            get
            {
                // Gives "s=<key>", plus "&o=F" when no reply is wanted; an empty key still gives
                // "s=", so this is never an empty string.
                return $"s={SessionKey}{(IgnoreServerResponse ? "&o=F" : string.Empty)}";
            }
        }

        private static string QueryStringPrefixWithoutSessionKey
        {
            get
            {
                // Built once and then cached; later changes to the device ID are not picked up.
                if(string.IsNullOrEmpty(_queryStringPrefixWithoutSessionKey))
                {
                    _queryStringPrefixWithoutSessionKey = "MdtNo=" + Device.DeviceId;
                }
                return _queryStringPrefixWithoutSessionKey;
            }
        }

        #endregion

        /// <summary>
        /// Escape a value for use inside a quoted row filter literal
        /// </summary>
        private static string EscapeFilterValue(string psValue)
        {
            // Row filter literals use single quotes, and doubling a quote escapes it. Null stays
            // null.
            return psValue?.Replace("'", "''");
        }

        /// <summary>
        /// Generate unique string (up to 1000 distinct in one second)
        /// </summary>
        /// <returns></returns>
        public static string GetItemID()
        {
            lock (_oQIDLock)
            {
                // The ID is the timestamp text without its first two characters, the UTC
                // millisecond as three digits, then the counter. Calls within the same millisecond
                // get 100, 101, and so on.
                string sReturn = Utils.General.ToProgressDateTime(DateTime.UtcNow).Substring(2);
                sReturn = $"{sReturn}{DateTime.UtcNow.Millisecond:000}";
                if (sReturn == _sCurrentID)
                {
                    _iCurrentIDCount++;
                }
                else
                {
                    _sCurrentID = sReturn;
                    _iCurrentIDCount = 100;
                }
                // After 999 the counter becomes four digits, so IDs stop being a fixed length.
                return sReturn + _iCurrentIDCount.ToString("000");
            }
        }

        /// <summary>
        /// Send a single request synchronously
        /// </summary>
        /// <param name="psAction"></param>
        /// <param name="phtParams"></param>
        /// <returns></returns>
        public static bool SyncRequest(string psAction, Hashtable phtParams)
        {
            // Sends a single request immediately to the sync URL without adding it to the request
            // table. Replies are stored with syn=true.
            bool bReturn = false;
            lock (_qLock)
            {
                // Sanity checks
                if (ServerSyncUrl == "")
                {
                    piMessage.Show("No Queue_SyncUrl set", "Unable to send queue");
                    return false;
                }

                // QueryStringPrefix always starts with "s=", so this check never stops the send.
                if (QueryStringPrefix == "")
                {
                    piMessage.Show("No query string prefix set", "Unable to send queue");
                    return false;
                }

                AttemptNumber = -1;
                SendingQueue = true;
                PreSend?.Invoke();

                // Build query string
                string sQs = QueryStringPrefix;
                string sCmd = "";

                foreach (string sParmName in phtParams.Keys)
                {
                    sCmd += (sCmd != "" ? "&" : "") + sParmName + "=" + HttpUtility.UrlEncode(phtParams[sParmName].ToString());
                }

                // Create pseudo-request
                DataRow oRequestRow = RequestQTable.NewRow();
                // This gives only seven values; ItemArray leaves the remaining columns at their
                // defaults, so sfdata is DBNull and BuildRequest appends an empty string for it.
                oRequestRow.ItemArray = new object[] { "", psAction, sCmd, 0, null, true, false };

                // Now build string for whole send queue
                BuildRequest(1, oRequestRow, ref sQs);

                // Create response holders
                bool bAutoRespond = false;
                bool bQChanged = false;
                XmlDocument oResponse = new XmlDocument();

                // Now send the queue
                LastResponseText = "";
                // On failure the response tables are left unchanged and the method returns false;
                // LastResponseText may still be filled from oResponse.
                if (Utils.Network.SendRequests(ServerSyncUrl, sQs, (double)Config.Vars.QueueSyncTimeout, ref oResponse))
                {
                    DebugPrintResponseQueueTable(false);

                    // Clean out previous sync responses:
                    lock (_oRSQLock)
                    {
                        ResponseQTable.DefaultView.RowFilter = "syn=true and processed=false and process<>'route'";
                        // Unprocessed sync responses from earlier calls are retired, except "route"
                        // ones, so GetResponse returns this call's reply rather than an old one.
                        foreach (DataRowView drvQuery in ResponseQTable.DefaultView)
                        {
                            drvQuery.Row["processed"] = true;
                        }
                    }

                    DebugPrintResponseQueueTable(false);

                    ProcessQueueResponses(oResponse, ref bQChanged, ref bAutoRespond, true);

                    DebugPrintResponseQueueTable(false);

                    bReturn = true;
                }
                if (oResponse != null)
                {
                    LastResponseText = oResponse.OuterXml;
                }
            }
            // Runs outside _qLock, after the queue has been released.
            SendingQueue = false;

            DebugPrintResponseQueueTable(false);

            QueueChangedEvent();

            DebugPrintResponseQueueTable(false);

            return bReturn;
        }

        /// <summary>
        /// Add a new request to the queue
        /// </summary>
        /// <param name="psAction"></param>
        /// <param name="phtParams"></param>
        public static void AddRequest(string psAction, Hashtable phtParams)
        {
            DoAddRequest(psAction, phtParams, false, "");
        }

        public static void AddRequest(string psAction, Hashtable phtParams, string psSendFunc)
        {
            DoAddRequest(psAction, phtParams, false, psSendFunc);
        }

        internal static void DoAddRequest(string psAction, Hashtable phtParams, bool pbSync, string psSendFunc)
        {
            lock (_oRQQLock)
            {
                // While new requests are blocked, "ack" still passes so replies already received
                // can be acknowledged.
                if (!_acceptNewRequests && psAction != "ack")
                {
                    Log.Add($"Request ignored because of {nameof(AcceptNewRequests)}=False: Action={psAction}", LogSource);
                    return;
                }

                // Build param string
                string sCmd = "";
                // Parameters are URL-encoded and joined with "&". Hashtable order is not fixed, so
                // the same parameters can produce different strings.
                if (phtParams.Count > 0)
                {
                    foreach (string sParmName in phtParams.Keys)
                    {
                        sCmd += (sCmd != "" ? "&" : "") + sParmName + "=" +
                        HttpUtility.UrlEncode(phtParams[sParmName].ToString());
                    }
                }

                // Requests whose action starts with "gps" skip the duplicate check, so every
                // position report is queued. For other actions, the same action with identical
                // params is dropped while the earlier request is not yet acknowledged.
                if (!psAction.StartsWith("gps"))
                {
                    // check on duplicates
                    string sFilter = string.Format("process='{0}' AND params='{1}' AND ack=false", EscapeFilterValue(psAction), EscapeFilterValue(sCmd));
                    if (RequestQTable.Select(sFilter).Length > 0)
                    {
                        // duplicate, ignore
                        return;
                    }
                }

                // Records whether a session key existed when the request was queued; DoSendQueue
                // uses this to choose which prefix and URL batch the request goes in.
                var noSessionKey = string.IsNullOrEmpty(SessionKey);

                // Add new request to queue
                DataRow oRow = RequestQTable.Rows.Add(new object[] {
                GetItemID(), psAction, sCmd, 0,
                null,pbSync, false, psSendFunc, "",noSessionKey});
                if (Config.Vars.Debug)
                {
                    Log.Add($"Request Added: {DebugPrintQueueItem(oRow)}", LogSource);
                }
            }
            // During a send, the send path raises the change afterwards, so the event is not
            // raised here.
            if(!SendingQueue)
            {
                QueueChangedEvent();
            }
        }

        /// <summary>
        /// Attempt to push the last GPS status with this one (if already there)
        /// </summary>
        /// <param name="sGPS"></param>
        /// <returns>True if last GPS successfully updated (hence don't need to add this one)</returns>
        public static bool CombineGpsRequest(string sGPS)
        {
            return false;
        }

        /// <summary>
        /// Store queue to file
        /// </summary>
        public static void StoreQueue()
        {
            // Rotates the files first: the old backup is deleted, the current file becomes the
            // backup, then the new file is written. That leaves at most one previous version on
            // disk.
            lock (_oDSQLock)
            {
                if (System.IO.File.Exists(_sQBakFile))
                {
                    try
                    {
                        System.IO.File.Delete(_sQBakFile);
                    }
                    catch (Exception e)
                    {
                        Log.Add(string.Format("Unable to delete queue backup file: {0}", e.Message),
                            LogSource);
                    }
                }

                if (System.IO.File.Exists(_sQFile))
                {
                    try
                    {
                        System.IO.File.Move(_sQFile, _sQBakFile);
                    }
                    catch (Exception e)
                    {
                        Log.Add(string.Format("Unable to move queue file to backup file: {0}", e.Message),
                            LogSource);
                    }
                }

                // store queue even if we couldn't move the previous file
                try
                {
                    // Only store valid requests and unsynchronised responses
                    DataTable dtRequests = null;
                    lock (_oRQQLock)
                    {
                        dtRequests = RequestQTable.Clone();
                        // Acknowledged requests and sync responses are not persisted, so they are
                        // lost across restarts.
                        RequestQTable.DefaultView.RowFilter = "ack=false";
                        foreach (DataRowView v in RequestQTable.DefaultView)
                        {
                            dtRequests.ImportRow(v.Row);
                        }
                    }
                    DataTable dtResponses = null;
                    lock (_oRSQLock)
                    {
                        dtResponses = ResponseQTable.Clone();
                        ResponseQTable.DefaultView.RowFilter = "syn=false";
                        foreach (DataRowView v in ResponseQTable.DefaultView)
                        {
                            dtResponses.ImportRow(v.Row);
                        }
                    }
                    DataSet dsStore = new DataSet("queue");
                    // The copies are added rather than the live tables, because a table can belong
                    // to only one DataSet at a time.
                    dsStore.Tables.Add(dtRequests);
                    dsStore.Tables.Add(dtResponses);
                    dsStore.WriteXml(_sQFile);
                }
                catch (Exception e)
                {
                    Log.Add(string.Format("Unable to write queue file: {0}", e.Message),
                        LogSource);
                }
            }
        }

        /// <summary>
        /// Load queue, returns false if queue couldn't be loaded
        /// </summary>
        /// <returns></returns>
        public static bool LoadQueue()
        {
            // The live tables are added to a new DataSet. This fails if they already belong to
            // another DataSet, which happens if LoadQueue has already been called once.
            lock (_qLock)
            {
                bool bReturn = false;

                lock (_oDSQLock)
                {
                    DataSet dsStore = new DataSet("queue");
                    dsStore.Tables.Add(RequestQTable);
                    dsStore.Tables.Add(ResponseQTable);

                    if (System.IO.File.Exists(_sQFile))
                    {
                        try
                        {
                            // ReadXml merges into the existing rows; it does not replace them.
                            dsStore.ReadXml(_sQFile);
                            bReturn = true;
                        }
                        catch (Exception e)
                        {
                            Log.Add(string.Format("Unable to load latest queue: {0}", e.Message),
                                LogSource);
                            bReturn = false;
                        }
                    }

                    // The backup is tried only when the main file is missing or fails to load.
                    if (!bReturn && System.IO.File.Exists(_sQBakFile))
                    {
                        try
                        {
                            dsStore.ReadXml(_sQBakFile);
                            bReturn = true;
                        }
                        catch (Exception e)
                        {
                            Log.Add(string.Format("Unable to load queue backup: {0}", e.Message),
                                LogSource);
                            bReturn = false;
                        }
                    }
                }
                return bReturn;
            }
        }

        /// <summary>
        /// Queue is changed (or opened), call event and store queue
        /// </summary>
        private static void QueueChangedEvent()
        {
            // The queue is saved on every change, before listeners run.
            StoreQueue();
            HasChanged = true;
            // During SendQueue, IgnoreChanged suppresses the event; HasChanged records that a
            // change happened so the event can be raised once at the end.
            if (QueueChanged != null && !IgnoreChanged && !QueueAbort)
            {
                // Queue has changed so tell controlling process
                QueueChanged();
            }
        }

        /// <summary>
        /// Add a new response
        /// </summary>
        /// <param name="psQueueId"></param>
        /// <param name="psAction"></param>
        /// <param name="piAckLevel"></param>
        /// <param name="psXml"></param>
        /// <param name="pbSyn"></param>
        public static void AddResponse(string psQueueId, string psAction, int piAckLevel,
            string psXml, bool pbSyn)
        {
            lock (_oRSQLock)
            {
                // Check for duplicates, have seen servers send responses twice
                ResponseQTable.DefaultView.RowFilter = "queueid='" + EscapeFilterValue(psQueueId) + "'";
                // Responses are deduplicated by queue ID only, so a second reply with the same ID
                // is discarded.
                if (ResponseQTable.DefaultView.Count == 0)
                {
                    // store data in queue
                    ResponseQTable.Rows.Add(new object[] { psQueueId, psAction, piAckLevel, psXml,
                    pbSyn, false});
                }
            }
        }

        /// <summary>
        /// Build the (XML) query string element for a queue request
        /// </summary>
        /// <param name="piRequest"></param>
        /// <param name="pdrRequest"></param>
        /// <param name="psQueryString"></param>
        private static void BuildRequest(int piRequest, DataRow pdrRequest, ref string psQueryString)
        {
            Hashtable htParams = new Hashtable();

            // Split the parameters into a hashtable
            string[] sAllParams = (pdrRequest["params"].ToString() + pdrRequest["sfdata"].ToString()).Split('&');
            // Split never returns null or an empty array, so this guard always passes.
            if (sAllParams != null && sAllParams.Length > 0)
            {
                foreach (string s in sAllParams)
                {
                    // Only the text before the second "=" is kept as the value. Values were
                    // URL-encoded, so a raw "=" appears only in the key. When a key repeats, the
                    // first value wins.
                    string[] sParam = s.Split('=');
                    if (sParam.Length >= 2)
                    {
                        if (!htParams.ContainsKey(sParam[0])) htParams.Add(sParam[0], sParam[1]);
                    }
                }
            }

            // Encodes as q<n>=<process>_<queueid>, adds q<n>_syn=Y for sync requests, then
            // p<n>_<key>=<value> for each parameter. For example, request 2 with a "lat" parameter
            // gives "&q2=gps_…&p2_lat=…".
            psQueryString += "&q" + piRequest.ToString() + "=" + pdrRequest["process"] +
            "_" + pdrRequest["queueid"] + ((bool)pdrRequest["syn"] ? "&q" + piRequest.ToString() + "_syn=Y" : "");
            foreach (string sKey in htParams.Keys)
            {
                psQueryString += "&p" + piRequest.ToString() + "_" + sKey + "=" + htParams[sKey];
            }
        }

        public static int AttemptNumber
        {
            get
            {
                lock (_oANLock)
                {
                    return _iAttemptNumber;
                }
            }
            set
            {
                lock (_oANLock)
                {
                    _iAttemptNumber = value;
                }
            }
        }

        public static bool QueueAbort
        {
            get
            {
                lock (_oQALock)
                {
                    return _bQueueAbort;
                }
            }
            set
            {
                lock (_oQALock)
                {
                    _bQueueAbort = value;
                }
            }
        }

        public static bool IgnoreChanged
        {
            get
            {
                lock (_oQIgnLock)
                {
                    return _bIgnoreChanged;
                }
            }
            set
            {
                lock (_oQIgnLock)
                {
                    _bIgnoreChanged = value;
                }
            }
        }

        public static bool HasChanged
        {
            get
            {
                lock (_oQIgnLock)
                {
                    return _bHasChanged;
                }
            }
            set
            {
                lock (_oQIgnLock)
                {
                    _bHasChanged = value;
                }
            }
        }

        /// <summary>
        /// Initiate the sending of the queue
        /// </summary>
        /// <param name="pbIgnoreWaitingRequests">if set to <c>true</c> [pb ignore waiting requests].</param>
        public static void SendQueue(bool pbIgnoreWaitingRequests)
        {
            // Retries in passes. Each pass sends at most GetQueueSendMax(attempt) items with
            // GetQueueTimeout(attempt). The attempt count goes back to 1 whenever a pass clears
            // items or the server asks to be recontacted, and goes up, with a one-second pause,
            // when nothing cleared.
            int iAttempt = 1, iCntBefore = -1;
            int iMaxTries = Config.Vars.QueueMaxTries;
            // The count taken at the start is the target; requests added during the send are not
            // included in it.
            int iSent = 0, iReqCount = RequestCount;
            bool bExit = false, bRecontact = false, bLargeQueue = false;

            // Reset the queue abort and unary queue change variables
            QueueAbort = false;
            // Change events are held back until the whole send finishes, so listeners see a single
            // notification.
            IgnoreChanged = true;
            HasChanged = false;

            while (iAttempt <= iMaxTries && !bExit && !QueueAbort)
            {
                // Determine if queue will not be fully sent in this attempt
                int iMaxAttempt = Config.Vars.GetQueueSendMax(iAttempt);
                bLargeQueue = (RequestCount > iMaxAttempt);
                // Get request count before request attempt
                iCntBefore = RequestCount;
                // Make available for log
                AttemptNumber = iAttempt;

                // Clears any pending immediate trigger so the queue thread does not start a second
                // send while this one runs.
                if ((tThreads.QueueThread.TimerActive) && (tThreads.QueueThread.FireNow))
                {
                    tThreads.QueueThread.FireNow = false;
                }

                // Attempt to send what we can
                SendQueue(iMaxAttempt, Config.Vars.GetQueueTimeout(iAttempt), pbIgnoreWaitingRequests, ref bRecontact, ref iSent);

                // Are we done yet?
                if (iSent < iReqCount)
                {
                    // If no requests cleared from queue then
                    // increment attempt, wait 1s and re-try
                    var queueItemsProcessed = (RequestCount < iCntBefore || RequestCount == 0);
                    // Progress or a recontact request resets the attempt count. This lets a large
                    // queue keep draining without running out of tries.
                    if (queueItemsProcessed || bRecontact)
                    {
                        // But if attempt count is greater than
                        // number of queue itmes left then go
                        // back to try 1 after first progress
                        iAttempt = 1;
                    }
                    else
                    {
                        // If large queue and we have had all
                        // retries then lock again
                        iAttempt++;
                        Thread.Sleep(1000);
                    }
                    // Force exit if we haven't made any attempt
                    bExit = ((RequestCount == 0) || (!bLargeQueue && queueItemsProcessed));
                }
                else
                {
                    // All items sent so exit
                    bExit = true;
                }
            }

            // If the queue wants to recontact the server, then it's allowed to push new login request or session request to the device.
            if (bRecontact)
            {
                if ((tThreads.QueueThread.TimerActive) && (tThreads.QueueThread.FireNow))
                {
                    tThreads.QueueThread.FireNow = false;
                }
                // Starts a fresh full send, so replies that asked for recontact are answered
                // within the same call.
                SendQueue(pbIgnoreWaitingRequests);
            }

            IgnoreChanged = false;
            if (HasChanged)
            {
                QueueChanged?.Invoke();
            }

            if (PostSend != null && !QueueAbort)
            {
                PostSend();
            }
        }

        /// <summary>
        /// Initiate the sending of the queue
        /// </summary>
        public static bool SendQueue(int piMaxItems, int piTimeoutSecs, bool pbIgnoreWaitingRequests,
            ref bool pbRecontact, ref int piSent)
        {
            lock (_qLock)
            {
                // Holds the queue lock across the whole send so that removals and sync requests
                // cannot interleave with it.
                string sLastResponse = "";
                bool bReturn = DoSendQueue(piMaxItems, piTimeoutSecs, pbIgnoreWaitingRequests, ref sLastResponse, ref pbRecontact, ref piSent);
                LastResponseText = sLastResponse;
                return bReturn;
            }
        }

        /// <summary>
        /// Cleanup any queued request that is not needed when the application starts up
        /// before the login process.
        /// </summary>
        public static int CleanUpBeforeLogin()
        {
            // Order matters: "endq" and requests without a session key are dropped, then
            // acknowledged ones. Each step clears responses and rewrites the file.
            DebugPrintRequestQueueTable();

            // Remove "endq" message
            DoRemoveRequests("process='endq'", "Remove any 'endq' message.");

            // Remove request without session keys
            RemoveRequestsWithoutSessionKey();

            // Remove requests that the server has acknowledged
            RemoveRequestsGotAck();

            int requestsRemained = RequestCount;
            Log.Add($"{requestsRemained} messages remained after clean up.", LogSource);
            return requestsRemained;
        }

        public static void DebugPrintRequestQueueTable()
        {
            DebugPrintRequestQueueTable(false);
        }

        public static void DebugPrintRequestQueueTable(bool forceprint)
        {
        }

        public static void DebugPrintResponseQueueTable(bool forceprint)
        {
        }

        private static string DebugPrintQueueItem(DataRow dr)
        {
            string result = string.Empty;
            try
            {
                foreach (DataColumn c in dr.Table.Columns)
                {
                    result += $"{c.ColumnName}=\"{dr[c]}\"\t";
                }
            }
            catch (Exception e)
            {
                Log.Add($"{nameof(DebugPrintQueueItem)} error: {e.Message}", LogSource);
            }

            return result;
        }

        /// <summary>
        /// Send the queue
        /// </summary>
        /// <param name="psLastResponse"></param>
        /// <param name="piSent"></param>
        /// <param name="pbRecontact"></param>
        /// <returns></returns>
        internal static bool DoSendQueue(int piMaxItems, int piTimeoutSecs, bool pbIgnoreWaitingRequests, ref string psLastResponse, ref bool pbRecontact, ref int piSent)
        {
            bool bHasChanged = false;
            bool bReturn = false;
            lock (_qLock)
            {
                // Sanity checks
                if (ServerUrl == "")
                {
                    piMessage.Show("No Queue_Url set", "Unable to send queue");
                    return false;
                }

                // Initialise return variables
                pbRecontact = false;

                // Set queue send status & issue event
                SendingQueue = true;
                DebugPrintRequestQueueTable();

                // Build query string
                int iRequest = 0;
                string sQsWithSessionKey = string.Empty;
                string sQsWithoutSessionKey = string.Empty;
                List<string> requestsWithoutSessionKeySent = new List<string>();

                // Wait on any pending requests to queue
                while (HasWaitingRequests && !pbIgnoreWaitingRequests && !Events.ApplicationClosing)
                {
                    System.Threading.Thread.Sleep(500);
                    System.Windows.Forms.Application.DoEvents();
                }
                PreSend?.Invoke();

                lock (_oRQQLock)
                {
                    // Normally rows still waiting for sendfunc data are skipped. When waiting
                    // requests are ignored, they are sent too, whatever their state.
                    if (!pbIgnoreWaitingRequests || Events.ApplicationClosing)
                    {
                        RequestQTable.DefaultView.RowFilter = "ack=false and sendfunc=''";
                    }
                    else
                    {
                        RequestQTable.DefaultView.RowFilter = "ack=false";
                    }

                    foreach (DataRowView drvQuery in RequestQTable.DefaultView)
                    {
                        DataRow drRequestRow = drvQuery.Row;
                        iRequest++;

                        bool noSessionKeyRequired = false;
                        // Rows loaded from older files may hold DBNull in this column; these are
                        // treated as needing a session key.
                        if(!DBNull.Value.Equals(drRequestRow["noSessionKey"])) bool.TryParse(drRequestRow["noSessionKey"].ToString(), out noSessionKeyRequired);

                        if (noSessionKeyRequired)
                        {
                            // Both batches share one numbering sequence, so q indices in each
                            // query string can have gaps.
                            if(string.IsNullOrEmpty(sQsWithoutSessionKey)) sQsWithoutSessionKey = QueryStringPrefixWithoutSessionKey;
                            BuildRequest(iRequest, drRequestRow, ref sQsWithoutSessionKey);
                            requestsWithoutSessionKeySent.Add(drRequestRow["queueid"].ToString());
                        }
                        else
                        {
                            if (string.IsNullOrEmpty(sQsWithSessionKey)) sQsWithSessionKey = QueryStringPrefix;
                            BuildRequest(iRequest, drRequestRow, ref sQsWithSessionKey);
                        }

                        // Increment items in queue
                        drRequestRow["sendcount"] = (int)drRequestRow["sendcount"] + 1;
                        drRequestRow["dtlastsent"] = DateTime.Now;
                        bHasChanged = true;

                        // iRequest counts rows from both batches together against piMaxItems.
                        if (iRequest >= piMaxItems) break;
                    }
                }

                if (!string.IsNullOrEmpty(sQsWithoutSessionKey))
                {
                    XmlDocument xmlResponse = new XmlDocument();
                    if (Utils.Network.SendRequests(ServerUrl, sQsWithoutSessionKey, (double)piTimeoutSecs, ref xmlResponse))
                    {
                        // Each batch counts only its own requests.
                        piSent += requestsWithoutSessionKeySent.Count;

                        // Requests sent without a key are acknowledged as soon as delivery
                        // succeeds, because their reply is not parsed for acks.
                        AckRequests(string.Join(",", requestsWithoutSessionKeySent.ToArray()));
                        bReturn = true;
                    }
                    else
                    {
                        bReturn = false;
                    }
                }

                // Whenever a session key is set, a request is sent even if there are no rows, so
                // the server is still contacted. Without a key, session-key rows are not
                // transmitted and not counted as sent.
                if (!string.IsNullOrEmpty(SessionKey))
                {
                    if (string.IsNullOrEmpty(sQsWithSessionKey)) sQsWithSessionKey = QueryStringPrefix;
                    // Now send queue that has been built
                    bool bAutoRespond = false;
                    XmlDocument xmlResponse = new XmlDocument();
                    if (Utils.Network.SendRequests(ServerUrl, sQsWithSessionKey, (double)piTimeoutSecs, ref xmlResponse))
                    {
                        piSent += iRequest - requestsWithoutSessionKeySent.Count;

                        // Now process responses
                        ProcessQueueResponses(xmlResponse, ref bHasChanged, ref bAutoRespond, false);

                        // add response (response for session request or login, or first ack in queue)
                        // to the last server communication log entry, to record in the application log
                        psLastResponse += xmlResponse.OuterXml + "\r\n";

                        // If already re-contacted then set recontact
                        if (bAutoRespond) pbRecontact = true;
                        bReturn = true;
                    }
                    else
                    {
                        bReturn = false;
                    }
                }

            }

            // Send queue complete
            SendingQueue = false;
            if (PostSend != null && !QueueAbort)
            {
                PostSend();
            }

            if (bHasChanged)
            {
                QueueChangedEvent();
            }

            return bReturn;
        }

        /// <summary>
        /// Process the response from the server to update the queue
        /// </summary>
        /// <param name="pxdResponse"></param>
        /// <param name="pbQChanged"></param>
        /// <param name="pbAutoRespond"></param>
        /// <returns></returns>
        private static bool ProcessQueueResponses(XmlDocument pxdResponse, ref bool pbQChanged, ref bool pbAutoRespond, bool pbSyn)
        {
            bool bReturn = true;

            XmlLib xlResponse = new XmlLib(pxdResponse);

            // Process assuming valid XML has been returned
            XmlNode xnAck = xlResponse.GetXmlNode("q/ack");
            XmlNode xnResponse = xlResponse.GetXmlNode("q");
            // The q/ack text is a comma-separated list of queue IDs that the server has received.
            if (xnAck != null && xnAck.InnerText != "")
            {
                pbQChanged = true;
                AckRequests(xnAck.InnerText);
            }

            if (xnResponse != null && xnResponse.HasChildNodes)
            {
                foreach (XmlNode xn in xnResponse.ChildNodes)
                {
                    if (xn.NodeType == XmlNodeType.Element && xn.Name == "out")
                    {
                        try
                        {
                            int iAckLevel = 0;
                            // Ack levels: 0 and 1 each queue an "ack" request back to the server,
                            // 1 also sets the recontact flag, and any other value gets no reply. A
                            // value that is not an integer makes the parse throw, and that "out"
                            // element is skipped.
                            if (XmlLib.GetXmlAttribute("al", xn) != ""
                                &&
                                XmlLib.GetXmlAttribute("al", xn) != null)
                                iAckLevel = int.Parse(XmlLib.GetXmlAttribute("al", xn));

                            AddResponse(XmlLib.GetXmlAttribute("id", xn),
                            XmlLib.GetXmlAttribute("pr",
                            xn), iAckLevel, xn.OuterXml, pbSyn);
                            pbQChanged = true;

                            // Let queue know that re-contact allowed
                            if (iAckLevel == 1) pbAutoRespond = true;

                            // Send ack back if required
                            if (iAckLevel == 0 || iAckLevel == 1)
                            {
                                Hashtable htParams = new Hashtable();
                                htParams["id"] = XmlLib.GetXmlAttribute("id", xn);
                                AddRequest("ack", htParams);
                                pbQChanged = true;
                            }
                        }
                        catch (Exception e)
                        {
                            bReturn = false;
                            Log.Add(string.Format("Unable to process response data: {0}", e.Message),
                                LogSource);
                        }
                    }
                }
            }
            else if (xnResponse == null)
            {
                // A missing q root counts as failure; a q with no children is a valid empty reply.
                bReturn = false;
            }

            return bReturn;
        }
    }
}
