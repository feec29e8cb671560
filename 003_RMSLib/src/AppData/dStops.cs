/*
 * Holds the route's stop list as a DataTable named "stoplist", with one column per Fields member,
 * plus the names used to read stops in and write results out. The constructor makes job numbers
 * unique and forces the coordinate and sort columns to numeric types. InitDataRow fills a row's
 * sort order from its route line and creates the bin records the job needs. FindStop and
 * FindStopByRfid look stops up by job number or by one of a stop's bin tags. CheckCorrectionPeriod
 * ends correction on stops older than a set number of minutes and shifts the current-row position
 * to match.
 */
using System;
using GenLib.Utils;
using System.Collections.Generic;
using System.Data;
using static GenLib.Config;
using System.ComponentModel;
using RMSLib.AppData.BinCollecting;

namespace RMSLib.AppData
{
    public class dStops : _base
    {
        public const int RingInRouteLine = 9999;
        public string SortPrefix = "00";

        /// <summary>
        /// Short names for outgoing stop fields; the members grouped under ASCII cover address,
        /// contact and service details.
        /// </summary>
        public struct FieldOut
        {
            public const string JobNumber = "JobNo";
            public const string JobStatus = "Stat";
            public const string FailureCode = "FailCd";
            public const string FailureText = "FailTxt";
            public const string BinCountCode = "RsCd";
            public const string BinCountText = "RsTxt";
            public const string DriverCommentCode = "DrvCd";
            public const string DriverCommentText = "DrvTxt";
            public const string BinPropCode = "BinProp";
            public const string BinsServiced = "BQty";
            public const string DocketNumber = "Dock";
            public const string WeightOut = "Wt";
            public const string BinIDs = "Bar";
            public const string HopperIDs = "Hopper";
            public const string JobNoteCode = "JNCd";
            public const string JobNoteText = "JNTxt";
            public const string Signature = "Sign";
            public const string PayMethod = "PayMd";
            public const string PayAmount = "PayAm";
            public const string PayRef = "PayRf";
            public const string JobTime = "Time";
            public const string DriverDocketNum = "DrvDocketNum";

            #region ASCII
            public const string Line = "Line";
            public const string AddType = "Type";
            public const string Address_1 = "Addr1";
            public const string Address_2 = "Addr2";
            public const string Suburb = "Sub";
            public const string Zip = "Post";
            public const string State = "State";
            public const string Name = "Name";
            public const string Contact = "Contact";
            public const string Phone = "Phone";
            public const string ContType = "Cont";
            public const string ServType = "Serv";
            public const string WasteType = "Waste";
            public const string Sensor = "Sensor";
            public const string Containers = "Qty";
            public const string Instruction = "Instr";
            #endregion
        };


        /// <summary>
        /// FieldName maps a number to the member with that value, so these names are the
        /// DataTable's column names and a member's position sets its number; inserting one in the
        /// middle renumbers every member after it.
        /// </summary>
        public enum Fields
        {
            SortOrder = 0,
            JobNumber,
            CustName,
            SiteName,
            CustAddress1,
            CustAddress2,
            CustCity,
            CustZip,
            CustState,
            Timestamp,
            Signature,
            SignatureReq,
            TicketReq,
            DocketNumber,
            ContainerSize,
            ContainersToService,
            ContainersServiced,
            ContainerDesc,
            ContainerType,
            ServiceType,
            BinPropCode,
            BinPropText,
            ServiceDesc,
            DriverCommentCode,
            DriverCommentText,
            RouteLine,
            IsDeleted,
            IsModified,
            CanCorrect,
            BulkBinCount,
            WasteType,
            Sensor,
            MapRef,
            ServiceFail,
            ServiceFailText,
            BinCountReason,
            BinCountReasonText,
            RouteMessage,
            Directions,
            Status,
            CallInContact,
            CallInPhone,
            Dispatched,
            CreatedByDevice,
            Colour,
            PaymentReq,
            PayMethod,
            PayAmount,
            PayRef,
            JobStatus,
            TipIdx,
            BJobNoteCode,
            BJobNoteText,
            AddStreet,
            PickupOrder,
            AddParity,
            AddNum1,
            AddNum2,
            xminSect,
            yminSect,
            xmaxSect,
            ymaxSect,
            Weight,
            jobTime,
            driverDocketNum,
            recievedRFIDs,
            sectionID,
            lastStopInSection,
            Alert1,
            Alert2,
            GeoX,
            GeoY,
            WEPrice,
            BinID,
            UseManualBinCount
        }

