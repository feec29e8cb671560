/*
 * Builds bin-lift records from separate arm-lift, RFID and scale signals, and reports each record
 * once it is complete or timed out. Each periphery handler looks in the shared m_liftingBins list
 * for an open record of the same waste stream that still lacks its signal. If none exists it
 * creates one, stores the signal, then runs CheckCompletedBins. A one-shot timer, re-armed every
 * second, expires records whose first signal is older than MultiSignalMaxIntervalSec. Init must
 * run once to start the timer and hook the handlers, and Dispose unhooks them. The class also
 * validates and confirms the current job, posting a note per problem bin.
 */
using System;
using System.Collections.Generic;

using GenLib;
using GenLib.Configuration;
using GenLib.Periphery;
using GenLib.Periphery.Scale;
using GenLib.Periphery.Rfid;
using GenLib.Utils;

using System.Threading;
using System.Data;

using RMSLib.AppUI;
using RMSLib.AppData.BinCollecting;
using RMSLib.App;
using RMSLib.AppRequests;
using RMSLib.AppData;

using static GenLib.Device;

namespace RMSLib.AppData.BinCollecting
{
    public class BinCollector : IDisposable
    {
        private static readonly string LogSource = "BinCollector";

        /// <summary>
        /// Carries the job number and the RFID tag ID of the stop that a read tag matched; it is
        /// raised through ShouldSelectJob.
        /// </summary>
        public class JobEventArgs : EventArgs
        {
            public JobEventArgs(string jobNum, string binID)
            {
                JobNumber = jobNum;
                BinID = binID;
            }

            public string JobNumber { get; private set; }
            public string BinID { get; private set; }
        }

        private bool m_inited = false;
        private Building m_selectedBuilding;
        private Timer m_updateTimer;
        /// <summary>
        /// Open records, touched by periphery handlers and the timer thread alike; the handlers and
        /// the timer callback lock on the list itself before reading or changing it.
        /// </summary>
        private List<BinLiftData> m_liftingBins = new List<BinLiftData>();
        /// <summary>
        /// Stops searched by RFID tag ID; it must be set through Jobs before tags arrive, since
        /// FindStopByRfid is called on it without a null check.
        /// </summary>
        private dStops m_jobs;
        private WasteStream m_currentWasteStream;
        private int m_multiSignalMaxIntervalSec = 30; // Default is 30s

        public BinCollector() { }

        /// <summary>
        /// Repeated calls are no-ops because of the m_inited guard, so handlers are never
        /// subscribed twice. The timer is one-shot, due in 1000 ms with an infinite period;
        /// UpdateBinListCallback re-arms it after each run.
        /// </summary>
        public void Init()
        {
            if (m_inited)
            {
                return;
            }
            m_inited = true;

            // Create the update timer
            m_updateTimer = new Timer(UpdateBinListCallback);
            m_updateTimer.Change(1000, Timeout.Infinite);

            InitSensors();

            MultiSignalMaxIntervalSec = Config.Vars.MultiSignalMaxIntervalSec;
        }

        /// <summary>
        /// RFID and scale handlers are hooked only when those devices exist. Hopper-switch tracking
        /// is used only when no waste-type detector is configured, and the hopper waste types are
        /// loaded before that handler is attached.
        /// </summary>
        private void InitSensors()
        {
            // Hook up the Arm lift sensors
            Peripheries.ArmLifted += OnArmLiftSignal;

            if (Peripheries.RfidReader != null)
            {
                Peripheries.RfidReader.TagListUpdated += OnRfidReaderTagListUpdated;
            }
            if (Peripheries.Scale != null)
            {
                Peripheries.Scale.WeightUpdated += OnWeightUpdated;
            }

            if (Config.Vars.WasteTypeDetector == WasteTypeDetector.None)
            {
                LoadHopperWasteTypeSettings();
                Peripheries.HopperSwitched += OnHopperSwitched;
            }

            Peripheries.GPS.StartMoving += tGPS_StartMoving;
            Peripheries.GPS.Stopped += tGPS_Stopped;
        }

        /// <summary>
        /// Removes every handler this instance subscribed on the periphery manager, RFID reader,
        /// scale and GPS, so no further signals reach it.
        /// </summary>
        public void Dispose()
        {
            EventHelper.RemoveAllEventHandlersdSubscribedBySubscriber(Peripheries, this);
            EventHelper.RemoveAllEventHandlersdSubscribedBySubscriber(Peripheries.RfidReader, this);
            EventHelper.RemoveAllEventHandlersdSubscribedBySubscriber(Peripheries.Scale, this);
            EventHelper.RemoveAllEventHandlersdSubscribedBySubscriber(Peripheries.GPS, this);
        }

