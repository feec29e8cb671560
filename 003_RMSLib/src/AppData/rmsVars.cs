/*
 * Defines the data tables, collections and helpers behind tip sites, job stops, lifted bins,
 * server errors and scale weights. dTipLocations holds each tip site's packed list of waste type
 * and unit pairs, and dTip.WTUOMList expands that list into a two-column table with descriptions
 * from the static lists. JobStopItem wraps a stop row and keeps a map place mark in step with it
 * through PlaceMarkHelper, which draws its icons from ResourceCache. JobStopCollection links each
 * item back to itself, so both list changes and item changes reach subscribers as events.
 * UnderbodyWeightReporter is a singleton that queues new positive net and gross scale readings
 * each time the GPS raises Stopped.
 */
using GenLib.Utils;
using System;
using System.Collections.Generic;
using System.Data;
using Cydelio;
using RMSLib.Properties;
using RMSLib.AppData.BinCollecting;

namespace RMSLib.AppData
{
    #region Table Definitions
    /// <summary>
    /// Table of tip records keyed by job number, plus the static helper that builds the waste type
    /// and unit choices for a tip site.
    /// </summary>
    public class dTip : _base
    {
        #region Field Definitions
        /// <summary>
        /// Short outgoing key names for tip values. Fields below has no entries for RouteNo or
        /// JobType, so those two keys have no column of their own in this table.
        /// </summary>
        public struct FieldOut
        {
            public const string VendorId    = "VendId";
            public const string RouteNo     = "RteNo";
            public const string Odometer    = "Odom";
            public const string DocketNumber= "DockNo";
            public const string WasteType   = "WstTp";
            public const string WeightIn    = "WghtIn";
            public const string WeightOut   = "WghtOut";
            public const string NetWeight   = "NetW";
            public const string UOM         = "UOM";
            public const string JobNumber   = "JobNo";
            public const string JobType     = "JT";
            public const string Time        = "Time";
        }
        /// <summary>
        /// The enum names are used as column names through ToString, and the numbers are the
        /// indexes that FieldName maps back; for example 8 gives "JobNumber".
        /// </summary>
        public enum Fields
        {
            VendorId = 0,
            Odometer = 1,
            DocketNumber = 2,
            WasteType = 3,
            WeightIn = 4,
            WeightOut = 5,
            NetWeight = 6,
            UOM = 7,
            JobNumber = 8,
            Time = 9
        }
        /// <summary>
        /// Column names of the table that WTUOMList returns; "wtuom" holds the raw pair and "desc"
        /// its readable text.
        /// </summary>
        public struct WTUOMFields
        {
            public const string WTUOM = "wtuom";
            public const string Description  = "desc"; 
        }
        #endregion
        #region Constructor
        /// <summary>
        /// The column named JobNumber must already exist when this body runs, or the indexer
        /// returns null and setting Unique throws.
        /// </summary>
        public dTip()
        {
            TableIn = "tip";
            TableLocal = "tip";
            // With the column unique, adding a second tip row with the same job number throws a
            // ConstraintException, so each job has at most one tip row.
            DataTable.Columns[Fields.JobNumber.ToString()].Unique = true;
       	}
        #endregion
        #region dControl
        /// <summary>
        /// Maps a field index to its enum name; an index with no enum member gives its number as
        /// text, such as "12".
        /// </summary>
        public override string FieldName(int piNum)
        {
            return ((Fields)piNum).ToString();
        }
        #endregion
        #region methods
        /// <summary>
        /// Looks up by the JobNumber column, which the constructor made unique, so at most one row
        /// can match.
        /// </summary>
        public DataRow FindTip(string psJobNumber)
        {
            return General.DataTableSearch(DataTable, Fields.JobNumber.ToString(), psJobNumber);
        }
        #endregion	

        /// <summary>
        /// Builds the choices for one tip site and fixes the selected code in pWTUOMCode. With an
        /// empty pLocCode it returns an empty table and leaves pWTUOMCode unchanged. For an unknown
        /// site or a site with a blank list, the table stays empty and pWTUOMCode is cleared.
        /// </summary>
        public static DataTable WTUOMList(string pLocCode, ref string pWTUOMCode)
        {
            // Column names here must match WTUOMFields, because callers read "wtuom" back from
            // these rows.
            DataTable ldt = new DataTable();
            ldt.Columns.Add("wtuom");
            ldt.Columns.Add("desc");

            // Only a non-empty location code leads to the lookup and the AcceptChanges call below.
            if (pLocCode != "")
            {
                //location
                DataRow ldr = General.DataTableSearch(AppVars.dataTipLocations.DataTable, dTipLocations.Fields.VendorNumber.ToString(), pLocCode);
                // A site missing from AppVars.dataTipLocations leaves the table empty and clears
                // the selection.
                if (ldr != null)
                {
                    //check the column is not blank
                    if (ldr[dTipLocations.Fields.WasteTypeUOM.ToString()].ToString() != "")
                    {
                        //split out by |
                        bool _found = false;
                        // Entries are separated by '|' and each entry is "wastetype,uom". For
                        // example, "A,X|B,Y" yields two rows keyed "A,X" and "B,Y", and the whole
                        // pair string is what pWTUOMCode is compared against.
                        foreach (string ls in ldr[dTipLocations.Fields.WasteTypeUOM.ToString()].ToString().Split('|'))
                        {
                            //split out by ,
                            string[] lswtuom = ls.Split(',');
                            // An entry with no comma has only one part, so reading index 1 on the
                            // next line throws IndexOutOfRangeException.
                            string lswt = lswtuom[0];
                            string lsuom = lswtuom[1];
                            // get UOM description
                            string lswtuomdesc = "";
                            // The unit description comes first. A code missing from the static
                            // "uom" table simply leaves the text empty.
                            DataRow lruom = General.DataTableSearch(dStaticList.DataSet.Tables["uom"], "uom", lsuom);
                            if (lruom != null) lswtuomdesc = lruom["descr"].ToString();
                            // get WT description
                            DataRow lrwt = General.DataTableSearch(dStaticList.DataSet.Tables["wastetypes"], "waste_type", lswt);
                            // The waste description is joined with " / " only when a unit
                            // description exists. A pair with neither description gets an empty
                            // desc.
                            if (lrwt != null) lswtuomdesc += (lswtuomdesc != "" ? " / " : "") + lrwt["waste_description"].ToString();
                            //check if already selected
                            if (ls == pWTUOMCode) _found = true;
                            // Duplicate pairs in the packed list are not filtered, so each one
                            // becomes its own row.
                            ldt.Rows.Add(new object[] { ls, lswtuomdesc });
                        }
                        // if not already selected and only one, select it
                        if (!_found)
                        {
                            // With no match, a single choice is selected automatically and several
                            // choices force a new pick. For "A,X|B,Y" and a selection of "C,Z",
                            // the result is "".
                            if (ldt.Rows.Count == 1)
                                pWTUOMCode = ldt.Rows[0]["wtuom"].ToString();
                            else
                                pWTUOMCode = "";
                        }
                    }
                    else pWTUOMCode = "";
                }
                else pWTUOMCode = "";
                // Marks the added rows as Unchanged, so the table reports no pending changes to
                // binding code.
                ldt.AcceptChanges();
            }
            // Callers should read the possibly changed pWTUOMCode together with this table.
            return ldt;
        }
    }

