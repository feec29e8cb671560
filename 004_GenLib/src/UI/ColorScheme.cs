/*
 * The colours of the touch screens: the dialogs, job lists and check lists read them from a scheme
 * instead of fixing their own. Day is the scheme every screen starts with; Current is the one the
 * shared dialogs apply when they open. ApplyTo colours a control and everything inside it: buttons
 * get the button colours, list and text boxes the list colours, every other control the window
 * colours.
 */
using System.Drawing;
using System.Windows.Forms;

namespace GenLib.UI
{
    public class ColorScheme
    {
        public static readonly ColorScheme Day = new ColorScheme();

        static ColorScheme s_current = Day;

        /// <summary>
        /// Setting null goes back to Day.
        /// </summary>
        public static ColorScheme Current
        {
            get { return s_current; }
            set { s_current = value ?? Day; }
        }

        public Color Window = SystemColors.Window;
        public Color WindowText = Color.Black;
        public Color WindowTextDisabled = Color.Gray;
        public Color Button = Color.Gainsboro;
        public Color ButtonText = Color.Black;
        public Color ButtonMouseDownBackground = Color.SteelBlue;
        public Color List = Color.White;
        public Color ListAlternative = Color.WhiteSmoke;
        public Color ListText = Color.Navy;
        public Color ListEmptyCell = Color.LightGray;
        public Color ListSelectedBack = Color.SteelBlue;
        public Color ListSelectedText = Color.White;
        public Color Failed = Color.LightCoral;
        public Color Succ = Color.LightGreen;

        public void ApplyTo(Control control)
        {
            if (control == null)
                return;

            if (control is ButtonBase)
            {
                control.BackColor = Button;
                control.ForeColor = ButtonText;
            }
            else if (control is ListBox || control is ListView || control is TextBoxBase || control is ComboBox)
            {
                control.BackColor = List;
                control.ForeColor = ListText;
            }
            else
            {
                control.BackColor = Window;
                control.ForeColor = WindowText;
            }

            foreach (Control child in control.Controls)
                ApplyTo(child);
        }
    }
}
