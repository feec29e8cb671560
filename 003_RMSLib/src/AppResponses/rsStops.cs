/*
 * Loads a Stops response into the stops table between BeginLoadData and EndLoadData, then
 * refreshes the stop list and marks the response processed.
 */
using System.Data;
using System.Windows.Forms;
using System.Xml;
using GenLib.Threads;
using RMSLib.AppData;
using RMSLib.AppRequests;
using GenLib.Utils;


namespace RMSLib.AppResponses
{
    /// <summary>
    /// Class to handle processing of the "Stops" response type
    /// </summary>
    public class rsStops
    {
        public static void Process( QResponse pqr)
        {
            var xdoc = pqr.XmlData;
            AppVars.dataStops.BeginLoadData();

            var rootNode = pqr.XmlDocument.DocumentElement;
            if (!rootNode.HasChildNodes)
            {
                AppVars.dataStops.EndLoadData();
                AppVars.RefreshStops();
                tQueue.ResponseProcessed(pqr.QueueId);
                return;
            }

            foreach (XmlNode child in rootNode.ChildNodes)
            {
                var dt = XmlLib.XmlNodeToDataTable(child);
                // Only children whose table name matches the stops table are loaded, and the Set
                // attribute becomes the sort prefix.
                if (dt == null || dt.TableName != AppVars.dataStops.TableIn)
                    continue;

                AppVars.dataStops.SortPrefix = xdoc.GetXmlAttribute("Set");
                int index = 0;
                foreach (DataRow row in dt.Rows)
                {
                    dStopsRow stop = null;
                    // A row that cannot be parsed is logged, skipped and not counted in index.
                    try
                    {
                        stop = new dStopsRow(AppVars.dataStops.ImportDataRow(row));
                    }
                    catch (System.Exception ex)
                    {
                        Log.Add( string.Format("ERROR while parsing data: {0}", ex.Message), "rsStops");
                    }
                    if (stop == null) continue;

                    index++;

                    // With Confirm="Y" each job is shown and acknowledged with "A". Index counts
                    // parsed rows only, so if the second of three rows fails, the titles read
                    // (1/3) and (2/3).
                    if (xdoc.GetXmlAttribute("Confirm") == "Y")
                    {
                        GenLib.ElvoRix.piMessage.Show("Dispatch has added this job to your run:\r\n\r\n" + stop.BHeader(), "Incoming Job Received" + (dt.Rows.Count > 1 ? " (" + index + "/" + dt.Rows.Count + ")" : ""));

                        rqResponse.Add(stop.JobNumber, "job", "A");
                    }
                    // The original row, not the parsed copy, is loaded into the stops table.
                    AppVars.dataStops.LoadDataRow(row);
                }
            }

            AppVars.dataStops.EndLoadData();
            AppVars.RefreshStops();
            tQueue.ResponseProcessed(pqr.QueueId);
        }
    }
}
