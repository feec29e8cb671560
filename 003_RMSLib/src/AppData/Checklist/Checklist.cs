/*
 * Models checklist items and groups, and loads them from the tables of dStaticList. Load clears
 * every list and then rebuilds two kinds of checklist. Start-of-run and end-of-run groups are
 * built from "checklistRun", with each row sorted by its checklist type and grouped by checklist
 * id. Job groups are built from "checklistGroups", and the items in "checklistItems" are then
 * attached to them by matching id. CheckItem.Validate decides whether a single item fails.
 * VerifyChecklist turns the failures into one error per group, capped at a few items in total.
 */
using System;
using System.Collections.Generic;
using GenLib.Utils;

namespace RMSLib.AppData.Checklist
{
    /// <summary>
    /// The change event is marked NonSerialized, so serializing an item does not pull in its
    /// subscribers.
    /// </summary>
    [Serializable]
    public class CheckItem 
    {
        public CheckItem()
        {

        }

        public CheckItem(string id, string label)
            : this(id, label, false)
        {
        }

        /// <summary>
        /// Only this constructor sets Enabled to true. Items built with the parameterless
        /// constructor, as CreateCheckItem does, start disabled until Enabled is set.
        /// </summary>
        public CheckItem(string id, string label, bool isMandatory) : this()
        {
            this.Id = id;
            this.Label = label;
            this.IsMandatory = isMandatory;
            this.Enabled = true;
        }

        public string GroupId { get; set; }

        /// <summary>
        /// Group type of this item.
        /// 
        /// For example, "Run Check List" or "Job Check List"
        /// </summary>
        public string GroupType { get; set; }

        /// <summary>
        /// Group name which given by provider.
        /// For example, "Start Run Check List" / "End Run Check List"
        /// </summary>
        public string GroupName { get; set; }

        /// <summary>
        /// Id of the check item. Must be unique within this check item group.
        /// </summary>
        public string Id { get; set; }

        public int Index { get; set; }

        /// <summary>
        /// Determine whether this item is disabled.
        /// If it is disabled, the user cannot perform any action on it.
        /// </summary>
        public bool Enabled { get; set; }

        /// <summary>
        /// Determine whether this item is mandatory.
        /// </summary>
        public bool IsMandatory { get; set; }

        /// <summary>
        /// The text to show on the screen.
        /// </summary>
        public string Label { get; set; }

        public string Description { get; set; }

        private bool m_isChecked;

        /// <summary>
        /// If it is mandatory, user must check this item if it must be check.
        /// 
        /// Whether this item is checked by user.
        /// </summary>
        public bool IsChecked
        {
            get { return m_isChecked; }
            set
            {
                // The event fires only when the value actually changes, so setting the same value
                // twice raises nothing.
                if (value == m_isChecked)
                {
                    return;
                }
                m_isChecked = value;

                if (CheckStatusChanged != null)
                {
                    CheckStatusChanged(this, EventArgs.Empty);
                }
            }
        }

        /// <summary>
        /// 在 <see cref="IsChecked"/> 发生变化时发生引发。
        /// </summary>
        [field: NonSerialized]
        public event EventHandler CheckStatusChanged;

        /// <summary>
        /// An item fails only when it is mandatory, unchecked and enabled, so a disabled mandatory
        /// item always passes. The label is used as the field name.
        /// </summary>
        public virtual ValidationResult Validate()
        {
            var r = new ValidationResult();
            if (IsMandatory && !IsChecked && Enabled)
            {
                r.Add(ValidationResultType.Error, Label, string.Format("Please check \"{0}\"", Label));
            }
            return r;
        }

        public override string ToString()
        {
            return string.Format("{0}, {1}, {2}, Mandotory:{3}"
                , this.GetType().Name, this.Label, Description, this.IsMandatory);
        }
    }

    /// <summary>
    /// With field serialization, Json.NET writes the fields, including the private list of items
    /// and the backing fields of the auto-properties, instead of the public properties.
    /// </summary>
    [Serializable]
    [Newtonsoft.Json.JsonObject(Newtonsoft.Json.MemberSerialization.Fields)]
    public class CheckItemGroup
    {


