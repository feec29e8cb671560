/*
 * Runs the static tip-stop screen, where a driver records a disposal trip: location, waste type
 * and unit, docket number, odometer and weights. In Bulk mode it shows the one tip linked to the
 * current stop's job. In Regular or Residential mode it pages through every row of AppVars.dataTip
 * using the index _iRow. ChangeMode switches between the view, add and update modes and sets which
 * fields and buttons are enabled, and bnSave_Click sends the fields to rqTip.Save. After a save
 * while the truck is not empty, the driver is logged off and logged back in with the same
 * credentials.
 */
using System;
using System.Data;
using System.Windows.Forms;
using GenLib.UI;
using GenLib.Utils;
using GenLib.ElvoRix;
using GenLib.Forms;
using RMSLib.App;
using RMSLib.AppRequests;
using RMSLib.AppData;

namespace RMSLib.AppUI
{
	/// <summary>
	/// Summary description for uiTip.
	/// </summary>
	public class uiTip
	{
		public delegate void RefreshDelegate();
		public static event RefreshDelegate OnRefreshData;
		public delegate void CloseDelegate();
		public static event CloseDelegate Close;

		/// <summary>
		/// Index into AppVars.dataTip.DataTable of the tip shown in Regular/Residential mode; -1
		/// means none.
		/// </summary>
		static int     _iRow             = -1;
		/// <summary>
		/// Current mode, one of view, add or update; the save, cancel and new/delete handlers
		/// branch on it.
		/// </summary>
		static string  _sMode            = "add";
		public static TextBox tbJobDescription = null;
		public static TextBox tbNetWeight      = null;
		public static TextBox tbDocketNumber   = null;
		public static TextBox tbLocation       = null;
		public static TextBox tbOdometer       = null;
		public static TextBox tbWeightIn       = null;
		public static TextBox tbWeightOut      = null;
		/// <summary>
		/// Hidden box that holds the location's vendor number, while tbLocation shows its
		/// description.
		/// </summary>
		static TextBox _tbLocationCode         = new TextBox();
		public static TextBox tbWTUOM          = null;
		static TextBox _tbWTUOMCode            = new TextBox();
		public static Control lblTitle         = null;
		public static Control bnFirst          = null;
		public static Control bnPrev           = null;
		public static Control bnNext           = null;
		public static Control bnLast           = null;
		public static Control bnNew            = null;
		public static Control bnSave           = null;
		public static Control bnCancel         = null;
		public static Control bnBack           = null;
		/// <summary>
		/// When false, ChangeMode returns at once and leaves all field, title and button states as
		/// they are.
		/// </summary>
		public static bool    HasNavigation    = false;
		/// <summary>
		/// True only while a weight box has focus, so the TextChanged handlers recalculate net
		/// weight only during entry; it is cleared when focus is lost.
		/// </summary>
		static bool bCalcWeight = false;

