/*
 * Shows a modal customer picker that pairs each selected customer with that customer's prices.
 * Search reads the three boxes and the On-server flag, runs the lookup on a worker thread, and
 * lists the customers by Name. Changing the selected customer runs ShowPrices. ShowPrices refills
 * the price list from BillingRepository, keeping only customer-sourced rows for that customer
 * number that are valid on the ticket date, and it enables OK only while a customer is selected.
 * Accept returns the selected customer and, optionally, the selected price. Session must be set
 * before showing, and Truck only matters when InitCustomerNumber is 0.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Forms;
using WeighbridgeModule.Model;
using WeighbridgeModule.Repository;

namespace WeighbridgeModule.TicketEditorViews
{
    /// <summary>
    /// Finds a customer by number, name or address (in the local cache, or on the server when
    /// asked) and, for the chosen customer, lists its own prices valid on the ticket's date. OK
    /// returns the customer and the price picked, if any. It opens with the ticket's customer, or
    /// the truck's.
    /// </summary>
    public class CustomerSearchForm : Form
    {
        private readonly TextBox txtNumber = new TextBox { Name = "txtNumber", Width = 80 };
        private readonly TextBox txtName = new TextBox { Name = "txtName", Width = 150 };
        private readonly TextBox txtAddress = new TextBox { Name = "txtAddress", Width = 150 };
        private readonly CheckBox chkOnServer = new CheckBox { Name = "chkOnServer", Text = "On server", AutoSize = true };
        private readonly Button btnSearch = new Button { Name = "btnSearch", Text = "Search" };
        private readonly ListBox lstCustomers = new ListBox { Name = "lstCustomers", Dock = DockStyle.Fill };
        /// <summary>
        /// FormattingEnabled is needed for the Format handler below to supply each row's text.
        /// </summary>
        private readonly ListBox lstPrices = new ListBox { Name = "lstPrices", Dock = DockStyle.Bottom, Height = 110, FormattingEnabled = true };
        private readonly Label labStatus = new Label { Name = "labStatus", Dock = DockStyle.Bottom, Height = 20 };
        /// <summary>
        /// Disabled until ShowPrices sees a selected customer.
        /// </summary>
        private readonly Button btnOk = new Button { Name = "btnOk", Text = "OK", Enabled = false };

        internal Truck Truck { get; set; }
        internal Session Session { get; set; }
        /// <summary>
        /// A value of 0 means none was given; OnLoad then falls back to the truck's customer.
        /// </summary>
        public decimal InitCustomerNumber { get; set; }
        /// <summary>
        /// Null means the current time is used when filtering prices.
        /// </summary>
        public DateTime? TicketDate { get; set; }

        internal Customer SelectedCustomer { get; private set; }
        /// <summary>
        /// Can be null even after OK, because picking a price is optional.
        /// </summary>
        public BillingInfo SelectedPrice { get; private set; }

        public CustomerSearchForm()
        {
            Text = "Customer";
            StartPosition = FormStartPosition.CenterParent;
            Size = new Size(760, 480);
            var search = new FlowLayoutPanel { Dock = DockStyle.Top, Height = 34 };
            search.Controls.AddRange(new Control[] { new Label { Text = "No.", AutoSize = true, Margin = new Padding(3, 7, 0, 0) }, txtNumber,
                new Label { Text = "Name", AutoSize = true, Margin = new Padding(3, 7, 0, 0) }, txtName,
                new Label { Text = "Address", AutoSize = true, Margin = new Padding(3, 7, 0, 0) }, txtAddress, chkOnServer, btnSearch });
            var buttons = new FlowLayoutPanel { Dock = DockStyle.Bottom, FlowDirection = FlowDirection.RightToLeft, Height = 36 };
            var btnCancel = new Button { Name = "btnCancel", Text = "Cancel", DialogResult = DialogResult.Cancel };
            buttons.Controls.AddRange(new Control[] { btnCancel, btnOk });
            btnSearch.Click += async (s, e) => await Search();
            btnOk.Click += (s, e) => Accept();
            lstCustomers.SelectedIndexChanged += (s, e) => ShowPrices();
            lstCustomers.DoubleClick += (s, e) => Accept();
            lstPrices.DoubleClick += (s, e) => Accept();
            // Each price row shows code, waste, container, the rate to two decimals and the unit.
            // For example, a rate of 12.5 appears as 12.50/ followed by the billing unit.
            lstPrices.Format += (s, e) => { var p = (BillingInfo)e.ListItem; e.Value = $"{p.PriceCode}  {p.WasteType} {p.ContainerType}  {p.BillingRate1:0.00}/{p.BillingUnit}  {p.ServiceFunction}"; };
            Controls.Add(lstCustomers);
            Controls.Add(new Label { Text = "Prices of the customer:", Dock = DockStyle.Bottom, Height = 18 });
            Controls.Add(lstPrices);
            Controls.Add(labStatus);
            Controls.Add(search);
            Controls.Add(buttons);
            AcceptButton = btnSearch;
            CancelButton = btnCancel;
        }

        protected override async void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
            // InitCustomerNumber wins when it is non-zero. Otherwise the truck's number is used,
            // and a missing Truck gives 0.
            decimal number = InitCustomerNumber != 0 ? InitCustomerNumber : Truck?.CustomerNumber ?? 0;
            // When the number is 0 the form opens empty and no search runs.
            if (number != 0)
            {
                // The format drops trailing zeros: 1234 shows as "1234" and 12.5 as "12.5", with
                // at most six decimals.
                txtNumber.Text = number.ToString("0.######");
                await Search();
                // Selecting index 0 raises SelectedIndexChanged, which loads that customer's
                // prices and enables OK.
                if (lstCustomers.Items.Count > 0) lstCustomers.SelectedIndex = 0;
            }
        }

        async Task Search()
        {
            // All inputs are read on the UI thread before Task.Run, so the worker touches no
            // controls.
            string number = txtNumber.Text.Trim(), name = txtName.Text.Trim(), address = txtAddress.Text.Trim();
            bool onServer = chkOnServer.Checked;
            labStatus.Text = "Searching...";
            lstCustomers.Items.Clear();
            // With the list just cleared nothing is selected, so this empties the prices and
            // disables OK before the new results arrive.
            ShowPrices();
            try
            {
                List<Customer> found = await Task.Run(() => Session.Customers.FindCustomers(number, name, address, onServer));
                lstCustomers.Items.AddRange(found.Cast<object>().ToArray());
                labStatus.Text = $"{found.Count} customer(s) found.";
            }
            catch (Exception ex)
            {
                labStatus.Text = "Error: " + ex.Message;
            }
            // DisplayMember is set after every search, including failed ones, so listed customers
            // show their Name.
            lstCustomers.DisplayMember = nameof(Customer.Name);
        }

        void ShowPrices()
        {
            lstPrices.Items.Clear();
            var customer = lstCustomers.SelectedItem as Customer;
            btnOk.Enabled = customer != null;
            if (customer == null) return;
            // ToLocalTime leaves a Local value unchanged and converts Utc and Unspecified values
            // as UTC, so the date compared below is always local time.
            DateTime date = (TicketDate ?? DateTime.Now).ToLocalTime();
            // The filter runs on the UI thread over every billing row the repository returns.
            lstPrices.Items.AddRange(BillingRepository.GetAllBillingInfo()
                .Where(x => x.Source == BillingInfoSource.Customer && x.CustomerNumber == customer.CustomerNumber && x.IsWithinDateRange(date))
                .Cast<object>().ToArray());
        }

        void Accept()
        {
            SelectedCustomer = lstCustomers.SelectedItem as Customer;
            if (SelectedCustomer == null) return;
            // A price is taken only if one is selected. Otherwise SelectedPrice is set to null.
            SelectedPrice = lstPrices.SelectedItem as BillingInfo;
            DialogResult = DialogResult.OK;
        }
    }
}
