/*
 * Drives a static signature screen for the current stop. Initialise lays a Signature control over
 * the placeholder panel and wires the buttons. RefreshData loads the stop's stored strokes and
 * header. OK serialises the strokes and saves them through AppRequests.rqSign. The host form must
 * assign the public control fields before calling Initialise, and it listens to Close and
 * OnRefreshData. All state is static, so one signature surface is shared by every use of the
 * screen.
 */
using System;
using System.Windows.Forms;
using GenLib.Utils;
using GenLib.ElvoRix;
using GenLib.UI;
using RMSLib.App;
using RMSLib.AppData;

namespace RMSLib.AppUI
{
	/// <summary>
	/// Summary description for uiSign.
	/// </summary>
	public class uiSign
	{
		public delegate void RefreshDelegate();
		public static event RefreshDelegate OnRefreshData;
		public delegate void CloseDelegate();
		public static event CloseDelegate Close;

		/// <summary>
		/// Single drawing surface shared by every call; it is created once and parented onto the
		/// form in Initialise.
		/// </summary>
		static Signature _signature = new Signature();
		public static TextBox  tbJobDescription = null;
		public static Panel   pnSignature      = null;
		public static Control  bnOK             = null;
		public static Control  bnClear          = null;
		public static Control  bnCancel         = null;
		public static bool    _editable        = true;

		public static void Initialise()
		{
			// The signature control takes the placeholder panel's position and size and is brought
			// in front of it, so pnSignature must be assigned and already parented before
			// Initialise runs.
			_signature.Location = pnSignature.Location;
			_signature.Size     = pnSignature.Size;
			pnSignature.Parent.Controls.Add(_signature);
			_signature.BringToFront();
			_signature.Visible  = true;

			bnOK    .Click += new EventHandler (bnOK_Click    );
			bnClear .Click += new EventHandler (bnClear_Click );
			bnCancel.Click += new EventHandler (bnCancel_Click);
		}

		public static void RefreshData()
		{
			// Loads the strokes stored on the current stop into the drawing surface.
			_signature.UnserializeLines(AppVars.CurrentStop.Signature);

			if ( tbJobDescription != null )
			{
				if ( AppConfig.Bulk )
				{
					tbJobDescription.Text = AppVars.CurrentStop.BHeaderDetailed();
					tbJobDescription.BackColor = AppVars.BStopsList.GetBackColor(AppVars.BStopsList.CurrentRow);
				}
				else
				{
					tbJobDescription.Text = AppVars.CurrentStop.RHeaderDetailed();
					tbJobDescription.BackColor = AppVars.RStopsDoneList.GetBackColor(AppVars.RStopsDoneList.CurrentRow);
				}
			}

			// OK and Clear follow the last value given to Editable, while Cancel is left enabled
			// so a read-only signature can still be closed.
			bnOK   .Enabled = _editable;
			bnClear.Enabled = _editable;

			if ( OnRefreshData != null ) OnRefreshData();
		}

		static void bnOK_Click(object sender, EventArgs e)
		{
			string errMsg = "";

			// On success Close fires before the stops are refreshed; on failure the screen stays
			// open and the drawn strokes are kept.
			if ( AppRequests.rqSign.Save(_signature.SerializeLines(), ref errMsg) )
			{
				if ( Close != null ) Close();

				if ( AppConfig.Bulk ) AppVars.CurrentStop.BJobCheck();

				AppVars.RefreshStops();
			}
			else aError.Show(errMsg, "Unable to save signature");
		}

		static void bnClear_Click(object sender, EventArgs e)
		{
			_signature.Clear();
		}

		static void bnCancel_Click(object sender, EventArgs e)
		{
			if ( Close != null ) Close();
		}


		/// <summary>
		/// Write-only. Drawing is enabled or disabled at once, but the OK and Clear button states
		/// change only on the next RefreshData.
		/// </summary>
		public static bool    Editable       { set { _signature.Enabled = value; _editable = value; } }

	}
}