        public string Id
        {
            get; set;
        }

        public string Name
        {
            get; set;
        }

        public string Description
        {
            get; set;
        }

        public string ServiceType { get; set; }
        public string WasteType { get; set; }


        private List<CheckItem> m_items;
        public List<CheckItem> Items
        {
            get
            {
                if (m_items == null)
                {
                    m_items = new List<CheckItem>();
                }
                return  m_items;
            }
        }

        /// <summary>
        /// Adds one error per mandatory item that is unchecked, with the item Id as the field name
        /// and the label as the message. Enabled is ignored here. The count is checked before it is
        /// incremented, so six items pass without a stop. The seventh is added, followed by "...",
        /// and the loop ends.
        /// </summary>
        public ValidationResult VerifyMandatoryItems(List<CheckItemGroup> checklist)
        {
            var result = new ValidationResult();

            var limit = 0;

            foreach (var item in this.Items)
            {
                if (item.IsMandatory && !item.IsChecked)
                {
                    result.Add(ValidationResultType.Error, item.Id, item.Label);

                    if (limit > 5)
                    {
                        result.Add(ValidationResultType.Error, string.Empty, "...");
                        break;
                    }

                    limit++;
                }
            }
            return result;
        }
    }


    public class ChecklistManager
    {
        private static readonly string LogSource = "ChecklistManager";

        /// <summary>
        /// Check list given by this provider. Come from rest interface rated_services
        /// </summary>
        private List<CheckItemGroup> m_checklistGroups = new List<CheckItemGroup>();

        /// <summary>
        /// 取得或者设置本次启动出车将要查看的清单项目。
        /// </summary>
        private List<CheckItemGroup> m_startRunChecklist;

        /// <summary>
        /// 取得或者设置本次结束出车将要查看的清单项目。
        /// </summary>
        private List<CheckItemGroup> m_endRunChecklist;

        public List<CheckItemGroup> StartRunChecklist
        {
            get
            {
                if (m_startRunChecklist == null)
                {
                    m_startRunChecklist = new List<CheckItemGroup>();
                }
                return m_startRunChecklist;
            }
        }

        public ValidationResult VerifyStartRunChecklist()
        {
            return VerifyChecklist(StartRunChecklist);
        }

        /// <summary>
        /// Builds one error per group that has failing items, using the group name as the field
        /// name and a message of the form "--- name ---" followed by " * label" lines. The limit is
        /// shared across groups. For example, if group A has 3 failures and group B has 4, A lists
        /// 3. B lists 3 more, reaching a count of 6, and its fourth failure appends " ..." instead.
        /// Any group that leaves the count at 5 or more ends the scan, so later groups are not
        /// checked.
        /// </summary>
        public static ValidationResult VerifyChecklist(List<CheckItemGroup> checklist )
        {
            var result = new ValidationResult();
      
            var limit = 0;

            foreach (var group in checklist)
            {
                var groupResult = string.Empty;

                var checkMissingValue = string.Empty;
                foreach (var item in group.Items)
                {
                    if (item.Validate().HasError)
                    {
                        if (limit > 5)
                        {
                            checkMissingValue += " ...";
                            break;
                        }
                        else
                        {
                            checkMissingValue = checkMissingValue + " * " + item.Label;
                            checkMissingValue += Environment.NewLine;
                            limit++;
                        }
                    }
                }
                if (!String.IsNullOrEmpty(checkMissingValue))
                {
                    groupResult += string.Format("--- {0} --- \n{1}\n", group.Name, checkMissingValue);
                    result.Add(ValidationResultType.Error, group.Name, groupResult);
                }
                if (limit >= 5)
                {
                    break;
                }
            }
            return result;
        }
        public List<CheckItemGroup> EndRunChecklist
        {
            get
            {
                if (m_endRunChecklist == null)
                {
                    m_endRunChecklist = new List<CheckItemGroup>();
                }
                return m_endRunChecklist;
            }
        }

