/*
 * Shows and edits the booking, customer, suburb, credit and PO-number parts of the ticket held by
 * the assigned TicketViewModel. OnLoad subscribes to view-model events and starts loading bookings
 * and customer info without awaiting. Lookups run on Task.Run; after each await, the results are
 * written to m_customer and the labels. User actions (customer, booking and suburb dialogs, PO
 * edits, unlink) write into the view model and call Validate, and RefreshView redraws from the
 * ticket. Validation results come back through ViewModel_ValidationResultChanged, which colours
 * fields and stores the credit item that UpdateCreditLimt reads.
 */
using RMSLib.AppData;
using System;
using System.Drawing;
using System.Windows.Forms;
using WeighbridgeModule.Model;
using WeighbridgeModule.Repository;
using WeighbridgeModule.ViewModel;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.ComponentModel;
using WeighbridgeModule.Utils;

namespace WeighbridgeModule.TicketEditorViews
{
	public partial class BookingEditorView : UserControl
	{
		/// <summary>
		/// Wraps message boxes and button logging for this control; every confirmation below goes
		/// through it.
		/// </summary>
		readonly FormLogger m_formLogger = new FormLogger(nameof(BookingEditorView));

		/// <summary>
		/// Customer from the last LoadCustomerInfo, or null when none was found or the lookup
		/// threw; read by UseCustomer, the credit check, the credit label and the suburb autofill.
		/// </summary>
		Customer m_customer;
		/// <summary>
		/// CreditLimit item from the latest validation pass; null means no credit problem, which
		/// makes the label show "Normal" and makes a label click do nothing.
		/// </summary>
		ValidationResultItem m_creditLimitError = null;

		public BookingEditorView()
		{
			InitializeComponent();
			// Runs after InitializeComponent so that the buttons it hooks already exist.
			m_formLogger.AttachButtonLogging(this);
		}

		ViewModel.TicketViewModel _viewModel;
		/// <summary>
		/// Must be assigned before the control loads, because OnLoad and every handler dereference
		/// it.
		/// </summary>
		internal ViewModel.TicketViewModel ViewModel
		{
			get { return _viewModel; }
			set { _viewModel = value; }
		}

		/// <summary>
		/// Updated only after a successful booking search; on error it keeps its previous value and
		/// BookingCountUpdated is not raised.
		/// </summary>
		public int BookingCount { get; private set; }
		public event EventHandler BookingCountUpdated;

		protected override void OnLoad(EventArgs e)
		{
			base.OnLoad(e);

			// In the designer there is no view model, so subscriptions and loading are skipped.
			if (DesignMode) return;

			ViewModel.ValidationResultUpdated += ViewModel_ValidationResultChanged;
			ViewModel.PriceCalculated += ViewModel_PriceCalculated;
			InitLoadData().FireAndForget();
		}

		private void ViewModel_PriceCalculated(object sender, Model.BillingInfo e)
		{
		}

		async Task InitLoadData()
		{
			// The booking search runs alongside; the customer load is awaited because the steps
			// below need m_customer.
			LoadBookingList().FireAndForget();
			await LoadCustomerInfo();
			// Only new tickets get an automatic customer price and booking suburb; saved tickets
			// keep their stored values.
			if (ViewModel.Ticket.Status == TicketStatus.New)
			{
				if (m_customer != null)
				{
					// Billing entries from the Customer source for this customer number decide the
					// flow: one match is applied as the price, two or more open the customer
					// dialog so the user picks one, and none applies the customer without a price.
					var cashCustomers = BillingRepository.GetAllBillingInfo().FindAll(x => x.Source == BillingInfoSource.Customer
						&& x.CustomerNumber == m_customer.CustomerNumber);
					if (cashCustomers != null)
					{
						if (cashCustomers.Count == 1)
						{
							UseCustomer(cashCustomers[0]);
						}
						else if (cashCustomers.Count > 1)
						{
							//show select cash customer
							btnEditCustomer.PerformClick();
						}
						else
						{
							UseCustomer(null);
						}
					}
				}

				// A booking already linked by the view model is selected here, and its service
				// suburb is applied.
				if (ViewModel.LinkedBooking != null)
				{
					this.SelectedBooking = ViewModel.LinkedBooking;
					UseBookingSuburb();
				}
			}
		}