    /// <summary>
    /// Tip site master list keyed by vendor number. Each row carries a packed waste type and unit
    /// list that dTip.WTUOMList expands.
    /// </summary>
    public class dTipLocations : _base
    {
        #region Field Definitions
        /// <summary>
        /// Enum order is the field index used by FieldName and by the FieldIn map below.
        /// </summary>
        public enum Fields
        {
            VendorNumber = 0,
            Description = 1,
            GeocodeLong = 2,
            GeocodeLat = 3,
            WasteTypeUOM = 4
        }
        #endregion
        #region Constructor
        public dTipLocations()
        {
            // Reads from the same incoming table name as dTip but keeps its own local table.
            TableIn = "tip";
            TableLocal = "tiplocations";
            // WTUOMList searches this column for a site, so vendor numbers must not repeat.
            DataTable.Columns[Fields.VendorNumber.ToString()].Unique = true;
       	}
        #endregion
        #region dControl
        public override string FieldName(int piNum)
        {
            return ((Fields)piNum).ToString();
        }
        /// <summary>
        /// Maps each field to its column name in the incoming data. The coordinates arrive as
        /// "geocode-x" for longitude and "geocode-y" for latitude.
        /// </summary>
        public override void InitInFields()
        {
            FieldIn[Fields.VendorNumber] = "vendor_no";
            FieldIn[Fields.Description] = "description";
            FieldIn[Fields.GeocodeLong] = "geocode-x";
            FieldIn[Fields.GeocodeLat] = "geocode-y";
            // The incoming value is the '|' and ',' packed list that dTip.WTUOMList splits.
            FieldIn[Fields.WasteTypeUOM] = "waste_type_uom";
        }
        #endregion
    }
    #endregion

    #region RFID Scanning
    /// <summary>
    /// Event data for JobStopCollection changes. For a removal OldItem is the removed item; for a
    /// replacement NewItem and OldItem hold the new and old items.
    /// </summary>
    public class CollectionUpdatedArgs : EventArgs
    {
        public readonly CollectionUpdateType Type;
        public readonly object NewItem;
        public readonly object OldItem;
        /// <summary>
        /// Only the second constructor sets Index. With the first one it stays 0, so a handler must
        /// check Type before trusting it.
        /// </summary>
        public readonly int Index;

        /// <summary>
        /// JobStopCollection uses this form for removals, replacements, clearing and batch ends.
        /// </summary>
        public CollectionUpdatedArgs(CollectionUpdateType type, object newItem, object oldItem)
        {
            Type = type;
            NewItem = newItem;
            OldItem = oldItem;
        }

        /// <summary>
        /// Used for insertions, where the position of the new item matters.
        /// </summary>
        public CollectionUpdatedArgs(CollectionUpdateType type, object newItem, int index)
            : this(type, newItem, null)
        {
            Index = index;
        }
    }
    #endregion

    #region Job Stops
    /// <summary>
    /// Describes one property change on a collection item. OldValue holds the value before the
    /// change.
    /// </summary>
    public class ItemPropertyUpdatedEventArgs : EventArgs
    {
        public readonly object Item;
        public readonly string PropertyName;
        public readonly object OldValue;

        /// <summary>
        /// Internal, so only this assembly raises these events. A null item is rejected, so
        /// handlers can rely on Item being set.
        /// </summary>
        internal ItemPropertyUpdatedEventArgs(object item, string propName, object oldValue)
        {
            if (item == null)
                throw new ArgumentNullException("item");
            Item = item;
            PropertyName = propName;
            OldValue = oldValue;
        }

        internal ItemPropertyUpdatedEventArgs(object item, string propName)
            : this(item, propName, null) { }
    }

    /// <summary>
    /// Typed list of job stops that raises events for list changes and relays property changes from
    /// its items. Every insert and replace points the item's Collection back to this list, and
    /// every removal clears it.
    /// </summary>
    public class JobStopCollection : System.Collections.CollectionBase, IObservableCollection, ICloneable
    {
        /// <summary>
        /// A single flag and not a counter: nested BeginBatchUpdate calls are ended by the first
        /// EndBatchUpdate.
        /// </summary>
        private bool m_suppressUpdateEvent = false;

        #region Typed Collection
        /// <summary>
        /// Adding through List runs the CollectionBase hooks, so the item is linked to this list
        /// and an Inserted event is raised.
        /// </summary>
        public void Add(JobStopItem item)
        {
            if (item == null)
                throw new ArgumentNullException("item");
            if (item == null)
                throw new InvalidCastException("item Must be a JobStopItem object.");
            this.List.Add(item);
        }