		public static void Initialise()
		{		
			// bnSave, tbDocketNumber, tbOdometer, tbNetWeight, tbLocation and tbWTUOM must be
			// assigned before this runs; the other controls are checked for null.
			bnSave.Click += new EventHandler (bnSave_Click);
			if ( bnCancel != null ) bnCancel.Click += new EventHandler (bnCancel_Click);
			if ( bnBack != null ) bnBack.Click += new EventHandler (bnCancel_Click);

			if ( bnFirst != null ) bnFirst.Click += new EventHandler (bnFirst_Click);
			if ( bnNext  != null ) bnNext .Click += new EventHandler (bnNext_Click );
			if ( bnPrev  != null ) bnPrev .Click += new EventHandler (bnPrev_Click );
			if ( bnLast  != null ) bnLast .Click += new EventHandler (bnLast_Click );

			// Without a New button, an unparented Control is created so later code can set its
			// text and enabled state without null checks.
			if ( bnNew   == null ) bnNew = new Control();
			bnNew.Click += new EventHandler (bnNew_Click );

			if ( bnBack != null ) bnBack.Text = "Back";
			if ( bnCancel != null ) bnCancel.Text = "Cancel";
			// When tip updates are allowed, the save button acts as Update in view mode.
			if ( GenLib.Config.Vars.UpdateTip ) bnSave.Text = "Update";
			else bnSave.Text = "Save";

			bnNew.Text = "New";

			if ( tbWeightIn != null )
			{
				tbWeightIn.GotFocus += new EventHandler(tbWeightIn_GotFocus);
				tbWeightIn.LostFocus += new EventHandler(tbWeightIn_LostFocus);
				// Weights are entered on the number pad as floats; the odometer below is entered
				// as an integer.
				GenLib.ElvoRix.piNumberPad.SetField("ENTER THE WEIGHT IN:", tbWeightIn, "float");
			}
			if ( tbWeightOut != null )
			{
				tbWeightOut.GotFocus += new EventHandler(tbWeightOut_GotFocus);
				tbWeightOut.LostFocus += new EventHandler(tbWeightOut_LostFocus);
				GenLib.ElvoRix.piNumberPad.SetField("ENTER THE WEIGHT OUT:", tbWeightOut, "float");
			}


			tbDocketNumber.MaxLength = 20;	// 20 is the limit because the database field will only hold 20 chars
			tbDocketNumber.Click     += new EventHandler(TbDocketNumber_Click);			

			GenLib.ElvoRix.piNumberPad.SetField("ENTER THE ODOMETER READING:", tbOdometer, "integer");
						
			// Choosing a location rebuilds the waste-type picker for that location.
			_tbLocationCode.TextChanged += new EventHandler(tbLocationCode_TextChanged);
			
			// SetLists reruns whenever the lists are updated, and a session clear returns the
			// screen to view mode.
			aEvents.UpdateLists += new aEvents.EventDelegate(SetLists);
			aSession.OnClear    += new aSession.OnClearDelegate(aSession_OnClear);

			// refresh data
			_iRow = AppVars.dataTip.DataTable.Rows.Count - 1;
			// Net weight is never typed in; CalculateWeight fills it from the in and out weights.
			tbNetWeight.Enabled = false;
			// ChangeMode sets the view state first, then RefreshData fills the fields from the
			// last tip.
			ClearFields();
			ChangeMode("view");
			RefreshData();
		}
		
		/// <summary>
		/// Docket numbers are typed on the on-screen keyboard, which is dismissed when the box
		/// loses focus.
		/// </summary>
		private static void TbDocketNumber_Click(object sender, EventArgs e)
		{
			GenLib.Forms.OnScreenKeyboard.Options options = new GenLib.Forms.OnScreenKeyboard.Options();

			options.DismissOnLostFocus = true;

			GenLib.Forms.OnScreenKeyboard.Show( tbDocketNumber, uiMain.fMain, options);
		}

		public static void RefreshData()
		{
			RefreshData(false);
		}