        public Building SelectedBuilding
        {
            get { return m_selectedBuilding; }
            // Assigning the same reference does nothing; any other value runs the building-change
            // handling.
            set
            {
                if (m_selectedBuilding == value) { return; }
                m_selectedBuilding = value;
                OnSelectedBuildingChanged();
            }
        }
        void OnSelectedBuildingChanged()
        {
            // With no building, or a building without jobs, it only logs: the list is left as is
            // and SelectedBuildingChanged is not raised.
            if (m_selectedBuilding == null || m_selectedBuilding.Jobs.Count == 0)
            {
                Logger.Info(LogSource, string.Format("(MAJOR-EVENT) Selected building is none."));
                return;
            }

            Logger.Info(LogSource, string.Format("(MAJOR-EVENT) Selected building is: {0}", m_selectedBuilding.Address));

            // Clear the data in the queue
            lock (m_liftingBins)
            {
                m_liftingBins.RemoveAll(e => e.Status != BinLiftStatus.Lifting);  // Don't clear out the bins that are lifting
            }

            // Notify the processors
            if (SelectedBuildingChanged != null)
            {
                // Raised directly on the caller's thread, unlike BinsLifted and BinsUpdated, which
                // go through ThreadMarshaller.
                SelectedBuildingChanged(this, EventArgs.Empty);
            }
        }
        public event EventHandler SelectedBuildingChanged;

        /// <summary>
        /// New records start as Lifting. They expect only the signals the stream's hardware can
        /// give, which decides what HasMissingData waits for. For example, stream Index 0 with a
        /// scale but no RFID reader gives HopperNum "1", ExpectingWeight true and ExpectingRfidTag
        /// false.
        /// </summary>
        BinLiftData CreateBin(WasteStream stream)
        {
            Logger.Info(LogSource, string.Format("Creating bin for {0}", stream));

            BinLiftData binLiftData = new BinLiftData(stream.WasteType);
            binLiftData.Status = BinLiftStatus.Lifting;
            binLiftData.HopperNum = (stream.Index + 1).ToString(); // Index is 0-based, but hopper number is 1-based
            binLiftData.ExpectingArmLift = stream.HasArmLiftSensor;
            binLiftData.ExpectingRfidTag = stream.HasRfidReader;
            binLiftData.ExpectingWeight = stream.HasScale;
            binLiftData.Building = SelectedBuilding;
           
            Logger.Info(LogSource, string.Format("BinLiftData created: {0}", binLiftData));

            return binLiftData;
        }

        /// <summary>
        /// Moves every Lifting record with no missing data to Completed and out of the list. Events
        /// are raised after the lock is released. BinsLifted fires only if something completed, but
        /// BinsUpdated fires on every call.
        /// </summary>
        List<BinLiftData> CheckCompletedBins()
        {
            List<BinLiftData> completedBins = new List<BinLiftData>();
            lock (m_liftingBins)
            {
                foreach (BinLiftData data in m_liftingBins)
                {
                    if (data.Status != BinLiftStatus.Lifting || data.HasMissingData) { continue; }
                    data.Status = BinLiftStatus.Completed;
                    completedBins.Add(data);

                    Logger.Info(LogSource, string.Format("Bin is completed: {0}", data));
                }

                // Remove the completed bins from the list
                m_liftingBins.RemoveAll(e => (e.Status == BinLiftStatus.Completed));
            }           
          
            OnBinsLifted(completedBins);
            OnBinsUpdated();

            return completedBins;
        }