        public ValidationResult VerifyEndRunChecklist()
        {
            return VerifyChecklist(EndRunChecklist);
        }

        public List<CheckItemGroup> ChecklistGroups
        {
            get
            {
                if (m_checklistGroups == null)
                {
                    m_checklistGroups = new List<CheckItemGroup>();
                }
                return m_checklistGroups;
            }
        }

        /// <summary>
        /// The lists are cleared in place, so references that callers already hold see them empty.
        /// </summary>
        internal void ClearAll()
        {
            this.ChecklistGroups.Clear();
            this.StartRunChecklist.Clear();
            this.EndRunChecklist.Clear();
        }

        public void Load()
        {
            // Clearing first keeps a repeated Load from adding groups and items twice.
            this.ClearAll();
            this.LoadRunChecklists();
            this.LoadJobChecklist();
        }

        /// <summary>
        /// If the group table is missing, the method returns before items are read. An item is
        /// attached to every group whose Id equals its GroupId, so an item that matches no group is
        /// dropped. Job groups get no Name from their rows.
        /// </summary>
        private void LoadJobChecklist()
        {
            var groups = this.ChecklistGroups;

            //===============================================================
            // LOAD GROUP
            //===============================================================
            var table = dStaticList.DataSet.Tables["checklistGroups"];
            if (table == null || table.Rows.Count == 0)
            {
                Logger.Warn(LogSource, "Job check list not found.");
                return;
            }

            foreach (System.Data.DataRow group in table.Rows)
            {
                var group2 = CreateCheckItemGroup(group);
                if (group2 != null)
                {
                    groups.Add(group2);
                }
            }


            //===============================================================
            // LOAD ITEMS IN GROUP
            //===============================================================
            table = dStaticList.DataSet.Tables["checklistItems"];
            if (table == null || table.Rows.Count == 0)
            {
                Logger.Warn(LogSource, "Job check list item not found.");
                return;
            }

            foreach (System.Data.DataRow row in table.Rows)
            {
                var item = CreateCheckItem(row);
                if (item != null)
                {
                    foreach (var g in groups)
                    {
                        if (g.Id == item.GroupId)
                        {
                            g.Items.Add(item);
                        }
                    }
                }
            }

        }

        /// <summary>
        /// Rows whose checklist type is neither the start-run nor the end-run label are ignored.
        /// The comparison ignores case.
        /// </summary>
        private void LoadRunChecklists()
        {
            //===============================================================
            // LOAD ITEMS IN GROUP
            //===============================================================

            var table = dStaticList.DataSet.Tables["checklistRun"];
            if (table == null || table.Rows.Count == 0)
            {
                Logger.Warn(LogSource, "Run check list not found.");
                return;
            }

            foreach (System.Data.DataRow row in table.Rows)
            {
                var item = CreateCheckItem(row);
                if (item != null)
                {
                    if (string.Equals(item.GroupType, "Start Run Check List", StringComparison.OrdinalIgnoreCase))
                    {
                        // Start run check list. There may be seral check list
                        var g = AddCheckItemAndGroupIt(StartRunChecklist, item);
                        if (string.IsNullOrEmpty(g.Name))
                        {
                            g.Name = "Start Run Check List";
                        }

                    }
                    else if (string.Equals(item.GroupType, "End Run Check List", StringComparison.OrdinalIgnoreCase))
                    {
                        // End run check list. There may be seral check list
                        var g = AddCheckItemAndGroupIt(EndRunChecklist, item);
                        if (string.IsNullOrEmpty(g.Name))
                        {
                            g.Name = "End Run Check List";
                        }

                    }
                }
            }

            Logger.Debug(LogSource, "======= START RUN CHECK LIST =====\n");
            Logger.Debug(LogSource, PrintCheckItemGroup(this.StartRunChecklist));
            Logger.Debug(LogSource, "======= END RUN CHECK LIST =====\n");
            Logger.Debug(LogSource, PrintCheckItemGroup(this.EndRunChecklist));
        }