        /// <summary>
        /// The getter uses 'as', so it never throws on a type mismatch. The setter replaces the
        /// item through List, which runs OnSetComplete.
        /// </summary>
        public JobStopItem this[int index]
        {
            get { return List[index] as JobStopItem; }
            set
            {
                if (value == null)
                    throw new ArgumentNullException("value");
                if (value == null)
                    throw new InvalidCastException("Must be a JobStopItem object.");
                List[index] = value;
            }
        }

        /// <summary>
        /// Compares by reference, since JobStopItem does not override Equals. An item that is not
        /// in the list returns -1.
        /// </summary>
        public int IndexOf(JobStopItem item)
        {
            return this.List.IndexOf(item);
        }

        /// <summary>
        /// CollectionBase throws ArgumentException when the item is not in the list, so removing an
        /// item twice fails.
        /// </summary>
        public void Remove(JobStopItem item)
        {
            this.List.Remove(item);
        }

        /// <summary>
        /// CollectionBase validation rejects a null item with ArgumentNullException before the
        /// insert hooks run.
        /// </summary>
        public void Insert(int index, JobStopItem item)
        {
            List.Insert(index, item);
        }
        #endregion

        #region Event notification
        /// <summary>
        /// Links the item to this list so that its property setters can raise ItemPropertyUpdated
        /// here.
        /// </summary>
        protected override void OnInsertComplete(int index, object value)
        {
            base.OnInsertComplete(index, value);
            (value as JobStopItem).Collection = this;

            // The Inserted event uses the constructor that carries the index, unlike the other
            // events in this class.
            if (!m_suppressUpdateEvent)
            {
                CollectionUpdatedArgs args = new CollectionUpdatedArgs(CollectionUpdateType.Inserted, value, index);
                if (CollectionUpdated != null)
                    CollectionUpdated(this, args);
            }
        }

        /// <summary>
        /// Unlinks the removed item, so later changes to it no longer reach this list's
        /// subscribers.
        /// </summary>
        protected override void OnRemoveComplete(int index, object value)
        {
            base.OnRemoveComplete(index, value);
            (value as JobStopItem).Collection = null;
            this.OnCollectionUpdated(CollectionUpdateType.Removed, null, value);
        }

        /// <summary>
        /// The old item is unlinked before the new one is linked, then a single Updated event
        /// carries both.
        /// </summary>
        protected override void OnSetComplete(int index, object oldValue, object newValue)
        {
            base.OnSetComplete(index, oldValue, newValue);
            (oldValue as JobStopItem).Collection = null;
            (newValue as JobStopItem).Collection = this;
            this.OnCollectionUpdated(CollectionUpdateType.Updated, newValue, oldValue);
        }

        /// <summary>
        /// Clearing is raised before anything is removed, so handlers can still read every item. No
        /// event follows once the list is empty.
        /// </summary>
        protected override void OnClear()
        {
            OnCollectionUpdated(CollectionUpdateType.Clearing, null, null);
            for (int i = 0; i < List.Count; i++)
                (List[i] as JobStopItem).Collection = null;
            base.OnClear();
        }

        /// <summary>
        /// Raises CollectionUpdated only outside a batch. Changes made during a batch are summed up
        /// by one BatchUpdated event from EndBatchUpdate.
        /// </summary>
        private void OnCollectionUpdated(CollectionUpdateType type, object newItem, object oldItem)
        {
            if (!m_suppressUpdateEvent)
            {
                CollectionUpdatedArgs args = new CollectionUpdatedArgs(type, newItem, oldItem);
                if (CollectionUpdated != null)
                    CollectionUpdated(this, args);
            }
        }

        public event EventHandler<CollectionUpdatedArgs> CollectionUpdated;
        /// <summary>
        /// Not suppressed by BeginBatchUpdate, so item property changes still arrive while a batch
        /// is open.
        /// </summary>
        public event EventHandler<ItemPropertyUpdatedEventArgs> ItemPropertyUpdated;

        /// <summary>
        /// Called by linked JobStopItem instances through IObservableCollection.
        /// </summary>
        public void RaiseItemPropertyUpdatedEvent(ItemPropertyUpdatedEventArgs args)
        {
            if (ItemPropertyUpdated != null)
                ItemPropertyUpdated(this, args);
        }

        /// <summary>
        /// Silences insert, remove, replace and clear events until EndBatchUpdate, for bulk loads
        /// that should refresh views only once.
        /// </summary>
        public void BeginBatchUpdate()
        {
            m_suppressUpdateEvent = true;
        }

        /// <summary>
        /// Without a preceding BeginBatchUpdate this does nothing, so a stray call never raises
        /// BatchUpdated.
        /// </summary>
        public void EndBatchUpdate()
        {
            if (m_suppressUpdateEvent)
            {
                m_suppressUpdateEvent = false;
                this.OnCollectionUpdated(CollectionUpdateType.BatchUpdated, null, null);
            }
        }
        #endregion

        #region ICloneable Members

        /// <summary>
        /// Builds the clone through InnerList, so no hooks or events run. The items are shared and
        /// still linked to this list, and the clone has no subscribers.
        /// </summary>
        public object Clone()
        {
            JobStopCollection clone = new JobStopCollection();
            clone.InnerList.AddRange(this.InnerList); // Only copies the references to the items.
            return clone;
        }

        #endregion
    }

    #region JobStopItem & PlaceMarkHelper
    /// <summary>
    /// One job stop on the map: a stop row, its place mark and its route state. Property changes
    /// are reported only while the item belongs to a collection.
    /// </summary>
    public class JobStopItem
    {
        private Dalvaria.Mapping.PlaceMark m_placeMark = null;

        private IObservableCollection m_collection = null;
        /// <summary>
        /// 0 means "not sequenced" and shows no number on the mark.
        /// </summary>
        public static readonly int NoSequence = 0;
        private int m_sequence = NoSequence;
        private bool m_visited = false;
        private bool m_ignore = false;
        private dStopsRow m_data;
        private bool m_showOnMap = true;

