/*
 * Keeps the reference code lists in one static DataSet shared by the whole program. Set parses
 * each child of an XML document into a table and either adds it or appends its rows to a table of
 * the same name, with the first call after start replacing the whole set; the CRC passed with it
 * is kept in the set's extended properties. Save writes the set and its schema to two files in the
 * data path, Load reads them back and then the checklists, and Clear empties both. BulkItems and
 * GetFirstEPServiceType read the servtypes table to decide how a service type moves bins.
 */
using System;
using System.Data;
using System.IO;
using System.Xml;
using GenLib.Utils;
using RMSLib.AppData.Checklist;

namespace RMSLib.AppData
{
    public class dStaticList
    {
        /// <summary>
        /// Starts empty; Load, Set or the DataSet setter fill or replace it, and every reader goes
        /// through the DataSet property.
        /// </summary>
        static DataSet _ds = new DataSet("codelists");
        /// <summary>
        /// Data and schema are stored as separate files, and Load needs both.
        /// </summary>
        static string _sXMLFilename = General.DataPath + "codelists.xml.txt";
        static string _sXSDFilename = General.DataPath + "codelists.xsd.txt";
        /// <summary>
        /// Lets the missing service-type message in BulkItems show only once; it is cleared after
        /// the first display.
        /// </summary>
        public static bool ShowServTypeError = true;

        /// <summary>
        /// Table names in the code lists; the tb structs below give the column names of each.
        /// </summary>
        public struct Tables
        {
            public const string Fuel = "fuel";

            public const string BinCountMore = "bincount_more";
            public const string BinCountLess = "bincount_less";
            public const string BinTypes = "bintypes";
            public const string UOM = "uom";
            public const string Failure = "failure";
            public const string Error = "error";
            public const string WasteTypes = "wastetypes";
            public const string Depots = "depot";
            public const string ServiceTypes = "servtypes";
            public const string JobNotes = "jobnotes";
            public const string ServiceDesc = "servdesc";
            public const string DriverMessages = "driver_message";
            public const string DriverComments = "driver_comments";
            public const string BinProp = "bin_proportions";

            public const string Action1 = "Action1";
            public const string Action2 = "Action2";
            public const string Action3 = "Action3";
            public const string Action4 = "Action4";
            public const string Action5 = "Action5";
            public const string Action6 = "Action6";
            public const string Action7 = "Action7";
            public const string Action8 = "Action8";

            public const string Fatigue = "fatigue";
            public const string DriverZones = "driverzones";

            public const string HopperWasteTypes = "hopper_waste";
            public const string ChecklistRun = "checklistRun";
            public const string ChecklistGroups = "checklistGroups";
            public const string ChecklistItems = "checklistItems";
        }

        public static void Set(XmlDocument pxd)
        {
            // Merges the document with an empty CRC.
            Set(pxd, "");
        }

        static readonly string LogSource = "dStaticList";
        /// <summary>
        /// True until the first Set call that brings any child nodes, which throws away whatever
        /// the set held, including what Load read.
        /// </summary>
        static bool _shouldInitDataSet = true;

