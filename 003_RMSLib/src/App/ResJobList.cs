/*
 * The residential and regular job lists: ResJobList shows the jobs still to do and the finished
 * ones still open to correction; ResDoneJobList shows the finished jobs whose correction window
 * has closed. Both are sorted by SortOrder. Each keeps its own view of the stops table, made on
 * first use (the base constructor already reads it).
 */
using System.Data;
using RMSLib.AppData;

namespace RMSLib.App
{
    public class ResJobList : JobList
    {
        private DataView _dv;

        protected virtual string Filter
        {
            get
            {
                return dStops.Fields.JobStatus + " NOT IN ('C','F') OR " + dStops.Fields.JobStatus + " IS NULL OR "
                    + dStops.Fields.CanCorrect + "='" + true.ToString() + "'";
            }
        }

        protected override DataView DataView
        {
            get
            {
                if (_dv == null)
                    _dv = new DataView(AppVars.dataStops.DataTable, Filter, dStops.Fields.SortOrder.ToString(), DataViewRowState.CurrentRows);
                return _dv;
            }
        }
    }

    public class ResDoneJobList : ResJobList
    {
        protected override string Filter
        {
            get
            {
                return dStops.Fields.JobStatus + " IN ('C','F') AND (" + dStops.Fields.CanCorrect + " IS NULL OR "
                    + dStops.Fields.CanCorrect + "<>'" + true.ToString() + "')";
            }
        }
    }
}
