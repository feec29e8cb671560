/*
 * Shows modal message boxes and two- or three-button prompts on the WinCE or PPC message form, and
 * returns the message form's ButtonPressed string. Both forms are created lazily by static getters
 * and reused. On PPC the message form is given a host form built from PPCParent, in the same way
 * as the list and number pad helpers. On any other platform Prompt returns an empty string.
 */
using System;

namespace GenLib.ElvoRix
{

  using GenLib.Forms;
  using GenLib.UI;
  using System.Windows.Forms;

  public class piMessage
  {
    private static fPPCMessage _fPPCMessage = null;
    private static fWCEMessage _fWCEMessage = null;

    /// <summary>
    /// Set through piSystem.PPCSetup; until then no PPC host form is built.
    /// </summary>
    public static Form PPCParent = null;
    private static bool _bInitForm = false;
    private static PPCForm _PPCForm = null;

    /// <summary>
    /// Only WindowsCE uses the WCE form; every other platform value restyles the PPC form.
    /// </summary>
    public static void AlertStyle()
    {
      if (Environment.Platform == Environment.PlatformEnum.WindowsCE)
        WCEMessageForm.AlertStyle();
      else
        PPCMessageForm.AlertStyle();
    }

    public static void NormalStyle()
    {
      if (Environment.Platform == Environment.PlatformEnum.WindowsCE)
        WCEMessageForm.NormalStyle();
      else
        PPCMessageForm.NormalStyle();
    }

    public static void Show(string psText)
    {
      Show(psText, "Application Message");
    }

    public static void Show(string psText, string psTitle, bool pbAlert)
    {
      Show(psText, psTitle);
    }

    /// <summary>
    /// Always uses a new WinCE message form with a single OK button, whatever the platform, and
    /// shows it modally over Main.MainForm.
    /// </summary>
    public static void Show(string psText, string psTitle)
    {
      // A form still on screen (a prompt this message interrupts) is left to its own ShowDialog.
      if (_fWCEMessage != null && !_fWCEMessage.Visible)
        _fWCEMessage.Dispose();
      _fWCEMessage = null;
      WCEMessageForm.InitButtons("OK");
      WCEMessageForm.SetText(psText, psTitle);
      WCEMessageForm.ShowDialog(Main.MainForm);
    }

    public static string Prompt(string psText, string psTitle,
      string psOption1, string psOption2, bool pbAlert)
    {
      return Prompt(psText, psTitle, psOption1, psOption2);
    }

    public static string Prompt(string psText, string psTitle,
      string psOption1, string psOption2)
    {
      if (Environment.Platform == Environment.PlatformEnum.PPC)
      {
        // The host form is attached only when PPCParent allowed it to be built; ButtonPressed is
        // read after PPCShowDialog returns.
        if (PPCForm != null)
          PPCMessageForm.PPCForm = PPCForm;

        PPCMessageForm.InitButtons(psOption1, psOption2);

        PPCMessageForm.SetText(psText, psTitle);
        PPCMessageForm.PPCShowDialog();

        return PPCMessageForm.ButtonPressed;
      }
      else if (Environment.Platform == Environment.PlatformEnum.WindowsCE)
      {
        WCEMessageForm.InitButtons(psOption1, psOption2);
        WCEMessageForm.SetText(psText, psTitle);
        // The current colour scheme is applied to the cached form before it is shown.
        ColorScheme.Current.ApplyTo(WCEMessageForm);
        WCEMessageForm.ShowDialog(Main.MainForm);
        return WCEMessageForm.ButtonPressed;
      }

      return "";
    }

    public static string Prompt(string psText, string psTitle,
      string psOption1, string psOption2, string psOption3, bool pbAlert)
    {
      return Prompt(psText, psTitle, psOption1, psOption2, psOption3);
    }

    public static string Prompt(string psText, string psTitle,
      string psOption1, string psOption2, string psOption3)
    {
      // Same flow as the two-button prompt, but with three options.
      if (Environment.Platform == Environment.PlatformEnum.PPC)
      {
        if (PPCForm != null)
          PPCMessageForm.PPCForm = PPCForm;
        PPCMessageForm.InitButtons(psOption1, psOption2, psOption3);
        PPCMessageForm.SetText(psText, psTitle);

        PPCMessageForm.PPCShowDialog();
        return PPCMessageForm.ButtonPressed;
      }
      else if (Environment.Platform == Environment.PlatformEnum.WindowsCE)
      {
        WCEMessageForm.InitButtons(psOption1, psOption2, psOption3);
        WCEMessageForm.SetText(psText, psTitle);
        WCEMessageForm.ShowDialog(Main.MainForm);
        return WCEMessageForm.ButtonPressed;
      }

      return "";
    }

    private static fPPCMessage PPCMessageForm
    {
      get
      {
        if (_fPPCMessage == null)
          _fPPCMessage = new fPPCMessage();
        return _fPPCMessage;
      }
    }

    public static void HideForm()
    {
      if (_PPCForm != null)
        _PPCForm.Visible = false;
    }

    private static fWCEMessage WCEMessageForm
    {
      get
      {
        if (_fWCEMessage == null)
          _fWCEMessage = new fWCEMessage();
        return _fWCEMessage;
      }
    }

    private static PPCForm PPCForm
    {
      get
      {
        // _bInitForm guards this, so a read made during the host constructor returns null instead
        // of recursing.
        if (_PPCForm == null && PPCParent != null && !_bInitForm)
        {
          _bInitForm = true;
          _PPCForm = new PPCForm(PPCParent, PPCMessageForm);
          _bInitForm = false;
        }
        return _PPCForm;
      }
    }

    /// <summary>
    /// Builds the message form for the current platform ahead of first use; this never builds the
    /// PPC host form.
    /// </summary>
    public static void PreloadForm()
    {
      if (Environment.PlatformWinCE)
      {
        if (WCEMessageForm != null)
          return;
      }
      else if (Environment.PlatformPPC)
      {
        fPPCMessage PPCMessage = PPCMessageForm;
      }
      return;
    }
  }
}
