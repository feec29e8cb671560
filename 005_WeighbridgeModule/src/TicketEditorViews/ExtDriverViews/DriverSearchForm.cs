/*
 * Shows a modal picker for external drivers. Search packs the four boxes into
 * ExtDriverSearchParams and calls Session.Drivers.Find on a worker thread. If that call throws,
 * the same parameters are retried with the second flag false, and rows are filled only if one of
 * the calls succeeds. OK or a double-click returns the tagged driver of the selected row, while
 * Skip closes with Ignore and leaves SelectedDriver null. ShowSkipButton is applied in OnLoad, so
 * it must be set before the form is shown.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Forms;
using WeighbridgeModule.Model;

namespace WeighbridgeModule.ExtDriverViews
{
    /// <summary>
    /// Finds an external driver by name, phone or truck on the server (the local cache when the
    /// server cannot be reached); OK returns the driver picked. Skip, when shown, closes with
    /// Ignore and no driver.
    /// </summary>
    public class DriverSearchForm : Form
    {
        private readonly TextBox txtFirstName = new TextBox { Name = "txtFirstName", Width = 110 };
        private readonly TextBox txtLastName = new TextBox { Name = "txtLastName", Width = 110 };
        private readonly TextBox txtPhone = new TextBox { Name = "txtPhone", Width = 100 };
        private readonly TextBox txtTruck = new TextBox { Name = "txtTruck", Width = 70 };
        private readonly Button btnSearch = new Button { Name = "btnSearch", Text = "Search" };
        /// <summary>
        /// A DialogResult on the button closes the modal form with Ignore, with no click handler
        /// needed.
        /// </summary>
        private readonly Button btnSkip = new Button { Name = "btnSkip", Text = "Skip", DialogResult = DialogResult.Ignore };
        private readonly ListView lstDrivers = new ListView { Name = "lstDrivers", Dock = DockStyle.Fill, View = View.Details, FullRowSelect = true, MultiSelect = false, HideSelection = false };
        private readonly Label labStatus = new Label { Name = "labStatus", Dock = DockStyle.Bottom, Height = 20 };

        internal Session Session { get; set; }
        /// <summary>
        /// Skip is visible unless the caller turns it off before showing.
        /// </summary>
        public bool ShowSkipButton { get; set; } = true;
        public ExtDriver SelectedDriver { get; private set; }

        public DriverSearchForm()
        {
            Text = "Driver";
            StartPosition = FormStartPosition.CenterParent;
            Size = new Size(640, 400);
            foreach (var column in new[] { "Id", "Name", "Company", "Mobile", "Status", "Trucks" })
                lstDrivers.Columns.Add(column, column == "Name" ? 160 : 90);
            var search = new FlowLayoutPanel { Dock = DockStyle.Top, Height = 34 };
            search.Controls.AddRange(new Control[] { new Label { Text = "First", AutoSize = true, Margin = new Padding(3, 7, 0, 0) }, txtFirstName,
                new Label { Text = "Last", AutoSize = true, Margin = new Padding(3, 7, 0, 0) }, txtLastName,
                new Label { Text = "Phone", AutoSize = true, Margin = new Padding(3, 7, 0, 0) }, txtPhone,
                new Label { Text = "Truck", AutoSize = true, Margin = new Padding(3, 7, 0, 0) }, txtTruck, btnSearch });
            var buttons = new FlowLayoutPanel { Dock = DockStyle.Bottom, FlowDirection = FlowDirection.RightToLeft, Height = 36 };
            var btnCancel = new Button { Name = "btnCancel", Text = "Cancel", DialogResult = DialogResult.Cancel };
            var btnOk = new Button { Name = "btnOk", Text = "OK" };
            // With right-to-left flow Cancel sits at the right edge, then OK, with Skip leftmost.
            buttons.Controls.AddRange(new Control[] { btnCancel, btnOk, btnSkip });
            btnSearch.Click += async (s, e) => await Search();
            btnOk.Click += (s, e) => Accept();
            lstDrivers.DoubleClick += (s, e) => Accept();
            Controls.Add(lstDrivers);
            Controls.Add(labStatus);
            Controls.Add(search);
            Controls.Add(buttons);
            // Enter runs a search; only OK or a double-click picks a driver.
            AcceptButton = btnSearch;
            CancelButton = btnCancel;
        }

        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
            btnSkip.Visible = ShowSkipButton;
        }

        async Task Search()
        {
            // Blank boxes are passed on as empty strings after trimming.
            var param = new ExtDriverSearchParams { FirstName = txtFirstName.Text.Trim(), LastName = txtLastName.Text.Trim(), PhoneNum = txtPhone.Text.Trim(), TruckNum = txtTruck.Text.Trim() };
            labStatus.Text = "Searching...";
            lstDrivers.Items.Clear();
            List<ExtDriver> found;
            try
            {
                found = await Task.Run(() => Session.Drivers.Find(param, true));
            }
            catch (Exception ex)
            {
                // The first error stays on screen while the retry runs.
                labStatus.Text = "Server: " + ex.Message;
                try
                {
                    found = await Task.Run(() => Session.Drivers.Find(param, false));
                }
                catch (Exception localEx)
                {
                    // When both calls fail, both messages remain in the status, the list stays
                    // empty, and the method returns before counting.
                    labStatus.Text += "; local: " + localEx.Message;
                    return;
                }
            }
            foreach (ExtDriver d in found)
                lstDrivers.Items.Add(new ListViewItem(new[] { d.Id.ToString(), d.FullName, d.Company, d.Mobile, d.Status.ToString(), d.LinkedTrucks }) { Tag = d });
            // This overwrites any "Server:" message, so a successful fallback no longer shows the
            // first error.
            labStatus.Text = $"{found.Count} driver(s) found.";
            // The first row is preselected so that OK works at once.
            if (lstDrivers.Items.Count > 0) lstDrivers.Items[0].Selected = true;
        }

        void Accept()
        {
            // With nothing selected the form stays open.
            if (lstDrivers.SelectedItems.Count == 0) return;
            SelectedDriver = (ExtDriver)lstDrivers.SelectedItems[0].Tag;
            DialogResult = DialogResult.OK;
        }
    }
}