        /// <summary>
        /// Leaves the place mark null. The Data setter creates one on first assignment.
        /// </summary>
        protected JobStopItem()
        {
        }
        /// <summary>
        /// A stop with only a location and no row. Its place mark has no icon or text until Data is
        /// set.
        /// </summary>
        public JobStopItem(double lat, double lng)
        {
            m_placeMark = new Dalvaria.Mapping.PlaceMark(new mvLatLongPos(lat, lng));
        }

        /// <summary>
        /// Chains to the empty constructor so that the Data setter builds the place mark from the
        /// row.
        /// </summary>
        public JobStopItem(dStopsRow data)
            : this()
        {
            this.Data = data;
        }

        /// <summary>
        /// Protected setter; the mark is normally created by the Data setter.
        /// </summary>
        public Dalvaria.Mapping.PlaceMark PlaceMark
        {
            get { return m_placeMark; }
            protected set
            {
                // Compares by reference, so assigning the same mark raises no event.
                if (m_placeMark == value)
                    return;

                Dalvaria.Mapping.PlaceMark oldValue = m_placeMark;
                m_placeMark = value;
                OnPropertyChanged("PlaceMark", oldValue);
            }
        }

        /// <summary>
        /// Set only by JobStopCollection hooks. It is null while the item is outside a list.
        /// </summary>
        internal IObservableCollection Collection
        {
            get { return m_collection; }
            set { m_collection = value; }
        }

        /// <summary>
        /// Does nothing when the item is detached, so changes made before adding the item to a list
        /// raise no events.
        /// </summary>
        protected void OnPropertyChanged(string propName, object oldValue)
        {
            if (m_collection != null)
            {
                ItemPropertyUpdatedEventArgs args = new ItemPropertyUpdatedEventArgs(this, propName, oldValue);
                m_collection.RaiseItemPropertyUpdatedEvent(args);
            }
        }

        /// <summary>
        /// The value becomes the mark's icon text, so a place mark must exist first: set Data or
        /// use the coordinate constructor. For example, 3 shows "3" and NoSequence clears the text.
        /// </summary>
        public int Sequence
        {
            get { return m_sequence; }
            set
            {
                // Negative values throw before anything changes, so the old sequence and icon text
                // stay as they were.
                if (value < 0)
                    throw new ArgumentOutOfRangeException("Sequence must be greater than 0 or NoSequence.");
                int oldValue = m_sequence;
                m_sequence = value;
                if (m_sequence > 0)
                    m_placeMark.IconText = value.ToString();
                else
                    m_placeMark.IconText = string.Empty;
                // No equality check, so setting the same sequence still raises Sequence.
                OnPropertyChanged("Sequence", oldValue);
            }
        }

        public bool Visited
        {
            get { return m_visited; }
            set
            {
                // Only a real change raises Visited.
                if (m_visited == value)
                    return;
                bool oldValue = m_visited;
                m_visited = value;
                OnPropertyChanged("Visited", oldValue);
            }
        }

        /// <summary>
        /// Raises no property event. The Data setter recomputes it every time, so a value set by
        /// hand is replaced on the next data change.
        /// </summary>
        public bool Ignore
        {
            get { return m_ignore; }
            set
            {
                m_ignore = value;
            }
        }

        public bool ShowOnMap
        {
            get { return m_showOnMap; }
            set { m_showOnMap = value; }
        }

        /// <summary>
        /// Replacing the row refreshes the mark in place, or creates it when there is none. The
        /// mark's icon text becomes the row's RouteLine, so set Sequence after Data if the number
        /// should show. A null value reaches PlaceMarkHelper.Update, which throws
        /// ArgumentNullException.
        /// </summary>
        public dStopsRow Data
        {
            get { return m_data; }
            set
            {
                dStopsRow oldValue = m_data;
                m_data = value;
                // When the mark is created here, a PlaceMark event is raised before the Data
                // event.
                if (this.PlaceMark == null)
                    this.PlaceMark = PlaceMarkHelper.GenerateFrom(value);
                else
                    PlaceMarkHelper.Update(value, this.PlaceMark);

                // Finished jobs are marked to be ignored.
                Ignore = IsFinished(m_data);

                OnPropertyChanged("Data", oldValue);
            }
        }

        /// <summary>
        /// Indicates the the job is finished. E.g. Completed / Failed, as opposed to 
        /// Dispatched, Awaiting, Rejected...
        /// </summary>
        /// <param name="job"></param>
        /// <returns></returns>
        public static bool IsFinished(dStopsRow job)
        {
            // A null row counts as not finished.
            return job != null && job.JobFinished;
        }

        /// <summary>
        /// Reads Data without a null check, so an item built from coordinates alone throws
        /// NullReferenceException here.
        /// </summary>
        public override string ToString()
        {
            return string.Format("[JobStopItem: {0}, Status:{1} Addr:{2}",
                Data.JobNumber, Data.JobStatus, Data.GetAddressString());
        }
    }

    /// <summary>
    /// Builds and refreshes map place marks and formats addresses and coordinates for display.
    /// </summary>
    public static class PlaceMarkHelper
    {
        /// <summary>
        /// Only leading and trailing commas and spaces are removed; gaps inside the text stay.
        /// </summary>
        private static char[] ToBeTrimed = new char[] { ',', ' ' };

        /// <summary>
        /// For example, address1 "12 Main St", an empty address2, city "Town" and zip "4000,x" give
        /// "12 Main St , Town, 4000". When every part is empty, the result is "".
        /// </summary>
        public static string GetAddressString(dStopsRow stop)
        {
            // zip col may stores both zip code and the domain suffix...
            string zip = stop.CustZip;
            if (zip != null && zip.Length > 0)
            {
                // Only the text before the first comma is kept as the zip. Split always returns at
                // least one element, so temp[0] exists.
                string[] temp = zip.Split(',');
                if (temp.Length > 0)
                    zip = temp[0];
            }

            return string.Format("{0} {1}, {2}, {3}",
                stop.CustAddress1, stop.CustAddress2, stop.CustCity, zip).Trim(ToBeTrimed);
        }

