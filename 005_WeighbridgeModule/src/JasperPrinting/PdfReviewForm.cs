/*
 * Shows a generated PDF in an embedded viewer beside a list of installed printers, and lets the
 * user print it, attach it without printing, or cancel. Callers set PdfFilename and
 * ShowAttachButton before showing the form. OnLoad reads both, loads the document and fills the
 * list, preselecting printers linked to a scale. A successful print and Attach only both close
 * with DialogResult.OK, while Cancel or a PDF that fails to load closes with Cancel.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Printing;
using System.Windows.Forms;
using PdfiumViewer;
using WeighbridgeModule.Config.Scale;
using WeighbridgeModule.Utils;

namespace WeighbridgeModule.JasperPrinting
{
    public partial class PdfReviewForm : Form
    {
        private static readonly string LogSource = "PdfReviewForm";

        private readonly FormLogger m_formLogger = new FormLogger(LogSource);

        public PdfReviewForm()
        {
            InitializeComponent();
            m_formLogger.AttachFormLifeCycleLogging(this);
            m_formLogger.AttachButtonLogging(this);
        }

        protected override void OnClosing(CancelEventArgs e)
        {
            base.OnClosing(e);
            // Saves the position and size on closing; OnLoad restores them.
            Shared.SaveFormLocationAndSize(this);
        }

        public string PdfFilename { get; set; }

        public bool ShowAttachButton { get; set; }

        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
            Shared.RestoreFormLocationAndSize(this);

            // Without the attach option the button reads just Print and Attach only is hidden.
            btnPrint.Text = ShowAttachButton ? "&Print && attach" : "&Print";
            btnAttachOnly.Visible = ShowAttachButton;

            // The viewer is created here rather than in InitializeComponent, and OnClosed disposes
            // it together with its document.
            pdfViewer = new PdfViewer { Dock = DockStyle.Fill };
            panel2.Controls.Add(pdfViewer);

            try
            {
                var pdf = PdfDocument.Load(PdfFilename);
                pdfViewer.Document = pdf;
            }
            catch (System.Exception ex)
            {
                ShowErrorMessage(
                    string.Format("Error occured when loading \"{0}\": {1}",
                        PdfFilename,
                        ex.Message
                    )
                );
                // A load failure closes with Cancel and returns before the printer list is built.
                DialogResult = DialogResult.Cancel;
                Close();
                return;
            }

            UpdatePrinterList();
            // Called directly so the Print button's enabled state matches any preselected printer.
            lvPrinters_SelectedIndexChanged(null, null);
        }

        protected override void OnEnter(EventArgs e)
        {
            base.OnEnter(e);
            lvPrinters.Focus();
        }

        private void UpdatePrinterList()
        {
            lvPrinters.View = View.Tile;
            lvPrinters.MultiSelect = false;
            lvPrinters.HideSelection = false;

            foreach (string printname in PrinterSettings.InstalledPrinters)
            {
                ListViewItem lvi = new ListViewItem(printname);
                lvi.Name = printname;

                // Exact-name match; a linked printer is selected and shows the printer icon, while
                // others get no image.
                ScaleSettings ss = Program.Settings.Scales.Find(s => s.LinkedPrinter == printname);

                lvi.SubItems.Add(ss == null ? "" : String.Format(@"Linked to scale ""{0}""", ss.Name));
                lvi.Selected = ss != null;
                lvi.ImageIndex = ss != null ? 0 : -1;
                lvPrinters.Items.Add(lvi);
            }
        }

        protected override void OnClosed(EventArgs e)
        {
            base.OnClosed(e);

            // pdfViewer is only assigned in OnLoad, so it can still be null here.
            if (pdfViewer != null)
            {
                if (pdfViewer.Document != null)
                {
                    pdfViewer.Document.Dispose();
                }

                pdfViewer.Dispose();
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null)) components.Dispose();
            base.Dispose(disposing);
        }

        private bool PrintDocket(string printerName)
        {
            var error = DocketPrinter.Print(PdfFilename, printerName);
            if (!string.IsNullOrEmpty(error))
            {
                ShowErrorMessage(error);
                return false;
            }
            return true;
        }

        private void ShowErrorMessage(string message)
        {
            FormLogger.ShowMessageBoxWithLog(this, message, "Error",
                MessageBoxButtons.OK, MessageBoxIcon.Exclamation,
                MessageBoxDefaultButton.Button1, "FormLogger");
        }

        private void btnPrint_Click(object sender, EventArgs e)
        {
            // Print does nothing unless a printer with a non-empty name is selected.
            if (lvPrinters.SelectedItems.Count <= 0) return;
            string pname = lvPrinters.SelectedItems[0].Name;
            if (string.IsNullOrEmpty(pname)) return;

            // A failed print shows its error and keeps the review open, so nothing is taken as printed.
            if (!PrintDocket(pname)) return;

            DialogResult = DialogResult.OK;
            Close();
        }

        private void lvPrinters_ClientSizeChanged(object sender, EventArgs e)
        {
            // The tile width follows the list's client width so each printer fills a full row; a
            // zero tile height is skipped.
            if (lvPrinters.TileSize.Height == 0) return;
            lvPrinters.TileSize = new Size(lvPrinters.ClientSize.Width, lvPrinters.TileSize.Height);
        }

        private void lvPrinters_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (lvPrinters.SelectedItems.Count <= 0)
            {
                btnPrint.Enabled = false;
                return;
            }
            btnPrint.Enabled = true;
        }

        private void lvPrinters_ItemActivate(object sender, EventArgs e)
        {
            // Activating an item, for example by double-click, goes through the Print button's
            // handler.
            btnPrint.PerformClick();
        }

        private void btnAttachOnly_Click(object sender, EventArgs e)
        {
            // Closes with OK without printing, the same result as a successful print.
            DialogResult = DialogResult.OK;
            Close();
        }
    }
}
