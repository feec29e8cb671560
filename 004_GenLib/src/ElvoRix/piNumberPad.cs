/*
 * Provides numeric entry for text fields and for ad-hoc values through a WinCE or a PPC number pad
 * form. SetField binds a text box to a freshly created WinCE pad. Prompt edits a string by
 * reference, picks the pad by platform and returns the pad's result. The PPC pad is cached and,
 * once PPCParent is set, it is shown with a shared host form.
 */
using System;
using System.Windows.Forms;
using System.Collections;
using GenLib.UI;

namespace GenLib.ElvoRix
{
  using GenLib.Forms;
 
  public class piNumberPad
  {
    private static fPPCNumberPad _fPPCNumberPad = null;
    private static PPCForm _PPCForm = null;
    private static fWCENumberPad _fWCENumberPad = null;

    public static Form PPCParent = null;

    private static Hashtable _htFields = new Hashtable();
    private static bool _bInitForm = false;

    public static void SetField(string psTitle, TextBox ptbField, string psType)
    {
      // The cached WinCE pad is discarded, so each binding gets a new form with the current colour
      // scheme.
      _fWCENumberPad = null;
      WCENumberPad.SetField(psTitle, ptbField, psType);
    }

    public static bool Prompt(string psTitle, ref string psText, int iMaxLength, string psType)
    {
      if (Environment.Platform == Environment.PlatformEnum.PPC)
      {
        if (PPCForm != null)
          PPCNumberPad.PPCForm = PPCForm;

        // With a host form available, it is passed to the pad explicitly; without PPCParent the
        // plain PPC prompt is used.
        if (PPCForm != null)
          return PPCNumberPad.Prompt(psTitle, ref psText, iMaxLength, psType, PPCForm);
        else
          return PPCNumberPad.Prompt(psTitle, ref psText, iMaxLength, psType);
      }
      else if (Environment.Platform == Environment.PlatformEnum.WindowsCE)
      {
        // WinCE prompts always use a throwaway pad instead of the cached one.
        using (var pad = new fWCENumberPad())
          return pad.Prompt(psTitle, ref psText, iMaxLength, psType);
      }

      return false;
    }

    private static fPPCNumberPad PPCNumberPad
    {
      get
      {
        if (_fPPCNumberPad == null)
          _fPPCNumberPad = new fPPCNumberPad();
        return _fPPCNumberPad;
      }
    }

    public static void HideForm()
    {
      if (_PPCForm != null)
        _PPCForm.Visible = false;
    }

    private static PPCForm PPCForm
    {
      get
      {
        if (_PPCForm == null && PPCParent != null && !_bInitForm)
        {
          _bInitForm = true;
          _PPCForm = new PPCForm(PPCParent, PPCNumberPad);
          _bInitForm = false;
        }
        return _PPCForm;
      }
    }

    private static fWCENumberPad WCENumberPad
    {
      get
      {
        if (_fWCENumberPad == null)
          _fWCENumberPad = new fWCENumberPad();
        // The colour scheme is reapplied on every read of this getter, not only when the pad is
        // created.
        ColorScheme.Current.ApplyTo(_fWCENumberPad);
        return _fWCENumberPad;
      }
    }

    public static void PreloadForm()
    {
      if (Environment.PlatformWinCE)
      {
        if (WCENumberPad != null)
          return;
      }
      else if (Environment.PlatformPPC)
      {
        fPPCNumberPad numberPad = PPCNumberPad;
      }
      return;
    }

  }
}