        /// <summary>
        /// A Lifting record still missing data expires when more than MultiSignalMaxIntervalSec
        /// seconds have passed since its first signal. With the default 30, a record first seen 31
        /// s ago becomes TimedOut, but one seen exactly 30 s ago does not, because the test is
        /// strict. Timed-out records are reported through the same BinsLifted event, so listeners
        /// tell them apart by Status.
        /// </summary>
        List<BinLiftData> CheckTimedOutBins()
        {
            List<BinLiftData> timedOutBins = new List<BinLiftData>();

            lock (m_liftingBins)
            {
                DebugPrintPendingBins();

                // Check timed out bins
                DateTime now = DateTime.Now;
                foreach (BinLiftData data in m_liftingBins)
                {
                    if (data.Status == BinLiftStatus.Lifting && data.HasMissingData)
                    {
                        if ((now - data.FirstSignalTime).TotalSeconds > m_multiSignalMaxIntervalSec)
                        {
                            data.Status = BinLiftStatus.TimedOut;
                        }
                    }

                    if (data.Status == BinLiftStatus.TimedOut)
                    {
                        timedOutBins.Add(data); // These timed-out bins will be removed from the list
                        Logger.Info(LogSource, string.Format("Bin is timed-out: {0}", data));
                    }
                }

                // Remove the timed-out bins from the list
                foreach (BinLiftData data in timedOutBins)
                {
                    m_liftingBins.Remove(data);
                }
            }

            OnBinsLifted(timedOutBins);
            OnBinsUpdated();

            return timedOutBins;
        }

        /// <summary>
        /// An empty list returns early, with no log line and no event.
        /// </summary>
        void OnBinsLifted(List<BinLiftData> bins)
        {
            if (bins.Count == 0) { return; }

            // Log
            string listString = string.Empty;
            foreach (BinLiftData b in bins)
            {
                listString = (listString + b.ToString() + System.Environment.NewLine);
            }
            Logger.Info(LogSource, string.Format("(MAJOR-EVENT) Bins lifted:\n{0}", listString));

            BinLiftEventArgs args = new BinLiftEventArgs(bins);

            // Send the event
            ThreadMarshaller.InvokeOnMainThread(BinsLifted, this, args);
        }
        public event EventHandler<BinLiftEventArgs> BinsLifted;

        /// <summary>
        /// With sensor detection, the stream comes from the waste type that the lifted sensor
        /// reports. Otherwise it is the hopper last selected by a hopper switch.
        /// </summary>
        void OnArmLiftSignal(object sender, PeripheryManager.ArmLiftedEventArgs args)
        {
            // Create a bin and/or update the bin
            string wasteType = args.WasteType;

            WasteStream stream = null;
            if (Config.Vars.WasteTypeDetector == WasteTypeDetector.Sensor)
            {
                // Figure out the waste stream based on the height sensors
                stream = Config.Vars.GetWasteStream(wasteType);
            }
            else
            {
                stream = this.CurrentWasteStream;
            }

            if (stream == null)
            {
                Logger.Warn(LogSource, "Couldn't find any Waste Stream.");
                return;
            }

            lock (m_liftingBins)
            {
                // Try to find an existing bin
                BinLiftData data = m_liftingBins.Find(e => e.ExpectingArmLift && string.Compare(e.WasteType, stream.WasteType, true) == 0 && !e.ArmLifted);
                if (data == null)
                {
                    data = CreateBin(stream);
                    m_liftingBins.Add(data);
                }

                data.ArmLifted = true;
                data.ArmLiftedTime = DateTime.Now;
            }

            // Check completed bins
            CheckCompletedBins();
        }

