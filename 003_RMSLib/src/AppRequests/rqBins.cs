/*
 * Records a bin being put on or taken off the vehicle. It validates the job and location, adds a
 * bin row, updates the on-board bin list, queues a "bins" request and asks the GPS thread to fire.
 * The serial and type of the last bin put on are kept in static fields for later reads.
 */
using System;
using GenLib.Utils;
using System.Collections;
using GenLib.Threads;
using RMSLib.AppData;

namespace RMSLib.AppRequests
{
    public class rqBins
    {
        public static string LastBinOnSerial = "";
        public static string LastBinOnBinType = "";

        public static bool Add(string psJobNumber, string psLocationCode, string psSerial, string psBinType, bool pbBinOnAction, bool pbIsEmpty, bool pbOnJob, ref string psError)
        {
            if (psJobNumber == "" & pbOnJob)
            {
                psError = "No job number supplied";
                return false;
            }

            if (psLocationCode == "") //[L:1234] standard job on search [C:] from custom search
            {
                psError = "Please select a location";
                return false;
            }

            // The first character of the location code is its type and the rest is its id. A code
            // of just "C" is accepted with an empty id, but any other type needs an id.
            string locationId = psLocationCode.Substring(1);
            string locationType = psLocationCode.Substring(0, 1);
            if (locationId == "" && locationType != "C")
            {
                psError = "Please select a location";
                return false;
            }

            dBinsRow bin = new dBinsRow(AppVars.dataBins.DataTable.NewRow());
            bin.JobNumber = psJobNumber;
            bin.LocationId = locationId;
            bin.LocationType = locationType;
            bin.SerialNumber = psSerial;
            bin.BinType = psBinType;
            bin.BinOnAction = pbBinOnAction;
            bin.IsEmpty = pbIsEmpty;

            // On-board state is updated before the row is stored and the request queued; a bin-off
            // passes only the serial.
            if (pbBinOnAction)
            {
                AppVars.dataBinsOnBoard.BinOn(psSerial, psBinType);
            }
            else
            {
                AppVars.dataBinsOnBoard.BinOff(psSerial);
            }

            AppVars.dataBins.DataTable.Rows.Add(bin.DataRow);

            Hashtable ht = new Hashtable();
            ht["JobNo"] = psJobNumber;
            ht["LocId"] = locationId;
            ht["LocTp"] = locationType;
            ht["SerNo"] = psSerial;
            ht["BinTp"] = psBinType;
            ht["BOn"] = pbBinOnAction ? "T" : "F";
            ht["Time"] = General.ToProgressDateTime(DateTime.UtcNow);

            tQueue.AddRequest("bins", ht, "gps");

            if (pbBinOnAction)
            {
                LastBinOnSerial = psSerial;
                LastBinOnBinType = psBinType;
            }

            tThreads.GPSThread.FireNow = true;
            return true;
        }
    }
}