        /// <summary>
        /// appends the tables in the xmldocument to a dataset
        /// </summary>
        /// <param name="pxd"></param>
        public static void Set(XmlDocument pxd, string psCRCValue)
        {
            if (psCRCValue == "")
            {
                CRC = psCRCValue;
            }
            XmlElement xe = pxd.DocumentElement;
            if (!xe.HasChildNodes)
            {
                // A document with no child tables changes nothing but the CRC and raises no
                // lists-changed event.
                CRC = psCRCValue;
                return;
            }


            System.Collections.Generic.List<DataTable> dataTablesList = new System.Collections.Generic.List<DataTable>();


            foreach (XmlNode xn in xe.ChildNodes)
            {
                // Nodes that do not convert to a table are skipped.
                DataTable dt = XmlLib.XmlNodeToDataTable(xn);

                if (dt != null)
                {
                    dataTablesList.Add(dt);
                }
            }
            // A new set has no CRC until it is stored at the end of this method.
            if (DataSet == null || _shouldInitDataSet)
            { // the first code lists loaded start from a new dataset
                Logger.Info(LogSource, "Recreating codelists tables.");
                _shouldInitDataSet = false;
                DataSet = new DataSet("codelists");
            }
            // each of the new datatables will either be added as a new table
            // or added to an existing table
            foreach (DataTable newDT in dataTablesList)
            {
                if (!DataSet.Tables.Contains(newDT.TableName))
                {
                    Logger.Info(LogSource, string.Format("Adding \"{0}\" table.", newDT.TableName));
                    // The parsed table itself joins the set rather than a copy of it.
                    DataSet.Tables.Add(newDT);
                }
                else
                {
                    Logger.Info(LogSource, string.Format("Appending data to \"{0}\" table.", newDT.TableName));
                    // append to existing table the rows of the new one
                    DataTable existingDT = DataSet.Tables[newDT.TableName];
                    foreach (DataRow newRow in newDT.Rows)
                    {
                        try
                        {
                            // Rows are copied by position through ItemArray, so the new table's
                            // columns must be in the same order as the existing ones; a row that
                            // breaks a constraint or does not fit the columns throws here.
                            existingDT.Rows.Add(newRow.ItemArray);
                        }
                        catch (Exception ex)
                        {
                            // A bad row is logged and skipped, and the merge carries on with the
                            // next row and table.
                            Logger.Warn(LogSource, string.Format("Error when merging into table [{0}]: {1}", newDT.TableName, ex.Message));
                        }
                    }
                }
            }
            // Stored after merging, so it lands in the set that was just filled, whether new or
            // old.
            CRC = psCRCValue;

            RMSLib.App.aEvents.ListsChanged();
        }

        public static string CRC
        {
            get
            {
                // A set without a stored CRC, such as a freshly created one, reports an empty
                // string.
                if (!DataSet.ExtendedProperties.ContainsKey("CRC"))
                {
                    return "";
                }
                return DataSet.ExtendedProperties["CRC"].ToString();
            }
            set
            {
                DataSet.ExtendedProperties["CRC"] = value;
            }

        }

        public static DataSet DataSet
        {
            get
            {
                return _ds;
            }
            set
            {
                _ds = value;
            }
        }



        public static void Save()
        {
            try
            {
                Logger.Info(LogSource, string.Format("Saving data to {0}", _sXMLFilename));
                // Data and schema are written separately; Load reads the schema first so the
                // loaded columns get their types back.
                DataSet.WriteXml(_sXMLFilename);
                Logger.Info(LogSource, string.Format("Saving schema to {0}", _sXSDFilename));
                DataSet.WriteXmlSchema(_sXSDFilename);
            }
            catch (Exception e)
            {
                // Any failure is only logged, so callers cannot tell whether the files were
                // written.
                Logger.Warn(LogSource, string.Format("Unable to save code lists: {0}", e.Message));
            }
        }

        public static void Clear()
        {
            Logger.Info(LogSource, "Clearing data.");

            // Removes the rows of every table but keeps the tables and their columns.
            DataSet.Clear();
            Checklists.ClearAll();
        }

        public static void Load()
        {
            // With either file missing, the set is left as it is and no lists-changed event is
            // raised.
            if (!File.Exists(_sXMLFilename) || !File.Exists(_sXSDFilename))
            {
                Logger.Info(LogSource, string.Format("Files not found: {0} or {1}...", _sXMLFilename, _sXSDFilename));
                return;
            }
            Logger.Info(LogSource, string.Format("Loading from {0} and {1}...", _sXMLFilename, _sXSDFilename));
            try
            {
                // The schema goes first so tables, column types and constraints exist before the
                // data is read; rows already in the set stay, and the read rows are added to them.
                DataSet.ReadXmlSchema(_sXSDFilename);
                DataSet.ReadXml(_sXMLFilename);
                // Marks every loaded row as unchanged.
                DataSet.AcceptChanges();
                // Skipped if reading either file throws.
                Checklists.Load();
            }
            catch (Exception e)
            {
                Logger.Warn(LogSource, string.Format("Unable to load code lists: {0}", e.Message));
            }

            // Raised even when reading failed, so listeners see whatever part was loaded.
            RMSLib.App.aEvents.ListsChanged();
        }

