/*
 * Drives the job-detail screen through static state: the host assigns the control fields, then
 * calls Initialise, which hooks the stop lists' row events, the following-jobs selection and the
 * quantity buttons, and sets up the action buttons from configuration. Every row event ends in
 * RefreshData, which redraws the screen from AppVars.CurrentStop on the UI thread and raises
 * OnRefreshData. UpdateFollowingJobsList shows a short window of stops around the current row;
 * selecting one moves CurrentRow and asks AppVars to refresh the stops.
 */
using System.Windows.Forms;

using RMSLib.App;
using GenLib.Utils;
using GenLib.UI;
using System;
using System.Collections;

namespace RMSLib.AppUI
{
	public class uiResJobDetail
	{
		public static void Initialise()
		{
			AppVars.RStopsList.RowChanged += new JobList.RowChangedDelegate(RStopsList_RowChanged);
			AppVars.RStopsList.RowRefreshed += new JobList.RowRefreshedDelegate(RStopsList_RowRefreshed);
			AppVars.RStopsList.RowClicked += new JobList.RowClickedDelegate(RStopsList_RowRefreshed);
			AppVars.RStopsDoneList.RowChanged += new JobList.RowChangedDelegate(RStopsDoneList_RowChanged);
			AppVars.RStopsDoneList.RowRefreshed += new JobList.RowRefreshedDelegate(RStopsDoneList_RowRefreshed);
			AppVars.RStopsDoneList.RowClicked += new JobList.RowClickedDelegate(RStopsDoneList_RowRefreshed);
			FollowingJobsList.SelectedIndexChanged += FollowingJobsList_SelectedIndexChanged;
			// Action buttons map to settings numbered from 1. An empty setting hides the button;
			// otherwise the text before the first comma becomes its caption, so "Skip,5" gives
			// "Skip".
			for (int i = 0; i < btnActions.Count; i++)
			{
				string actionSettings = GenLib.Config.Vars.getActionSettings(i + 1);
				Button btn = (Button)btnActions[i];
				btn.Visible = actionSettings != "";
				if (actionSettings != "")
				{
					string[] sp = actionSettings.Split(',');
					btn.Text = sp[0];
				}
			}
			btnQtyAdd.Click += btnQtyAdd_Click;
			btnQtySub.Click += btnQtySub_Click;
		}
		
		/// <summary>
		/// These controls must be assigned by the host before Initialise or RefreshData run; both
		/// dereference them.
		/// </summary>
		public static ListView FollowingJobsList = null;
		public static Control NextJob = null;
		public static Control tbxDirections = null;
		public static ArrayList btnActions = new ArrayList();
		public static Control tbxActualQty = null;
		public static Button btnQtyAdd = null;
		public static Button btnQtySub = null;

		/// <summary>
		/// Acts only on a single selection. The item's Tag holds its row index in RStopsList, set
		/// when the list is built; selecting the stop that is already current does nothing.
		/// </summary>
		static void FollowingJobsList_SelectedIndexChanged(object sender, EventArgs e)
		{
			if (FollowingJobsList.SelectedIndices == null
				|| FollowingJobsList.SelectedIndices.Count != 1)
			{
				return;
			}
			int i = FollowingJobsList.SelectedIndices[0];
			int index = (int)FollowingJobsList.Items[i].Tag;
			if (index != AppVars.CurrentRow)
			{
				AppVars.CurrentRow = index;
				AppVars.RefreshStops();
			}
		}
		/// <summary>
		/// Adds one serviced container to the current stop, commits it in the data table, redraws,
		/// then sends the row through rqStops.RUpdate; the returned message is not read.
		/// </summary>
		static void btnQtyAdd_Click(object sender, EventArgs e)
		{
			AppVars.CurrentStop.ContainersServiced += 1;
			AppVars.dataStops.DataTable.AcceptChanges();
			RefreshData();
			string mess = "";
			AppRequests.rqStops.RUpdate(AppVars.CurrentStop, ref mess);		
		}
		/// <summary>
		/// Mirror of the add handler; RefreshData disables this button once the count reaches 0 on
		/// a stop with status "C".
		/// </summary>
		static void btnQtySub_Click(object sender, EventArgs e)
		{
			AppVars.CurrentStop.ContainersServiced -= 1;
			AppVars.dataStops.DataTable.AcceptChanges();
			RefreshData();
			string mess = "";
			AppRequests.rqStops.RUpdate(AppVars.CurrentStop, ref mess);
		}
		static GenLib.UI.ColorScheme m_colorScheme = GenLib.UI.ColorScheme.Day;
		/// <summary>
		/// Assigning null is ignored; any other scheme is stored and applied at once through
		/// RefreshData.
		/// </summary>
		public static GenLib.UI.ColorScheme ColorScheme { 
			get 
			{
				return m_colorScheme;
			}
			set 
			{
				if (value == null) return;
				m_colorScheme = value;
				RefreshData();
			}
		}