        /// <summary>
        /// Joins number, street name, street type, locality and state, then trims stray commas and
        /// spaces at both ends.
        /// </summary>
        public static string GetAddressString(mvAddressMatch addr)
        {
            return string.Format("{0} {1} {2}, {3} {4}",
                addr.sNumber, addr.sStreetName, addr.sStreetType, addr.sLocality, addr.sState).Trim(ToBeTrimed);
        }

        public static string GetLatLongString(mvLatLongPos pos)
        {
            return GetLatLongString(pos.nLat, pos.nLong);
        }

        /// <summary>
        /// Prints absolute values with five decimals and a hemisphere letter. For example, -27.5
        /// and 153.02 give "27.50000°S, 153.02000°E". A zero coordinate gets no letter.
        /// </summary>
        public static string GetLatLongString(double lat, double lng)
        {
            string latDir = string.Empty;
            if (lat > 0)
                latDir = "N";
            if (lat < 0)
                latDir = "S";

            string lngDir = string.Empty;
            if (lng > 0)
                lngDir = "E";
            if (lng < 0)
                lngDir = "W";

            return string.Format("{0:0.00000}°{1}, {2:0.00000}°{3}",
                 Math.Abs(lat), latDir, Math.Abs(lng), lngDir);
        }

        /// <summary>
        /// Writes location, icons, text and alert from the stop onto an existing mark. JobStopItem
        /// uses this in place, so marks already on the map change without being replaced.
        /// </summary>
        public static void Update(dStopsRow stop, Dalvaria.Mapping.PlaceMark pm)
        {
            if (stop == null)
                throw new ArgumentNullException("stop");
            if (pm == null)
                throw new ArgumentNullException("pm");

            // GeoY is passed as latitude and GeoX as longitude, matching mvLatLongPos(lat, lng) in
            // JobStopItem.
            pm.Location = new mvLatLongPos((double)stop.GeoY, (double)stop.GeoX);

            // Icon priority is failed, then completed, then alert, then the plain job icon; a
            // failed job with an alert still shows the failed icon.
            if (stop.JobFailed)
                pm.Icon = ResourceCache.JobFailed;
            else if (stop.JobCompleted)
                pm.Icon = ResourceCache.JobCompleted;
            else if (!string.IsNullOrEmpty(stop.Alert1))
                pm.Icon = ResourceCache.JobAlert;
            else
                pm.Icon = ResourceCache.Job;

            // OverlayIcon shows the ring only for dispatched stops; otherwise it is cleared.
            if (stop.Dispatched)
                pm.OverlayIcon = ResourceCache.JobRingInOverlay;
            else
                pm.OverlayIcon = null;
            // Large and normal icons share the same cached bitmap.
            pm.LargeIcon = pm.Icon;
            pm.ShadowIcon = ResourceCache.JobShadow;
            pm.ShadowOffset = new System.Drawing.Point(14, 35);
            pm.IconTextColor = System.Drawing.Color.White;

            pm.Title = stop.CustName;
            pm.Description = GetAddressString(stop);
            pm.Alert = stop.Alert1;
            // Replaces any text the mark had, including a sequence number set through
            // JobStopItem.Sequence.
            pm.IconText = stop.RouteLine;
        }

        /// <summary>
        /// A null stop throws from Update.
        /// </summary>
        public static Dalvaria.Mapping.PlaceMark GenerateFrom(dStopsRow stop)
        {
            Dalvaria.Mapping.PlaceMark pm = new Dalvaria.Mapping.PlaceMark();
            Update(stop, pm);
            return pm;
        }

        /// <summary>
        /// Keeps the input order. A null array throws NullReferenceException, and a null element
        /// throws ArgumentNullException from Update.
        /// </summary>
        public static List<Dalvaria.Mapping.PlaceMark> GenerateFrom(dStopsRow[] stops)
        {
            List<Dalvaria.Mapping.PlaceMark> marks = new List<Dalvaria.Mapping.PlaceMark>();
            for (int i = 0; i < stops.Length; i++)
            {
                Dalvaria.Mapping.PlaceMark pm = GenerateFrom(stops[i]);
                marks.Add(pm);
            }
            return marks;
        }

        /// <summary>
        /// A pin for a looked-up address and not a job. Its title is the formatted address and its
        /// description stays empty.
        /// </summary>
        public static Dalvaria.Mapping.PlaceMark GenerateFrom(mvAddressMatch addr)
        {
            return new Dalvaria.Mapping.PlaceMark()
            {
                Address = addr,
                Icon = ResourceCache.Location_Pin,
                ShadowIcon = ResourceCache.JobShadow,
                Title = PlaceMarkHelper.GetAddressString(addr),
                Description = string.Empty,
            };
        }
    }
    #endregion
    #endregion

    #region ResourceCache Class
    /// <summary>
    /// Cache the resource images. So as to save memory (Strings are shared) and numerous instances
    /// being created at different time.
    /// </summary>
    internal static class ResourceCache
    {
        /// <summary>
        /// Each bitmap below is loaded on first access and the same instance is returned
        /// afterwards. Every mark shares it, so callers must not dispose or draw on it.
        /// </summary>
        private static System.Drawing.Bitmap _JobFailed;
        internal static System.Drawing.Bitmap JobFailed
        {
            get
            {
                if (_JobFailed == null)
                    _JobFailed = Properties.Resources.JobFailed;
                return ResourceCache._JobFailed;
            }
        }

        private static System.Drawing.Bitmap _Location_Pin;
        internal static System.Drawing.Bitmap Location_Pin
        {
            get
            {
                if (_Location_Pin == null)
                    _Location_Pin = Properties.Resources.Location_Pin;
                return ResourceCache._Location_Pin;
            }
        }

        private static System.Drawing.Bitmap _JobCompleted;
        internal static System.Drawing.Bitmap JobCompleted
        {
            get
            {
                if (_JobCompleted == null)
                    _JobCompleted = Properties.Resources.JobCompleted;
                return ResourceCache._JobCompleted;
            }
        }