		void ViewModel_ValidationResultChanged(object sender, EventArgs e)
		{
			//
			// update PO number (error) and credit limit (warn)
			//
			ValidationResult allErrors = ValidationResult.Combine(ViewModel.ValidationResultForSaving, ViewModel.ValidationResultForCompleting, true);
			// Errors from both the save and the complete results are combined, so a PONumber item
			// from either one turns the box pink.
			if (allErrors.FindByFieldName("PONumber") != null)
			{
				txtPONum.BackColor = Color.Pink;
			}
			else
			{
				txtPONum.BackColor = SystemColors.Window;
			}

			// Stored before UpdateCreditLimt, which reads it.
			m_creditLimitError = allErrors.FindByFieldName("CreditLimit");
			UpdateCreditLimt();


            if (allErrors.FindByFieldName("SuburbName") != null)
            {
                btnSuburb.Image = Properties.Resources.Error;
                btnSuburb.BackColor = Color.Pink;
            }
            else
            {
                btnSuburb.Image = Properties.Resources.Edit;
                btnSuburb.BackColor = SystemColors.ButtonFace;
            }
        }

		public void UpdateAmendableFields()
		{
			TicketViewModel viewModel = ViewModel;
			//
			// amend booking
			//
			txtBookingNum.Enabled = viewModel.BookingEditEnabled;
			btnUnlinkBooking.Enabled = viewModel.UnlinkBookingEnabled;
			btnShowBookingList.Enabled = viewModel.BookingEditEnabled;
			btnEditCustomer.Enabled = viewModel.CustomerEditEnabled;
		}

		//
		// populate sub ui with data from the view model
		//
		public void RefreshView()
		{
			// UpdatePONum at the end rewrites txtPONum, which fires TextChanged and therefore
			// stores the trimmed PO again and revalidates.
			var ticket = ViewModel.Ticket;
			labCustomerNumber.Text = Customer.FormatCustomerNumber(ticket.CustomerNumber);
			txtBookingNum.Text = ticket.BookingNum;
			txtBookingNum.ReadOnly = ViewModel.CriticalFieldsReadOnly;
			btnEditCustomer.Enabled = ViewModel.CustomerEditEnabled;
			txtPONum.Enabled = !ViewModel.PONumberReadOnly;
			// Clear is offered only when the PO is editable and the box holds text.
			btnClearPONum.Enabled = !ViewModel.PONumberReadOnly && !String.IsNullOrEmpty(txtPONum.Text);
			btnUnlinkBooking.Enabled = ViewModel.UnlinkBookingEnabled;
			UpdateSuburb();
			UpdateCreditLimt();
			UpdatePONum();
		}

		public void SaveDataToViewModel()
		{
			ViewModel.SetBookingNum(txtBookingNum.Text);
		}

		public async Task LoadBookingList()
		{
			// The truck and date range are read on the UI thread before the search moves to the
			// thread pool.
			string truckNum = ViewModel.Ticket.TruckNumber;
			var startDate = ViewModel.BookingStartDate;
			var endDate = ViewModel.BookingEndDate;

			pictureBox4.Image = Properties.Resources.Loading;
			pictureBox4.Show();

			Shared.SetLabelText(labBookingInfo, null, "Searching recent bookings...");
			List<Booking> result = null;
			try
			{
				result = await Task.Run(() =>
				{
					return result = ViewModel.Session.FindBookingsByTruck(null, truckNum, startDate, endDate, true);
				});

				pictureBox4.Image = Properties.Resources.InfoSmall;
				// Any exception from the search or from reading the result goes to the catch,
				// which shows the message instead of a count.
				if (result.Count > 0)
				{
					Shared.SetLabelText(labBookingInfo, $"Found {result.Count} recent bookings.", null);
				}
				else
				{
					Shared.SetLabelText(labBookingInfo, null, "No recent booking is found.");
				}

				this.BookingCount = result.Count;
				BookingCountUpdated?.Invoke(this, EventArgs.Empty);
			}
			catch (Exception err)
			{
				pictureBox4.Image = Properties.Resources.Error;
				Shared.SetLabelText(labBookingInfo, null, $"Error: {err.Message}");
			}
		}

		public async Task LoadCustomerInfo()
		{
			await LoadCustomerInfo(false);
		}