		/// <summary>
		/// When pbRefreshButtons is true, the screen is also reset to view mode after loading.
		/// </summary>
		public static void RefreshData(bool pbRefreshButtons)
		{
			DataRow tipRow = null;

			dStopsRow stopRow = AppVars.CurrentStop;

			if ( AppConfig.Bulk )
			{
				// Bulk mode looks up the tip by the current stop's job number; with no current
				// stop nothing is found and the fields are cleared.
				if ( stopRow != null ) tipRow = AppVars.dataTip.FindTip(stopRow.JobNumber);
			}
			else if ( AppConfig.Regular || AppConfig.Residential )
			{
				// Example: with 3 tips and _iRow at -1, the index becomes 2 and the last tip is
				// shown. With no tips the fields are cleared and the method returns before the
				// title is refreshed.
				if ( _iRow < 0 && NumTips > 0 ) _iRow = NumTips-1;
				if ( _iRow < 0 || NumTips == 0 )
				{
					ClearFields();
					return;
				}

				tipRow = AppVars.dataTip.DataTable.Rows[_iRow];
			}

			if ( tbJobDescription != null )
			{
				// The header and colour come from the bulk stop list in every mode.
				tbJobDescription.Text = ( stopRow != null ) ? stopRow.BHeaderDetailed() : "";
				tbJobDescription.BackColor = AppVars.BStopsList.GetBackColor(AppVars.BStopsList.CurrentRow);
			}

			if ( tipRow != null )
			{
				// The tip row holds only the vendor id. The description is found in the tip
				// locations table and is left blank if no location matches.
				_tbLocationCode.Text = tipRow[dTip.Fields.VendorId.ToString()].ToString();
				DataRow locationRow = GenLib.Utils.General.DataTableSearch(
					AppVars.dataTipLocations.DataTable, 
					dTipLocations.Fields.VendorNumber.ToString(), 
					_tbLocationCode.Text);
				if ( locationRow != null ) 
				{
					tbLocation.Text = locationRow[ dTipLocations.Fields.Description.ToString() ].ToString();
				}
				else
				{
					tbLocation.Text = "";
				}

				tbNetWeight.Text = tipRow[dTip.Fields.NetWeight.ToString()].ToString();
				tbOdometer.Text  = tipRow[dTip.Fields.Odometer.ToString()].ToString();
				// Waste type and unit share one box, joined by a comma.
				tbWTUOM.Text     = tipRow[dTip.Fields.WasteType.ToString()].ToString() + "," + tipRow[dTip.Fields.UOM.ToString()].ToString();
				tbDocketNumber.Text = tipRow[dTip.Fields.DocketNumber.ToString()].ToString();
			}
			else
			{
				ClearFields();
			}

			RefreshTitle();

			if (pbRefreshButtons) ChangeMode("view");
		}

		private static void ClearFields()
		{
			_tbLocationCode.Text = "";
			tbLocation.Text = "";
			tbNetWeight.Text = "";
			tbOdometer.Text  = "";
			tbWTUOM.Text = "";
			tbDocketNumber.Text = "";
			if ( tbWeightIn  != null ) tbWeightIn.Text  = "";
			if ( tbWeightOut != null ) tbWeightOut.Text = "";
		}

		private static void RefreshTitle()
		{
			// Example: on the second of 5 tips the title reads Tip Stops - 2 of 5; with no tips it
			// prompts the driver to add one.
			if ( lblTitle != null ) 
				lblTitle.Text = "Tip Stops - " + ((NumTips == 0) ? "Press Add to create a tip stop" : (_iRow + 1).ToString() + " of " + NumTips.ToString());
		}

