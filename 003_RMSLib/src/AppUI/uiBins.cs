/*
 * Drives two bin entry screens for the current stop. uiBinOff picks its serial from the bins
 * listed on board, and uiBinOn takes a typed serial. Each class holds static references to
 * controls, which the hosting form assigns before Initialise wires their events. Whenever
 * aEvents.UpdateLists fires, the pick lists are rebound. InitData resets or prefills the fields
 * before the screen is shown, and Save sends the fields to rqBins.Add. On success Save raises
 * Close and rechecks and refreshes the stops; on failure it shows the returned error and leaves
 * the screen open.
 */
using System;
using System.Windows.Forms;
using GenLib.ElvoRix;
using RMSLib.App;
using RMSLib.AppRequests;
using RMSLib.AppData;
using RMSLib.AppUI;


namespace RMSLib.AppUI
{

    public class uiBinOff
    {
        public delegate void CloseDelegate();
        public static event CloseDelegate Close;

        #region "GUI objects"

        public static TextBox tbJobDescription = null;
        public static TextBox tbLocation = null;
        /// <summary>
        /// Never shown on screen: the location picker writes the chosen row's code here while
        /// tbLocation shows its text, and this code is what Save sends.
        /// </summary>
        private static TextBox _tbLocationCode = new TextBox();
        public static TextBox tbBinType = null;
        public static TextBox tbSerial = null;
        /// <summary>
        /// Replaced by a fresh TextBox in Initialise. The serial picker writes the chosen row's
        /// bin-type into it, and tbSerial_TextChanged copies that into tbBinType.
        /// </summary>
        public static TextBox _tbCodeSerial = null;
        public static Control bnSave = null;
        public static Control bnCancel = null;

        #endregion

        public static void Initialise()
        {
            // tbSerial, bnSave and bnCancel are dereferenced here, so the form must assign them
            // first; calling Initialise twice would attach every handler twice.
            tbSerial.TextChanged += new EventHandler(tbSerial_TextChanged);
            bnSave.Click += new EventHandler(bnSave_Click);
            bnCancel.Click += new EventHandler(bnCancel_Click);
            aEvents.UpdateLists += new aEvents.EventDelegate(aEvents_UpdateLists);
            _tbCodeSerial = new TextBox();
        }

        static void aEvents_UpdateLists()
        {
            piList.SetField("Select location:", _tbLocationCode, tbLocation, AppVars.dataBins.BOBLocations, "code", "text", true, false);
            piList.SetField("Select bin type:", tbBinType, dStaticList.DataSet.Tables["bintypes"], "bin-type", "descr", true, false);
            // The serial list comes from the bins on board, and its code column is bin-type, so
            // choosing a serial also supplies that serial's bin type.
            piList.SetField("Select the bin serial:", _tbCodeSerial, tbSerial, AppVars.dataBinsOnBoard.Serials(), "bin-type", "serial", false, true);
        }

        public static void InitData()
        {
            if (tbJobDescription != null)
            {
                tbJobDescription.Text = AppVars.CurrentStop.BHeaderDetailed();
                tbJobDescription.BackColor = AppVars.BStopsList.GetBackColor(AppVars.BStopsList.CurrentRow);
            }
            tbLocation.Text = "";
            _tbLocationCode.Text = "";
            // Setting tbSerial fires tbSerial_TextChanged, which overwrites tbBinType from
            // _tbCodeSerial. Assigning tbBinType on the next line, after that, keeps the bin type
            // last recorded by rqBins.
            tbSerial.Text = rqBins.LastBinOnSerial;
            tbBinType.Text = rqBins.LastBinOnBinType;
        }

        private static void bnSave_Click(object sender, EventArgs e)
        {
            string error = "";
            // The fifth argument is false here but true in uiBinOn, and the seventh is always true
            // here.
            if (rqBins.Add(AppVars.CurrentStop.JobNumber,_tbLocationCode.Text,tbSerial.Text,tbBinType.Text,false,false,true,ref error))
            {
                // Close is raised before BJobCheck and RefreshStops, so the screen is dismissed
                // before the stop list is rebuilt.
                if (Close != null) { Close(); }
                AppVars.CurrentStop.BJobCheck();
                AppVars.RefreshStops();
              
            }
            else
            {
                aError.Show(error, "Unable to save");
            }
            
        }

