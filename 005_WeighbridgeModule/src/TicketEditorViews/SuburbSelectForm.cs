/*
 * Session must be set before the form loads, because OnLoad calls FillList, which reads
 * Session.Suburbs. Each change of the filter text rebuilds the list from that collection. OK,
 * Enter or a double-click go through Accept, which only closes when a suburb is selected. Cancel
 * leaves SelectedSuburb as it was handed in.
 */
using System;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using WeighbridgeModule.Model;

namespace WeighbridgeModule.TicketEditorViews
{
    /// <summary>
    /// Picks a suburb from the session's suburb list, filtered by the typed text; the suburb handed
    /// in is selected first.
    /// </summary>
    public class SuburbSelectForm : Form
    {
        private readonly TextBox txtFilter = new TextBox { Name = "txtFilter", Dock = DockStyle.Top };
        private readonly ListBox lstSuburbs = new ListBox { Name = "lstSuburbs", Dock = DockStyle.Fill };

        internal Session Session { get; set; }

        public Suburb SelectedSuburb { get; set; }

        public SuburbSelectForm()
        {
            Text = "Suburb";
            StartPosition = FormStartPosition.CenterParent;
            Size = new Size(360, 420);
            var buttons = new FlowLayoutPanel { Dock = DockStyle.Bottom, FlowDirection = FlowDirection.RightToLeft, Height = 36 };
            var btnCancel = new Button { Name = "btnCancel", Text = "Cancel", DialogResult = DialogResult.Cancel };
            var btnOk = new Button { Name = "btnOk", Text = "OK" };
            btnOk.Click += (s, e) => Accept();
            // Right-to-left flow puts Cancel at the right edge with OK beside it.
            buttons.Controls.AddRange(new Control[] { btnCancel, btnOk });
            txtFilter.TextChanged += (s, e) => FillList();
            lstSuburbs.DoubleClick += (s, e) => Accept();
            // The fill list is added first, so the top box and the bottom buttons, added later,
            // are docked first and the list takes the space left.
            Controls.Add(lstSuburbs);
            Controls.Add(txtFilter);
            Controls.Add(buttons);
            AcceptButton = btnOk;
            CancelButton = btnCancel;
        }

        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
            FillList();
            Suburb current = SelectedSuburb;
            if (current != null)
                lstSuburbs.SelectedItem = lstSuburbs.Items.Cast<Suburb>().FirstOrDefault(x => x.Name == current.Name && x.State == current.State && x.PostCode == current.PostCode);
        }

        void FillList()
        {
            string filter = txtFilter.Text.Trim();
            lstSuburbs.Items.Clear();
            lstSuburbs.Items.AddRange(Session.Suburbs
                .Where(x => filter.Length == 0 || x.ToString().IndexOf(filter, StringComparison.OrdinalIgnoreCase) >= 0)
                .Cast<object>().ToArray());
        }

        void Accept()
        {
            // With nothing selected the form stays open.
            if (lstSuburbs.SelectedItem == null) return;
            SelectedSuburb = (Suburb)lstSuburbs.SelectedItem;
            DialogResult = DialogResult.OK;
        }
    }
}