        /// <summary>
        /// Column names of the fuel code list; the tb structs that follow do the same for the other
        /// tables.
        /// </summary>
        public struct tbFuel
        {
            public const string VendorNo = "vendor_no";
            public const string Description = "description";
            public const string GeoX = "geocode-x";
            public const string GeoY = "geocode-y";
        }

        public struct tbWasteTypes
        {
            public const string WasteType = "waste_type";
            public const string Description = "waste_description";
        }

        public struct tbDepots
        {
            public const string DepotCode = "depot-code";
            public const string DepotName = "depot-name";
        }

        public struct tbBinTypes
        {
            public const string BinType = "bin-type";
            public const string Description = "descr";
        }

        public struct tbUOM
        {
            public const string UOM = "uom";
            public const string Description = "descr";
        }

        public struct tbFailure
        {
            public const string ReasonCode = "reason_code";
            public const string Description = "reason_description";
            public const string ImageRequired = "image_required";
        }

        public struct tbError
        {
            public const string ReasonCode = "reason_code";
            public const string Description = "reason_description";
        }

        public struct tbServiceDesc
        {
            public const string ServiceType = "stype";
            public const string Description = "sdesc";
        }

        /// <summary>
        /// serv-type-list holds comma-separated codes that all map to the serv-type in the same
        /// row, as BulkItems and GetFirstEPServiceType read it.
        /// </summary>
        public struct tbServiceTypes
        {
            public const string ServiceType = "serv-type";
            public const string ServiceTypeList = "serv-type-list";

        }
        public struct tbJobNotes
        {
            public const string JobCode = "reason_code";
            public const string Description = "reason_description";
        }
        public struct tbBinCountMore
        {
            public const string ReasonCode = "reason_code";
            public const string Description = "reason_description";
        }
        public struct tbBinCountLess
        {
            public const string ReasonCode = "reason_code";
            public const string Description = "reason_description";
        }
        public struct tbDriverComments
        {
            public const string MsgCode = "reason_code";
            public const string Description = "reason_description";
        }
        public struct tbDriverMessages
        {
            public const string MsgCode = "reason_code";
            public const string Description = "reason_description";
        }
        public struct tbBinProp
        {
            public const string MsgCode = "reason_code";
            public const string Description = "reason_description";
        }

        /// <summary>
        /// The eight Action tables share the same code and descr columns.
        /// </summary>
        public struct tbAction1
        {
            public const string MsgCode = "code";
            public const string Description = "descr";
        }

        public struct tbAction2
        {
            public const string MsgCode = "code";
            public const string Description = "descr";
        }

        public struct tbAction3
        {
            public const string MsgCode = "code";
            public const string Description = "descr";
        }

        public struct tbAction4
        {
            public const string MsgCode = "code";
            public const string Description = "descr";
        }

        public struct tbAction5
        {
            public const string MsgCode = "code";
            public const string Description = "descr";
        }

        public struct tbAction6
        {
            public const string MsgCode = "code";
            public const string Description = "descr";
        }

        public struct tbAction7
        {
            public const string MsgCode = "code";
            public const string Description = "descr";
        }

        public struct tbAction8
        {
            public const string MsgCode = "code";
            public const string Description = "descr";
        }

        public struct tbFatigue
        {
            public const string TriggerTimeInMins = "triggertime";
            public const string RestTimeInMins = "resttime";
            public const string Description = "description";
        }

        public struct tbDriverZones
        {
            public const string ZoneId = "zone_id";
            public const string Description = "description";

            public const string ZoneType = "zone_type";
            public const string ZoneData = "zone_data";

            public const string BoundaryFillColor = "bdry_fill_colour";

            public const string TimeWindowName = "tw_name";
            public const string TimeWindowStartTime = "tw_starttime";
            public const string TimeWindowEndTime = "tw_endtime";
        }

        public struct tbHopperWasteTypes
        {
            public const string HopperNum = "hopper_no";
            public const string WasteType = "waste_type";
        }

        /// <summary>
        /// Created once and shared; Load fills it and Clear empties it along with the code lists.
        /// </summary>
        static ChecklistManager m_checklists = new ChecklistManager();

        public static ChecklistManager Checklists
        {
            get
            {
                return m_checklists;
            }
        }