		/// <summary>
		/// The view mode locks the fields and enables paging when tips exist. The add mode clears
		/// and unlocks the fields. The update mode unlocks them over the tip that is loaded.
		/// </summary>
		public static void ChangeMode(string psMode)
		{
			if ( !HasNavigation ) return;

			bool bEnabled = (psMode != "view");

			if ( psMode == "view" || psMode == "update" )
			{
				RefreshTitle();
			}
			else
			{
				if ( lblTitle != null ) 
					lblTitle.Text = "Tip Stops - New Record";
			}

			if ( tbJobDescription != null ) tbJobDescription.Enabled = bEnabled;
			tbDocketNumber     .Enabled = bEnabled;
			tbLocation         .Enabled = bEnabled;
			tbOdometer         .Enabled = bEnabled;
			tbWTUOM            .Enabled = bEnabled;
			if ( tbWeightIn != null )  tbWeightIn  .Enabled = bEnabled;
			if ( tbWeightOut != null ) tbWeightOut .Enabled = bEnabled;

			// Paging stays enabled in view mode whenever any tip exists, even at either end; the
			// click handlers keep the index in range.
			if ( psMode == "view" && NumTips > 0 )
			{
				bnPrev.Enabled = true;
				bnNext.Enabled = true;
				if ( bnFirst != null ) bnFirst.Enabled = true;
				if ( bnLast != null ) bnLast.Enabled = true;
			}
			else
			{
				bnPrev.Enabled = false;
				bnNext.Enabled = false;
				if ( bnFirst != null ) bnFirst.Enabled = false;
				if ( bnLast != null ) bnLast.Enabled = false;
			}

			if ( psMode == "view" )
			{
				// With updates allowed, the save button acts as Update only when there is a tip to
				// update.
				if ( GenLib.Config.Vars.UpdateTip )
				{
					bnSave.Text    = "Update";
					bnNew.Text     = "New";
					bnNew.Enabled  = true;
					if ( NumTips > 0 ) bnSave.Enabled = true;
					else bnSave.Enabled = false;
				}
				else
				{
					bnSave.Enabled = false;
					bnNew.Enabled  = true;
				}
			}
			else if ( psMode == "add" )
			{
				if ( GenLib.Config.Vars.UpdateTip )
				{
					bnSave.Text   = "Save";
					bnSave.Enabled  = true;
					// While editing, New becomes Delete. In add mode it stays disabled because no
					// stored row is being edited.
					bnNew.Text   = "Delete";
					bnNew.Enabled  = false;
				}
				else
				{
					bnSave.Enabled = true;
					bnNew.Enabled  = false;
				}
				
				ClearFields();
			}
			else if ( psMode == "update" )
			{
				bnSave.Text    = "Save";
				bnSave.Enabled = true;
				bnNew.Text     = "Delete";
				bnNew.Enabled  = true;
			}

			if ( psMode == "add" || psMode == "update" )
			{
				// A lone Back button is relabelled Cancel while editing. When a separate Cancel
				// button exists, Back is disabled instead.
				if ( bnBack != null && bnCancel == null ) bnBack.Text = "Cancel";
				if ( bnCancel != null )
				{
					bnCancel.Enabled   = true;
					if ( bnBack != null ) bnBack.Enabled = false;
				}
			}
			else
			{
				if ( bnBack != null && bnCancel == null ) bnBack.Text = "Back";
				if ( bnCancel != null)
				{
					bnCancel.Enabled   = false;
					if ( bnBack != null ) bnBack.Enabled = true;
				}
			}

			// The mode is stored after the controls change. Listeners are then told, and the
			// colour scheme is reapplied to the fields' parent.
			_sMode = psMode;

			if ( uiTip.OnRefreshData != null ) OnRefreshData();
			uiMain.ColorScheme.ApplyTo(tbLocation.Parent);
		}

		/// <summary>
		/// Binds the location picker to the tip locations table, using the vendor number as the
		/// code and the description as the text.
		/// </summary>
		public static void SetLists()
		{
			// locations
			piList.SetField("Select the location:", _tbLocationCode, tbLocation, AppVars.dataTipLocations.DataTable,  
				dTipLocations.Fields.VendorNumber.ToString(), dTipLocations.Fields.Description.ToString(), true, false);
		}

