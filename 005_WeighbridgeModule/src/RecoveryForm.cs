/*
 * Lists the tickets that TicketRepository reports as modified and lets the user start their upload
 * through Session. The list is rebuilt from the repository once on load and again each time the
 * session raises UploadStatusChanged. Session must be set before the form loads, and the handler
 * is removed when the form closes.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using WeighbridgeModule.Model;
using WeighbridgeModule.Repository;

namespace WeighbridgeModule
{
    /// <summary>
    /// Recovery mode: lists the local tickets that have not been uploaded and uploads them through
    /// the recovery session.
    /// </summary>
    class RecoveryForm : Form
    {
        internal Session Session { get; set; }

        private readonly ListBox _tickets = new ListBox { Dock = DockStyle.Fill };
        private readonly Label _status = new Label { Dock = DockStyle.Bottom, Height = 24 };

        public RecoveryForm()
        {
            Text = "Recover mode";
            Size = new Size(600, 400);
            var btnUpload = new Button { Text = "Upload", Dock = DockStyle.Bottom, Height = 32 };
            btnUpload.Click += (s, e) => Session.StartUploadModifiedTickets();
            Controls.Add(_tickets);
            Controls.Add(_status);
            Controls.Add(btnUpload);
        }

        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
            Session.UploadStatusChanged += Session_UploadStatusChanged;
            // Called with null arguments, so the status falls back to the count of tickets still
            // waiting.
            Session_UploadStatusChanged(this, null);
        }

        private void Session_UploadStatusChanged(object sender, ProgressEventArgs e)
        {
            _tickets.Items.Clear();
            foreach (Ticket t in TicketRepository.GetModifiedTickets())
                _tickets.Items.Add($"{t.TicketNumber}  {t.TruckNumber}  {t.SyncStatus}  {t.Sync?.LastError}");
            // A progress message from the session replaces the count while an upload reports
            // progress.
            _status.Text = e?.Message ?? $"{_tickets.Items.Count} ticket(s) haven't been uploaded yet.";
        }

        protected override void OnFormClosed(FormClosedEventArgs e)
        {
            Session.UploadStatusChanged -= Session_UploadStatusChanged;
            base.OnFormClosed(e);
        }
    }
}
