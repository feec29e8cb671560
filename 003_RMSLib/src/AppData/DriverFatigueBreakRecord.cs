/*
 * Times one driver break, using DateTime.MinValue to mark an unset start or end, and derives
 * display text, length and in-progress state from those two times.
 */
using System;

namespace RMSLib.AppData
{
    public class DriverFatigueBreakRecord
    {
        public bool IsValidBreak;
        public DateTime StartTime = DateTime.MinValue;
        public DateTime EndTime = DateTime.MinValue;

        public DriverFatigueBreakRecord(){}

        public DriverFatigueBreakRecord(DateTime start, DateTime end, bool isValid)
        {
            StartTime = start;
            EndTime = end;
            IsValidBreak = isValid;
        }

        /// <summary>
        /// An unset time shows "N/A", a time today shows hours and minutes only, and any other day
        /// puts the short weekday name in front.
        /// </summary>
        private string GetDateTimeHumanText(DateTime tm)
        {
            if (tm == DateTime.MinValue)
            {
                return "N/A";
            }
            else if (tm.Date == DateTime.Today)
            {
                return string.Format("{0:HH:mm}", tm);
            }
            else
            {
                return string.Format("{0:ddd HH:mm}", tm);
            }
        }

        public string StartTimeHumanText
        {
            get
            {
                return GetDateTimeHumanText(StartTime);
            }
        }

        public string EndTimeHumanText
        {
            get
            {
                return GetDateTimeHumanText(EndTime);
            }
        }

        /// <summary>
        /// Gives -1 while either time is unset; otherwise whole minutes, truncated, so 14 minutes
        /// 50 seconds gives 14.
        /// </summary>
        public int DurationInMinutes
        {
            get
            {
                if (StartTime == DateTime.MinValue || EndTime == DateTime.MinValue)
                {
                    return -1;
                }

                return (int)(EndTime - StartTime).TotalMinutes;
            }
        }

        public bool IsInProgress
        {
            get
            {
                // In progress means started but not yet ended.
                return StartTime > DateTime.MinValue && EndTime == DateTime.MinValue;
            }
        }
    }
}
