/*
 * Event data for progress reporting. The message, the current step out of the total, an
 * in-progress flag and the failed and succeeded counts are all fixed at construction. The flag
 * defaults to false and both counts default to zero.
 */
using System;

namespace WeighbridgeModule.Model
{
    public class ProgressEventArgs : EventArgs
    {
        // progress bar params
        public ProgressEventArgs(string message, int current, int total, bool inProgress = false, int failed = 0, int succ = 0)
        {
            this.Message = message;
            this.Current = current;
            this.Total = total;
            this.InProgress = inProgress;
            this.Failed = failed;
            this.Succ = succ;
        }

        public bool InProgress { get; private set; }
        public string Message { get; private set; }
        public int Current { get; private set; }
        public int Total { get; private set; }
        public int Failed { get; private set; }
        public int Succ { get; private set; }
    }
}