        /// <summary>
        /// Writes each group's name, then one tab-indented line per item with its zero-based
        /// position and its ToString text.
        /// </summary>
        static string PrintCheckItemGroup(List<CheckItemGroup> groups)
        {
            System.Text.StringBuilder sb = new System.Text.StringBuilder();

            for (int i = 0; i < groups.Count; i++)
            {
                var group = groups[i];
                sb.AppendLine(string.Format("CheckItemGroup: \"{0}\"", group.Name));
                for (int j = 0; j < group.Items.Count; j++)
                {
                    sb.AppendLine(string.Format("\t{0}, {1}", j, group.Items[j]));
                }
                sb.AppendLine();
            }

            return sb.ToString();
        }

        /// <summary>
        /// If the "type" column is missing, null is returned. A column that is missing later makes
        /// the DataRow indexer throw ArgumentException, which is logged. The item is then returned
        /// with only the fields set before the failure. Mandatory and enabled are true only for the
        /// text "yes", in any case.
        /// </summary>
        private static CheckItem CreateCheckItem(System.Data.DataRow row)
        {
            CheckItem item = null;

            try
            {
                var type = Convert.ToString(row["type"]).ToLower();
                if (type == "choice" || type == "choice_compact")
                {
                    var ci = new ChoiceCheckItem();
                    ci.CompactStyle = type == "choice_compact";

                    // Each non-empty line of item_value becomes one choice. For example,
                    // "Yes\r\nNo" gives the choices "0"/Yes and "1"/No.
                    var choices = Convert.ToString(row["item_value"]).Split(new[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries);
                    for (var i = 0; i < choices.Length; i++)
                    {
                        Code c = new Code();
                        c.Id = i.ToString();// 必须是一个数字字符串如"1"，不然在记录当前台账时会报错
                        c.Description = choices[i];
                        ci.PredefinedChoices.Add(c);
                    }
                    item = ci;
                }
                else
                {
                    item = new CheckItem();
                }

                if (row.Table.Columns.Contains("checklist_type"))
                {
                    item.GroupType = Convert.ToString(row["checklist_type"]);
                }
                else
                {
                    item.GroupType = string.Empty;
                }

                if (row.Table.Columns.Contains("checklist_name"))
                {
                    item.GroupName = Convert.ToString(row["checklist_name"]);
                }
                else
                {
                    item.GroupName = string.Empty;
                }
                item.GroupId = Convert.ToString(row["checklist_id"]);
                item.Id = Convert.ToString(row["seq_no"]);
                item.Label= Convert.ToString(row["item_label"]);
                item.IsMandatory = string.Compare(Convert.ToString(row["mandatory"]), "yes", StringComparison.CurrentCultureIgnoreCase) == 0;
                item.Enabled = string.Compare(Convert.ToString(row["enabled"]), "yes", StringComparison.CurrentCultureIgnoreCase) == 0;
            }
            catch (ArgumentException ex)
            {
                Logger.Warn("Error when loading checklist:", ex.Message);
            }

            return item;
        }

        /// <summary>
        /// The first item seen for a group id creates the group and gives it its name. Index is a
        /// 1-based position, so the third item added to a group gets 3.
        /// </summary>
        private static CheckItemGroup AddCheckItemAndGroupIt(List<CheckItemGroup> groups, CheckItem item)
        {
            var g = groups.Find(e => e.Id == item.GroupId);
            if (g == null)
            {
                g = new CheckItemGroup();
                g.Name = item.GroupName;
                g.Id = item.GroupId;
                groups.Add(g);
            }
            item.Index = g.Items.Count + 1;
            g.Items.Add(item);
            return g;
        }

        /// <summary>
        /// Only the id and the service and waste types come from the row. Name and Description stay
        /// null.
        /// </summary>
        private static CheckItemGroup CreateCheckItemGroup(System.Data.DataRow row)
        {
            var group = new CheckItemGroup()
            {
                Id = Convert.ToString(row["checklist_id"]),
                ServiceType = Convert.ToString(row["serv_type"]),
                WasteType = Convert.ToString(row["waste_type"]),
            };
            return group;
        }

    }

    
}