        /// <summary>
        /// Incoming and local table names are both "stoplist".
        /// </summary>
        public dStops()
        {
            TableIn = "stoplist";
            TableLocal = "stoplist";

            // FindStop searches on job number; with Unique set, adding a second row with the same
            // job number throws.
            DataTable.Columns[Fields.JobNumber.ToString()].Unique = true;

            // Only GeoX's type is checked, but both GeoX and GeoY are dropped and re-added as
            // doubles; this discards any values they held and moves them to the end of the column
            // list.
            if (DataTable.Columns[Fields.GeoX.ToString()].DataType != typeof(double))
            {
                DataTable.Columns.Remove(Fields.GeoX.ToString());
                DataTable.Columns.Remove(Fields.GeoY.ToString());
                DataTable.Columns.Add(new DataColumn(Fields.GeoX.ToString(), typeof(double)));
                DataTable.Columns.Add(new DataColumn(Fields.GeoY.ToString(), typeof(double)));
            }

            // SortOrder must be int because CheckCorrectionPeriod casts it straight to int; it
            // gets the same drop-and-add.
            if (DataTable.Columns[Fields.SortOrder.ToString()].DataType != typeof(int))
            {
                DataTable.Columns.Remove(Fields.SortOrder.ToString());
                DataTable.Columns.Add(new DataColumn(Fields.SortOrder.ToString(), typeof(int)));
            }
        }

        public override string FieldName(int piNum)
        {
            // Casts the number to Fields and returns its name, e.g. 25 gives "RouteLine"; a number
            // outside the enum comes back as its digits.
            return ((Fields)piNum).ToString();
        }

        /// <summary>
        /// Prepares a row by filling SortOrder and creating the bin records for its job through
        /// AppVars.
        /// </summary>
        public override void InitDataRow(DataRow dr)
        {
            #region Fill Sort order column suitable
            // Sort order comes from the route line text: "12" gives 12, and text that doesn't
            // parse leaves 0.
            string routeLine = dr[Fields.RouteLine.ToString()].ToString();
            float line = 0;
            float.TryParse(routeLine, out line);
            dr[Fields.SortOrder.ToString()] = line;
            #endregion
            dStopsRow stop = new dStopsRow(dr);
            string jobNumber = stop.JobNumber;
            string wasteType = stop.WasteType;
            string binIDs = stop.ExpectedBinIDs;
            DataTable binTable = AppVars.BinItems.DataTable;
            List<BinItem> newBins = new List<BinItem>();
            string containerType = stop.ContainerType;
            // Expected bin IDs may be separated by '|' or ','; empty entries are dropped, so
            // "A1||B2,C3" yields three bins, each tied to this job with the stop's container and
            // waste type.
            string[] rfids = binIDs.Split(s_rfidSpliter, StringSplitOptions.RemoveEmptyEntries);
            if (rfids != null && rfids.Length > 0)
            {
                foreach (string rfid in rfids)
                {
                    BinItem bin = new BinItem(wasteType);
                    bin.JobNumber = jobNumber;
                    bin.BinID = rfid;
                    bin.BinType = containerType;
                    bin.WasteType = wasteType;
                    newBins.Add(bin);
                }
            }
            // The tagged bins are saved before the lookup below, which counts the bins held for
            // this job.
            AppVars.SaveBins(newBins);

            #region Create Container items which need to be serviced

            // Tops the job up with blank bins until the count reaches ContainersToService: with 3
            // bins found and 4 to service, one bin with an empty BinID and a fresh IntId is added;
            // with as many or more found, nothing is added.
            List<BinItem> bins = AppVars.FindBinItemsByJobNumber(jobNumber);
            if (bins.Count < stop.ContainersToService)
            {
                List<BinItem> newBins1 = new List<BinItem>();
                int numberNewBins = stop.ContainersToService - bins.Count;
                for (int i = 0; i < numberNewBins; i++)
                {
                    BinItem bin = new BinItem(wasteType);
                    bin.IntId = BinItem.GetNewIntId();
                    bin.JobNumber = jobNumber;
                    bin.BinID = string.Empty;
                    bin.BinType = containerType;
                    bin.WasteType = wasteType;
                    newBins1.Add(bin);
                }
                AppVars.SaveBins(newBins1);
            }
            #endregion
        }

