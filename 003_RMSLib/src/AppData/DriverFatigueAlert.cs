/*
 * One fatigue rule: an absolute trigger time, the offset it came from, a rest length and a
 * description, with display text and a check of whether its rest window is open now.
 */
using System;

namespace RMSLib.AppData
{
    public class DriverFatigueAlert
    {
        public DateTime TriggerTime;
        public int TriggerTimeOffsetInMinutes;
        public int RestTimeInMinutes;
        public string Description;

        public string GetHumanText()
        {
            // Whole hours are counted past a day, so an offset of 1500 minutes shows "After 25h 0
            // min".
            TimeSpan fromLoginSpan = new TimeSpan(0, this.TriggerTimeOffsetInMinutes, 0);
            return string.Format("After {0}h {1} min, Rest time of {2} min."
                , (int)fromLoginSpan.TotalHours, fromLoginSpan.Minutes
                , RestTimeInMinutes);
        }

        /// <summary>
        /// True from TriggerTime through TriggerTime plus the rest minutes, both ends included, in
        /// local time; trigger 11:00 with rest 15 is current from 11:00 to 11:15.
        /// </summary>
        public bool IsCurrent
        {
            get
            {
                if (TriggerTime <= DateTime.Now
                    && DateTime.Now <= TriggerTime.AddMinutes(RestTimeInMinutes))
                {
                    return true;
                }

                return false;
            }
        }
    }
}
