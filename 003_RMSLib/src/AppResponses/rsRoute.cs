/*
 * Loads route data from the server. Process stores the route detail on the session, then replaces
 * the tip location and section tables with any matching tables in the response. GetRouteList turns
 * a routelist table into the choices offered when picking a route.
 */
using System.Data;
using System.Xml;
using GenLib.Threads;
using RMSLib.App;
using RMSLib.AppData;
using GenLib.Utils;




namespace RMSLib.AppResponses
{
    /// <summary>
    /// Class to handle processing of the "Route" response type
    /// </summary>
    public class rsRoute
    {
        public static void Process( QResponse pqr)
        {
            var xdoc = pqr.XmlData;
            aSession.StoreRouteDetail(xdoc);

            var rootNode = pqr.XmlDocument.DocumentElement;
            // A response with no child elements still counts as processed, with only the route
            // detail kept.
            if (!rootNode.HasChildNodes)
            {
                tQueue.ResponseProcessed(pqr.QueueId);
                return;
            }

            foreach (XmlNode child in rootNode.ChildNodes)
            {
                var dt = XmlLib.XmlNodeToDataTable(child);

                // Each table is cleared before loading, so the server's list replaces the old one.
                // When BOB locations are in use they are reset and ListsChanged is raised.
                if (dt != null && dt.TableName == AppVars.dataTipLocations.TableIn)
                {
                    AppVars.dataTipLocations.DataTable.Clear();
                    AppVars.dataTipLocations.LoadData(dt);

                    if(AppVars.dataBins.BOBLocations != null)
                    {
                        AppVars.dataBins.ResetBOBLocations();
                        aEvents.ListsChanged();
                    }
                }

                if (dt != null && dt.TableName == AppVars.dataSections.TableIn)
                {
                    AppVars.dataSections.DataTable.Clear();
                    AppVars.dataSections.LoadData(dt);

                    if (AppVars.dataBins.BOBLocations != null)
                    {
                        AppVars.dataBins.ResetBOBLocations();
                        aEvents.ListsChanged();
                    }
                }
            }

            tQueue.ResponseProcessed(pqr.QueueId);
        }

        /// <summary>
        /// incoming GETROUTES response (used to select routes)
        /// </summary>
        public static DataTable GetRouteList(QResponse pqr)
        {
            var rootNode = pqr.XmlDocument.DocumentElement;
            if (!rootNode.HasChildNodes)
                return null;

            foreach (XmlNode child in rootNode.ChildNodes)
            {
                var dt = XmlLib.XmlNodeToDataTable(child);
                // Only the first routelist child is used. Each row gains a code of route and
                // shift, e.g. route 17 shift 2 gives "17|2", and a description of route, date and
                // shift separated by spaces.
                if (dt != null && dt.TableName == "routelist")
                {
                    dt.Columns.Add("desc");
                    dt.Columns.Add("code");
                    foreach (DataRow row in dt.Rows)
                    {
                        row["code"] = row["route_no"] + "|" + row["shift_no"];
                        row["desc"] = row["route_no"] + " " + row["route_date"] + " " + row["shift_no"];
                    }
                    dt.AcceptChanges();
                    return dt;
                }
            }
            return null;
        }
    }
}