        public override void InitInFields()
        {
            // Maps each column to its name in the incoming data; members not assigned here, such
            // as SortOrder, IsDeleted and CanCorrect, get no incoming name from this method.
            FieldIn[Fields.JobNumber] = "job_number";
            FieldIn[Fields.CustName] = "name";
            FieldIn[Fields.SiteName] = "site_name";
            FieldIn[Fields.CustAddress1] = "address_1";
            FieldIn[Fields.CustAddress2] = "address_2";
            FieldIn[Fields.CustCity] = "city";
            FieldIn[Fields.CustZip] = "zip";
            FieldIn[Fields.CustState] = "state";
            FieldIn[Fields.Timestamp] = "timestamp";
            FieldIn[Fields.Signature] = "signature_data";
            FieldIn[Fields.SignatureReq] = "signature_required";
            FieldIn[Fields.PaymentReq] = "pay_req";
            FieldIn[Fields.TicketReq] = "ticket_required";
            FieldIn[Fields.DocketNumber] = "driver_ticket_no";
            FieldIn[Fields.ContainerSize] = "container_size";
            FieldIn[Fields.ContainersToService] = "containers";
            FieldIn[Fields.ContainersServiced] = "containers_serviced";
            FieldIn[Fields.ContainerDesc] = "container_desc";
            FieldIn[Fields.ContainerType] = "container_type";
            FieldIn[Fields.ServiceType] = "serv_type";
            FieldIn[Fields.ServiceDesc] = "service_desc";
            FieldIn[Fields.BinPropCode] = "bin_prop";
            FieldIn[Fields.RouteLine] = "route_line";
            FieldIn[Fields.BulkBinCount] = "blkbincount";
            FieldIn[Fields.WasteType] = "waste_type";
            FieldIn[Fields.MapRef] = "map_ref";
            FieldIn[Fields.RouteMessage] = "route_msg";
            FieldIn[Fields.Directions] = "directions";
            FieldIn[Fields.Status] = "trans_status";
            FieldIn[Fields.CallInContact] = "call_in_contact";
            FieldIn[Fields.CallInPhone] = "call_in_phone";
            FieldIn[Fields.Dispatched] = "is_dispatched";
            FieldIn[Fields.CreatedByDevice] = "CreatedByDevice";
            FieldIn[Fields.AddStreet] = "add_street";
            FieldIn[Fields.PickupOrder] = "pickup_order";
            FieldIn[Fields.AddParity] = "pickup_type";
            FieldIn[Fields.AddNum1] = "house_from";
            FieldIn[Fields.AddNum2] = "house_to";
            FieldIn[Fields.xminSect] = "xmin_sect";
            FieldIn[Fields.yminSect] = "ymin_sect";
            FieldIn[Fields.xmaxSect] = "xmax_sect";
            FieldIn[Fields.ymaxSect] = "ymax_sect";
            FieldIn[Fields.lastStopInSection] = "lastStopInSection";
            FieldIn[Fields.sectionID] = "sectionID";
            FieldIn[Fields.Alert1] = "Alert1";
            FieldIn[Fields.Alert2] = "Alert2";
            FieldIn[Fields.GeoX] = "GeoX";
            FieldIn[Fields.GeoY] = "GeoY";
            FieldIn[Fields.WEPrice] = "we_price";
            FieldIn[Fields.driverDocketNum] = "driver_docket_no";
            FieldIn[Fields.BinID] = "binid";
        }