		/// <summary>
		/// In view mode this button only switches to update mode; in add or update mode it saves.
		/// </summary>
		private static void bnSave_Click(object sender, EventArgs e)
		{
			string errMsg = "";
			if ( _sMode == "add" || _sMode == "update" )
			{
				string jobNumber = "";
				
				// A new tip takes the current stop's job number in Bulk mode, and the result of
				// GetOrCreateCurrentJobNumber otherwise; an update keeps the job number of the row
				// being edited.
				if ( _sMode == "add" )
				{
					if ( AppConfig.Bulk ) jobNumber = AppVars.CurrentStop.JobNumber;
					else jobNumber = GetOrCreateCurrentJobNumber();
				}
				else if ( _sMode == "update" )
				{
					jobNumber = AppVars.dataTip.DataTable.Rows[_iRow][dTip.Fields.JobNumber.ToString()].ToString();
				}

				// Without weight boxes, the net weight is sent as the weight in and 0 as the
				// weight out. The time stamp is taken in UTC.
				if ( rqTip.Save( 
						_tbLocationCode.Text, 
						tbWTUOM.Text, 
						(tbWeightIn != null) ? tbWeightIn.Text : tbNetWeight.Text,
						(tbWeightOut != null) ? tbWeightOut.Text : "0",
						tbNetWeight.Text, 
						tbDocketNumber.Text,
						jobNumber,
						tbOdometer.Text,
						GenLib.Utils.General.ToProgressDateTime(DateTime.UtcNow),
						ref errMsg) )
				{
					// When the session reports the truck not empty, the driver is logged off and
					// back on, and any login error replaces errMsg.
					if ( RMSLib.App.aSession.TruckNotEmpty )
						errMsg = ClearSessionAndReLogin();

					if (!AppConfig.Bulk && Close != null) {
						Close();
					}
					else if (AppConfig.Bulk) { 
						AppVars.CurrentStop.BJobCheck();
						AppVars.RefreshStops();
						Close();
					}
					
					// Points at the last row so the newest tip is shown after the save.
					_iRow = NumTips-1;
					
					RefreshData();
					ChangeMode("view");
				}
				else aError.Show(errMsg, "Unable to save tip details");
			}
			else
			{
				ChangeMode("update");
			}
		}

		/// <summary>
		/// Logs the driver off and back on with the same driver, truck, PIN, run date and start
		/// odometer. The session's clear handler is detached for the whole sequence so clearing the
		/// session does not refresh this screen midway, and it is reattached at the end. Returns
		/// the login error, or an empty string on success.
		/// </summary>
		private static string ClearSessionAndReLogin()
		{
			string errMsg = string.Empty;

			Cursor.Current = Cursors.WaitCursor;
			RMSLib.App.aSession.OnClear -= new aSession.OnClearDelegate(aSession_OnClear);
			_iRow = NumTips-1;
			RefreshData();
			ChangeMode("view");

			bnNext  .Enabled = false;
			bnPrev  .Enabled = false;
			if ( bnFirst != null ) bnFirst .Enabled = false;
			if ( bnLast != null ) bnLast  .Enabled = false;
			bnNew   .Enabled = false;
			bnSave  .Enabled = false;
			if ( bnCancel != null ) bnCancel.Enabled = false;

			// The credentials are read before the session is cleared and are reused for the new
			// login.
			string driverId = aSession.DriverID;
			string truckNo  = aSession.TruckNumber;
			string pin      = aSession.DriverPIN;
			DateTime rundate = aSession.RunDate;
			int rundateOffset = aSession.RunDateOffset;

			string odometer = RMSLib.App.aSession.StartOdometer;

			rqLogoff.Process(RMSLib.App.aSession.StartOdometer, true, ref errMsg);
			// Any logoff error is discarded, so only the login result is returned.
			errMsg = "";

			bool upgraded = false;
			RMSLib.App.aSession.Clear (false);

			if (rqLogin.RProcess(driverId, truckNo, odometer, pin, rundate, rundateOffset, true, ref upgraded, ref errMsg))
			{
				uiMain.RefreshAllData();
				uiRLogin.FireLoginSuccess();
			}
			else
			{
				// No error box is shown for a cancelled route choice (the __NONE marker).
				if (errMsg != "__NONE") aError.Show(errMsg, "Unable to login");

				// On failure the app logs off and the login form is prefilled. The run date is
				// shown as the offset when no date is set.
				uiMain.FireLogOff(false);

				uiRLogin.tbDriverId.Text = driverId;
				if ( uiRLogin.tbOdometer != null ) uiRLogin.tbOdometer.Text = odometer;
				uiRLogin.tbPinNumber.Text = pin;
				uiRLogin.tbTruckNo.Text = truckNo;
				uiRLogin.tbRunDate.Text = (rundate == DateTime.MinValue) ? rundateOffset.ToString() : rundate.ToShortDateString();
			}

			RMSLib.App.aSession.OnClear += new aSession.OnClearDelegate(aSession_OnClear);
			Cursor.Current = Cursors.Default;

			return errMsg;
		}