        private static System.Drawing.Bitmap _Job;
        internal static System.Drawing.Bitmap Job
        {
            get
            {
                if (_Job == null)
                    _Job = Properties.Resources.Job;
                return ResourceCache._Job;
            }
        }

        private static System.Drawing.Bitmap _JobAlert;
        internal static System.Drawing.Bitmap JobAlert
        {
            get
            {
                if (_JobAlert == null)
                    _JobAlert = Properties.Resources.JobAlert;
                return _JobAlert;
            }
        }

        private static System.Drawing.Bitmap _JobRingInOverlay;
        internal static System.Drawing.Bitmap JobRingInOverlay
        {
            get
            {
                if (_JobRingInOverlay == null)
                    _JobRingInOverlay = Properties.Resources.JobRingInOverlay;
                return _JobRingInOverlay;
            }
        }

        private static System.Drawing.Bitmap _JobShadow;
        internal static System.Drawing.Bitmap JobShadow
        {
            get
            {
                if (_JobShadow == null)
                    _JobShadow = Properties.Resources.JobShadow;
                return _JobShadow;
            }
        }

        private static System.Drawing.Bitmap _JobStatusFailed;
        internal static System.Drawing.Bitmap JobStatusFailed
        {
            get
            {
                if (_JobStatusFailed == null)
                    _JobStatusFailed = Properties.Resources.JobStatusFailed;
                return _JobStatusFailed;
            }
        }

        private static System.Drawing.Bitmap _JobStatusCompleted;
        internal static System.Drawing.Bitmap JobStatusCompleted
        {
            get
            {
                if (_JobStatusCompleted == null)
                    _JobStatusCompleted = Properties.Resources.JobStatusCompleted;
                return _JobStatusCompleted;
            }
        }

        private static System.Drawing.Bitmap _Rfid;
        internal static System.Drawing.Bitmap Rfid
        {
            get
            {
                if (_Rfid == null)
                    _Rfid = Properties.Resources.Rfid;
                return ResourceCache._Rfid;
            }
        }

        private static System.Drawing.Bitmap _warning_16;
        internal static System.Drawing.Bitmap warning_16
        {
            get
            {
                if (_warning_16 == null)
                    _warning_16 = Properties.Resources.warning_16;
                return ResourceCache._warning_16;
            }
        }
    }
    #endregion

    #region ServerErrorException
    /// <summary>
    /// Server's GPRS response error handling
    /// </summary>
    public class ServerErrorException : ApplicationException
    {
        /// <summary>
        /// The raw code as sent by the server; ShouldRetry tests it.
        /// </summary>
        public readonly string ErrorCode;
        /// <summary>
        /// Filled once by the static constructor before any instance or static method runs.
        /// </summary>
        private static readonly Dictionary<string, string> predefinedErrorMessages;

        /// <summary>
        /// The message is resolved while the base constructor is called. A null code makes the
        /// dictionary lookup throw ArgumentNullException.
        /// </summary>
        public ServerErrorException(string errCode)
            : base(GetPredefinedMessage(errCode))
        {
            ErrorCode = errCode;
        }

        /// <summary>
        /// Returns user-friendly message of the predefined / known error code.
        /// Contains the server specified error code in the return message.
        /// </summary>
        /// <param name="errCode"></param>
        /// <returns></returns>
        public static string GetPredefinedMessage(string errCode)
        {
            // Keys are matched exactly as text, so "16" does not find "016". For example, "016"
            // gives "Tip site master record not found (CODE:016)" and "777" gives "Unknown server
            // error (CODE:777).".
            string msg;
            if (!predefinedErrorMessages.TryGetValue(errCode, out msg))
                msg = string.Format("Unknown server error (CODE:{0}).", errCode);
            else
                msg = string.Format("{0} (CODE:{1})", msg, errCode);
            return msg;
        }

