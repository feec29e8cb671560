/*
 * Wraps one row of the stops DataTable and exposes its text columns as typed job properties, such
 * as counts, coordinates, comma-separated weights and boolean flags stored as "True"/"False" text.
 * It also builds the multi-line header strings used for display. Writes through the private
 * indexer also set the row's IsModified column; the flag setters and JobStatus write the cell
 * directly and do not. The status methods stamp the row, commit the shared AppVars.dataStops table
 * with AcceptChanges, refresh, and pass this wrapper to rqStops or rqStopCorrection. Bin tracking
 * loads the job's BinItem list from AppVars by job number, keeps lift counts and total weight, and
 * records lifts unless the job is already finished.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Collections.ObjectModel;
using System.Text;

using static GenLib.Config;
using GenLib.Utils;
using GenLib.ElvoRix;
using GenLib.Periphery.Scale;

using RMSLib.App;
using RMSLib.AppData.BinCollecting;
using RMSLib.AppRequests;

namespace RMSLib.AppData {
    /// <summary>
    /// This class wraps the dStops datarow and presents a friendly
    /// interface for accessing Job data.
    /// </summary>
    public class dStopsRow {
        #region ctor
        /// <summary>
        /// Tag passed to Logger by LiftBin and LiftUnscheduledBin.
        /// </summary>
        private static readonly string LogSource = "dStopsRow";

        /// <summary>
        /// Keeps a reference to the row rather than a copy, so every read and write goes straight
        /// to the table, and other wrappers over the same row see the changes. A null row is not
        /// rejected here; the first property access throws instead.
        /// </summary>
        public dStopsRow(DataRow pdr) {
            _dr = pdr;
        }
        #endregion


        // The DataRow inside this object
        DataRow _dr;

        /// <summary>
        /// Replacing the row redirects all column accessors, but the cached m_bins list and the bin
        /// counters still describe the previous job until ReloadBins runs.
        /// </summary>
        public DataRow DataRow {
            get { return _dr; }
            set { _dr = value; }
        }

        // Reads a field as text; writing a field also flags the job as modified
        private string this[object index] {
            // Field enum values are turned into column names with ToString. A DBNull cell prints
            // as an empty string, so missing values read as "" rather than null.
            get { return _dr[index.ToString()].ToString(); }
            set {
                _dr[index.ToString()] = Convert.ToString(value);
                // Every setter routed through this indexer marks the job modified, including ones
                // that only reformat data. Writing a cell directly on _dr, as the bool flags and
                // JobStatus do, skips this.
                _dr[dStops.Fields.IsModified.ToString()] = true.ToString();
            }
        }

        // Strings

        public string BHeader() {
            // Lays out a bulk-style header. For example, job 42, modified and not finished,
            // customer Acme, service "EX", 2 containers of type "8m3", waste "General" gives "42.
            // * Acme", then the address, then "[EX] 2 x 8m3", then "General". The last break is
            // "\n" only, while the others are "\r\n".
            return string.Format(
                "{0}. {1}{2}\r\n{3}\r\n{4}{5} x {6}\n{7}",
                JobNumber,
                (IsModified && !JobFinished) ? "* " : "",
                CustName,
                GetAddressString(),
                string.IsNullOrEmpty(ServiceType) ? string.Empty : string.Format("[{0}] ", ServiceType),
                ContainersToService,
                ContainerType,
                WasteType
            );
        }

        public string GetAddressString() {
            return TextHelper.TrimAndJoin(", ",
                TextHelper.TrimAndJoin(" ",
                    !string.IsNullOrEmpty(SiteName) ? string.Format("[{0}] ", SiteName) : string.Empty,
                    CustAddress1),
                CustAddress2,
                CustCity,
                TextHelper.TrimAndJoin(" ", CustState, CustZip));
        }

        public string RHeader() {
            // In residential mode the first line is "Job# n" for dispatched jobs and the route
            // line otherwise. The customer name is omitted, and ContainerDesc is used instead of
            // ContainerType.
            if (AppConfig.Residential) {
                string lsFirstLine;

                if (Dispatched) {
                    lsFirstLine = "Job# " + JobNumber;
                } else {
                    lsFirstLine = RouteLine;
                }

                return string.Format(
                    "{0}. {1}{2}\r\n{3}{4} x {5}\n{6}",
                    lsFirstLine,
                    (IsModified && !JobFinished) ? "* " : "",
                    GetAddressString(),
                    string.IsNullOrEmpty(ServiceType) ? string.Empty : string.Format("[{0}] ", ServiceType),
                    ContainersToService,
                    ContainerDesc,
                    WasteType
                );
            } else {
                // In the other modes the first line is always the route line, followed by the
                // customer name on its own line.
                string lsbuilder = String.Format("{0}. {1}{2}\r\n{3}\r\n{4}{5} x {6}\n{7}",
                    RouteLine,
                    (IsModified && !JobFinished) ? "* " : "",
                    CustName,
                    GetAddressString(),
                    string.IsNullOrEmpty(ServiceType) ? string.Empty : string.Format("[{0}] ", ServiceType),
                    ContainersToService,
                    ContainerType,
                    WasteType
                );

                return lsbuilder;
            }
        }

        /// <summary>
        /// Builds a detailed route header. The "*" marker tests JobCompleted rather than
        /// JobFinished, so a failed job that is still modified keeps the star. A "!" marks a stop
        /// that can still be corrected.
        /// </summary>
        public string RHeaderDetailed() {
            StringBuilder lsbuilder = new StringBuilder();

            lsbuilder.Append(RouteLine);
            lsbuilder.Append(". ");

            if (IsModified && !JobCompleted)
                lsbuilder.Append("* ");

            if (CanCorrect)
                lsbuilder.Append("! ");

            lsbuilder.Append(CustName);
            lsbuilder.Append("\r\n");
            lsbuilder.Append(CustAddress1);
            lsbuilder.Append("\r\n");

            if (CustAddress2 != "") {
                lsbuilder.Append(CustAddress2);
                lsbuilder.Append("\r\n");
            }

            lsbuilder.Append(CustCity);
            lsbuilder.Append(", ");
            lsbuilder.Append(MapRef);
            lsbuilder.Append("\r\n");
            lsbuilder.Append(ContainersToService.ToString());
            lsbuilder.Append(" x ");
            lsbuilder.Append(ContainerDesc);
            lsbuilder.Append("\r\n");

            // A route message is not printed here; a "..." line only signals that one exists.
            if (RouteMessage != null && RouteMessage != "") {
                lsbuilder.Append("...");
                lsbuilder.Append("\r\n");
            }

            return lsbuilder.ToString();
        }

        public string RHeaderDone() {
            if (AppConfig.Residential) {
                // Residential done line shows a street range, for example "12. Main St,
                // Springfield, 1 to 99, Odds", then " SCH, 3 DONE", with " (FAIL)" added for
                // failed jobs. This variant does not print the scheduled count.
                return (
                    RouteLine + ". " + AddStreet + ", " + CustCity + ", " + AddNum1 + " to " + AddNum2 + ", " + AddParity + "\r\n" +
                    " SCH, " + ContainersServiced.ToString() + " DONE" + (JobFailed == true ? " (FAIL)" : "")
                );
            }
            // Non-residential done line prints the scheduled count before the serviced count, for
            // example "Springfield. 3 SCH, 2 DONE".
            return (
                RouteLine + ". " + CustName + ", " + CustAddress1 + "\r\n" +
                CustCity + ". " + ContainersToService.ToString() + " SCH, " + ContainersServiced.ToString() + " DONE" + (JobFailed == true ? " (FAIL)" : "")
            );
        }

        public string BHeaderDetailed() {
            int liBinOnCust = 0;
            int liBinOffCust = 0;
            bool lbBinOnTodo = false;
            bool lbBinOffTodo = false;
            bool lbTipStop = false;
            bool lbTipStopTodo = false;
            bool lbJobComplete = false;

            BulkJobStatus(ref liBinOnCust,
                          ref liBinOffCust,
                          ref lbBinOnTodo,
                          ref lbBinOffTodo,
                          ref lbTipStop,
                          ref lbTipStopTodo,
                          ref lbJobComplete);

            // The name is followed by " *" for modified unfinished jobs. Address 2, route message
            // and directions are included only when non-empty, and the last two are each preceded
            // by a blank line.
            return (
                JobNumber + ". " + CustName + (IsModified && !JobFinished ? " *" : "") + "\r\n" +
                CustAddress1 + "\r\n" +
                (CustAddress2 != "" ? CustAddress2 + "\r\n" : "") +
                CustCity + ", " + ServiceType + " " + ContainerDesc + "\r\n" +
                (RouteMessage != "" ? "\r\n" + RouteMessage + "\r\n" : "") +
                (Directions != "" ? "\r\n" + Directions : "")
            );
        }

        /// <summary>
        /// Describes the stop that follows this one in sort order. Residential mode reuses that
        /// stop's full RHeader, while other modes give name, address and service type. With no
        /// later row, residential mode reports "Last Section" and the others "Last Job".
        /// </summary>
        public string NextBStopHeader() {
            dStopsRow ldr = NextStop();

            if (ldr != null) {
                if (AppConfig.Residential) {
                    return "Next: " + ldr.RHeader();
                }
                return "Next: " + ldr.CustName + " " + ldr.CustAddress1 + ", " + ldr.ServiceType;
            }
            if (AppConfig.Residential) {
                return "Last Section";
            }
            return "Last Job";
        }

        /// <summary>
        /// Same as the non-residential branch of NextBStopHeader, regardless of mode.
        /// </summary>
        public string NextRStopHeader() {
            dStopsRow ldr = NextStop();

            if (ldr != null) {
                return "Next: " + ldr.CustName + " " + ldr.CustAddress1 + ", " + ldr.ServiceType;
            }
            return "Last Job";
        }

        public dStopsRow NextStop() {
            DataRow[] ladr;

            // Filters the whole table of this row for SortOrder values greater than this row's,
            // quoting the value as a literal, and sorts them ascending, so the first element is
            // the nearest following stop. Finished jobs are not filtered out.
            ladr = _dr.Table.Select(dStops.Fields.SortOrder.ToString() + ">'" + _dr[dStops.Fields.SortOrder.ToString()].ToString() + "'", dStops.Fields.SortOrder.ToString());

            if (ladr != null && ladr.Length != 0)
                return new dStopsRow(ladr[0]);

            // Null means this row has the highest sort order in its table.
            return null;
        }

        public string SortOrder {
            get { return this[dStops.Fields.SortOrder]; }
            set {
                // Writes only on a real change, so assigning the current value does not mark the
                // job modified.
                if (this[dStops.Fields.SortOrder] != value) {
                    this[dStops.Fields.SortOrder] = value;
                }
            }
        }

        public string JobNumber {
            get { return this[dStops.Fields.JobNumber]; }
        }

        public string CustName {
            get { return this[dStops.Fields.CustName]; }
            set { this[dStops.Fields.CustName] = value; }
        }
        public string SiteName {
            get { return this[dStops.Fields.SiteName]; }
            set { this[dStops.Fields.SiteName] = value; }
        }
        public string CustAddress1 {
            get { return this[dStops.Fields.CustAddress1]; }
            set { this[dStops.Fields.CustAddress1] = value; }
        }

        public string CustAddress2 {
            get { return this[dStops.Fields.CustAddress2]; }
        }
        public string CustCity {
            get { return this[dStops.Fields.CustCity]; }
            set { this[dStops.Fields.CustCity] = value; }
        }
        public string CustZip {
            get { return this[dStops.Fields.CustZip]; }
            set { this[dStops.Fields.CustZip] = value; }
        }
        public string CustState {
            get { return this[dStops.Fields.CustState]; }
            set { this[dStops.Fields.CustState] = value; }
        }
        public string RouteLine {
            get { return this[dStops.Fields.RouteLine]; }
        }
        public string MapRef {
            get { return this[dStops.Fields.MapRef]; }
        }

        public string ServiceDesc {
            get { return this[dStops.Fields.ServiceDesc]; }
            set { this[dStops.Fields.ServiceDesc] = value; }
        }
        public string WasteType {
            get { return this[dStops.Fields.WasteType]; }
            set { this[dStops.Fields.WasteType] = value; }
        }
        public string Sensor {
            get { return this[dStops.Fields.Sensor]; }
            set { this[dStops.Fields.Sensor] = value; }
        }

        public string CallInContact {
            get { return this[dStops.Fields.CallInContact]; }
        }
        public string CallInPhone {
            get { return this[dStops.Fields.CallInPhone]; }
        }
        public string ServiceType {
            get { return this[dStops.Fields.ServiceType]; }
            set { this[dStops.Fields.ServiceType] = value; }
        }
        public bool TicketRequired {
            // Exact, case-sensitive match: "Yes" or "YES" reads as false.
            get { return this[dStops.Fields.TicketReq] == "yes"; }
        }

        public string DocketNumber {
            get { return this[dStops.Fields.DocketNumber]; }
            set { this[dStops.Fields.DocketNumber] = value; }
        }

        public WeightData TotalWeight {
            get {
                // The Weight column holds a comma-separated list built by AddWeight. Empty entries
                // are dropped before parsing.
                string[] list = this[dStops.Fields.Weight].Split(new[] {','}, StringSplitOptions.RemoveEmptyEntries);
                decimal total = 0.00m;
                foreach (string w in list) {
                    try {
                        // Parses with the invariant culture to match AddWeight. Entries that are
                        // not numbers are skipped, so "12.5,7,abc" totals 19.5, and an empty
                        // column totals 0.
                        total += decimal.Parse(w, System.Globalization.CultureInfo.InvariantCulture);
                    } catch (FormatException) {}
                }
                return new WeightData(Convert.ToSingle(total));
            }
        }

        public void AddWeight(float weightInKg) {
            string weight = this[dStops.Fields.Weight];
            if (!string.IsNullOrWhiteSpace(weight)) {
                weight += ",";
            }
            // Appends rather than replaces: "12.5" plus 7 becomes "12.5,7". The number is written
            // with a dot, whatever the culture, as the commas separate the entries.
            weight += weightInKg.ToString(System.Globalization.CultureInfo.InvariantCulture);
            // Goes through the indexer, so recording a weight also marks the job modified.
            this[dStops.Fields.Weight] = weight;
        }

        // Number of liters per bin
        public float ContainerSize {
            get {
                if (this[dStops.Fields.ContainerSize] != "") {
                    // Parses with the current culture. An empty column gives 0, but any other
                    // non-numeric text throws FormatException.
                    return float.Parse(this[dStops.Fields.ContainerSize]);
                } else {
                    return 0;
                }
            }
        }

        // X/Y location coords on map
        public decimal GeoX {
            get {
                if (this[dStops.Fields.GeoX] != "") {
                    // Empty reads as 0, while other text is parsed with the current culture. The
                    // setter writes with the current culture too, so values written here read back
                    // on the same culture.
                    return decimal.Parse(this[dStops.Fields.GeoX]);
                } else {
                    return 0;
                }
            }
            set {
                this[dStops.Fields.GeoX] = value.ToString();
            }
        }
        public decimal GeoY {
            get {
                if (this[dStops.Fields.GeoY] != "") {
                    return decimal.Parse(this[dStops.Fields.GeoY]);
                } else {
                    return 0;
                }
            }
            set {
                this[dStops.Fields.GeoY] = value.ToString();
            }
        }

        public int ContainersToService {
            get {
                int containersToService = 0;
                // TryParse leaves 0 when parsing fails, so empty or non-numeric text such as "abc"
                // reads as 0 containers.
                Int32.TryParse(this[dStops.Fields.ContainersToService], out containersToService);

                return containersToService;
            }
            set {
                this[dStops.Fields.ContainersToService] = value.ToString();
            }
        }
        public int ContainersServiced {
            get {
                // Defaults to the scheduled count: if 3 are scheduled and the column is empty or
                // not an integer, the job reads as 3 serviced.
                int liContainersServiced = ContainersToService;

                try {
                    // The General.IsInteger check plus the catch block give the same fallback for
                    // text that would not parse.
                    if (this[dStops.Fields.ContainersServiced] != null && General.IsInteger(this[dStops.Fields.ContainersServiced])) {
                        liContainersServiced = int.Parse(this[dStops.Fields.ContainersServiced]);
                    } else {
                        liContainersServiced = ContainersToService;
                    }
                } catch {
                    liContainersServiced = ContainersToService;
                }

                return liContainersServiced;
            }
            set {
                this[dStops.Fields.ContainersServiced] = value.ToString();

                // Servicing exactly the scheduled number clears the bin-count reason code and
                // text, since no shortfall or excess remains to explain.
                if (value == ContainersToService) {
                    this[dStops.Fields.BinCountReason] = "";
                    this[dStops.Fields.BinCountReasonText] = "";
                }

                // Commits this row at once, resetting its RowState to Unchanged while keeping the
                // values, including the IsModified "True" that the indexer writes set.
                _dr.AcceptChanges();
            }
        }

        public string ContainerType {
            get { return this[dStops.Fields.ContainerType]; }
            set { this[dStops.Fields.ContainerType] = value; }
        }
        public string ContainerDesc {
            get { return this[dStops.Fields.ContainerDesc]; }
            set { this[dStops.Fields.ContainerDesc] = value; }
        }

        // Whether the job has been modified but not yet uploaded
        public bool IsModified {
            // Stored as text and compared case-sensitively with "True", so any other text,
            // including "true" or empty, reads false. The setter writes the cell directly, so it
            // does not re-trigger the indexer's own flagging.
            get { return this[dStops.Fields.IsModified] == true.ToString(); }
            set { _dr[dStops.Fields.IsModified.ToString()] = value.ToString(); }
        }

        public bool CanCorrect {
            get { return this[dStops.Fields.CanCorrect] == true.ToString(); }
            set { _dr[dStops.Fields.CanCorrect.ToString()] = value.ToString(); }
        }
        public bool Dispatched {
            get { return this[dStops.Fields.Dispatched] == true.ToString(); }
            set { _dr[dStops.Fields.Dispatched.ToString()] = value.ToString(); }
        }
        public bool CreatedByDevice {
            get { return this[dStops.Fields.CreatedByDevice] == true.ToString(); }
            set { _dr[dStops.Fields.CreatedByDevice.ToString()] = value.ToString(); }
        }

        public string TipIdx {
            get { return this[dStops.Fields.TipIdx]; }
            set { this[dStops.Fields.TipIdx] = value; }
        }

        public bool PaymentReq {
            // Any non-empty value counts as payment required, whatever its content.
            get { return this[dStops.Fields.PaymentReq] != ""; }
        }
        public string PayMethod {
            get { return this[dStops.Fields.PayMethod]; }
            set { this[dStops.Fields.PayMethod] = value; }
        }
        public string PayRef {
            get { return this[dStops.Fields.PayRef]; }
            set { this[dStops.Fields.PayRef] = value; }
        }
        public string PayAmount {
            get { return this[dStops.Fields.PayAmount]; }
            set { this[dStops.Fields.PayAmount] = value; }
        }
        public string WEPrice {
            get { return this[dStops.Fields.WEPrice]; }
            set { this[dStops.Fields.WEPrice] = value; }
        }

        public string Signature {
            get { return this[dStops.Fields.Signature]; }
            set { this[dStops.Fields.Signature] = value; }
        }
        public bool IsSigned {
            // A signature counts as present when the column holds any text at all.
            get { return (this[dStops.Fields.Signature] != ""); }
        }
        public bool SignatureReq {
            get { return (this[dStops.Fields.SignatureReq] == "yes"); }
        }

        // Route directions
        public string Directions {
            // Converts "\n" line breaks to "\r\n" for display; RouteMessage does the same.
            get { return this[dStops.Fields.Directions].Replace("\n", "\r\n"); }
        }
        public string RouteMessage {
            get { return this[dStops.Fields.RouteMessage].Replace("\n", "\r\n"); }
        }

        // Bulk-style only
        public string FailureCode {
            get { return this[dStops.Fields.ServiceFail]; }
            // In bulk mode, clearing the failure code also clears the completed status. Setting a
            // non-empty code sets status "F" in every mode before the code itself is stored.
            set {
                if (value == "") {
                    if (AppConfig.Bulk) 	//clear BJobComplete
                        BJobComplete = false;
                } else {
                    this[dStops.Fields.JobStatus] = "F";
                }

                this[dStops.Fields.ServiceFail] = value;
            }
        }
        public string FailureText {
            get { return this[dStops.Fields.ServiceFailText]; }
            set { this[dStops.Fields.ServiceFailText] = value; }
        }

        public string BinCountCode {
            get { return this[dStops.Fields.BinCountReason]; }
            set { this[dStops.Fields.BinCountReason] = value; }
        }
        public string BinCountText {
            get { return this[dStops.Fields.BinCountReasonText]; }
            set { this[dStops.Fields.BinCountReasonText] = value; }
        }
        public string BinPropCode {
            get { return this[dStops.Fields.BinPropCode]; }
            set { this[dStops.Fields.BinPropCode] = value; }
        }
        public string BinPropText {
            get { return this[dStops.Fields.BinPropText]; }
            set { this[dStops.Fields.BinPropText] = value; }
        }
        public string DriverCommentCode {
            get { return this[dStops.Fields.DriverCommentCode]; }
            set { this[dStops.Fields.DriverCommentCode] = value; }
        }
        public string DriverCommentText {
            get { return this[dStops.Fields.DriverCommentText]; }
            set { this[dStops.Fields.DriverCommentText] = value; }
        }
        public string BJobNoteCode {
            get { return this[dStops.Fields.BJobNoteCode]; }
            set { this[dStops.Fields.BJobNoteCode] = value; }
        }
        public string BJobNoteText {
            get { return this[dStops.Fields.BJobNoteText]; }
            set { this[dStops.Fields.BJobNoteText] = value; }
        }
        private bool BJobComplete {
            // The bulk completion flag lives in the same JobStatus column. Setting it false blanks
            // the column, which also erases an "F" or "P" status.
            get { return this[dStops.Fields.JobStatus] == "C"; }
            set { this[dStops.Fields.JobStatus] = value ? "C" : ""; }
        }

        public string JobStatus {
            get { return this[dStops.Fields.JobStatus]; }
            // Written directly rather than through the indexer, so a status change alone does not
            // mark the job modified. Values used in this class are "C", "F", "P" and empty.
            set { _dr[dStops.Fields.JobStatus.ToString()] = value; }
        }
        public bool JobFinished {
            get { return JobCompleted || JobFailed; }
        }
        public bool JobCompleted {
            // Bulk mode reads the completion flag, while regular and residential modes read status
            // "C". If no mode is set, jobs never count as completed, and JobFinished is then false
            // as well.
            get {
                if (AppConfig.Bulk) {
                    return BJobComplete;
                } else if (AppConfig.Regular || AppConfig.Residential) {
                    return JobStatus == "C";
                }

                return false;
            }
        }
        public bool JobFailed {
            get {
                // In bulk mode failure means a non-empty failure code; the other modes test status
                // "F".
                if (AppConfig.Bulk) {
                    return (FailureCode != "");
                } else if (AppConfig.Regular || AppConfig.Residential) {
                    return JobStatus == "F";
                }

                return false;
            }
        }

        /// <summary>
        /// Empty or null cells read as DateTime.MinValue. The setter stores
        /// General.ToProgressDateTime output directly, so it does not mark the job modified.
        /// </summary>
        public DateTime JobTime {
            get {
                if (_dr[dStops.Fields.jobTime.ToString()] == "" || _dr[dStops.Fields.jobTime.ToString()] == null)
                    return DateTime.MinValue;
                else
                    return General.FromProgressDateTime(_dr[dStops.Fields.jobTime.ToString()].ToString());
            }

            set {
                _dr[dStops.Fields.jobTime.ToString()] = General.ToProgressDateTime(value);
            }
        }

        /// <summary>
        /// Reads as an empty string for a null cell. The setter rejects null and writes the cell
        /// directly, without marking the job modified.
        /// </summary>
        public string DriverDocketNum {
            get {
                object _dk = _dr[dStops.Fields.driverDocketNum.ToString()];

                if (_dk == null) {
                    return string.Empty;
                }
                return _dk.ToString();
            }

            set {
                if (value == null) {
                    throw new ArgumentNullException("DriverDocketNum");
                }

                if (_dr[dStops.Fields.driverDocketNum.ToString()] == null) {
                    return;
                }

                _dr[dStops.Fields.driverDocketNum.ToString()] = value;
            }
        }

        private void DocketAlert() {
            // A docket number is needed when a ticket is required or more bins were serviced than
            // scheduled, but only if at least one bin was serviced. For example, 2 scheduled and 3
            // serviced sets the docket to the job number; a ticket job with 0 serviced clears it.
            if (TicketRequired || ContainersServiced > ContainersToService) {
                if (ContainersServiced > 0) {
                    DocketNumber = JobNumber;
                    // The alert style is switched on only for this one message and restored right
                    // after.
                    piMessage.AlertStyle();
                    piMessage.Show(
                        "Please quote this docket number to the customer:" + "\r\n" + DocketNumber,
                        "DOCKET NUMBER REQUIRED");
                    piMessage.NormalStyle();
                    return;
                }
            }

            DocketNumber = "";
        }

        /// <summary>
        /// Bin has been successfully lifted and lifted weight has been recorded.
        /// </summary>
        public void RStopBinLifed(BinItem bin) {
            // Hands the bin to rqBinLifted.Add without changing any job column.
            rqBinLifted.Add(bin);
        }

        /// <summary>
        /// Driver has tosspoured all bins necessary for this job -
        /// send completion to server.
        /// </summary>
        public void RStopServiced() {
            // A delay of 0 sends immediately.
            RStopServiced(0);
        }

        /// <summary>
        /// Driver has tosspoured all bins necessary for this job -
        /// send completion to server.
        /// </summary>
        public void RStopServiced(int sendAfterSec) {
            // Show docket number message if needed
            DocketAlert();

            Timestamp = Environment.TickCount;
            JobStatus = "C";
            // Cleared after the Timestamp write, since that write goes through the indexer and
            // sets the flag.
            IsModified = false;

            // A ModMin of -1 disables corrections, so the job cannot be reopened by
            // RMakeCorrection.
            if (Vars.ModMin == -1) {
                CanCorrect = false;
            } else {
                CanCorrect = true;
            }

            // Records the current number of tip rows on this job.
            TipIdx = AppVars.dataTip.DataTable.Rows.Count.ToString();

            // Commits the shared stops table and refreshes before sending, so the display shows
            // the completed state even while a delayed send is pending.
            AppVars.dataStops.DataTable.AcceptChanges();
            AppVars.RefreshStops();

            if (sendAfterSec <= 0) {
                SendDataToServer();
            } else {
                // The delayed send runs once on a thread-pool thread after sendAfterSec seconds;
                // Infinite stops it from repeating. The field keeps the timer from being collected
                // before it fires.
                m_sendTimer = new System.Threading.Timer(OnSendDataToServer);
                m_sendTimer.Change(sendAfterSec * 1000, System.Threading.Timeout.Infinite);
            }
        }

        /// <summary>
        /// Holds the pending one-shot timer; each delayed RStopServiced replaces it.
        /// </summary>
        private System.Threading.Timer m_sendTimer;

        // Event handler for calling SendDataToServer via a Threading.Timer, which is then released.
        private void OnSendDataToServer(object state) {
            // The one-argument constructor hands the timer itself in as the state.
            ((System.Threading.Timer)state).Dispose();
            SendDataToServer();
        }

        private void SendDataToServer() {
            // Within this class CanEdit is only ever set to false, and only here; the setter is
            // private, so no caller can set it back.
            CanEdit = false;
            string _ErrMsg = "";

            // The error text from RUpdate is not shown here, unlike in RStopFailed.
            rqStops.RUpdate(this, ref _ErrMsg);
        }

        bool m_allowEdit = true;
        public bool CanEdit {
            get {
                return m_allowEdit;
            }
            private set {
                m_allowEdit = value;
            }
        }


        /// <summary>
        /// Passes the row to rqStops.RUpdate without changing any job state or CanEdit; the result
        /// and error text are discarded.
        /// </summary>
        public void RUpdateThread() {
            string _ErrMsg = "";
            rqStops.RUpdate(this, ref _ErrMsg);
        }

        public void RStopFailed() {
            // Zeroing the count first commits the row through the ContainersServiced setter. The
            // bin-count reasons stay in place unless the job had 0 scheduled.
            ContainersServiced = 0;

            Timestamp = Environment.TickCount;
            JobStatus = "F";
            IsModified = false;

            if (Vars.ModMin == -1) {
                CanCorrect = false;
            } else {
                CanCorrect = true;
            }

            AppVars.dataStops.DataTable.AcceptChanges();
            AppVars.RefreshStops();

            string _ErrMsg = "";
            // On a failed send the message is shown and the second refresh is skipped; the local
            // failed state, already committed, is not rolled back.
            if (!rqStops.RUpdate(this, ref _ErrMsg)) {
                piMessage.Show(_ErrMsg, "Unable to send job update");
                return;
            }

            AppVars.RefreshStops();
        }

        /// <summary>
        /// Reopens a completed or failed job if it is inside the edit window. Returns true only
        /// when the correction request succeeds.
        /// </summary>
        public bool RMakeCorrection() {
            int liModifyLimitMinute = 0;

            // -1 Turns off editing, 0 turns it on forever
            if (Vars.ModMin > 0) {
                // TickCount is in milliseconds, so ModMin minutes becomes ModMin*60000. With
                // ModMin 5 at tick 1,000,000 the limit is 700,000: a stop stamped 750,000
                // qualifies, one stamped 650,000 does not. ModMin 0 or -1 leaves the limit at 0.
                liModifyLimitMinute = Environment.TickCount - (Vars.ModMin * 60000);
            }

            // Check if they can modify this stop
            if (Timestamp > liModifyLimitMinute && CanCorrect) {
                // A failed job goes back to expecting all of its containers
                if (JobStatus == "F")
                    ContainersServiced = ContainersToService;

                // Timestamp 0 and CanCorrect false close the window again until the stop is
                // re-serviced. DocketNumber goes through the indexer, so it re-marks the job
                // modified.
                JobStatus = "";
                Timestamp = 0;
                FailureCode = "";
                FailureText = "";
                CanCorrect = false;
                IsModified = true;
                DocketNumber = "";

                // Local changes are committed before the request, so a failed Correct call leaves
                // the job reopened locally.
                AppVars.dataStops.DataTable.AcceptChanges();

                string _ErrMsg = "";
                if (!rqStopCorrection.Correct(this, ref _ErrMsg)) {
                    piMessage.Show(_ErrMsg, "Unable to send correction");
                    return false;
                }

                return true;
            }

            return false;
        }

        /// <summary>
        /// Sends the current row as a correction without touching its state; the result is
        /// discarded.
        /// </summary>
        public void RCorrectionThread() {
            string _ErrMsg = "";
            rqStopCorrection.Correct(this, ref _ErrMsg);
        }

        public int Timestamp {
            get {
                // An empty column reads as -1, which never exceeds the correction limit.
                if (this[dStops.Fields.Timestamp] != null && this[dStops.Fields.Timestamp].ToString() != "") {
                    return int.Parse(this[dStops.Fields.Timestamp].ToString());
                } else {
                    return -1;
                }
            }
            // Stored as 12-digit zero-padded text, for example 1234 becomes "000000001234". The
            // write goes through the indexer and so marks the job modified.
            set { this[dStops.Fields.Timestamp] = value.ToString("000000000000"); }
        }

        /// <summary>
        /// Runs the full bulk status check and keeps only the overall completion flag.
        /// </summary>
        private bool BulkIsJobCompleted {
            get {
                int liBinOnCust = 0;
                int liBinOffCust = 0;
                bool lbBinOnTodo = false;
                bool lbBinOffTodo = false;
                bool lbTipStop = false;
                bool lbTipStopTodo = false;
                bool lbJobComplete = false;

                BulkJobStatus(ref liBinOnCust,
                              ref liBinOffCust,
                              ref lbBinOnTodo,
                              ref lbBinOffTodo,
                              ref lbTipStop,
                              ref lbTipStopTodo,
                              ref lbJobComplete);

                return lbJobComplete;
            }
        }

        /// <summary>
        /// Works out what a bulk job still needs. Bins to put on and take off at the customer, plus
        /// whether a tip stop is due, come from the service type; the bin moves already recorded
        /// for the job come from dataBins. Of the service-type results, only the customer counts
        /// and the tip-stop flag are passed back out.
        /// </summary>
        public void BulkJobStatus(ref int piBinOnCust,
                                         ref int piBinOffCust,
                                         ref bool pbBinOnTodo,
                                         ref bool pbBinOffTodo,
                                         ref bool pbTipStop,
                                         ref bool pbTipStopTodo,
                                         ref bool pbJobComplete) {
            int liBinOnCust = 0;
            int liBinOffCust = 0;
            int liOtherDetect = 0;
            int liOtherMove = 0;

            // Number of bin-ins and -outs between the driver and the customer
            dStaticList.BulkItems(ServiceType,
                                        ref liBinOnCust,
                                        ref liBinOffCust,
                                        ref liOtherDetect,
                                        ref liOtherMove,
                                        ref pbTipStop);

            int liBinOnMove = 0;
            int liBinOffMove = 0;

            // Number of missed detects and wrongly-serviced bins
            AppVars.dataBins.JobBinMoves(JobNumber,
                                              ref liBinOnMove,
                                              ref liBinOffMove);

            // Drop-offs are outstanding when fewer went on than required, or the net count on site
            // (on minus off) is below the required net. Example: a swap needing 1 on and 1 off,
            // with 1 on and 0 off recorded, has no drop-off due (1<1 false, 0>1 false). The off
            // check is 0<1, so a pickup is still due.
            pbBinOnTodo = (liBinOnCust > 0 && (liBinOnMove < liBinOnCust || ((liBinOnCust - liBinOffCust) > (liBinOnMove - liBinOffMove))));
            pbBinOffTodo = (liBinOffCust > 0 && (liBinOffMove < liBinOffCust || ((liBinOnCust - liBinOffCust) < (liBinOnMove - liBinOffMove))));
            piBinOnCust = liBinOnCust;
            piBinOffCust = liBinOffCust;

            if (pbTipStop) {
                System.Data.DataRow ldr = General.DataTableSearch(
                    AppVars.dataTip.DataTable, dTip.Fields.JobNumber.ToString(), JobNumber);
                // A tip stop counts as done once any tip row carries this job number.
                pbTipStopTodo = (ldr == null);
            } else {
                pbTipStopTodo = false;
            }


            // The job is complete only when no drop-off, pickup or tip remains outstanding.
            if ((liBinOnCust > 0 && pbBinOnTodo) || (liBinOffCust > 0 && pbBinOffTodo) || (pbTipStop && pbTipStopTodo)) {
                pbJobComplete = false;
            } else {
                pbJobComplete = true;
            }
        }

        /// <summary>
        /// Checks without forcing a send.
        /// </summary>
        public void BJobCheck() {
            BJobCheck(false);
        }

        public void BJobCheck(bool pbForceUpdate) {
            // Keeps the previous flag so a change can be detected after the recount.
            bool lbLastComplete = BJobComplete;

            // A failed job keeps whatever completion flag it had; only jobs without a failure code
            // are recounted.
            if (FailureCode == "") {
                bool lbNowComplete = BulkIsJobCompleted;

                if (lbLastComplete != lbNowComplete)
                    BJobComplete = lbNowComplete;
            }

            // Force an update (when bins are picked up) or if any other status changed
            if ((IsModified && (BJobComplete || FailureCode != "" || (lbLastComplete != BJobComplete))) || pbForceUpdate) {
                IsModified = false;

                string _ErrMsg = "";

                if (!rqStops.BUpdate(this, ref _ErrMsg)) {
                    aError.Show(_ErrMsg, "Unable to update job");
                }
            }
        }

        public void BulkJobComplete() {
            // Marks the job complete by hand, even when the bin check disagrees.
            BJobComplete = true;
            JobStatus = "C";
            IsModified = true;

            // See if the job data is complete
            bool lbNowComplete = BulkIsJobCompleted;

            // check if job modified and server refresh needed
            if (IsModified && !lbNowComplete && FailureCode == "") {
                IsModified = false;

                string _ErrMsg = "";

                if (!rqStops.BUpdate(this, ref _ErrMsg)) {
                    aError.Show(_ErrMsg, "Unable to update job");
                }
            }
        }

        public void BulkJobFailedOrCompletedClear() {
            // Clearing the flag blanks JobStatus, which is then overwritten with "P".
            BJobComplete = false;
            JobStatus = "P";
            IsModified = true;

            // A job with a failure code keeps IsModified set and is not sent here.
            if (IsModified && FailureCode == "") {
                IsModified = false;

                string _ErrMsg = "";

                if (!rqStops.BUpdate(this, ref _ErrMsg)) {
                    aError.Show(_ErrMsg, "Unable to update job");
                }
            }
        }

        public void ResStopServiced() {
            Timestamp = Environment.TickCount;
            IsModified = true;
            // Only a full count marks the job completed: 3 of 3 gives "C", while 2 of 3 leaves the
            // status unchanged but still stamps and sends the row.
            if (ContainersServiced == ContainersToService) {
                JobStatus = "C";
            }

            // Records the current number of tip rows on this job, as RStopServiced does.
            TipIdx = AppVars.dataTip.DataTable.Rows.Count.ToString();

            AppVars.dataStops.DataTable.AcceptChanges();

            string _ErrMsg = "";

            rqStops.RUpdate(this, ref _ErrMsg);
        }

        public string ResHeader() {
            string lsFirstLine;

            if (Dispatched) {
                lsFirstLine = "Job# " + JobNumber;
            } else {
                lsFirstLine = RouteLine;
            }

            // Example output: "[Job# 42]. " followed by the address, then "2 x 240L", with each
            // line ending in "\r\n".
            return string.Format("[{0}]. {1}\r\n{2} x {3}\r\n" , lsFirstLine, GetAddressString(), ContainersToService, ContainerDesc);
        }

        public bool HasAlert {
            // True when either alert column holds text.
            get { return !string.IsNullOrEmpty(Alert1) || !string.IsNullOrEmpty(Alert2); }
        }
        public string Alert1 {
            get { return this[dStops.Fields.Alert1]; }
            set { this[dStops.Fields.Alert1] = value; }
        }
        public string Alert2 {
            get { return this[dStops.Fields.Alert2]; }
            set { this[dStops.Fields.Alert2] = value; }
        }

        //Added for residential
        public string sectionID {
            get { return this[dStops.Fields.sectionID]; }
            set { this[dStops.Fields.sectionID] = value; }
        }
        public string lastStopInSection {
            get { return this[dStops.Fields.lastStopInSection]; }
            set { this[dStops.Fields.lastStopInSection] = value; }
        }
        public string recievedRFIDs {
            get { return this[dStops.Fields.recievedRFIDs]; }
            set { this[dStops.Fields.recievedRFIDs] = value; }
        }
        public string xminSect {
            get { return this[dStops.Fields.xminSect]; }
        }

        public string yminSect {
            get { return this[dStops.Fields.yminSect]; }
        }

        public string xmaxSect {
            get { return this[dStops.Fields.xmaxSect]; }
        }

        public string ymaxSect {
            get { return this[dStops.Fields.ymaxSect]; }
        }

        public string PickupOrder {
            get {
                // Only "A" means ascending; any other value, including empty, reads as
                // "Descending".
                if (this[dStops.Fields.PickupOrder] == "A") {
                    return "Ascending";
                } else {
                    return "Descending";
                }
            }
        }

        public string AddParity {
            get {
                string AdPar = this[dStops.Fields.AddParity];

                // "E" and "O" map to evens and odds; any other value reads as "Both".
                if (AdPar == "E") {
                    return "Evens";
                } else if (AdPar == "O") {
                    return "Odds";
                } else {
                    return "Both";
                }
            }
        }

        public string AddStreet {
            get { return this[dStops.Fields.AddStreet]; }
        }

        public string AddNum1 {
            get { return this[dStops.Fields.AddNum1]; }
        }

        public string AddNum2 {
            get { return this[dStops.Fields.AddNum2]; }
        }

        /// <summary>
        /// The expected RFID tags to receive as one string. Since job<->bin is one-to-many.
        /// </summary>
        public string ExpectedBinIDs {
            get {
                // The literal "missing-tag", in any case, reads as no expected IDs.
                string ids = this[dStops.Fields.BinID];
                if (ids.Equals("missing-tag", StringComparison.OrdinalIgnoreCase)) {
                    return string.Empty;
                }
                return ids;
            }
            set {
                // Writing the IDs reloads the bin list, so the counters follow the new value at
                // once.
                this[dStops.Fields.BinID] = value;
                ReloadBins();
            }
        }

        /// <summary>
        /// Cached BinItems for this job, rebuilt by ReloadBins and also used as its lock object.
        /// </summary>
        private List<BinItem> m_bins = new List<BinItem>();

        /// <summary>
        /// Find the first matched bin to lift.
        /// First, the bin that has the same RFID tag ID to the expected (if RFID tag ID is detected and read).
        /// Otherwise, the first bin that has the same waste type to the lifted (if lifted weight is present).
        /// Otherwise, the first unlifted bin. (useful if the waste type is not recorded or the waste type setting did not load.)
        /// </summary>
        public BinItem FindFirstMatchedBin(BinLiftData lifted) {
            // Skips bins already marked lifted.
            return FindFirstMatchedBin(lifted, true);
        }

        /// <summary>
        /// Find the first matched bin.
        /// </summary>
        public BinItem FindFirstMatchedBin(BinLiftData lifted, bool excludingLifted) {
            // Reloads on every call, so matching sees bins saved since the last call.
            ReloadBins();

            var undeterminedBins = new List<BinItem>();

            foreach (var bin in m_bins) {
                // If the lifted has "none" weight, allow it anyway.
                if (lifted == null) {
                    return bin;
                }

                if (excludingLifted && bin.Lifted) {
                    continue;
                }

                // With a tag present only an exact, case-insensitive ID match counts. No bin is
                // kept as a fallback, so an unmatched tag ends with null.
                if (lifted.HasRfidTag) {
                    if (String.Equals(lifted.RfidTagID, bin.BinID, StringComparison.OrdinalIgnoreCase)) {
                        return bin;
                    }
                    // As RFID tag ID is the most accurate, there is no reason to continue.
                    continue;
                }

                // Without a tag, the first candidate whose waste type matches the lift,
                // case-insensitively, wins.
                if (String.Equals(lifted.WasteType, bin.WasteType, StringComparison.OrdinalIgnoreCase)) {
                    return bin;
                }

                undeterminedBins.Add(bin);
            }

            // If the lift has no waste type, the first unlifted, unmatched candidate is taken.
            if ((lifted == null || string.IsNullOrWhiteSpace(lifted.WasteType)) && undeterminedBins.Count > 0) {
                return undeterminedBins[0];
            }
            // Otherwise only a bin with no recorded waste type is accepted. Example: candidates
            // "paper" and blank, with a "glass" lift, yield the blank one; with no blank bin the
            // result is null.
            foreach (var bin in undeterminedBins) {
                if (string.IsNullOrWhiteSpace(bin.WasteType)) {
                    return bin;
                }
            }

            return null;
        }

        /// <summary>
        /// Set by ReloadBins: the number of bins with a non-empty BinID, including unscheduled bins
        /// and IDs filled in from a tag at lift time.
        /// </summary>
        public int ExpectedBinIDCount { get; private set; }

        public int LiftedBinCount { get; private set; }

        public int LiftedBinIDCount { get; private set; }

        public float BinsTotalWeightInKg { get; private set; }

        /// <summary>
        /// A job with no bins reports true, since the loop finds nothing unlifted.
        /// </summary>
        public bool AllBinsAreLifted {
            get {
                foreach (var bin in Bins) {
                    if (!bin.Lifted) {
                        return false;
                    }
                }
                return true;
            }
        }

        /// <summary>
        /// Whether the number of bins lifted is checked manually by driver.
        /// </summary>
        public bool UseManualBinCount {
            // Unlike the other flags, both accessors go through the indexer, so setting this marks
            // the job modified.
            get { return this[dStops.Fields.UseManualBinCount] == true.ToString(); }
            set { this[dStops.Fields.UseManualBinCount] = value.ToString(); }
        }

        public ReadOnlyCollection<BinItem> Bins {
            get {
                // Loads only when the cache is empty; after bins change elsewhere the list stays
                // stale until ReloadBins is called. The read-only view wraps the live list, so
                // later reloads show through it.
                if (m_bins.Count == 0) {
                    ReloadBins();
                }
                return m_bins.AsReadOnly();
            }
        }

        public void ReloadBins() {
            // Resets and recounts under the list lock. Example: bins "T1" lifted at 10 kg, an
            // unnamed lifted bin at 5 kg, and "T2" unlifted give 2 expected IDs, 1 lifted ID, 2
            // lifted bins and 15 kg.
            lock (m_bins) {
                m_bins.Clear();
                BinsTotalWeightInKg = 0;
                ExpectedBinIDCount = 0;
                LiftedBinIDCount = 0;
                LiftedBinCount = 0;
                var items = AppVars.FindBinItemsByJobNumber(JobNumber);
                m_bins.AddRange(items);

                foreach (var bin in m_bins) {
                    if (!String.IsNullOrEmpty(bin.BinID)) {
                        ExpectedBinIDCount++;

                        if (bin.Lifted) {
                            LiftedBinIDCount++;
                        }
                    }
                    if (bin.Lifted) {
                       LiftedBinCount++;
                    }
                    BinsTotalWeightInKg += bin.WeightInKg;
                }
            }
        }

        /// <summary>
        /// Record a lifted bin.
        /// </summary>
        public void LiftBin(BinItem bin, BinLiftData lifted) {
            // Null inputs are ignored without logging.
            if (bin == null || lifted == null) {
                return;
            }

            // With CompleteJobOnFirstLift, a completed job that is still short of bins keeps
            // accepting lifts and also queues the bin for upload once the lift is recorded on it.
            // Any other finished job drops the lift.
            bool lbAddToCompletedJob = Vars.CompleteJobOnFirstLift && JobCompleted && ContainersServiced < ContainersToService;
            // The job stays finished in this case; the bin is saved and queued with rqBinLifted
            // after the save below.
            if (lbAddToCompletedJob) {
                Logger.Warn(LogSource, string.Format("Job#{0} is completed but not all bins are lifted. Lifted bin will be added to this job. ({1})", JobNumber, lifted));
            } else if (JobFinished) {
                Logger.Warn(LogSource, string.Format("Job#{0} is finished but a bin is lifted ({1}). The bin data will be discarded.", JobNumber, lifted));
                return;
            }

            bin.JobNumber = JobNumber;
            bin.Lifted = true;
            bin.RfidTagDetected = lifted.HasRfidTag;

            // A scheduled bin's ID is never overwritten; the tag only fills an empty ID.
            if (string.IsNullOrEmpty(bin.BinID) && lifted.HasRfidTag) {
                bin.BinID = lifted.RfidTagID;
            }

            if (lifted.HasWeight) {
                // Weight accumulates, so lifting the same bin twice adds both readings.
                bin.WeightInKg += lifted.WeightInKg.Value;
            }
            // A lift without a waste type keeps the bin's recorded type, while the hopper number
            // is always replaced.
            if (!string.IsNullOrWhiteSpace(lifted.WasteType)) {
                bin.WasteType = lifted.WasteType;
            }

            bin.HopperNum = lifted.HopperNum;

            // Save, then reload, so the job counters include this lift before it is queued or
            // logged.
            AppVars.SaveBins(bin);
            ReloadBins();
            if (lbAddToCompletedJob) {
                rqBinLifted.Add(bin);
            }

            Logger.Info(LogSource, String.Format("Job #{0}: Lifting scheduled bin: ID:\"{1}\", Weight:{2}kg", JobNumber, bin.BinID, bin.WeightInKg));
        }

        /// <summary>
        /// Record unscheduled bin
        /// </summary>
        public void LiftUnscheduledBin(BinLiftData lifted) {
            // Same finished-job rule as LiftBin, but the added bin is not queued with rqBinLifted
            // here.
            if (Vars.CompleteJobOnFirstLift && JobCompleted && ContainersServiced < ContainersToService) {
                Logger.Warn(LogSource, string.Format("Job#{0} is completed but not all bins are lifted. Lifted bin will be added to this job. ({1})", JobNumber, lifted));
            } else if (JobFinished) {
                Logger.Warn(LogSource, string.Format("Job#{0} is finished but an unscheduled bin is lifted ({1}). The bin data will be discarded.", JobNumber, lifted));
                return;
            }

            // A new unscheduled bin takes its ID from the lift's tag value and its waste type as
            // given, even when blank.
            var bin = new BinItem();
            bin.JobNumber = JobNumber;
            bin.BinID = lifted.RfidTagID;
            if (lifted.HasWeight) {
                bin.WeightInKg += lifted.WeightInKg.Value;
            }
            bin.Lifted = true;
            bin.IsScheduled = false;
            bin.WasteType = lifted.WasteType;
            bin.HopperNum = lifted.HopperNum;

            // Saving and reloading add the bin to this job's list, so it counts toward the lifted
            // totals.
            AppVars.SaveBins(bin);
            ReloadBins();

            Logger.Info(LogSource, String.Format("Job #{0}: Lifting unscheduled bin: ID:\"{1}\", Weight:{2}kg", JobNumber, bin.BinID, bin.WeightInKg));
        }
    }
}
