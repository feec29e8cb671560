/*
 * Asks for a line of text on the on-screen keyboard form. Show edits a string by reference and
 * returns true when the input was accepted; on cancel the string stays as it was. A positive
 * maximum length cuts longer input to that length. The keyboard form is built once and reused.
 */
using System;

namespace GenLib.ElvoRix
{
  using GenLib.Forms;

  public class piKeyboard
  {
    private static fWCEKeyboard _fWCEKeyboard = null;

    public static bool Show(string psTitle, ref string psText, int piMaxLength)
    {
      if (_fWCEKeyboard == null)
        _fWCEKeyboard = new fWCEKeyboard();

      string sText = psText ?? "";
      if (!_fWCEKeyboard.GetInput(psTitle, ref sText))
        return false;

      if (piMaxLength > 0 && sText.Length > piMaxLength)
        sText = sText.Substring(0, piMaxLength);
      psText = sText;
      return true;
    }
  }
}
