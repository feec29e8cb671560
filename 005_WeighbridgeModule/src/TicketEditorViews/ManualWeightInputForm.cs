/*
 * Lets the operator type a weight by hand. OnLoad shows the unit of the incoming Weight and its
 * amount. OK parses the text and, if it is a non-negative number, replaces Weight with that amount
 * in the same unit and closes with OK. Weight is read in OnLoad, so it must be set before showing.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using GenLib.Periphery.Scale;

namespace WeighbridgeModule.TicketEditorViews
{
    /// <summary>
    /// A small box under a weight button: the weight typed in the unit of the weight handed in
    /// (e.g. "12.34" t); OK returns it as Weight. Text that is no weight keeps the box open.
    /// </summary>
    public class ManualWeightInputForm : Form
    {
        private readonly TextBox txtWeight = new TextBox { Name = "txtWeight", Location = new Point(8, 10), Width = 110 };
        private readonly Label labUnit = new Label { Name = "labUnit", Location = new Point(122, 13), AutoSize = true };

        public WeightData Weight { get; set; }

        public ManualWeightInputForm()
        {
            FormBorderStyle = FormBorderStyle.FixedToolWindow;
            ShowInTaskbar = false;
            Text = "Weight";
            ClientSize = new Size(200, 76);
            var btnOk = new Button { Name = "btnOk", Text = "OK", Location = new Point(8, 42), Size = new Size(88, 26) };
            var btnCancel = new Button { Name = "btnCancel", Text = "Cancel", DialogResult = DialogResult.Cancel, Location = new Point(104, 42), Size = new Size(88, 26) };
            btnOk.Click += btnOk_Click;
            Controls.AddRange(new Control[] { txtWeight, labUnit, btnOk, btnCancel });
            AcceptButton = btnOk;
            CancelButton = btnCancel;
        }

        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
            labUnit.Text = WeightData.GetStandardUomText(Weight.Unit);
            // A zero weight shows an empty box. Any other weight shows at most three decimals, so
            // 12.3456 becomes "12.346".
            txtWeight.Text = Weight.IsZero ? string.Empty : Weight.Amount.ToString("0.###");
            // The text is selected so that typing replaces it.
            txtWeight.SelectAll();
        }

        void btnOk_Click(object sender, EventArgs e)
        {
            float amount;
            // Unparsable or negative text is rejected, while zero is accepted.
            if (!WeightData.TryParseWeightAmount(txtWeight.Text, out amount) || amount < 0)
            {
                // The box turns pink, focus returns to it, and the form stays open.
                txtWeight.BackColor = Color.Pink;
                txtWeight.Focus();
                return;
            }
            // The unit is kept from the weight handed in; only the amount changes.
            Weight = new WeightData(amount, Weight.Unit);
            DialogResult = DialogResult.OK;
        }
    }
}