		/// <summary>
		/// Picks the job number for a new tip in Regular/Residential mode. It starts from the
		/// selected stop, or the last stop row if none is selected. If that job already has a tip,
		/// it walks earlier stops in descending sort order and takes the first one without a tip.
		/// Example: stops sorted 1, 2, 3, with 3 selected and already tipped and 2 untipped, gives
		/// stop 2's job. If no job is found, it falls back to the session job number, or else to
		/// the tip count plus 1 as text.
		/// </summary>
		private static string GetOrCreateCurrentJobNumber()
		{
			string jobNumber = string.Empty;
			
			dStopsRow stopRow = AppVars.RStopsList.CurrentStop;

			if ( stopRow == null && AppVars.dataStops.DataTable.Rows.Count > 0 ) stopRow = new dStopsRow(AppVars.dataStops.DataTable.Rows[AppVars.dataStops.DataTable.Rows.Count-1]);

			if ( stopRow != null )
			{
				DataRow[] rows = AppVars.dataTip.DataTable.Select(dTip.Fields.JobNumber.ToString() + "='"+stopRow.JobNumber+"'");

				if ( rows == null || rows.Length == 0 )
				{
					jobNumber = stopRow.JobNumber;
				}
				else
				{
					DataRow[] stopRows = AppVars.dataStops.DataTable.Select(
						dStops.Fields.SortOrder.ToString() + "<'" + stopRow.DataRow[dStops.Fields.SortOrder.ToString()].ToString() + "'",
						dStops.Fields.SortOrder.ToString() + " DESC");

					bool found = (stopRows == null);

					for ( int i=0; ! found && i < stopRows.Length; ++i )
					{
						rows = AppVars.dataTip.DataTable.Select(dTip.Fields.JobNumber.ToString() + "='"+stopRows[i][dStops.Fields.JobNumber.ToString()]+"'");
						if ( rows == null || rows.Length == 0 )
						{
							jobNumber = stopRows[i][dStops.Fields.JobNumber.ToString()].ToString();
							found     = true;
						}
					}
				}
			}

			if ( jobNumber == "" )
			{
				if ( aSession.JobNumber == "" ) jobNumber = (AppVars.dataTip.DataTable.Rows.Count+1).ToString();
				else jobNumber = aSession.JobNumber;
			}

			return jobNumber;
		}

		/// <summary>
		/// Cancelling an add reloads the current tip and returns to view mode; cancelling in any
		/// other mode, update included, closes the screen.
		/// </summary>
		private static void bnCancel_Click(object sender, EventArgs e)
		{
			if ( _sMode == "add" && HasNavigation )
			{
				RefreshData();
				ChangeMode("view");
			}
			else if ( Close != null ) Close();
		}

		/// <summary>
		/// The current waste type is passed by reference, and the picker is limited to the rows
		/// WTUOMList returns for the chosen location.
		/// </summary>
		private static void tbLocationCode_TextChanged(object sender, EventArgs e)
		{
			// wtuom list to allow only waste types for the location
			string wtuom = tbWTUOM.Text;
			DataTable tipDT = dTip.WTUOMList(_tbLocationCode.Text, ref wtuom);
			piList.SetField("Select the waste type/unit of measure:", tbWTUOM, tipDT, "wtuom", "desc", true, false);

		}

		private static int NumTips
		{
			get { return AppVars.dataTip.DataTable.Rows.Count; }
		}

		private static void bnFirst_Click(object sender, EventArgs e)
		{
			if ( NumTips > 0 ) _iRow = 0;
			else _iRow = -1;
			RefreshData();
		}		

		/// <summary>
		/// Next and Prev stop at the ends instead of wrapping around.
		/// </summary>
		private static void bnNext_Click(object sender, EventArgs e)
		{
			if ( _iRow < NumTips-1 )
			{
				_iRow++;
				RefreshData();
			}
		}