        /// <summary>
        /// Sets the four bin counts and the tip-stop flag for a service type by finding the
        /// servtypes row whose list holds that code and switching on that row's serv-type.
        /// </summary>
        public static void BulkItems(string psServiceType,
                                     ref int piBinOnCust, ref int piBinOffCust,
                                     ref int piBinOnNonCust, ref int piBinOffNonCust,
                                     ref bool pbTipStop)
        {
            // Without the servtypes table, the message box is shown once and the ref values are
            // left exactly as the caller passed them.
            if (!DataSet.Tables.Contains("servtypes"))
            {
                if (ShowServTypeError)
                {
                    GenLib.ElvoRix.piMessage.Show("Service type list missing from code lists", "Error starting");
                    ShowServTypeError = false;
                }
                return;
            }


            string lsServiceType = "";

            // the service type whose list contains the given one is used
            foreach (DataRow dr in DataSet.Tables["servtypes"].Rows)
            {
                // Matching is exact, with no trimming and case-sensitive, so " D2" in the list
                // does not match "D2".
                foreach (string lsServTypeString in dr["serv-type-list"].ToString().Split(new char[] { ',' }))
                {
                    if (lsServTypeString == psServiceType)
                    {
                        lsServiceType = dr["serv-type"].ToString();
                        // The first row whose list holds the code wins; later rows are not looked
                        // at.
                        break;
                    }
                }
                if (lsServiceType != "")
                {
                    break;
                }
            }

            // For example, a row with serv-type DE and list D1,D2, given D2, sets piBinOnCust 0,
            // piBinOffCust 1, both non-customer counts 0 and pbTipStop false.
            switch (lsServiceType)
            {
                case "PU":
                    piBinOnCust = 1;
                    piBinOffCust = 0;
                    piBinOnNonCust = 0;
                    piBinOffNonCust = 1;
                    pbTipStop = true;
                    break;
                case "DE":
                    piBinOnCust = 0;
                    piBinOffCust = 1;
                    piBinOnNonCust = 0;
                    piBinOffNonCust = 0;
                    pbTipStop = false;
                    break;
                case "CO":
                    piBinOnCust = 1;
                    piBinOffCust = 1;
                    piBinOnNonCust = 0;
                    piBinOffNonCust = 0;
                    pbTipStop = true;
                    break;
                // ER sets the same values as CO.
                case "ER":
                    piBinOnCust = 1;
                    piBinOffCust = 1;
                    piBinOnNonCust = 0;
                    piBinOffNonCust = 0;
                    pbTipStop = true;
                    break;
                // An unmatched code, or one whose serv-type is none of the above, gets the same
                // values as PU.
                default:
                    piBinOnCust = 1;
                    piBinOffCust = 0;
                    piBinOnNonCust = 0;
                    piBinOffNonCust = 1;
                    pbTipStop = true;
                    break;
            }


        }

        /// <summary>
        /// Returns the first service type listed for the EP service type.
        /// </summary>
        /// <returns></returns>
        public static string GetFirstEPServiceType()
        {
            // Indexing by name gives null when the table is missing, which the next check handles.
            DataTable servicesDataTable = DataSet.Tables[dStaticList.Tables.ServiceTypes];

            if ((servicesDataTable != null) && (servicesDataTable.Rows.Count > 0))
            {
                foreach (DataRow servicesRow in servicesDataTable.Rows)
                {
                    // Only the serv-type is compared without regard to case; the list entries are
                    // returned as stored.
                    if (string.Equals(Convert.ToString(servicesRow[dStaticList.tbServiceTypes.ServiceType]), "EP", StringComparison.OrdinalIgnoreCase))
                    {
                        // Empty entries are dropped, so ",P1,P2" yields P1 first; surrounding
                        // spaces are not trimmed.
                        string[] epServices = Convert.ToString(servicesRow[dStaticList.tbServiceTypes.ServiceTypeList]).Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries);

                        // An EP row with an empty list does not end the search, so a later EP row
                        // may still supply a value.
                        if (epServices.Length > 0)
                        {
                            return epServices[0];
                        }
                    }
                }
            }

            // A missing table, no EP row or no list entries all give an empty string.
            return string.Empty;
        }
    }
}
