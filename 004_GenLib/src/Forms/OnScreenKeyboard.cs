/*
 * Lets a touch screen fill a text box from the on-screen keyboard: Show opens the keyboard form
 * with the box's text and writes the typed text back into the box when it is accepted. The
 * keyboard places itself at the bottom of Main.MainForm; the owner becomes Main.MainForm when none
 * is set yet.
 */
using System.Windows.Forms;
using GenLib.ElvoRix;

namespace GenLib.Forms
{
    public static class OnScreenKeyboard
    {
        public class Options
        {
            /// <summary>
            /// The keyboard goes away when the text box's form loses focus; as a modal dialog it
            /// keeps the focus until OK or Cancel.
            /// </summary>
            public bool DismissOnLostFocus { get; set; }
        }

        public static bool Show(TextBox textBox, Form owner, Options options)
        {
            if (Main.MainForm == null)
                Main.MainForm = owner;

            string text = textBox.Text;
            if (!piKeyboard.Show(textBox.Name, ref text, textBox.MaxLength))
                return false;
            textBox.Text = text;
            return true;
        }
    }
}