		private static void bnPrev_Click(object sender, EventArgs e)
		{
			if ( _iRow > 0 )
			{
				_iRow--;
				RefreshData();
			}
		}

		/// <summary>
		/// With no tips this sets -1, and RefreshData then clears the fields.
		/// </summary>
		private static void bnLast_Click(object sender, EventArgs e)
		{
			_iRow = NumTips-1;
			RefreshData();
		}

		/// <summary>
		/// Acts as New in view mode and as Delete otherwise. Delete calls rqTip.Delete with the
		/// shown tip's job number, removes the row from the local table, and clamps the index:
		/// deleting the last of 3 tips, at index 2, leaves index 1.
		/// </summary>
		private static void bnNew_Click(object sender, EventArgs e)
		{
			if ( _sMode.Equals("view") ) ChangeMode("add");
			else
			{
				if ( _iRow >= 0 && _iRow < NumTips )
				{
					DataRow row = AppVars.dataTip.DataTable.Rows[_iRow];
					rqTip.Delete(row[dTip.Fields.JobNumber.ToString()].ToString());

					AppVars.dataTip.DataTable.Rows.Remove(row);
					if ( _iRow >= NumTips ) _iRow = NumTips-1;

					RefreshData();
					ChangeMode("view");			
				}
			}
		}

		/// <summary>
		/// After a session clear, the screen shows whatever tips remain, in view mode.
		/// </summary>
		private static void aSession_OnClear()
		{
			RefreshData();
			ChangeMode("view");
		}

		/// <summary>
		/// Net weight is weight in minus weight out, with an empty box counted as 0; for example,
		/// 1200.5 in and 800 out gives 400.50. A negative result shows a message and keeps the old
		/// net weight. Text that cannot be parsed is logged and ignored.
		/// </summary>
		private static void CalculateWeight()
		{
			if ( tbWeightIn != null && tbWeightOut != null )
			{
				try
				{
					float wo = 0;
					float wi = 0;
					if ( tbWeightIn.Text != "" ) wi = float.Parse(tbWeightIn.Text);
					if ( tbWeightOut.Text != "" ) wo = float.Parse(tbWeightOut.Text);

					wi = wi - wo;
					if ( wi >= 0 )
					{
						tbNetWeight.Text = wi.ToString("0.00");
					}
					else
					{
                        GenLib.ElvoRix.piMessage.Show("Weight Out is greater than Weight In", "INVALID WEIGHT");
					}
				}
				catch(Exception e)
				{
					Log.Add(e.Message, "Tip Stop Error");
				}
			}
		}

		/// <summary>
		/// A weight entered sets the net weight (the number pad's value comes after its box has lost the focus); clearing the boxes does not.
		/// </summary>
		public static void tbWeightIn_TextChanged(object sender, EventArgs e)
		{
			if ( ((TextBox)sender).Text != "" ) CalculateWeight();
		}
		public static void tbWeightOut_TextChanged(object sender, EventArgs e)
		{
			if ( ((TextBox)sender).Text != "" ) CalculateWeight();
		}

		private static void tbWeightIn_GotFocus(object sender, EventArgs e)
		{
			bCalcWeight = true;
		}

		private static void tbWeightOut_GotFocus(object sender, EventArgs e)
		{
			bCalcWeight = true;
		}

		/// <summary>
		/// Focus moves to the parent first. The final value then sets the net weight, and
		/// recalculation stops until a weight box gains focus again.
		/// </summary>
		private static void tbWeightOut_LostFocus(object sender, EventArgs e)
		{
			tbWeightOut.Parent.Focus();
			if ( bCalcWeight ) CalculateWeight();
			bCalcWeight = false;
		}

		private static void tbWeightIn_LostFocus(object sender, EventArgs e)
		{
			tbWeightIn.Parent.Focus();
			if ( bCalcWeight ) CalculateWeight();
			bCalcWeight = false;
		}

	}
}
