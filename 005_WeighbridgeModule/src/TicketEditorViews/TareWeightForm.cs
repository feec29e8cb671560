/*
 * ViewModel must be set before the form loads; OnLoad calls RefreshTare, which shows the trailer
 * tare for a trailer ticket and the truck tare otherwise, together with the container tare. Both
 * use buttons record NoContainer and close with OK. The update button opens
 * UpdateTruckTareWeightForm, and on its OK sets TareWeightUpdated and closes with OK too. After
 * OK, a caller reads NoContainer and TareWeightUpdated to tell which choice was made.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using WeighbridgeModule.ViewModel;

namespace WeighbridgeModule.TicketEditorViews
{
    /// <summary>
    /// The stored tare of the ticket's truck (or trailer): use it with or without the container's
    /// tare, or update it from the scale (UpdateTruckTareWeightForm saves it to the server, after
    /// which TareWeightUpdated is true and the new tare is used).
    /// </summary>
    public class TareWeightForm : Form
    {
        private readonly Label labTare = new Label { Name = "labTare", Location = new Point(8, 8), Size = new Size(300, 40) };
        private readonly Button btnUseTare = new Button { Name = "btnUseTare", Text = "Use tare + container", Location = new Point(8, 52), Size = new Size(148, 28) };
        private readonly Button btnUseTareNoContainer = new Button { Name = "btnUseTareNoContainer", Text = "Use tare, no container", Location = new Point(160, 52), Size = new Size(148, 28) };
        private readonly Button btnUpdateTare = new Button { Name = "btnUpdateTare", Text = "Update tare...", Location = new Point(8, 84), Size = new Size(148, 28) };

        internal TicketViewModel ViewModel { get; set; }

        public bool TareWeightUpdated { get; private set; }

        public bool NoContainer { get; private set; }

        public TareWeightForm()
        {
            FormBorderStyle = FormBorderStyle.FixedToolWindow;
            ShowInTaskbar = false;
            Text = "Tare weight";
            ClientSize = new Size(316, 120);
            var btnCancel = new Button { Name = "btnCancel", Text = "Cancel", DialogResult = DialogResult.Cancel, Location = new Point(160, 84), Size = new Size(148, 28) };
            // NoContainer tells the caller whether the container's tare is added to the stored
            // tare.
            btnUseTare.Click += (s, e) => { NoContainer = false; DialogResult = DialogResult.OK; };
            btnUseTareNoContainer.Click += (s, e) => { NoContainer = true; DialogResult = DialogResult.OK; };
            btnUpdateTare.Click += btnUpdateTare_Click;
            Controls.AddRange(new Control[] { labTare, btnUseTare, btnUseTareNoContainer, btnUpdateTare, btnCancel });
            CancelButton = btnCancel;
        }

        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
            RefreshTare();
        }

        void RefreshTare()
        {
            var vm = ViewModel;
            bool trailer = vm.WeighingTicket.IsTrailerTicket;
            var tare = trailer ? vm.TrailerTareWeight : vm.TruckTareWeight;
            string name = trailer ? $"Trailer {vm.Trailer?.Id}" : $"Truck {vm.Truck?.TruckNumber}";
            // Expiry is shown only for a truck tare; trailer tares carry no expiry mark.
            labTare.Text = $"{name}: {vm.FormatWeightText(tare)}" + (!trailer && vm.TruckTareWeightExpired ? " (expired)" : string.Empty)
                + $"\nContainer {vm.Ticket.ContainerType}: {vm.FormatWeightText(vm.ContainerTareWeight)}";
            // A zero tare cannot be used, leaving only update or cancel.
            btnUseTare.Enabled = btnUseTareNoContainer.Enabled = !tare.IsZero;
            // Updating needs a known truck or trailer to save the tare for.
            btnUpdateTare.Enabled = trailer ? vm.Trailer != null : vm.Truck != null;
        }

        void btnUpdateTare_Click(object sender, EventArgs e)
        {
            using (var form = new UpdateTruckTareWeightForm { ViewModel = ViewModel, NoContainer = NoContainer })
            {
                // A cancel in the child leaves this form open; the using block disposes the child
                // either way.
                if (form.ShowDialog(this) != DialogResult.OK) return;
            }
            TareWeightUpdated = true;
            DialogResult = DialogResult.OK;
        }
    }
}
