/*
 * Holds the shared setup and shutdown switches for the dialog helpers. It hands the PPC parent
 * form to the list, message and number pad helpers, preloads their forms, and keeps a dialog
 * counter and a close flag, each under its own lock.
 */
using System;
using System.Windows.Forms;

namespace GenLib.ElvoRix
{
  public class piSystem
  {
    private static bool _bCloseForms = false;
    private static readonly Object _oCloseLock = new object();
    private static readonly Object _oDALock = new object();

    private static int _iDialogCount = 0;
    private static readonly Object _oDCLock = new object();

    public static void PPCSetup(Form pfParent)
    {
      piNumberPad.PPCParent = pfParent;
      piMessage.PPCParent = pfParent;
      piList.PPCParent = pfParent;
    }

    /// <summary>
    /// Call this after PPCSetup on PPC devices; preloading never builds the host forms.
    /// </summary>
    public static void Initialise()
    {
      piNumberPad.PreloadForm();
      piMessage.PreloadForm();
      piList.PreloadForm();
    }

    public static bool DialogActive
    {
      get
      {
        lock (_oDALock)
          return DialogCount != 0;
      }
    }

    public static int DialogCount
    {
      get
      {
        lock (_oDCLock)
          return _iDialogCount;
      }
      set
      {
        lock (_oDCLock)
          _iDialogCount = value;
      }
    }



    public static bool CloseForms
    {
      get
      {
        lock (_oCloseLock)
          return _bCloseForms;
      }
      set
      {
        lock (_oCloseLock)
        {
          _bCloseForms = value;
          // Setting the flag to true hides each helper's PPC host form, where one was built;
          // setting it to false only clears the flag.
          if (value == true)
          {
            piNumberPad.HideForm();
            piList.HideForm();
            piMessage.HideForm();
          }
        }
      }
    }

  }
}
