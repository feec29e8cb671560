/*
 * A modal list of codes to pick one from: Title heads it, PredefinedCodes fills the list,
 * SelectedCode is the code marked when it opens (matched by Id) and the one picked when it closes
 * with OK. OK is only possible with a code picked; Cancel leaves SelectedCode as it was.
 */
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using GenLib.UI;
using RMSLib.AppData;

namespace RMSLib.AppUI.Checklist
{
    public class CodeSelectorForm : Form
    {
        /// <summary>
        /// The controls are added list first and title last because WinForms docks the last-added
        /// control first: the title takes the top, the button panel the bottom, and the list fills
        /// the space left between them.
        /// </summary>
        readonly Label m_title = new Label { Dock = DockStyle.Top, Height = 40, TextAlign = ContentAlignment.MiddleLeft };
        readonly ListBox m_list = new ListBox { Dock = DockStyle.Fill, IntegralHeight = false };
        readonly Button m_ok = new Button { Text = "OK", DialogResult = DialogResult.OK, Width = 100, Height = 40, Dock = DockStyle.Right };
        readonly Button m_cancel = new Button { Text = "Cancel", DialogResult = DialogResult.Cancel, Width = 100, Height = 40, Dock = DockStyle.Left };
        /// <summary>
        /// Kept index for index with the list's items, which hold only each code's Description;
        /// SelectedCode maps a list index straight into this list.
        /// </summary>
        List<Code> m_codes = new List<Code>();

        public CodeSelectorForm()
        {
            Size = new Size(480, 400);
            FormBorderStyle = FormBorderStyle.FixedDialog;
            ControlBox = false;
            var buttons = new Panel { Dock = DockStyle.Bottom, Height = 40 };
            buttons.Controls.Add(m_ok);
            buttons.Controls.Add(m_cancel);
            Controls.Add(m_list);
            Controls.Add(buttons);
            Controls.Add(m_title);
            AcceptButton = m_ok;
            CancelButton = m_cancel;
            // OK stays disabled until the handler below sees an index of 0 or more, and it
            // disables again when the index goes back to -1.
            m_ok.Enabled = false;
            m_list.SelectedIndexChanged += delegate { m_ok.Enabled = m_list.SelectedIndex >= 0; };
            // Setting DialogResult on a modal form closes it, so a double-click works like
            // pressing OK.
            m_list.DoubleClick += delegate { if (m_list.SelectedIndex >= 0) { DialogResult = DialogResult.OK; } };
            ColorScheme = ColorScheme.Day;
        }

        public string Title
        {
            get { return m_title.Text; }
            set { m_title.Text = value; Text = value; }
        }

        public ColorScheme ColorScheme { get; set; }

        public List<Code> PredefinedCodes
        {
            get { return m_codes; }
            set
            {
                // A null list becomes an empty one. Clearing the items also drops the selection,
                // so set SelectedCode after this property.
                m_codes = value ?? new List<Code>();
                m_list.Items.Clear();
                foreach (Code code in m_codes)
                    m_list.Items.Add(code.Description);
            }
        }

        public Code SelectedCode
        {
            get { return m_list.SelectedIndex >= 0 ? m_codes[m_list.SelectedIndex] : null; }
            // With Ids 3, 7 and 9 and a value whose Id is 7, the second entry is selected. An Id
            // with no match gives -1, so nothing is selected.
            set { m_list.SelectedIndex = value == null ? -1 : m_codes.FindIndex(c => c.Id == value.Id); }
        }

        protected override void OnLoad(System.EventArgs e)
        {
            // The scheme is applied only here, so it must be set before the form is shown.
            ColorScheme.ApplyTo(this);
            base.OnLoad(e);
        }
    }
}
