/*
 * Lists route summaries for the ticket's truck within the view model's booking date range and lets
 * the user pick one, whose id is written back to the ticket. On load it takes the selection from
 * the ticket. If that id splits into more than three '|' parts, it also shows a placeholder row
 * built from the id while the real list loads on a worker thread. LoadRouteSumList sorts results
 * newest first and reloads once, bypassing the cache, when the newest route is before today.
 * Callers read SelectedRouteSumId or call SaveDataToViewModel, and RouteSumCountUpdated fires
 * after each successful load.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Threading.Tasks;
using System.Windows.Forms;
using WeighbridgeModule.Model;
using WeighbridgeModule.Properties;
using WeighbridgeModule.Utils;
using WeighbridgeModule.ViewModel;

namespace WeighbridgeModule.TicketEditorViews
{
    public class RouteEditorView : UserControl
    {
        private TicketViewModel _viewModel;
        /// <summary>
        /// Row rebuilt from the ticket's stored id in OnLoad, so the saved choice stays visible;
        /// UpdateList puts it on top only when no loaded item has the same id.
        /// </summary>
        private RouteSummary m_placeholder;
        /// <summary>
        /// Result of the last successful load, including any inserted placeholder; null until a
        /// load completes.
        /// </summary>
        private List<RouteSummary> m_routes;

        private IContainer components;
        private ListView routeList;
        private ColumnHeader columnHeader1;
        private ColumnHeader columnHeader2;
        private ColumnHeader columnHeader3;
        private ImageList imageList1;
        private ToolStrip toolStrip1;
        private ToolStripLabel labStatus;
        private ToolStripButton btnRefresh;

        private readonly FormLogger m_formLogger = new FormLogger(nameof(RouteEditorView));

        public RouteEditorView()
        {
            this.InitializeComponent();
            routeList.SelectedIndexChanged += RouteList_SelectedIndexChanged;
            routeList.ItemSelectionChanged += RouteList_ItemSelectionChanged;

            m_formLogger.AttachButtonLogging(this);
        }

        private void RouteList_ItemSelectionChanged(object sender, ListViewItemSelectionChangedEventArgs e)
        {
            // Index 0 is the checkmark in imageList1 and -1 shows no image, so only the selected
            // row carries a check.
            e.Item.StateImageIndex = e.IsSelected ? 0 : -1;
        }

        private void RouteList_SelectedIndexChanged(object sender, EventArgs e)
        {
            // MultiSelect is off, so any count other than one means nothing is chosen; the null id
            // is what SaveDataToViewModel will then store.
            if (routeList.SelectedItems == null || routeList.SelectedItems.Count != 1)
            {
                SelectedRouteSumId = null;
                return;    
            }
            // Tag holds the RouteSummary.Id that UpdateList assigned.
            SelectedRouteSumId = routeList.SelectedItems[0].Tag.ToString();
        }

        internal TicketViewModel ViewModel { get { return _viewModel; } 
            set { _viewModel = value; } }

        public string SelectedRouteSumId { get; private set; }
        public int RouteSumCount { get; private set; }

        public event EventHandler RouteSumCountUpdated;

        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);

            // The designer has no ViewModel, so the data steps below would fail there.
            if (DesignMode)
                return;

            SelectedRouteSumId = ViewModel.Ticket.RouteSumId;

            if ((!string.IsNullOrEmpty(SelectedRouteSumId)))
            {
                // For an id such as "A|B|C|D" (four parts), "A" becomes the route number and "C"
                // is parsed for the date.
                string[] parts = SelectedRouteSumId.Split('|');
                string truckNum = string.Empty;
                if (parts.Length > 3)
                {
                    truckNum = parts[0];
                    DateTime? routeSumDate = Shared.GetDateTimeFromDDYYMM(parts[2]);

                    m_placeholder = new RouteSummary();
                    m_placeholder.Id = SelectedRouteSumId;
                    m_placeholder.RouteDate = routeSumDate;
                    m_placeholder.RouteNumber = truckNum;

                    // Shows the placeholder alone at once, before the real list arrives.
                    UpdateList(new List<RouteSummary>());
                }
            }
            // Not awaited; LoadRouteSumList catches its own errors and reports them in labStatus.
            LoadRouteSumList().FireAndForget();
        }

        public void UpdateAmendableFields()
        {
            var vm = ViewModel;
            //use these object to lock the booked ticket
            routeList.Enabled = vm.BookingEditEnabled;
        }

        public void SaveDataToViewModel()
        {
            ViewModel.Ticket.RouteSumId = SelectedRouteSumId;
        }

        public async Task LoadRouteSumList(bool ignoreCache = false)
        {
            List<RouteSummary> result = null;
            // Values are read here on the UI thread so the worker only receives copies.
            string truckNum = ViewModel.Ticket.TruckNumber;
            DateTime startDate = ViewModel.BookingStartDate;
            DateTime endDate = ViewModel.BookingEndDate;

            labStatus.Image = Resources.Loading;
            Shared.SetLabelText(labStatus, null, "Searching recent routes...");

            try
            {
                await Task.Run(() =>
                               result = ViewModel.Session.LoadRouteSummaryList(truckNum, startDate, endDate, ignoreCache));
                labStatus.Image = Resources.InfoSmall;
                // Descending by date, so result[0] is the newest route.
                result.Sort((a, b) => b.RouteDate.Value.CompareTo(a.RouteDate.Value));
                if (result.Count > 0)
                {
                    // Cached data whose newest route is older than today triggers one reload; the
                    // nested call passes ignoreCache true, so it cannot recurse again. E.g. newest
                    // route yesterday gives exactly one extra fetch.
                    if (result[0].RouteDate < DateTime.Today && !ignoreCache)
                    {
                        await LoadRouteSumList(ignoreCache: true);
                        return;
                    }
                    Shared.SetLabelText(labStatus, string.Format("Found {0} recent routes.", result.Count), null);
                }
                else
                {
                    Shared.SetLabelText(labStatus, null, "No recent route is found.");
                }
                // UpdateList may insert the placeholder into result, so m_routes and RouteSumCount
                // then count it too.
                UpdateList(result);
                m_routes = result;
                RouteSumCount = result.Count;
                RouteSumCountUpdated?.Invoke(this, EventArgs.Empty);
            }
            catch (System.Exception err)
            {
                // On failure the list, m_routes and RouteSumCount keep their previous values and
                // no event is raised.
                labStatus.Image = Resources.Error;
                Shared.SetLabelText(labStatus, null, string.Format("Error: {0}", err.Message));
            }
        }

        private void UpdateList(List<RouteSummary> items)
        {
            routeList.BeginUpdate();

            routeList.Items.Clear();

            if (m_placeholder != null)
            {
                // Matching by id keeps the saved route from appearing twice.
                var rs = items.Find(x => x.Id == m_placeholder.Id);
                if (rs == null)
                    items.Insert(0, m_placeholder);
            }

            foreach (var item in items)
            {
                var li = new ListViewItem(item.RouteNumber);
                li.SubItems.Add(item.RouteDate.HasValue ?
                    item.RouteDate.Value.ToString("D") : "N/A");
                li.SubItems.Add(item.OperationGroup.ToString());
                li.Tag = item.Id;
                li.Selected = item.Id == SelectedRouteSumId;
                // The item is not yet in the list, so ItemSelectionChanged does not fire for it;
                // the check image is set here instead.
                li.StateImageIndex = li.Selected ? 0 : -1;
                routeList.Items.Add(li);
            }
            routeList.EndUpdate();

            GenLib.Utils.ListViewHelper.AutoResizeColumns(routeList);
        }

        /// <summary>
        /// Selects the first Regular route in newest-first order. Setting Selected raises
        /// SelectedIndexChanged, which updates SelectedRouteSumId. Returns false when nothing is
        /// loaded or no Regular route exists.
        /// </summary>
        public bool SelectFirstRegularRoute()
        {
            if (m_routes == null || m_routes.Count == 0)
                return false;

            var rs = m_routes.Find(x => x.OperationGroup == OperationGroup.Regular);
            if (rs != null)
            {
                foreach (ListViewItem li in routeList.Items)
                {
                    li.Selected = rs.Id == li.Tag.ToString();
                    if (li.Selected)
                        routeList.EnsureVisible(li.Index);
                }
                return true;
            }

            return false;
        }

        private async void btnRefresh_Click(object sender, EventArgs e)
        {
            // A manual refresh always bypasses the cache.
            await LoadRouteSumList(true);
        }

        protected override void Dispose(bool disposing)
        {
            // components owns imageList1, so disposing it frees the checkmark images.
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.components = new Container();
            var resources = new ComponentResourceManager(typeof(RouteEditorView));
            this.routeList = new ListView();
            this.columnHeader1 = new ColumnHeader();
            this.columnHeader2 = new ColumnHeader();
            this.columnHeader3 = new ColumnHeader();
            this.imageList1 = new ImageList(this.components);
            this.toolStrip1 = new ToolStrip();
            this.labStatus = new ToolStripLabel();
            this.btnRefresh = new ToolStripButton();
            this.toolStrip1.SuspendLayout();
            this.SuspendLayout();
            // 
            // routeList
            // 
            this.routeList.Columns.AddRange(new ColumnHeader[] {
                this.columnHeader1,
                this.columnHeader2,
                this.columnHeader3});
            this.routeList.Dock = DockStyle.Fill;
            this.routeList.Font = new Font("Microsoft Sans Serif", 9.75F);
            this.routeList.FullRowSelect = true;
            this.routeList.HeaderStyle = ColumnHeaderStyle.Nonclickable;
            this.routeList.HideSelection = false;
            this.routeList.Location = new Point(0, 25);
            this.routeList.MultiSelect = false;
            this.routeList.Name = "routeList";
            this.routeList.Size = new Size(452, 143);
            this.routeList.StateImageList = this.imageList1;
            this.routeList.TabIndex = 56;
            this.routeList.UseCompatibleStateImageBehavior = false;
            this.routeList.View = View.Details;
            // 
            // columnHeader1
            // 
            this.columnHeader1.Text = "Route Num";
            this.columnHeader1.Width = 170;
            // 
            // columnHeader2
            // 
            this.columnHeader2.Text = "Date";
            this.columnHeader2.Width = 165;
            // 
            // columnHeader3
            // 
            this.columnHeader3.Text = "Type";
            // 
            // imageList1
            // 
            this.imageList1.Images.Add(Resources.Checkmark2);
            this.imageList1.TransparentColor = Color.Transparent;
            this.imageList1.Images.SetKeyName(0, "Checkmark.png");
            // 
            // toolStrip1
            // 
            this.toolStrip1.Font = new Font("Microsoft Sans Serif", 9.75F);
            this.toolStrip1.GripStyle = ToolStripGripStyle.Hidden;
            this.toolStrip1.Items.AddRange(new ToolStripItem[] {
                this.labStatus,
                this.btnRefresh});
            this.toolStrip1.Location = new Point(0, 0);
            this.toolStrip1.Name = "toolStrip1";
            this.toolStrip1.Size = new Size(452, 25);
            this.toolStrip1.TabIndex = 57;
            this.toolStrip1.Text = "toolStrip1";
            // 
            // labStatus
            // 
            this.labStatus.Image = Resources.Loading;
            this.labStatus.Name = "labStatus";
            this.labStatus.Size = new Size(114, 22);
            this.labStatus.Text = "toolStripLabel1";
            // 
            // btnRefresh
            // 
            this.btnRefresh.Alignment = ToolStripItemAlignment.Right;
            this.btnRefresh.Image = Resources.Refresh;
            this.btnRefresh.ImageTransparentColor = Color.Magenta;
            this.btnRefresh.Name = "btnRefresh";
            this.btnRefresh.Size = new Size(75, 22);
            this.btnRefresh.Text = "Refresh";
            this.btnRefresh.Click += new EventHandler(this.btnRefresh_Click);
            // 
            // RouteEditorView
            // 
            this.AutoScaleDimensions = new SizeF(6F, 13F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.Controls.Add(this.routeList);
            this.Controls.Add(this.toolStrip1);
            this.Name = "RouteEditorView";
            this.Size = new Size(452, 168);
            this.toolStrip1.ResumeLayout(false);
            this.toolStrip1.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