        private static void bnCancel_Click(object sender, EventArgs e)
        {
            if (Close != null) { Close(); }
        }

        private static void tbSerial_TextChanged(object sender, EventArgs e)
        {
            // A "__CUSTOM" code falls back to the current stop's container type; any other code,
            // including an empty one, becomes the bin type as is.
            if (_tbCodeSerial.Text == "__CUSTOM")
            {
                tbBinType.Text = AppVars.CurrentStop.ContainerType;

            }
            else
            {
                tbBinType.Text = _tbCodeSerial.Text;
            }
            
        }
    }

    /// <summary>
    /// Unlike uiBinOff, the serial is typed on a number pad rather than chosen from a list, and
    /// OnJob decides whether the entry is tied to the current stop.
    /// </summary>
    public class uiBinOn
    {
        public delegate void CloseDelegate();
        public static event CloseDelegate Close;

        #region "GUI objects"

        public static TextBox tbJobDescription = null;
        public static TextBox tbLocation = null;
        private static TextBox _tbLocationCode = new TextBox();
        public static TextBox tbBinType = null;
        public static TextBox tbSerial = null;
        public static Control bnSave = null;
        public static Control bnCancel = null;

        #endregion

        /// <summary>
        /// Must be set before InitData. When true, the header and bin type come from
        /// AppVars.CurrentStop; when false, the fields start blank and the header is white.
        /// </summary>
        public static bool OnJob = false;

        public static void Initialise()
        {
            piNumberPad.SetField("Enter the bin serial number:", tbSerial, "text");
            bnSave.Click += new EventHandler(bnSave_Click);
            bnCancel.Click += new EventHandler(bnCancel_Click);
            aEvents.UpdateLists += new aEvents.EventDelegate(aEvents_UpdateLists);

        }

        static void aEvents_UpdateLists()
        {
            piList.SetField("Select location:", _tbLocationCode, tbLocation, AppVars.dataBins.BOBLocations, "code", "text", true, false);
            piList.SetField("Select bin type:", tbBinType, dStaticList.DataSet.Tables["bintypes"], "bin-type", "descr", true, false);
        }

        public static void InitData()
        {
            if (tbJobDescription != null)
            {
                if (OnJob)
                {
                    tbJobDescription.Text = AppVars.CurrentStop.BHeaderDetailed();
                    tbJobDescription.BackColor = AppVars.BStopsList.GetBackColor(AppVars.BStopsList.CurrentRow);
                }
                else
                {
                    tbJobDescription.Text = "";
                    tbJobDescription.BackColor = System.Drawing.Color.White;
                }
            }
            if (OnJob)
            {
                tbBinType.Text = AppVars.CurrentStop.ContainerType;
            }
            else
            {
                tbBinType.Text = "";
            }
            tbLocation.Text = "";
            _tbLocationCode.Text = "";
            tbSerial.Text = "";
        }
     
        private static void bnSave_Click(object sender, EventArgs e)
        {
            string error = "";
            // OnJob becomes the seventh argument. AppVars.CurrentStop is read here even when OnJob
            // is false, so it must not be null when Save is pressed.
            if (rqBins.Add(AppVars.CurrentStop.JobNumber, _tbLocationCode.Text, tbSerial.Text, tbBinType.Text, true, false, OnJob, ref error))
            {
                if (Close != null) { Close(); }
                AppVars.CurrentStop.BJobCheck();
                AppVars.RefreshStops();
               
            }
            else
            {
                aError.Show(error, "Unable to save");
            }
        }

        private static void bnCancel_Click(object sender, EventArgs e)
        {
            if (Close != null) { Close(); }
        }

    }
}