        static ServerErrorException()
        {
            // Codes are zero-padded strings. Add throws on a duplicate key, so each code may
            // appear only once.
            predefinedErrorMessages = new Dictionary<string, string>();
            predefinedErrorMessages.Add("001", "Not able to log on, Driver Id and/or password not matching");
            predefinedErrorMessages.Add("002", "No master record for this MDT Serial No");
            predefinedErrorMessages.Add("003", "Odometer reading is zero");
            predefinedErrorMessages.Add("004", "No master record for this truck number");
            predefinedErrorMessages.Add("005", "Driver Id & Truck No already logon to another MDT unit");
            predefinedErrorMessages.Add("006", "Odometer reading less than or same as odometer start for the run");
            predefinedErrorMessages.Add("007", "Odometer reading less than acceptable minimum kilometers for a run");
            predefinedErrorMessages.Add("008", "Odometer reading greater than acceptable maximum kilometers for a run");
            predefinedErrorMessages.Add("009", "No route assigned to combination of driver ID/Truck no");
            predefinedErrorMessages.Add("010", "No route detail found, problem encountered when attempting to create route detail information");
            predefinedErrorMessages.Add("011", "No route list created, problem encountered when attempting to create route list");
            predefinedErrorMessages.Add("012", "MDT master record not found ");
            predefinedErrorMessages.Add("013", "Stop record not found and not updated");
            predefinedErrorMessages.Add("014", "Bin Count Code transmitted not found in Codes master table");
            predefinedErrorMessages.Add("015", "Route Number transmitted does not match the route number for the remote unit");
            predefinedErrorMessages.Add("016", "Tip site master record not found");
            predefinedErrorMessages.Add("017", "Waste type master record not found");
            predefinedErrorMessages.Add("018", "Weight In is greater than or equal to weight out");
            predefinedErrorMessages.Add("019", "Docket number not transmitted - required field");
            predefinedErrorMessages.Add("020", "Unit of measure master record not found");
            predefinedErrorMessages.Add("021", "Tip charges master record not found for this Tip/UOM/WasteType combination");
            predefinedErrorMessages.Add("022", "Fuel Quantity must be greater than zero");
            predefinedErrorMessages.Add("023", "Fuel Receipt number must be entered for a fuel stop entry");
            predefinedErrorMessages.Add("024", "Truck has not been emptied. Please empty the truck and send a tip detail message");
            predefinedErrorMessages.Add("025", "Failure Code transmitted not found in code master table");
            predefinedErrorMessages.Add("026", "Driver Comment Code transmitted not found in code master table");
            predefinedErrorMessages.Add("027", "No Bin Count/Failure/Driver Comment Code transmitted, update not performed");
            predefinedErrorMessages.Add("028", "Cannot transmit both bin count and failure codes, please transmit again");
            predefinedErrorMessages.Add("029", "Job already updated, cannot update again !!!");
            predefinedErrorMessages.Add("030", "Job not acknowledged, cannot update !!!");
            predefinedErrorMessages.Add("031", "MdT master record not updated with current downloaded route");
            predefinedErrorMessages.Add("032", "Job already updated, cannot acknowledge or reject !!!");
            predefinedErrorMessages.Add("033", "Job already acknowledged, cannot reject !!!");
            predefinedErrorMessages.Add("034", "Stops record not found, cannot acknowlege or reject !!!");
            predefinedErrorMessages.Add("035", "Job status not blank, cannot acknowlege or reject !!!");
            predefinedErrorMessages.Add("036", "Job not updated, problem unknown !!!");
            predefinedErrorMessages.Add("037", "No transmit number sent, cannot update fuel record !!!");
            predefinedErrorMessages.Add("038", "No transmit number sent, cannot update tipping record !!!");
            predefinedErrorMessages.Add("039", "Driver/Vehicle and MDT number not matching, cannot download message");
            predefinedErrorMessages.Add("040", "No message from dispatcher");
            predefinedErrorMessages.Add("041", "Job status not pending delete, cannot delete.");
            predefinedErrorMessages.Add("042", "Route requested does not match route on unit.");
            predefinedErrorMessages.Add("050", "Driver has rejected request to Add Job to his run");
            predefinedErrorMessages.Add("100", "Session has already expired");
            predefinedErrorMessages.Add("101", "Invalid session key");
            predefinedErrorMessages.Add("102", "Queue file upload requested");
            predefinedErrorMessages.Add("103", "Queue file move requested");
            predefinedErrorMessages.Add("501", "MDU reference master record not found");
            predefinedErrorMessages.Add("502", "Cannot find job in transmission table.");
            predefinedErrorMessages.Add("503", "Cannot find job in main table.");
            predefinedErrorMessages.Add("504", "Truck not found in sys truck table");
            predefinedErrorMessages.Add("505", "Cannot find job to be updated");
            predefinedErrorMessages.Add("506", "Log off time is earlier than Last Connected time, Log off request not processed.");
            predefinedErrorMessages.Add("507", "Job not found on dispatch queue, cannot acknowledge");
            predefinedErrorMessages.Add("508", "Job already completed, cannot acknowledge");
            predefinedErrorMessages.Add("509", "Job Status not \"F\"ailed or \"C\"ompleted");
            predefinedErrorMessages.Add("510", "Start Odometer for this route already recorded previously.");
            predefinedErrorMessages.Add("511", "Message already acknowledged");
            predefinedErrorMessages.Add("512", "Route Summary record not found");
            predefinedErrorMessages.Add("999", "Device Id hasn't been registered on Dalvaria.");
            predefinedErrorMessages.Add("6019", "Server is too busy.");
        }

        /// <summary>
        /// Only "6019", the busy-server code, is marked for retry; every other code fails for good.
        /// </summary>
        public bool ShouldRetry
        {
            get { return ErrorCode == "6019"; }
        }
    }
    #endregion

    #region dBinItems
    /// <summary>
    /// Table of lifted bin rows, with converters between rows and BinItem objects.
    /// </summary>
    public class dBinItems : _base
    {
        #region Field Definitions
        /// <summary>
        /// The enum names double as column names; FindByID's filter relies on "BinID".
        /// </summary>
        public enum Fields
        {
            IntId = 0,
            JobNumber = 1,
            BinID = 2,
            BinType = 3,
            WasteType = 4,
            WeightInKg = 5,
            Lifted = 6,
            HopperNum = 7,
            IsScheduled = 8,
            RfidTagDetected = 9
        }
        #endregion

        public dBinItems()
        {
            TableIn = "liftedBinsDualCollection";
            TableLocal = "liftedBinsDualCollection";
        }

        public override string FieldName(int piNum)
        {
            return ((dBinItems.Fields)piNum).ToString();
        }

        /// <summary>
        /// Searches this instance's table. Single quotes are doubled for the filter syntax, and
        /// null matches an empty BinID. When several rows match, only the first is returned.
        /// </summary>
        public BinItem FindByID(string rfidTagID)
        {
            // For example, a tag "a'b" becomes the filter BinID='a''b'.
            DataRow[] rows = DataTable.Select(string.Format("BinID='{0}'", (rfidTagID ?? "").Replace("'", "''")));
            if (rows.Length != 0)
                return CreateBinItemFrom(rows[0]);
            else
                return null;
        }

        /// <summary>
        /// Reads AppVars.BinItems.DataTable and not this instance's table, so the results come from
        /// that shared table whichever instance is called. Returns an empty list when nothing
        /// matches.
        /// </summary>
        public List<BinItem> FindByJobNumber(string jobNum)
        {
            List<BinItem> items = new List<BinItem>();
            DataRow[] rows = AppVars.BinItems.DataTable.Select(string.Format("{0}='{1}'",
                dBinItems.Fields.JobNumber, (jobNum ?? "").Replace("'", "''")));
            foreach (DataRow row in rows)
            {
                // Each row is copied into a new BinItem, so changing an item does not touch the
                // table until SaveBinItemTo writes it back.
                BinItem bi = dBinItems.CreateBinItemFrom(row);
                items.Add(bi);
            }
            return items;
        }