        /// <summary>
        /// Handles only newly added tags. Each tag is routed to a stream, by antenna port or by the
        /// current hopper. It may match a stop, and it fills the first record of that stream still
        /// waiting for a tag.
        /// </summary>
        private void OnRfidReaderTagListUpdated(object sender, TagListUpdatedEventArgs args)
        {
            if (args.TagsAdded.Count == 0)
            {
                return;
            }

            // If we don't have an active service/ load stop we drives around doing nothing but
            // blocking the UI at times with our updates so don't even bother
            if (!RMSLib.App.aSession.HasActiveSession)
            {
                return;
            }

            dStopsRow jobToSelect = null;
            string binID = null;

            foreach (RfidTag tag in args.TagsAdded)
            {
                // Get the corresponding waste stream
                WasteStream stream = null;
                if (Config.Vars.WasteTypeDetector == WasteTypeDetector.None)
                {
                    stream = this.CurrentWasteStream;
                }
                else
                {
                    stream = Config.Vars.GetWasteStreamByRfidAntenna(tag.AntennaPortNumber);
                }
                if (stream == null)
                {
                    Logger.Warn(LogSource, string.Format("Couldn't find any Waste Stream for RFID antenna: {0}", tag.AntennaPortNumber));
                    continue;
                }

                // See if this tag matches a job
                string jobNum = string.Empty;
                // When several tags in one update match stops, the last match decides jobToSelect
                // and binID.
                dStopsRow matchedJob = m_jobs.FindStopByRfid(tag.TagID);
                if (matchedJob != null) 
                {
                    jobToSelect = matchedJob;
                    Logger.Info(LogSource, string.Format("(MAJOR-EVENT) Found a matching job {0} for RFID tag \"{1}\"", jobToSelect.JobNumber, tag.TagID));

                    jobNum = jobToSelect.JobNumber;
                    binID = tag.TagID;
                }
               
                // Update the corresponding bin
                lock (m_liftingBins)
                {
                    // Find an existing Bin for this RFID
                    BinLiftData data = m_liftingBins.Find((e) => e.ExpectingRfidTag && e.WasteType.Equals(stream.WasteType, StringComparison.OrdinalIgnoreCase) && !e.HasRfidTag);
                    if (data == null)
                    {
                        data = CreateBin(stream);
                        m_liftingBins.Add(data);
                    }

                    // The job number is written only if the record has none yet, and it is empty
                    // when this tag matched no stop.
                    if (string.IsNullOrEmpty(data.JobNumber))
                    {
                        data.JobNumber = jobNum;
                    }
                    data.RfidTagID = tag.TagID;
                    data.RfidTagTime = DateTime.Now;
                    data.HasRfidTag = true;
                }
            }

            // Check completed bins
            CheckCompletedBins();
            OnBinsUpdated();

            // If we have a job to select, send the event
            if (jobToSelect != null)
            {
                // Asks listeners to select the stop whose RFID matched, passing the tag ID as the
                // bin.
                ThreadMarshaller.InvokeOnMainThread(ShouldSelectJob, this, new JobEventArgs(jobToSelect.JobNumber, binID));
            }
        }

        public event EventHandler<JobEventArgs> ShouldSelectJob;

        /// <summary>
        /// The scale reading is shared equally among all records waiting for weight. For example,
        /// 90 kg with three waiting records gives each 30 kg. With none waiting, a new record
        /// carrying the full weight is created.
        /// </summary>
        void OnWeightUpdated(object sender, WeightUpdatedEventArgs e)
        {
            // Update the corresponding bins
            float weight = e.Weight.AmountInKg;
            lock (m_liftingBins)
            {
                DebugPrintPendingBins();

                DateTime now = DateTime.Now;

                List<BinLiftData> binsWaitingForWeight = new List<BinLiftData>();
                foreach (BinLiftData data in m_liftingBins)
                {
                    if (data.ExpectingWeight && !data.HasWeight)
                    {
                        binsWaitingForWeight.Add(data);
                    }
                }

                // Assign waiting bins w/weight
                if (binsWaitingForWeight.Count > 0)
                {
                    float avgWeight = weight / binsWaitingForWeight.Count;
                    foreach (BinLiftData data in binsWaitingForWeight)
                    {
                        data.WeightInKg = avgWeight;
                        data.WeightTime = now;
                    }

                    DebugPrintBinList(binsWaitingForWeight, " bins waiting For Weight after assigning weight");
                }
                else // No bins waiting for bins so passing truck
                {
                    WasteStream stream = null;
                    if (Config.Vars.WasteTypeDetector == WasteTypeDetector.None)
                    {
                        stream = this.CurrentWasteStream;
                    }
                    else
                    {
                        stream = Config.Vars.GetWasteStreamExpectingWeight();
                    }

                    if (stream == null)
                    {
                        Logger.Warn(LogSource, "Couldn't find any Waste Stream.");
                        // Returning here also skips the completion check and BinsUpdated for this
                        // reading.
                        return;
                    }

                    BinLiftData data = CreateBin(stream);
                    data.WeightInKg = weight;
                    data.WeightTime = now;
                    m_liftingBins.Add(data);
                }
            }

            // Check completed bins
            CheckCompletedBins();
            OnBinsUpdated();      
        }       

        void tGPS_Stopped(object sender, System.EventArgs e)
        {
            Logger.Info(LogSource, "##### Truck stopped #####");
        }

        void tGPS_StartMoving(object sender, System.EventArgs e)
        {
        }