		/// <summary>
		/// onServer is passed through to FindCustomer; the public overload passes false, and the
		/// refresh button passes true.
		/// </summary>
		async Task LoadCustomerInfo(bool onServer)
		{
			//
			// show customer truck/customer mismatch
			//
			if (ViewModel.LinkedCustomerMismatched)
			{
				labCustomerNumber.ImageAlign = ContentAlignment.MiddleLeft;
				labCustomerNumber.Image = Properties.Resources.Error;
				labCustomerNumber.BackColor = Color.Wheat;

				// The format keeps at least one decimal, e.g. 12 shows as "12.0" and 12.5 as
				// "12.5".
				toolTip1.SetToolTip(labCustomerNumber, $"Truck \"{ViewModel.Truck.TruckNumber}\" is linked to customer \"{ViewModel.Truck.CustomerNumber:0.0#####}\".");
			}
			else
			{
				labCustomerNumber.Image = null;
				labCustomerNumber.BackColor = SystemColors.Control;
				toolTip1.SetToolTip(labCustomerNumber, string.Empty);
			}

			// Cleared first so that stale details are not shown during the lookup.
			labCustName.Text = string.Empty;
			labCustAddr.Text = string.Empty;

			string custNum = ViewModel.Ticket.CustomerNumber.ToString();

			wheelCustomer.Image = Properties.Resources.Loading;
			wheelCustomer.Show();
			labCustStatus.Visible = false;
			labCustName.BackColor = labCustAddr.BackColor = this.BackColor;

			Customer customer = null;
			try
			{
				// If the lookup throws, customer stays null, the wheel shows the error, and
				// m_customer is then set to null.
				customer = await Task.Run(() => customer = ViewModel.Session.Customers.FindCustomer(custNum, onServer));
				wheelCustomer.Hide();
			}
			catch (Exception e)
			{
				wheelCustomer.Image = Properties.Resources.Error;
				toolTip1.Show(e.Message, wheelCustomer);
			}
			m_customer = customer;

			string name = null;
			string addr = null;
			if (customer != null)
			{
				// COD customers show "COD" and no address.
				name = Customer.IsCODCustomer(customer) ? "COD" : customer.Name;
				addr = Customer.IsCODCustomer(customer) ? null : customer.GetFormatedAddress();
			}

			Shared.SetLabelText(labCustName, name, "N/A");
			Shared.SetLabelText(labCustAddr, addr, "N/A");

			// Any status other than Account shows its name in the badge and turns the name and
			// address pink.
			if (customer != null && customer.Status != CustomerStatus.Account)
			{
				labCustStatus.Text = customer.Status.ToString();
				labCustStatus.Visible = true;
				labCustName.BackColor = Color.Pink;
			}
			else
			{
				labCustStatus.Visible = false;
				labCustName.BackColor = this.BackColor;
			}
			labCustAddr.BackColor = labCustName.BackColor;
		}

		/// <summary>
		/// Being async void, callers cannot await it. The number in labCustomerNumber goes to
		/// SetCustomer; then come the refresh, the price event (only when a price was chosen), the
		/// optional suburb autofill, the total recalculation and the credit check.
		/// </summary>
		async void UseCustomer(BillingInfo price = null)
		{
			var customer = m_customer;
			ViewModel.SetCustomer(labCustomerNumber.Text, customer, price);

			RefreshView();
			UpdatePONum();

			if (price != null)
			{
				CustomerPriceSelected?.Invoke(this, new EventArgs());
            }

            if(Program.Settings.AutoFillSuburbUsingCustomerAddress)
            {
                UseCustomerSuburb();
            }

			await ViewModel.RecalculateTotalChargeAsync();
			await CheckCustomerCreditLimit();
		}

		async Task CheckCustomerCreditLimit()
		{
			// The credit info is fetched in the background; Validate runs whether or not the fetch
			// succeeded.
			var customer = m_customer;
			try
			{
				await Task.Run(() =>
				{
					ViewModel.Session.Service.GetCustomerCreditInfo(customer);
				});
				wheelCustomer.Hide();
			}
			catch (Exception e)
			{
				wheelCustomer.Image = Properties.Resources.Error;
				toolTip1.Show(e.Message, wheelCustomer);
			}
			ViewModel.Validate();
		}

		void UpdateCreditLimt()
		{
			// A missing customer or a limit of 0 or less shows "N/A". An Error item shows red
			// "already exceeded"; any other type shows orange "will be exceeded"; no item shows
			// "Normal".
			var customer = m_customer;
			labCreditLimit.Visible = true;
			labCreditLimit.ForeColor = SystemColors.ControlText;
			labCreditLimit.BackColor = SystemColors.Control;
			labCreditLimit.Image = null;
			if (customer == null || customer.CreditLimit <= 0)
			{
				labCreditLimit.Text = "N/A";
				return;
			}

			if (m_creditLimitError != null)
			{
				labCreditLimit.ForeColor = Color.White;
				labCreditLimit.ImageAlign = ContentAlignment.MiddleRight;
				if (m_creditLimitError.ResultType == ValidationResultType.Error)
				{
					labCreditLimit.Text = "Credit limit already exceeded";
					labCreditLimit.BackColor = Color.Firebrick;
					labCreditLimit.Image = Properties.Resources.Error;
				}
				else
				{
					labCreditLimit.Text = "Credit limit will be exceeded";
					labCreditLimit.BackColor = Color.DarkOrange;
					labCreditLimit.Image = Properties.Resources.CommonWarn;
				}
				labCreditLimit.Visible = true;
			}
			else
			{
				labCreditLimit.Text = "Normal";
			}
		}