        /// <summary>
        /// A null row gives null. Convert.ToBoolean throws InvalidCastException on DBNull, so
        /// IsScheduled and RfidTagDetected must hold values.
        /// </summary>
        internal static BinItem CreateBinItemFrom(DataRow row)
        {
            if (row == null)
                return null;

            BinItem newItem = new BinItem();
            newItem.IntId = Convert.ToInt64(row[dBinItems.Fields.IntId.ToString()]);
            newItem.JobNumber = Convert.ToString(row[dBinItems.Fields.JobNumber.ToString()]);
            newItem.BinID = Convert.ToString(row[dBinItems.Fields.BinID.ToString()]);
            newItem.BinType = Convert.ToString(row[dBinItems.Fields.BinType.ToString()]);
            newItem.WasteType = Convert.ToString(row[dBinItems.Fields.WasteType.ToString()]);
            object weightObj = row[dBinItems.Fields.WeightInKg.ToString()];
            // A DBNull weight leaves WeightInKg at its default instead of throwing.
            if (!Convert.IsDBNull(weightObj))
                newItem.WeightInKg = Convert.ToSingle(weightObj);
            newItem.Lifted = _base.GetBoolean(row[dBinItems.Fields.Lifted.ToString()]);
            newItem.HopperNum = Convert.ToString(row[dBinItems.Fields.HopperNum.ToString()]);
            newItem.IsScheduled = Convert.ToBoolean(row[dBinItems.Fields.IsScheduled.ToString()]);
            newItem.RfidTagDetected = Convert.ToBoolean(row[dBinItems.Fields.RfidTagDetected.ToString()]);

            return newItem;
        }

        /// <summary>
        /// Writes every field of the bin into an existing row; the row must already belong to a
        /// table with these columns, and this does not add it. A null bin or row is a no-op.
        /// </summary>
        internal static void SaveBinItemTo(BinItem bin, DataRow row)
        {
            if (bin == null || row == null)
                return;
            // BeginEdit and EndEdit group the writes, so constraint checks and change events run
            // once on EndEdit instead of once per column.
            row.BeginEdit();
            row[dBinItems.Fields.IntId.ToString()] = bin.IntId;
            row[dBinItems.Fields.JobNumber.ToString()] = bin.JobNumber;
            row[dBinItems.Fields.BinID.ToString()] = bin.BinID;
            row[dBinItems.Fields.BinType.ToString()] = bin.BinType;
            row[dBinItems.Fields.WasteType.ToString()] = bin.WasteType;
            row[dBinItems.Fields.Lifted.ToString()] = bin.Lifted;
            row[dBinItems.Fields.WeightInKg.ToString()] = bin.WeightInKg;
            row[dBinItems.Fields.HopperNum.ToString()] = bin.HopperNum;
            row[dBinItems.Fields.IsScheduled.ToString()] = bin.IsScheduled;
            row[dBinItems.Fields.RfidTagDetected.ToString()] = bin.RfidTagDetected;
            row.EndEdit();
        }
    }
    #endregion

    #region Weight Reporting
    /// <summary>
    /// Queues scale readings when the GPS reports the truck stopped, or when a scale is assigned.
    /// Net and gross weights are compared separately, and only new positive values are sent.
    /// </summary>
    public class UnderbodyWeightReporter
    {
        #region Fields
        private GenLib.Periphery.Scale.ScaleDevice m_scale;
        /// <summary>
        /// The last reported net reading. It starts at zero, so the first positive reading is
        /// always sent.
        /// </summary>
        private GenLib.Periphery.Scale.TimedWeightData m_prevNetWeight
            = GenLib.Periphery.Scale.TimedWeightData.Zero;
        /// <summary>
        /// The last reported gross reading, tracked apart from net so each is compared only with
        /// its own history.
        /// </summary>
        private GenLib.Periphery.Scale.TimedWeightData m_prevGrossWeight
            = GenLib.Periphery.Scale.TimedWeightData.Zero;
        #endregion

        #region Events
        private void tGPS_Stopped(object sender, EventArgs e)
        {
            ReportNow();
        }
		
        /// <summary>
        /// Does nothing until Scale is set. Net is queued before gross.
        /// </summary>
        private void ReportNow()
        {
            if (m_scale == null)
                return;
            Report(m_scale.LatestNetWeight, ref m_prevNetWeight);
            Report(m_scale.LatestGrossWeight, ref m_prevGrossWeight);
        }

        /// <summary>
        /// Sends only a weight above zero that differs from the last one sent. For example,
        /// readings 1200, 1200 and 1350 on three stops queue 1200 and then 1350. Zero or negative
        /// readings are skipped and do not reset prev.
        /// </summary>
        private void Report(GenLib.Periphery.Scale.TimedWeightData latest,
            ref GenLib.Periphery.Scale.TimedWeightData prev)
        {
            GenLib.Periphery.Scale.WeightData weight = latest.Weight;
            if (weight > GenLib.Periphery.Scale.WeightData.Zero && weight != prev.Weight)
            {
                AppRequests.rqWeight.Add(weight);
                // prev is passed by ref, so this updates the matching field.
                prev = latest;
            }
        }
        #endregion

        #region Life-cycle
        /// <summary>
        /// Subscribes once to the GPS Stopped event when the singleton is first created. The
        /// handler is never removed, so it lasts for the whole process.
        /// </summary>
        private UnderbodyWeightReporter()
        {
            GenLib.Device.Peripheries.GPS.Stopped += tGPS_Stopped;
        }
        #endregion

        public GenLib.Periphery.Scale.ScaleDevice Scale
        {
            get { return m_scale; }
            // Reports right away, so the readings already on a newly assigned scale are queued
            // without waiting for a stop.
            set { m_scale = value; ReportNow(); }
        }

        #region Singleton
        private static UnderbodyWeightReporter _instance = null;
        /// <summary>
        /// Created lazily on first access without a lock. Its first use also registers the GPS
        /// handler.
        /// </summary>
        public static UnderbodyWeightReporter Instance
        {
            get
            {
                if (_instance == null)
                    _instance = new UnderbodyWeightReporter();
                return _instance;
            }
        }
        #endregion
    }
    #endregion
}
