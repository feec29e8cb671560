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
            // Hours from TimeSpan drop whole days, so an offset of 1500 minutes shows "After 1h 0
            // min" rather than 25h.
            TimeSpan fromLoginSpan = new TimeSpan(0, this.TriggerTimeOffsetInMinutes, 0);
            return string.Format("After {0}h {1} min, Rest time of {2} min."
                , fromLoginSpan.Hours, fromLoginSpan.Minutes
                , RestTimeInMinutes);
        }

        public bool IsCurrent
        {
            get
            {
                // True from the trigger time through the end of the rest period, inclusive at both
                // ends, in local time.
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
