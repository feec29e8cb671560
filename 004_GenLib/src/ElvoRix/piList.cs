/*
 * Binds text boxes to pick-lists, so that focusing a bound box opens a list of codes, with
 * optional descriptions, taken from a DataTable or from a named table in a DataSet. SetField
 * stores each binding in a static hashtable keyed by the box that receives focus, and it hooks
 * that box's GotFocus only once. The focus handler unpacks the stored arguments and calls Prompt,
 * which shows the WinCE or the PPC list form depending on the platform. A special code value makes
 * Prompt switch to free-text entry on the on-screen keyboard. The list forms are created lazily
 * and cached in static fields.
 */
using System;
using System.Windows.Forms;
using System.Collections;
using System.Data;

namespace GenLib.ElvoRix
{
  using GenLib.Forms;
  using GenLib.UI;

  public class piList
  {

    private static fWCEList _fWCEList = null;
    private static fPPCList _fPPCList = null;

    /// <summary>
    /// Set by piSystem.PPCSetup; while it is null the PPCForm getter returns null, and Prompt
    /// leaves the list form's own PPCForm untouched.
    /// </summary>
    public static Form PPCParent = null;
    /// <summary>
    /// True only while the PPCForm constructor runs, so a re-entrant read of PPCForm during
    /// construction returns null instead of building a second host.
    /// </summary>
    private static bool _bInitForm = false;
    private static PPCForm _PPCForm = null;

    /// <summary>
    /// Maps the focus-receiving text box to an object[10] that holds the arguments given to
    /// SetField, in parameter order.
    /// </summary>
    private static Hashtable _htFields = new Hashtable();
    /// <summary>
    /// True while a focus-triggered prompt is open, so further GotFocus events during it start no
    /// second list.
    /// </summary>
    private static bool _bInList = false;

    /// <summary>
    /// Every overload below funnels into the ten-argument SetField. Each passes null for the unused
    /// table source or description box, and an empty string for a missing table name or description
    /// column.
    /// </summary>
    public static void SetField(string psTitle, TextBox ptbCodeField,
      DataTable pdt, string psCodeCol, bool pbClear, bool pbCustom)
    {
      SetField(psTitle, ptbCodeField, null, pdt, null, "",
        psCodeCol, "", pbClear, pbCustom);
    }

    public static void SetField(string psTitle, TextBox ptbCodeField,
      DataSet pds, string psDSTableName, string psCodeCol, bool pbClear, bool pbCustom)
    {
      SetField(psTitle, ptbCodeField, null, null, pds, psDSTableName,
        psCodeCol, "", pbClear, pbCustom);
    }

    public static void SetField(string psTitle, TextBox ptbCodeField,
      DataTable pdt, string psCodeCol, string psDescCol, bool pbClear, bool pbCustom)
    {
      SetField(psTitle, ptbCodeField, null, pdt, null, "",
        psCodeCol, psDescCol, pbClear, pbCustom);
    }

    public static void SetField(string psTitle, TextBox ptbCodeField,
      DataSet pds, string psDSTableName, string psCodeCol, string psDescCol, bool pbClear, bool pbCustom)
    {
      SetField(psTitle, ptbCodeField, null, null, pds, psDSTableName,
        psCodeCol, psDescCol, pbClear, pbCustom);
    }

    public static void SetField(string psTitle, TextBox ptbCodeField,
      TextBox ptbDescField, DataTable pdt, string psCodeCol, string psDescCol, bool pbClear, bool pbCustom)
    {
      SetField(psTitle, ptbCodeField, ptbDescField, pdt, null, "",
        psCodeCol, psDescCol, pbClear, pbCustom);
    }

    public static void SetField(string psTitle, TextBox ptbCodeField,
      TextBox ptbDescField, DataSet pds, string psDSTableName,
      string psCodeCol, string psDescCol, bool pbClear, bool pbCustom)
    {
      SetField(psTitle, ptbCodeField, ptbDescField, null, pds, psDSTableName,
        psCodeCol, psDescCol, pbClear, pbCustom);
    }

    public static void SetField(string psTitle, TextBox ptbCodeField,
      TextBox ptbDescField, DataTable pdt, DataSet pds, string psDSTableName,
      string psCodeCol, string psDescCol, bool pbClear, bool pbCustom)
    {
      // When there is a description box, focus on it, rather than on the code box, is what opens
      // the list.
      TextBox tbOn = ptbDescField != null ? ptbDescField : ptbCodeField;
      bool bExists = _htFields.Contains(tbOn);
      // Calling SetField again for the same box replaces its stored arguments. The handler is
      // added only on the first binding, so one focus never opens the list twice.
      _htFields[tbOn] = new object[10] { psTitle, ptbCodeField, ptbDescField,
        pdt, pds, psDSTableName, psCodeCol, psDescCol, pbClear, pbCustom};

      if (!bExists)
        tbOn.GotFocus += new EventHandler(ptbCodeField_GotFocus);
    }

