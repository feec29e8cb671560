/*
 * Assigns a fresh job number to a stop row, adjusts the row according to the add type, inserts it
 * into the driver's stop list and queues an "addjob" request with the job's customer, container
 * and service details. The row is changed in place before it is loaded, so the queued job number
 * and the stored row match.
 */
using System;
using System.Collections;
using GenLib.Threads;
using RMSLib.AppData;
using GenLib.Utils;
using System.Data;

namespace RMSLib.AppRequests
{
    public class rqAddJob
    {
        /// <param name="addType">One of dStaticList.AddJobType</param>
        public static void Process(dStopsRow j, string addType, int lineNo)
        {
            //always re-generate job no
            int newJobNum = App.aSession.GetNextJobNumber();
            j.DataRow[dStops.Fields.JobNumber.ToString()] = newJobNum.ToString();

            if (addType == "Line")
            {
                // For "Line" adds, the last three digits of the new number are appended to the
                // existing sort order, so the job number needs at least three digits. For example,
                // sort order "0050" with job 10457 becomes "0050457".
                string sortOrder = j.DataRow[dStops.Fields.SortOrder.ToString()].ToString();
                string jobNum = newJobNum.ToString();
                jobNum = jobNum.Substring(jobNum.Length - 3);
                j.DataRow[dStops.Fields.SortOrder.ToString()] = sortOrder + jobNum;
            }
            else
            {
                // Any other add type is treated as a new job created on the device: it is marked
                // undispatched and its row is initialised before loading.
                j.Dispatched = false;
                j.CreatedByDevice = true;
                AppVars.dataStops.InitDataRow(j.DataRow);
            }

            //insert added job to driver stop list
            AppVars.dataStops.LoadImportedDataRow(j.DataRow);

            Hashtable ht = new Hashtable();
            ht["JobNo"] = newJobNum.ToString();
            ht["Type"] = addType;
            ht["Line"] = lineNo.ToString();
            ht["Addr1"] = j.CustAddress1;
            ht["Addr2"] = j.CustAddress2;
            ht["Sub"] = j.CustCity;
            ht["Post"] = j.CustZip;
            ht["State"] = j.CustState;
            ht["Name"] = j.CustName;
            ht["Contact"] = j.CallInContact;
            ht["Phone"] = j.CallInPhone;
            ht["Cont"] = j.ContainerType;
            ht["Serv"] = j.ServiceType;
            ht["Waste"] = j.WasteType;
            // Sensor is sent only when it has a value, while the other fields are sent even when
            // empty.
            if (!String.IsNullOrEmpty(j.Sensor))
            {
                ht["Sensor"] = j.Sensor;
            }
            ht["Qty"] = j.ContainersToService;
            ht["Instr"] = j.Directions;

            ht["Bar"] = string.Join("|", new[] { j.ExpectedBinIDs }); //delimited list of bincodes


            tQueue.AddRequest("addjob", ht, "gps");
            CrashReporter.TrackEvent("Job Added");
            AppVars.RefreshStops();
        }
    }
}