        public dStopsRow FindStop(string psJobNumber)
        {
            // A null or empty job number returns null without searching.
            if (string.IsNullOrEmpty(psJobNumber))
            {
                return null;
            }

            // Because JobNumber is unique, at most one row can match; the match is wrapped in a
            // new dStopsRow on each call.
            var rowFind = General.DataTableSearch(DataTable, Fields.JobNumber.ToString(), psJobNumber);
            if (rowFind != null)
            {
                return new dStopsRow(rowFind);
            }
            return null;
        }

        public dStopsRow FindStopByRfid(string rfidTagID)
        {
            // Searches the shared AppVars.dataStops table rather than this instance's table. The
            // LIKE filter only narrows to rows whose BinID text contains the tag; the split below
            // demands an exact entry match, so tag "12" is not found in "A123" but is found in
            // "A123|12". The first matching row in view order is returned, or null if none.
            foreach (DataRowView drv in new DataView(AppVars.dataStops.DataTable, string.Format("{0} LIKE '%{1}%'", Fields.BinID, EscapeFilterValue(rfidTagID, true)), string.Empty, DataViewRowState.CurrentRows))
            {
                DataRow dr = drv.Row;
                foreach (var x in dr[Fields.BinID.ToString()].ToString().Split(s_rfidSpliter, StringSplitOptions.RemoveEmptyEntries))
                {
                    if (rfidTagID == x)
                    {
                        return new dStopsRow(dr);
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Separators for lists of bin IDs, used by InitDataRow and FindStopByRfid.
        /// </summary>
        private static char[] s_rfidSpliter = new char[2] { '|', ',' };

        /// <summary>
        /// Static and reset at the start of each CheckCorrectionPeriod call; counts expired stops
        /// that sort before the current stop.
        /// </summary>
        private static int changeRow = 0;
        public void CheckCorrectionPeriod()
        {
            // The cutoff is the millisecond tick count some minutes back: one minute by default,
            // or Vars.ModMin minutes when that is positive, e.g. ModMin 5 gives TickCount minus
            // 300000.
            int ms1 = Environment.TickCount - 60000;
            int count = 0;

            changeRow = 0;

            if (Vars.ModMin > 0)
            {
                ms1 = Environment.TickCount - 60000 * Vars.ModMin;
            }
            // Selects stops still open to correction whose Timestamp is below the cutoff; the
            // cutoff is written into the filter zero-padded to twelve digits.
            foreach (DataRowView drv in new DataView(AppVars.dataStops.DataTable,
                Fields.CanCorrect + "='" + true.ToString() + "' and " + Fields.Timestamp +
                "<" + ms1.ToString("000000000000"),
                "", DataViewRowState.CurrentRows))
            {
                // The comparison below casts SortOrder to int on both rows, so each must hold an
                // int, and CurrentStop must be set.
                dStopsRow stop = new dStopsRow(drv.Row);
                // Stops sorted before the current stop are counted.
                if ((int)stop.DataRow[Fields.SortOrder.ToString()] < (int)AppVars.RStopsList.CurrentStop.DataRow[Fields.SortOrder.ToString()])
                {
                    changeRow++;
                }
                // Each selected stop loses CanCorrect, so later calls no longer select it.
                stop.CanCorrect = false;
                count++;
            }
            // Commits every pending change in the table, marking all rows unchanged, not only the
            // rows edited here.
            AppVars.dataStops.DataTable.AcceptChanges();
            if (count > 0)
            {
                // CurrentRow moves back by the number of expired stops that sorted before the
                // current stop, e.g. row 10 with two such stops becomes row 8, and then the stops
                // list is refreshed; nothing moves when no stop expired.
                AppVars.RStopsList.CurrentRow -= changeRow;
                AppVars.RefreshStops();
            }
        }
    }
}
