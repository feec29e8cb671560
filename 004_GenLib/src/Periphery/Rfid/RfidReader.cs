/*
 * Base of the RFID readers. Connect runs the reader's DoConnect on a background worker (its
 * argument is ReaderAddress); a failed connect or a lost link (the reader calls Reconnect) tries
 * again after ReconnectIntervalInSec, and after every third failure in a row asks the reader to
 * reboot. The reader hands every report to OnTagDetected: while reporting, tags weaker than
 * RssiThresholdInDbm are dropped, the rest join the tag list (at most MaxConcurrentTagCount) or
 * refresh their time there, and tags not seen for TagListPersistTimeInSec leave it. Each change of
 * the list raises TagListUpdated with the tags added. A new tag may beep and pulse a VTC1010 GPIO
 * output as the RFID settings say.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading;
using GenLib.Configuration;
using GenLib.Utils;

namespace GenLib.Periphery.Rfid
{
    /// <summary>
    /// Subclasses implement DoConnect and DoDisconnect, may override TryReboot, feed reports to
    /// OnTagDetected and call Reconnect when their link drops; this base keeps the tag list, the
    /// retry timing and the status.
    /// </summary>
    public abstract class RfidReader : IDisposable
    {
        static readonly string LogSource = "RfidReader";
        /// <summary>
        /// Also the lock that guards m_worker and m_stopped in Connect, so starting a worker and
        /// reading the list never interleave with list changes.
        /// </summary>
        readonly List<RfidTag> m_tagList = new List<RfidTag>();
        readonly Timer m_expiryTimer;
        readonly Timer m_reconnectTimer;
        readonly Timer m_gpioTimer;
        ConnectionStatus m_status = ConnectionStatus.Disconnected;
        BackgroundWorker m_worker;
        bool m_reporting = true;
        bool m_stopped;
        bool m_disposed;
        int m_failedConnects;

        protected RfidReader()
        {
            // Fires every 500 ms from construction on, so with TagListPersistTimeInSec = 6 a tag
            // leaves the list between 6 and about 6.5 s after it was last seen.
            m_expiryTimer = new Timer(_ => RemoveExpiredTags(), null, 500, 500);
            // Created without a due time, so it fires only when Reconnect arms it; the check skips
            // a retry that was scheduled before Disconnect or Dispose.
            m_reconnectTimer = new Timer(_ => { if (!m_stopped && !m_disposed) Connect(); });
            // Turns the output off again; each newly added tag re-arms it, so the pulse ends
            // RfidVtcGpioTimeout seconds after the last new tag.
            m_gpioTimer = new Timer(_ => VTC.VTCDevice.SetGpioOutput(Config.Vars.RfidVtcGpioIndex, false));
        }

        /// <summary>
        /// The reader named by Config.Vars.RfidReaderModel, or null for a model without a driver.
        /// </summary>
        public static RfidReader FromConfig()
        {
            switch (Config.Vars.RfidReaderModel)
            {
                case RfidReaderModels.Alien9900:
                    return AlienRfidReader.FromConfig();
                case RfidReaderModels.ImpinjSpeedway:
                    return ImpinjRfidReader.FromConfig();
                default:
                    Log.Add(string.Format("No driver for RFID reader model {0}.", Config.Vars.RfidReaderModel), LogSource);
                    return null;
            }
        }

        public string Name { get; set; }
        public string ReaderAddress { get; set; }
        public int ReaderAddressPort { get; set; }
        public string ConnDescription { get; set; }
        public bool BeepOnTagReport { get; set; }
        /// <summary>
        /// Compared with PeakRssiInDbm: at -50 a tag read at -45 dBm is kept and one at -60 dBm is
        /// dropped.
        /// </summary>
        public int RssiThresholdInDbm { get; set; } = -50;
        public int TagListPersistTimeInSec { get; set; } = 6;
        /// <summary>
        /// 0 or less: no limit.
        /// </summary>
        public int MaxConcurrentTagCount { get; set; } = 3;
        public int ReconnectIntervalInSec { get; set; } = 5;

        public event EventHandler StatusChanged;
        public event EventHandler<RfidTagEventArgs> TagDetected;
        public event EventHandler<TagListUpdatedEventArgs> TagListUpdated;

        public ConnectionStatus Status
        {
            get { return m_status; }
            protected set
            {
                // StatusChanged is raised only on a real change, through
                // ThreadMarshaller.InvokeOnMainThread rather than on the worker or timer thread
                // that set it.
                if (m_status == value) return;
                m_status = value;
                Logger.Info(LogSource, string.Format("{0}: status is now {1}", ConnDescription ?? ReaderAddress, value));
                ThreadMarshaller.InvokeOnMainThread(StatusChanged, this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// A copy of the tags currently in the list.
        /// </summary>
        public List<RfidTag> TagList
        {
            // The copy is taken under the lock so callers can enumerate it while reports and
            // expiry keep changing the list.
            get { lock (m_tagList) return m_tagList.ToList(); }
        }

        public void Connect()
        {
            lock (m_tagList)
            {
                // A pending worker or a Connected status makes repeated calls, from the user or
                // the reconnect timer, start no second attempt; m_stopped is cleared so a later
                // failure schedules retries again.
                if (m_disposed || m_worker != null || m_status == ConnectionStatus.Connected) return;
                m_stopped = false;
                m_worker = new BackgroundWorker();
            }
            Status = ConnectionStatus.Connecting;
            // An exception thrown by DoConnect on the worker thread arrives as e.Error in
            // RunWorkerCompleted and counts as a failed connect.
            m_worker.DoWork += (s, e) => DoConnect(e);
            m_worker.RunWorkerCompleted += (s, e) =>
            {
                // Cleared first so the Connect started by the retry timer is not turned away by
                // the guard.
                lock (m_tagList) m_worker = null;
                if (e.Error == null)
                {
                    m_failedConnects = 0;
                    Status = ConnectionStatus.Connected;
                    return;
                }
                Log.Add(string.Format("Failed to connect to {0}: {1}", ConnDescription ?? ReaderAddress, e.Error.Message), LogSource);
                Status = ConnectionStatus.Disconnected;
                // The counter is incremented before the test, so failures 3, 6, 9 and so on call
                // TryReboot; any success resets it to 0.
                if (++m_failedConnects % 3 == 0) TryReboot();
                Reconnect();
            };
            m_worker.RunWorkerAsync(ReaderAddress);
        }

        public void Disconnect()
        {
            // Set before the timer is stopped and DoDisconnect runs, so a worker that completes
            // afterwards or a timer callback already queued schedules no new connect.
            m_stopped = true;
            m_reconnectTimer.Change(Timeout.Infinite, Timeout.Infinite);
            try
            {
                DoDisconnect();
            }
            catch (Exception ex)
            {
                Log.Add(string.Format("Error while disconnecting: {0}", ex.Message), LogSource);
            }
            // Reached even when DoDisconnect threw, so the status always ends Disconnected.
            Status = ConnectionStatus.Disconnected;
        }

        /// <summary>
        /// Connects again after ReconnectIntervalInSec, unless Disconnect was called.
        /// </summary>
        public void Reconnect()
        {
            if (m_stopped || m_disposed) return;
            Log.Add(string.Format("Reconnecting in {0} s.", ReconnectIntervalInSec), LogSource);
            // Change replaces any pending due time, so several calls in a row lead to one connect
            // attempt.
            m_reconnectTimer.Change(ReconnectIntervalInSec * 1000, Timeout.Infinite);
        }

        protected abstract void DoConnect(DoWorkEventArgs e);
        protected abstract void DoDisconnect();

        /// <summary>
        /// Connect ignores the result; the base does nothing.
        /// </summary>
        protected virtual bool TryReboot()
        {
            return false;
        }

        public void StartReporting()
        {
            m_reporting = true;
        }

        public void StopReporting()
        {
            m_reporting = false;
        }

        protected void OnTagDetected(RfidTagEventArgs e)
        {
            // While reporting is stopped the list is not refreshed, so the expiry timer empties it
            // within TagListPersistTimeInSec.
            if (!m_reporting) return;
            var added = new List<RfidTag>();
            lock (m_tagList)
            {
                foreach (RfidTag tag in e.Tags)
                {
                    if (tag.PeakRssiInDbm < RssiThresholdInDbm) continue;
                    // A new tag is stored as this same object, so its timestamp must be set before
                    // it is added.
                    tag.TimeLastSeenUTC = DateTime.UtcNow;
                    // Matched by TagID only; the known entry keeps its place and takes the newest
                    // time, RSSI and antenna.
                    RfidTag known = m_tagList.Find(t => t.TagID == tag.TagID);
                    if (known != null)
                    {
                        known.TimeLastSeenUTC = tag.TimeLastSeenUTC;
                        known.PeakRssiInDbm = tag.PeakRssiInDbm;
                        known.AntennaPortNumber = tag.AntennaPortNumber;
                    }
                    else if (MaxConcurrentTagCount <= 0 || m_tagList.Count < MaxConcurrentTagCount)
                    {
                        m_tagList.Add(tag);
                        added.Add(tag);
                    }
                    else
                    {
                        // With the default limit 3 and three tags listed, a fourth new tag is
                        // dropped from this report until one expires.
                        Log.Add(string.Format("Tag {0} ignored: {1} tags already in the list.", tag.TagID, m_tagList.Count), LogSource);
                    }
                }
            }
            // Raised with the report as received, including tags the threshold or the limit left
            // out of the list.
            ThreadMarshaller.InvokeOnMainThread(TagDetected, this, e);
            // Beep, GPIO pulse and TagListUpdated follow only when at least one tag was newly
            // added.
            if (added.Count == 0) return;
            Logger.Info(LogSource, string.Format("(MAJOR-EVENT) Tags added: {0}", string.Join(", ", added)));
            if (BeepOnTagReport)
            {
                try { System.Media.SystemSounds.Beep.Play(); }
                catch (Exception) { }
            }
            if (Config.Vars.RfidVtcGpioEnabled)
            {
                VTC.VTCDevice.SetGpioOutput(Config.Vars.RfidVtcGpioIndex, true);
                m_gpioTimer.Change(Config.Vars.RfidVtcGpioTimeout * 1000, Timeout.Infinite);
            }
            OnTagListUpdated(new TagListUpdatedEventArgs(true, added));
        }

        void RemoveExpiredTags()
        {
            int removed;
            lock (m_tagList)
            {
                DateTime limit = DateTime.UtcNow.AddSeconds(-TagListPersistTimeInSec);
                // At t = 10 s with 6 s persistence, tags last seen before t = 4 s are removed.
                removed = m_tagList.RemoveAll(t => t.TimeLastSeenUTC < limit);
            }
            // The update for removals passes null as the added list, since nothing was added.
            if (removed > 0) OnTagListUpdated(new TagListUpdatedEventArgs(true, null));
        }

        protected virtual void OnTagListUpdated(TagListUpdatedEventArgs updateArgs)
        {
            // The only place TagListUpdated is raised, so an override that does not call the base
            // suppresses it.
            ThreadMarshaller.InvokeOnMainThread(TagListUpdated, this, updateArgs);
        }

        public void Dispose()
        {
            Dispose(true);
        }

        protected virtual void Dispose(bool explicitly)
        {
            // The flags are set before the timers go so a callback still running makes no further
            // connect.
            m_disposed = true;
            m_stopped = true;
            m_expiryTimer.Dispose();
            m_reconnectTimer.Dispose();
            m_gpioTimer.Dispose();
        }
    }
}
