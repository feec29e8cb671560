/*
 * Small layout helpers for forms: centre a form on the screen, centre a control horizontally in
 * its container.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace GenLib.Utils
{
    public static class UI
    {
        /// <summary>
        /// Places the form in the middle of the primary screen's working area (the screen without
        /// the task bar). A form larger than that area keeps its top left corner on the screen.
        /// Works before the form is shown: the start position becomes Manual.
        /// </summary>
        public static void CenterForm(Form form)
        {
            if (form == null) throw new ArgumentNullException("form");
            Rectangle area = Screen.PrimaryScreen.WorkingArea;
            form.StartPosition = FormStartPosition.Manual;
            form.Location = new Point(
                area.Left + Math.Max(0, (area.Width - form.Width) / 2),
                area.Top + Math.Max(0, (area.Height - form.Height) / 2));
        }

        /// <summary>
        /// Moves the control so that it sits in the middle of the container's client width; its
        /// vertical position is kept.
        /// </summary>
        public static void CenterControlHorizontal(Control container, Control control)
        {
            if (container == null) throw new ArgumentNullException("container");
            if (control == null) throw new ArgumentNullException("control");
            control.Left = (container.ClientSize.Width - control.Width) / 2;
        }
    }
}