        public delegate void OnRefreshDataDelegate();
        public static event OnRefreshDataDelegate OnRefreshData;
        /// <summary>
        /// Marshals itself onto the thread of tbxDirections first. With no current stop it clears
        /// the list and directions, hides the quantity panel and disables the action buttons.
        /// Otherwise the quantity panel shows only for status "C", and the directions appear either
        /// as a disabled placeholder or as an enabled button styled from the scheme.
        /// </summary>
        public static void RefreshData()
		{
			if (tbxDirections != null && tbxDirections.InvokeRequired)
			{
				tbxDirections.BeginInvoke(new MethodInvoker(RefreshData));
				return;
			}
			RMSLib.AppData.dStopsRow dsr = AppVars.CurrentStop;
			if (dsr == null)
			{
				FollowingJobsList.Items.Clear();
				tbxDirections.Text = "";
				if (tbxActualQty.Parent != null) {
					tbxActualQty.Parent.Visible = false;
				}
				RefreshButtons(AppVars.CurrentStop);
                if (OnRefreshData != null) { OnRefreshData.Invoke(); }
                return;
			}
			if (dsr.JobStatus == "C")
			{
				if (tbxActualQty.Parent != null) {
					tbxActualQty.Parent.Visible = true;
				}
				tbxActualQty.Text = dsr.ContainersServiced.ToString();
				// A count above 0 keeps the minus button enabled; at 0 it is disabled.
				btnQtySub.Enabled = dsr.ContainersServiced > 0;
			}
			else
			{
				if (tbxActualQty.Parent != null) {
					tbxActualQty.Parent.Visible = false;
				}
			}
			UpdateFollowingJobsList();
			tbxDirections.Text = dsr.Directions;
			
			if (string.IsNullOrEmpty(tbxDirections.Text))
			{
				tbxDirections.Text = "No Direction.";
				// Each refresh replaces the font with one of this style built from the current one; the
				// font made last time is disposed.
				SetDirectionsFont(System.Drawing.FontStyle.Bold | System.Drawing.FontStyle.Italic);
				tbxDirections.ForeColor = m_colorScheme.ButtonText;
				tbxDirections.BackColor = m_colorScheme.Button;
				tbxDirections.Enabled = false;
				if (tbxDirections as Button != null)
				{
					(tbxDirections as Button).Image = null;
				}
			}
			else
			{
				SetDirectionsFont(System.Drawing.FontStyle.Bold);
				tbxDirections.Enabled = true;
				m_colorScheme.ApplyTo(tbxDirections as Button);
				if (tbxDirections as Button != null)
				{
					(tbxDirections as Button).Image = Properties.Resources.Zoom_In_UI;
				}
			}
			RefreshButtons(AppVars.CurrentStop);
            if (OnRefreshData != null) { OnRefreshData.Invoke(); }
        }

		static System.Drawing.Font m_directionsFont = null;
		/// <summary>
		/// The new font is derived from the control's current font and assigned before the old one
		/// is disposed.
		/// </summary>
		private static void SetDirectionsFont(System.Drawing.FontStyle style)
		{
			System.Drawing.Font old = m_directionsFont;
			m_directionsFont = new System.Drawing.Font(tbxDirections.Font, style);
			tbxDirections.Font = m_directionsFont;
			if (old != null) old.Dispose();
		}
		
