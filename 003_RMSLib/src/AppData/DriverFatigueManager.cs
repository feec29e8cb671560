/*
 * Tracks driver fatigue for a session in two parts. The first is alerts loaded from the "fatigue"
 * table as minute offsets after login, from which UpdateCurrentAndNextAlert picks the alert whose
 * rest window is open and the next one still to come, raising change events. The second is a list
 * of break records, where a break counts as valid only if it starts while an alert is current.
 * TimeSinceLastValidBreak combines both parts with the login time to give time since the driver
 * last rested.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using static GenLib.Config;

namespace RMSLib.AppData
{
    public class DriverFatigueManager
    {
        /// <summary>
        /// The setters are private and raise their change event only when a different alert object
        /// is assigned.
        /// </summary>
        public DriverFatigueAlert CurrentAlert
        {
            get
            {
                return m_currentAlert;
            }
            private set
            {
                if (m_currentAlert == value)
                {
                    return;
                }

                m_currentAlert = value;

                if (CurrentAlertChanged != null)
                {
                    CurrentAlertChanged(this, EventArgs.Empty);
                }
            }
        }
        public event EventHandler CurrentAlertChanged;

        public DriverFatigueAlert NextAlert
        {
            get
            {
                return m_nextAlert;
            }
            private set
            {
                if (m_nextAlert == value)
                {
                    return;
                }

                m_nextAlert = value;

                if (NextAlertChanged != null)
                {
                    NextAlertChanged(this, EventArgs.Empty);
                }
            }
        }
        public event EventHandler NextAlertChanged;

        private List<DriverFatigueAlert> m_alerts = new List<DriverFatigueAlert>();

        /// <summary>
        /// Rebuilds the alert list from the "fatigue" table. It reads the session login time, so
        /// trigger times are only right once login has set that time.
        /// </summary>
        public void LoadAlertsFromAppData()
        {
            m_alerts.Clear();

            System.Data.DataTable dt = AppData.dStaticList.DataSet.Tables["fatigue"];

            // A missing or empty table leaves the list empty, since it was cleared above.
            if (dt == null || dt.Rows.Count == 0)
            {
                return;
            }

            foreach (System.Data.DataRow dr in dt.Rows)
            {
                int triggerTimeOffset;
                int restTime;
                string desc;

                try
                {
                    triggerTimeOffset = Convert.ToInt32(dr["triggertime"]);
                    restTime = Convert.ToInt32(dr["resttime"]);
                    desc = Convert.ToString(dr["description"]);
                }
                catch (Exception)
                {
                    // A row whose offset or rest time can't be converted, such as a null or
                    // non-numeric value, is skipped and the load goes on.
                    continue;
                }

                // Offsets are minutes after login: a login at 06:00 with triggertime 300 gives a
                // trigger at 11:00.
                DateTime triggerTime = App.aSession.LoginTime.AddMinutes(triggerTimeOffset);

                DriverFatigueAlert alert = new DriverFatigueAlert();
                alert.TriggerTimeOffsetInMinutes = triggerTimeOffset;
                alert.TriggerTime = triggerTime;
                alert.RestTimeInMinutes = restTime;
                alert.Description = desc;

                m_alerts.Add(alert);
            }
        }

        private DriverFatigueAlert m_currentAlert;
        private DriverFatigueAlert m_nextAlert;

        public void UpdateCurrentAndNextAlert()
        {
            // The next alert is the earliest one still to come. CurrentAlert is cleared once no
            // alert is current.
            DriverFatigueAlert newNextAlert = null;
            DriverFatigueAlert newCurrentAlert = null;

            foreach (DriverFatigueAlert alert in m_alerts)
            {
                // Scanning stops at the first current alert in load order, so only alerts listed
                // before it are weighed for the next one.
                if (alert.IsCurrent)
                {
                    newCurrentAlert = alert;
                    break;
                }
                else if (alert.TriggerTime > DateTime.Now)
                {
                    if (newNextAlert == null
                        || (newNextAlert != null && alert.TriggerTime < newNextAlert.TriggerTime))
                    {
                        newNextAlert = alert;
                    }
                }
            }

            // Current is set before next, so CurrentAlertChanged is raised before NextAlertChanged
            // when both change.
            CurrentAlert = newCurrentAlert;
            NextAlert = newNextAlert;
        }

        private List<DriverFatigueBreakRecord> m_breaks = new List<DriverFatigueBreakRecord>();

        /// <summary>
        /// A read-only view over the live list, so it reflects breaks added later.
        /// </summary>
        public ReadOnlyCollection<DriverFatigueBreakRecord> BreakRecords
        {
            get
            {
                return m_breaks.AsReadOnly();
            }
        }

        /// <summary>
        /// Any still-open last break is closed at the same moment before a new one opens, so at
        /// most one break is open at a time.
        /// </summary>
        public void StartBreak()
        {
            DriverFatigueBreakRecord lastBreak = null;
            if (m_breaks.Count > 0)
            {
                lastBreak = m_breaks[m_breaks.Count - 1];
            }

            if (lastBreak != null && lastBreak.EndTime == DateTime.MinValue)
            {
                lastBreak.EndTime = DateTime.Now;
            }

            DriverFatigueBreakRecord newBreak = new DriverFatigueBreakRecord();
            newBreak.StartTime = DateTime.Now;

            // Validity is fixed when the break starts and is not revisited later.
            if (CurrentAlert != null)
            {
                newBreak.IsValidBreak = true;
            }

            m_breaks.Add(newBreak);
        }

        /// <summary>
        /// Does nothing when there are no breaks or the last one has already ended.
        /// </summary>
        public void EndBreak()
        {
            DriverFatigueBreakRecord lastBreak = null;
            if (m_breaks.Count > 0)
            {
                lastBreak = m_breaks[m_breaks.Count - 1];
            }

            if (lastBreak != null && lastBreak.EndTime == DateTime.MinValue)
            {
                lastBreak.EndTime = DateTime.Now;
            }
        }

        public DriverFatigueBreakRecord LastBreak
        {
            get
            {
                if (m_breaks.Count > 0)
                {
                    return m_breaks[m_breaks.Count - 1];
                }

                return null;
            }
        }

        public DriverFatigueBreakRecord LastValidBreak
        {
            get
            {
                for (int i = m_breaks.Count - 1; i >= 0; i--)
                {
                    if (m_breaks[i].IsValidBreak)
                    {
                        return m_breaks[i];
                    }
                }

                return null;
            }
        }

        /// <summary>
        /// Measured from the start of the last valid break while it is in progress, otherwise from
        /// its end. With no valid break, it is the time since login.
        /// </summary>
        public TimeSpan TimeSinceLastValidBreak
        {
            get
            {
                DriverFatigueBreakRecord lastBreak = this.LastValidBreak;

                if (lastBreak != null)
                {
                    if (lastBreak.IsInProgress)
                    {
                        return DateTime.Now - lastBreak.StartTime;
                    }
                    else
                    {
                        return DateTime.Now - lastBreak.EndTime;
                    }
                }
                else
                {
                    return DateTime.Now - App.aSession.LoginTime;
                }
            }
        }

        /// <summary>
        /// Drops the latest record whether open or closed, so an earlier valid break can become
        /// LastValidBreak again.
        /// </summary>
        public void RemoveLastBreakRecord()
        {
            if (m_breaks.Count > 0)
            {
                m_breaks.RemoveAt(m_breaks.Count - 1);
            }
        }
    }
}