        /// <summary>
        /// The timer is stopped while the check runs so that a slow check cannot overlap the next
        /// callback; it is then re-armed one-shot for another second.
        /// </summary>
        void UpdateBinListCallback(object obj)
        {
            m_updateTimer.Change(Timeout.Infinite, Timeout.Infinite);

            CheckTimedOutBins();

            m_updateTimer.Change(1000, Timeout.Infinite);
        }

        /// <summary>
        /// Stop table used to match RFID tags to jobs.
        /// </summary>
        public dStops Jobs
        {
            get { return m_jobs; }
            set { m_jobs = value; }
        }

        /// <summary>
        /// Falls back to the first configured stream the first time it is read. It is null when no
        /// streams are configured, and handlers treat that as "no waste stream".
        /// </summary>
        public WasteStream CurrentWasteStream
        {
            get
            {
                // Initialize to '1' if not yet specified
                if (m_currentWasteStream == null && Config.Vars.WasteStreams.Count > 0)
                {
                    m_currentWasteStream = Config.Vars.WasteStreams[0];
                }
                return m_currentWasteStream;
            }
            private set { m_currentWasteStream = value; }
        }

        /// <summary>
        /// An index outside the configured streams falls back to the first stream. For example,
        /// with three streams a sensor Index of 5 selects stream 0.
        /// </summary>
        void OnHopperSwitched(object sender, PeripheryManager.ArmLiftedEventArgs e)
        {
            if (Config.Vars.WasteTypeDetector == WasteTypeDetector.Sensor) { return; }

            int index = e.Sensor.Index;
            if (index >= 0 && index <= (Config.Vars.WasteStreams.Count - 1))
            {
                this.CurrentWasteStream = Config.Vars.WasteStreams[index];
            }
            else
            {
                this.CurrentWasteStream = Config.Vars.WasteStreams[0];
            }
        }

        /// <summary>
        /// Reads the "hopper_waste" table and gives the first hopper-switch sensor whose Index, as
        /// a string, equals the trimmed hopper_no that row's waste_type. A row whose hopper_no is "
        /// 2 " maps to the sensor with Index 2. Rows that match no sensor are ignored, and a
        /// missing or empty table changes nothing.
        /// </summary>
        public void LoadHopperWasteTypeSettings()
        {
            DataTable table = dStaticList.DataSet.Tables["hopper_waste"];
            if (table == null || table.Rows.Count == 0)
            {
                return;
            }

            foreach (DataRow row in table.Rows)
            {
                HopperWasteType type = new HopperWasteType();
                type.HopperNum = Convert.ToString(row["hopper_no"]).Trim();
                type.WasteType = Convert.ToString(row["waste_type"]).Trim();

                Logger.Info(LogSource, string.Format("Loading Hopper Waste Type: {0}={1}", type.HopperNum, type.WasteType));

                // Apply the settings
                foreach (ArmLiftSensor sensor in Peripheries.HopperSwitchSensors)
                {
                    if (sensor.Index.ToString() == type.HopperNum)
                    {
                        sensor.WasteType = type.WasteType;
                        break;
                    }
                }
            }
            return;
        }

        /// <summary>
        /// Width of the window, in seconds, within which all expected signals of one bin must
        /// arrive.
        /// </summary>
        public int MultiSignalMaxIntervalSec
        {
            get { return m_multiSignalMaxIntervalSec; }
            set { m_multiSignalMaxIntervalSec = value; }
        }

        public event EventHandler BinsUpdated;

        void OnBinsUpdated()
        {
            ThreadMarshaller.InvokeOnMainThread(BinsUpdated, this, EventArgs.Empty);
        }

        /// <summary>
        /// Returns a shallow copy, so callers can iterate it while handlers change the live list;
        /// the records themselves are shared.
        /// </summary>
        public List<BinLiftData> GetBins()
        {
            return new List<BinLiftData>(m_liftingBins);
        }

        void DebugPrintPendingBins()
        {
            DebugPrintBinList(m_liftingBins, "Pending Bins");
        }

        void DebugPrintBinList(List<BinLiftData> bins, string message)
        {
           
        }

        #region Validate before confirm

        /// <summary>
        /// False when there is no current stop.
        /// </summary>
        public bool CurrentJobUsesManualBinCount
        {
            get
            {
                dStopsRow job = AppVars.CurrentStop;
                return (job != null && job.UseManualBinCount);
            }
        }
        