		/// <summary>
		/// Shows up to five stops: from two before the current row through four past that start,
		/// clipped to the list. With 10 stops, current 5 gives rows 3 to 7, current 0 gives 0 to 4,
		/// and current 9 gives 7 to 9. Rows with no address are skipped, so fewer items may appear.
		/// </summary>
		static void UpdateFollowingJobsList()
		{
			FollowingJobsList.BeginUpdate();
			FollowingJobsList.Items.Clear();
			const int halfShowCnt = 2;
			int current = AppVars.CurrentRow;
			int i1 = current - halfShowCnt;
			if (i1 < 0) i1 = 0;
			int i2 = i1 + halfShowCnt + halfShowCnt;
			if (i2 >= AppVars.RStopsList.Count) i2 = AppVars.RStopsList.Count - 1;
			int scrollTo = -1;
			for (int i = i1; i <= i2; i++)
			{
				RMSLib.AppData.dStopsRow dsr = AppVars.RStopsList[i];
				string addr = "";
				string cont = "";
				string alert = "";
				if (dsr != null)
				{
					addr = dsr.GetAddressString();
					cont = dsr.ContainersToService.ToString();
					alert = dsr.Alert1 + (dsr.Alert1 != "" && dsr.Alert2 != "" ? ", " : "") + dsr.Alert2;
				}
				if (!string.IsNullOrEmpty(addr))
				{
					System.Windows.Forms.ListViewItem lvi = new System.Windows.Forms.ListViewItem(addr);
					lvi.SubItems.Add(cont);
					lvi.SubItems.Add(alert);
					// State image by status: "C" gives 2, "F" gives 3, otherwise 4 if dispatched,
					// else 1.
					if (dsr.JobStatus == "C")
						lvi.StateImageIndex = 2;
					else if (dsr.JobStatus == "F")
						lvi.StateImageIndex = 3;
					else if (dsr.Dispatched)
						lvi.StateImageIndex = 4;
					else
						lvi.StateImageIndex = 1;
					// scrollTo holds the list position the current stop's item is added at.
					if (i == current)
					{
						scrollTo = FollowingJobsList.Items.Count;
						lvi.BackColor = m_colorScheme.ListSelectedBack;
						lvi.ForeColor = m_colorScheme.ListSelectedText;
					}
					lvi.Tag = i;
					FollowingJobsList.Items.Add(lvi);
				}
			}
			if (scrollTo >= 0 && scrollTo < FollowingJobsList.Items.Count)
			{
				FollowingJobsList.EnsureVisible(scrollTo);
			}
			// The address column takes whatever client width the other two columns leave.
			FollowingJobsList.Columns[0].Width = FollowingJobsList.ClientSize.Width - FollowingJobsList.Columns[1].Width - FollowingJobsList.Columns[2].Width;
			FollowingJobsList.EndUpdate();
			// Past the last stop the label shows "None" in the scheme's failed color.
			int next = current + 1;
			if (next < AppVars.RStopsList.Count)
			{
				NextJob.Text = AppVars.RStopsList[next].GetAddressString();
				NextJob.ForeColor = m_colorScheme.WindowText;
			}
			else
			{
				NextJob.Text = "None";
				NextJob.ForeColor = m_colorScheme.Failed;
			}
		}
		/// <summary>
		/// Action buttons are enabled exactly when there is a current stop.
		/// </summary>
		static void RefreshButtons(RMSLib.AppData.dStopsRow dsr)
		{
			for (int i = 0; i < btnActions.Count; i++)
			{
				(btnActions[i] as Button).Enabled = dsr != null;
			}
		}

        /// <summary>
        /// Raised with no arguments when the back handler runs, if anyone has subscribed.
        /// </summary>
        public delegate void CloseDelegate();
        public static event CloseDelegate Close;
        static void bnBack_Click(object sender, EventArgs e)
		{
            if (Close != null) { Close(); }
		}

        /// <summary>
        /// All four row handlers just redraw from the current stop.
        /// </summary>
        static void RStopsList_RowChanged()
		{
			RefreshData();
		}
		
		static void RStopsList_RowRefreshed()
		{
			RefreshData();
		}
		
		static void RStopsDoneList_RowChanged()
		{
			RefreshData();
		}
		
		static void RStopsDoneList_RowRefreshed()
		{
			RefreshData();
		}
	}
}
