/*
 * Handles fuel records. Delete queues a "dfuel" request for a job number. Add runs site-specific
 * validation, then updates or creates the local fuel row for that job and queues a "fuel" request
 * with the same values. When validation fails, Add returns false with the validator's error before
 * anything is stored.
 */
using System;
using System.Collections;
using System.Collections;
using System.Data;
using GenLib.Utils;
using GenLib.Threads;
using RMSLib.AppData;

namespace RMSLib.AppRequests
{
    public class rqFuel
    {
        public static bool Delete(string psJobNumber)
        {
            Hashtable ht = new Hashtable();

            ht[dFuel.Fields.JobNo.ToString()] = psJobNumber;

            tQueue.AddRequest("dfuel", ht);
            return true;
        }

        public static bool Add(string psLocId, string psOdom, string psCost, string psRec, string psLitres, string psJobNumber, string psTime, ref string psError)
        {
            bool result = false;

            string site = GenLib.Config.Vars.SiteName;
            // Only one named site uses its own validation; every other site uses the default one.
            if (site == "Lantatix")
            {
                result = Sites.Lantatix.rqFuel_Add(psLocId, psOdom, psCost, psRec, psLitres, ref psError);
			}
			else
			{
				result = Sites.Default.rqFuel_Add(psLocId, psOdom, psCost, psRec, psLitres, ref psError);
			}

			if (!result)
			{
				return false;
			}

            // Device local time, not UTC, is stored in both the row and the request.
            DateTime deviceLocalTime = DateTime.Now;

            // Single quotes are doubled so the job number can sit inside the quoted Select filter,
            // e.g. O'5 becomes O''5.
            string jobFilter = psJobNumber == null ? psJobNumber : psJobNumber.Replace("'", "''");
            DataRow[] rows = AppVars.dataFuel.DataTable.Select(dFuel.Fields.JobNo.ToString() + " = '" + jobFilter + "'");
            bool addNew = true;
            DataRow row;
            // An existing row for the job is overwritten in place; otherwise a new row is filled
            // and added to the table only after all its fields are set.
            if (rows != null && rows.Length > 0)
            {
                row = rows[0];
                addNew = false;
            }
            else
            {
                row = AppVars.dataFuel.DataTable.NewRow();
                row[dFuel.Fields.JobNo.ToString()] = psJobNumber;
            }

            row[dFuel.Fields.Time.ToString()] = psTime;
            row[dFuel.Fields.Location.ToString()] = psLocId;
            row[dFuel.Fields.Odometer.ToString()] = psOdom;
            row[dFuel.Fields.Cost.ToString()] = psCost;
            row[dFuel.Fields.Receipt.ToString()] = psRec;
            row[dFuel.Fields.Litres.ToString()] = psLitres;
            row[dFuel.Fields.DateTime.ToString()] = General.ToProgressDateTime(deviceLocalTime);

            Hashtable ht = new Hashtable();

            ht["Time"] = psTime;
            ht["Loc"] = psLocId;
            ht["Odom"] = psOdom;
            ht["Cost"] = psCost;
            ht["Rec"] = psRec;
            ht["Ltr"] = psLitres;
            ht["DT"] = General.ToProgressDateTime(deviceLocalTime);
            ht["JobNo"] = row[dFuel.Fields.JobNo.ToString()];

            if (addNew)
            {
                AppVars.dataFuel.DataTable.Rows.Add(row);
            }

            tQueue.AddRequest("fuel", ht, "gps");
            CrashReporter.TrackEvent("Fuel record added");

            tThreads.GPSThread.FireNow = true;
            return true;
        }
    }
}