        /// <summary>
        /// Returns messages in a fixed order and an empty list when there is no current stop. A bin
        /// not lifted counts only as not detected. A lifted bin can count in several categories at
        /// once. Example: one unlifted bin, plus one lifted bin with weight, no tag and the wrong
        /// waste type, gives the wrong hopper, no RFID tag and not detected messages, each with a
        /// count of 1.
        /// </summary>
        public List<string> ValidateBeforeConfirmCurrentJob()
        {
            List<string> errors = new List<string>();

            dStopsRow job = AppVars.CurrentStop;
            if (job == null) { return errors; }

            if (job.Bins.Count == 0 && job.ContainersToService > 0)
            {
                errors.Add(string.Format("No bin has been lifted."));
            }

            int wrongHopper = 0;
            int unscheduled = 0;
            int noTag = 0;
            int noWeight = 0;
            int missing = 0;

            foreach (BinItem bin in job.Bins)
            {
                // Don't count missing bins against this job
                if(!bin.Lifted) 
                {
                    missing++;
                    continue; 
                }

                if (bin.WasteType != job.WasteType)
                {
                    wrongHopper++;
                }

                if (!bin.IsScheduled)
                {
                    unscheduled++;
                }

                if(bin.HasWeight && !bin.RfidTagDetected)
                {
                    noTag++;
                }

                if (!bin.HasWeight && bin.RfidTagDetected)
                {
                    noWeight++;
                }
            }

            if (wrongHopper > 0) { errors.Add(string.Format("Wrong hopper: {0} bin(s).", wrongHopper)); }
            if (unscheduled > 0) { errors.Add(string.Format("Unscheduled: {0} bin(s).", unscheduled)); }
            if (noTag > 0) { errors.Add(string.Format("No RFID tag: {0} bin(s).", noTag)); }
            if (noWeight > 0) { errors.Add(string.Format("No weight: {0} bin(s).", noWeight)); }
            if (missing > 0) { errors.Add(string.Format("Not detected: {0} bin(s).", missing)); }
            
            return errors;
        }        
        
        /// <summary>
        /// Each bin yields at most one note, the first matching case in the chain below, so an
        /// undetected scheduled bin is never also reported as a wrong hopper. A failed note is only
        /// logged, and the stop is serviced whatever the note results.
        /// </summary>
        public void ConfirmCurrentJob()
        {
            dStopsRow job = AppVars.CurrentStop;
            if (job == null) { return; }

            // Create alerts to the office
            foreach (BinItem bin in job.Bins)
            {
                string message = null;

                // OK if expected bin doesn't show on scale, truck detour
                if (bin.IsScheduled && !bin.HasWeight && !bin.RfidTagDetected)
                {
                    message = string.Format("Bin \"{0}\" isn't detected.", bin.BinID);
                }
                else if (string.IsNullOrEmpty(bin.BinID))
                { // No bin id or RFID
                    message = string.Format("No RFID tag detected. Weight:\"{0}\".", ScaleDevice.GetWeightInDisplayUom(bin.WeightInKg));
                }
                else if (!bin.IsScheduled)
                { // Unscheduled waste type or bin?
                    message = string.Format("Unscheduled bin:\"{0}\" for job \"{1}\".", bin.BinID, job.JobNumber);
                }
                else if (bin.HasWeight && !bin.RfidTagDetected)
                {
                    message = string.Format("RFID tag of bin \"{0}\" isn't detected, but we have weight: {1}", bin.BinID, ScaleDevice.GetWeightInDisplayUom(bin.WeightInKg));
                }
                else if (!bin.HasWeight && bin.RfidTagDetected)
                {
                    message = string.Format("No weight detected for bin \"{0}\".", bin.BinID);
                }
                else if (Convert.ToString(bin.WasteType) != Convert.ToString(job.WasteType))
                {
                    message = string.Format("Wrong hopper. Bin:\"{0}\"; Hopper waste type:\"{1}\"; Job waste type:\"{2}\"", bin.BinID, bin.WasteType, job.WasteType);
                }

                // Send the alert
                if (!string.IsNullOrEmpty(message))
                {
                    string result = string.Empty;
                    // A non-empty result string is treated as the error text of a failed send.
                    rqNote.AddJobNote(job.JobNumber, message, ref result);
                    if (!string.IsNullOrEmpty(result))
                    {
                        Log.Add(string.Format("Error when sending alert back to server: {0}", result), LogSource);
                    }
                }
            }          

            // Confirm done
            uiRJobDetail.ServiceStop();
        }

        #endregion
    }
}