		/// <summary>
		/// Wired to btnEditCustomer. A COD pick stores CODCustomerNumber; the credit check runs
		/// here and again inside UseCustomer.
		/// </summary>
		async void btnSearchCustomer_Click(object sender, EventArgs e)
		{
			using (CustomerSearchForm form = new CustomerSearchForm())
			{
				form.Truck = ViewModel.Truck;
				form.Session = ViewModel.Session;
				form.InitCustomerNumber = ViewModel.Ticket.CustomerNumber;
				form.TicketDate = ViewModel.Ticket.GenerationTime;

				if (form.ShowDialog(this) == DialogResult.OK)
				{
					Customer cust = form.SelectedCustomer;
					decimal custNum = Customer.CODCustomerNumber;
					if (!Customer.IsCODCustomer(cust))
					{
						custNum = cust.CustomerNumber;
					}

					this.labCustomerNumber.Text = Customer.FormatCustomerNumber(custNum);

					ViewModel.Ticket.CustomerNumber = custNum;
					await LoadCustomerInfo();
					await CheckCustomerCreditLimit();

					UseCustomer(form.SelectedPrice);
				}
			}
		}
		public event EventHandler CustomerPriceSelected;

		async void btnRefreshCustInfo_Click(object sender, EventArgs e)
		{
			// Forces a server lookup before the credit limit is rechecked.
			await LoadCustomerInfo(true);
			await CheckCustomerCreditLimit();
		}
        //
        // set suburb using customer's city, state and postcode
        //
        void UseCustomerSuburb()
        {
            // Builds the suburb from the customer's city, state and postcode; null and COD
            // customers leave the suburb unchanged.
            Customer cust = m_customer;
            if (cust != null && !Customer.IsCODCustomer(cust))
            {
                Suburb suburb = new Suburb();

                suburb.Name = cust.City;
                suburb.State = cust.State;
                suburb.PostCode = cust.PostalCode;

                ViewModel.SetSuburb(suburb);
                UpdateSuburb();
            }
        }

        //
        // set suburb using booking's suburh, state and post code
        // otherwise, use customer's
        //
        void UseBookingSuburb()
        {
            Booking booking = SelectedBooking;
            if (booking == null) return;

            // A booking with no service city falls back to the customer's suburb.
            if(String.IsNullOrEmpty(booking.ServCity))
            {
                UseCustomerSuburb();
                return;
            }

            Suburb suburb = new Suburb();

            suburb.Name = booking.ServCity;
            suburb.State = booking.ServState;
            suburb.PostCode = booking.ServZipCode;

            ViewModel.SetSuburb(suburb);
            ViewModel.Validate();
            UpdateSuburb();
        }

		async void btnShowBookingList_Click(object sender, EventArgs e)
		{
			var _view = new BookingListForm();
			_view.Session = ViewModel.Session;
			_view.ViewModel = ViewModel;

			bool accepted = _view.ShowDialog(this) == DialogResult.OK;
			Booking bk = accepted ? _view.SelectedBooking : null;
			// Disposed before the awaits below; only the chosen booking is kept.
			_view.Dispose();
			if (accepted)
			{
				// After acceptance: store the booking and raise the change event, reload the
				// customer, apply it without a price, apply the booking suburb, then take the PO
				// number and its required flag from the booking.
				ViewModel.SetBooking(bk);
				this.SelectedBooking = bk;
				SelectedBookingChanged?.Invoke(this, EventArgs.Empty);

				await LoadCustomerInfo();
				UseCustomer(null);
				UseBookingSuburb();

				ViewModel.PONumber = bk.PurchaseOrderNum;
				ViewModel.PONumberSource = TicketViewModel.PurchaseOrderNumberSource.Booking;
				ViewModel.PONumberRequired = bk.PurchaseOrderRequired;
				RefreshView();
			}
		}

