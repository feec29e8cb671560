/*
 * Scans a view for the first row whose job number, read as a string, equals the given one,
 * returning its index or -1, and -1 at once for null or empty input.
 */
using System;
using RMSLib.AppData;
using System.Data;

namespace RMSLib.App
{
    internal static class JobListHelper
    {
        public static int GetRowIndexOfJob(DataView dataView, string jobNum)
        {
            if (string.IsNullOrEmpty(jobNum))
                return -1;

            for (int i = 0; i < dataView.Count; i++)
                if ((System.Convert.ToString(dataView[i][dStops.Fields.JobNumber.ToString()])) == jobNum)
                    return i;

            return -1;
        }
    }
}