    public static bool Prompt(string psTitle, TextBox ptbCodeField,
      TextBox ptbDescField, DataTable pdt, string psCodeCol, string psDescCol, bool pbCustom)
    {
      return Prompt(psTitle, ptbCodeField, ptbDescField, pdt, psCodeCol, psDescCol, false, pbCustom, 0);
    }

    public static bool Prompt(string psTitle, TextBox ptbCodeField,
      TextBox ptbDescField, DataTable pdt, string psCodeCol, string psDescCol, bool pbClear, bool pbCustom)
    {
      return Prompt(psTitle, ptbCodeField, ptbDescField, pdt, psCodeCol, psDescCol, pbClear, pbCustom, 0);
    }

    public static bool Prompt(string psTitle, TextBox ptbCodeField,
      TextBox ptbDescField, DataTable pdt, string psCodeCol, string psDescCol,
      bool pbClear, bool pbCustom, int autoSelectTimeOutInSec)
    {

      // Focus moves to the parent first, so the box no longer holds focus and focusing it again
      // later raises GotFocus anew.
      if (ptbDescField != null && ptbDescField.Parent != null)
        ptbDescField.Parent.Focus();
      else if (ptbCodeField != null && ptbCodeField.Parent != null)
        ptbCodeField.Parent.Focus();

      // "__CUSTOM" in the code box marks a free-text entry: the description is typed on the
      // keyboard instead of picked, so ptbDescField must not be null on this path.
      if (ptbCodeField.Text == "__CUSTOM")
      {
        string s = ptbDescField.Text;
        if (piKeyboard.Show("ENTER CUSTOM TEXT:", ref s, ptbDescField.MaxLength))
        {
          // Confirming an empty text clears both boxes, which also drops the custom marker;
          // cancelling returns false and leaves both boxes as they were.
          if (s == "")
          {
            ptbCodeField.Text = "";
            ptbDescField.Text = "";
          }
          else
          {
            ptbDescField.Text = s;
          }
          return true;
        }
        else
        {
          return false;
        }
      }
      else
      {
        if (Environment.PlatformWinCE)
        {
          // The cached WinCE list form is dropped here, so each WinCE prompt builds a new one.
          if (_fWCEList != null && !_fWCEList.Visible)
            _fWCEList.Dispose();
          _fWCEList = null;
          return WCEListForm.ShowList(psTitle, ptbCodeField, ptbDescField,
            pdt, psCodeCol, psDescCol, pbClear, pbCustom, autoSelectTimeOutInSec);
        }
        else if (Environment.PlatformPPC)
        {
          // Reading PPCForm may create the host form on first use; it is handed to the list form
          // only once PPCParent has been set.
          if (PPCForm != null)
            PPCListForm.PPCForm = PPCForm;

          return PPCListForm.ShowList(psTitle, ptbCodeField, ptbDescField,
            pdt, psCodeCol, psDescCol, pbClear, pbCustom);
        }
        else
          return false;
      }
    }

    private static void ptbCodeField_GotFocus(object sender, EventArgs e)
    {
      // Boxes that were never bound are ignored.
      if (!_htFields.Contains(sender)) return;

      if (!_bInList)
      {
        _bInList = true;

        object[] oarParams = (object[])_htFields[sender];

        // The table is the stored DataTable if there is one; otherwise it is the DataSet's table
        // named at index 5 when both the DataSet and the name are set; otherwise it is null.
        Prompt((string)oarParams[0], (TextBox)oarParams[1], (TextBox)oarParams[2],
          oarParams[3] != null ? (DataTable)oarParams[3] :
            oarParams[4] != null && oarParams[5] != null ?
              ((DataSet)oarParams[4]).Tables[(string)oarParams[5]] : null,
          (string)oarParams[6], (string)oarParams[7], (bool)oarParams[8], (bool)oarParams[9]);

        _bInList = false;
      }
    }

    private static fPPCList PPCListForm
    {
      get
      {
        if (_fPPCList == null)
          _fPPCList = new fPPCList();
        return _fPPCList;
      }
    }

    public static void HideForm()
    {
      if (_PPCForm != null)
        _PPCForm.Visible = false;
    }

    private static fWCEList WCEListForm
    {
      get
      {
        if (_fWCEList == null)
          _fWCEList = new fWCEList();
        return _fWCEList;
      }
    }

    private static PPCForm PPCForm
    {
      get
      {
        // Built once, from PPCParent and the cached list form; it stays null until PPCParent is
        // set.
        if (_PPCForm == null && PPCParent != null && !_bInitForm)
        {
          _bInitForm = true;
          _PPCForm = new PPCForm(PPCParent, PPCListForm);
          _bInitForm = false;
        }
        return _PPCForm;
      }
    }

    /// <summary>
    /// Reads the lazy getter for the current platform so the list form is built up front rather
    /// than on the first prompt; on other platforms nothing is built.
    /// </summary>
    public static void PreloadForm()
    {
      if (Environment.PlatformWinCE)
      {
        if (WCEListForm != null)
          return;
      }
      else if (Environment.PlatformPPC)
      {
        fPPCList PPCList = PPCListForm;
      }
      return;
    }
  }
}
