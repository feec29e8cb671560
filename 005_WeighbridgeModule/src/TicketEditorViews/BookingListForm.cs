/*
 * Shows a modal picker of bookings for the ticket's truck. On load and on every Search it reads
 * the truck number and the booking date window from ViewModel, runs the lookup on a worker thread,
 * and fills the list with one row per booking, each row tagged with its Booking. OK or a
 * double-click copies the tagged booking of the selected row into SelectedBooking and closes with
 * OK. With no row selected nothing happens. Session and ViewModel must be set before the form is
 * shown, because OnLoad searches at once.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Forms;
using WeighbridgeModule.Model;
using WeighbridgeModule.ViewModel;

namespace WeighbridgeModule.TicketEditorViews
{
    /// <summary>
    /// The bookings of the ticket's truck in the view model's booking window (local cache, then the
    /// server), narrowed by the typed keywords; OK returns the booking picked.
    /// </summary>
    public class BookingListForm : Form
    {
        private readonly TextBox txtKeywords = new TextBox { Name = "txtKeywords", Width = 200 };
        private readonly Button btnSearch = new Button { Name = "btnSearch", Text = "Search" };
        private readonly ListView lstBookings = new ListView { Name = "lstBookings", Dock = DockStyle.Fill, View = View.Details, FullRowSelect = true, MultiSelect = false, HideSelection = false };
        private readonly Label labStatus = new Label { Name = "labStatus", Dock = DockStyle.Bottom, Height = 20 };

        /// <summary>
        /// Must be assigned before the form loads, since Search calls into it without checking.
        /// </summary>
        internal Session Session { get; set; }
        internal TicketViewModel ViewModel { get; set; }

        /// <summary>
        /// Stays null until Accept runs with a row selected, so read it only after the dialog
        /// returns OK.
        /// </summary>
        internal Booking SelectedBooking { get; private set; }

        public BookingListForm()
        {
            Text = "Bookings";
            StartPosition = FormStartPosition.CenterParent;
            Size = new Size(720, 420);
            foreach (var column in new[] { "Booking", "Date", "Customer", "Waste", "Container", "PO", "Suburb" })
                lstBookings.Columns.Add(column, column == "Customer" ? 180 : 85);
            var search = new FlowLayoutPanel { Dock = DockStyle.Top, Height = 34 };
            search.Controls.AddRange(new Control[] { new Label { Text = "Keywords", AutoSize = true, Margin = new Padding(3, 7, 0, 0) }, txtKeywords, btnSearch });
            var buttons = new FlowLayoutPanel { Dock = DockStyle.Bottom, FlowDirection = FlowDirection.RightToLeft, Height = 36 };
            var btnCancel = new Button { Name = "btnCancel", Text = "Cancel", DialogResult = DialogResult.Cancel };
            var btnOk = new Button { Name = "btnOk", Text = "OK" };
            buttons.Controls.AddRange(new Control[] { btnCancel, btnOk });
            btnSearch.Click += async (s, e) => await Search();
            btnOk.Click += (s, e) => Accept();
            lstBookings.DoubleClick += (s, e) => Accept();
            // The Fill list is added before the docked bars, so the bars claim their edges first
            // and the list takes only the space left between them.
            Controls.Add(lstBookings);
            Controls.Add(labStatus);
            Controls.Add(search);
            Controls.Add(buttons);
            // Enter runs a search rather than picking; only OK or a double-click picks a booking.
            AcceptButton = btnSearch;
            CancelButton = btnCancel;
        }

        protected override async void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
            // The first search runs as the form loads, so the list is filled without a click.
            await Search();
        }

        async Task Search()
        {
            // A blank keyword box is passed on as null rather than as an empty string.
            string keywords = txtKeywords.Text.Trim();
            // These values are read on the UI thread before Task.Run, so the worker lambda uses
            // only locals and Session.
            string truck = ViewModel.Ticket.TruckNumber;
            DateTime start = ViewModel.BookingStartDate, end = ViewModel.BookingEndDate;
            labStatus.Text = "Searching...";
            lstBookings.Items.Clear();
            try
            {
                // The await resumes on the UI thread, which is what lets the loop below add rows
                // to the ListView.
                List<Booking> found = await Task.Run(() => Session.FindBookingsByTruck(keywords.Length == 0 ? null : keywords, truck, start, end, true));
                foreach (Booking b in found)
                {
                    // A booking with no TransDate gets an empty Date cell. The Tag carries the
                    // booking itself to Accept.
                    lstBookings.Items.Add(new ListViewItem(new[] { b.BookingNum, b.TransDate?.ToShortDateString(), b.CustomerName, b.WasteType, b.ContainerType, b.PurchaseOrderNum, b.ServCity }) { Tag = b });
                }
                labStatus.Text = $"{found.Count} booking(s) found.";
            }
            catch (Exception ex)
            {
                // On failure the list stays empty (it was cleared above) and only the message is
                // shown.
                labStatus.Text = "Error: " + ex.Message;
            }
            // The first row is preselected so that OK works at once. After an error the list is
            // empty and this is skipped.
            if (lstBookings.Items.Count > 0) lstBookings.Items[0].Selected = true;
        }

        void Accept()
        {
            // With nothing selected the form stays open and SelectedBooking keeps its previous
            // value.
            if (lstBookings.SelectedItems.Count == 0) return;
            SelectedBooking = (Booking)lstBookings.SelectedItems[0].Tag;
            // Setting DialogResult on a modal form closes it.
            DialogResult = DialogResult.OK;
        }
    }
}