		/// <summary>
		/// Set from the booking dialog or the linked booking, and cleared by Unlink.
		/// </summary>
		internal Booking SelectedBooking { get; private set; }
		public event EventHandler SelectedBookingChanged;

		void txtPONum_TextChanged(object sender, EventArgs e)
		{
			// Every keystroke stores the trimmed text and revalidates.
			ViewModel.Ticket.PONumber = txtPONum.Text.Trim();
			ViewModel.Validate();
			btnClearPONum.Enabled = !ViewModel.PONumberReadOnly && !String.IsNullOrEmpty(txtPONum.Text);
		}

		void btnUnlinkBooking_Click(object sender, EventArgs e)
		{
			// The default button is No; any answer but Yes leaves the booking linked.
			if (m_formLogger.ShowMessageBox(this, "Unlink the booking?", "Please confirm",
			  MessageBoxButtons.YesNo, MessageBoxIcon.Question, MessageBoxDefaultButton.Button2) != DialogResult.Yes) return;

			SelectedBooking = null;
			ViewModel.SetBooking(null);
			ViewModel.Validate();
			RefreshView();
		}

		void UpdateSuburb()
		{
			var ticket = this.ViewModel.Ticket;
			// The text is trimmed of commas and spaces, e.g. empty name, "NSW" and "2000" give
			// "NSW 2000", and all empty parts give ", ", which trims to "" and then shows "Not
			// specified".
			string suburbText = $"{ticket.SuburbName}, {ticket.SuburbState} {ticket.SuburbPostCode}";
			suburbText = suburbText.Trim(',', ' ');
			btnSuburb.Text = (String.IsNullOrEmpty(suburbText) ? "Not specified" : suburbText);
		}

		void btnSuburb_Click(object sender, EventArgs e)
		{
			var ticket = this.ViewModel.Ticket;
			using (SuburbSelectForm frm = new SuburbSelectForm())
			{
				frm.Session = ViewModel.Session;

				// The dialog starts from the ticket's current suburb; a change is applied only on
				// OK with a non-null selection.
				frm.SelectedSuburb = new Suburb();
				frm.SelectedSuburb.Name = ticket.SuburbName;
				frm.SelectedSuburb.State = ticket.SuburbState;
				frm.SelectedSuburb.PostCode = ticket.SuburbPostCode;

				if (frm.ShowDialog(this) == DialogResult.OK && frm.SelectedSuburb != null)
				{
					Suburb suburb = frm.SelectedSuburb;
					ViewModel.SetSuburb(suburb);
					ViewModel.Validate();
					RefreshView();
				}
			}
		}

		private void labCreditLimit_Click(object sender, EventArgs e)
		{
			if (m_creditLimitError == null) return;

			MessageBox.Show(this, m_creditLimitError.ErrorMessage, "Credit limit exceeded", MessageBoxButtons.OK,
				MessageBoxIcon.Warning);
		}

		void UpdatePONum()
		{
			// The asterisk marks the PO number as required.
			labPONum.Text = ViewModel.PONumberRequired ? "PO Num: *" : "PO Num:";
			txtPONum.Text = ViewModel.Ticket.PONumber;
		}

		private void btnClearPONum_Click(object sender, EventArgs e)
		{
			// Whitespace-only text is cleared without asking; otherwise answering No keeps it.
			if (!String.IsNullOrWhiteSpace(txtPONum.Text))
			{
				if (m_formLogger.ShowMessageBox(this, FormTranslator.T("Clear current PO Number?"), "Confirm", MessageBoxButtons.YesNo,
					MessageBoxIcon.Warning, MessageBoxDefaultButton.Button2) == DialogResult.No) return;
			}

			ViewModel.PONumber = String.Empty;
			// Writing the empty PO into the box fires TextChanged, which revalidates.
			UpdatePONum();
			txtPONum.Focus();
		}

		private void txtBookingNum_Validating(object sender, CancelEventArgs e)
		{
			// Trimmed first, so "  123 " becomes "123"; empty is allowed, and text that is not a
			// decimal, e.g. "12a", shows an error and cancels validation to keep focus in the box.
			txtBookingNum.Text = txtBookingNum.Text.Trim();
			Decimal bookingNum;
			if (!String.IsNullOrEmpty(txtBookingNum.Text) && !Decimal.TryParse(txtBookingNum.Text, out bookingNum))
			{
				m_formLogger.ShowMessageBox(this, "Booking number is invalid", "Error",
					MessageBoxButtons.OK, MessageBoxIcon.Hand, MessageBoxDefaultButton.Button1);
				e.Cancel = true;
			}
		}
	}
}
