/*
 * Paints one job tile from a stops row; JobList sets Job, BackColor, IsSelected and ColorScheme,
 * then calls Refresh to trigger this painting. With no Job only the background is drawn. Items go
 * to the label layout in a fixed order: status icons, ring-in badge and alert, job number and
 * customer, address, then service, container counts, RFID mark and waste type. NextLine separates
 * these groups.
 */
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using RMSLib.AppData;
using System.Drawing.Drawing2D;
using GenLib.UI;

namespace RMSLib.App {
    public partial class JobListItem : UserControl {

        public JobListItem() {
            InitializeComponent();

            // Painting goes to an off-screen buffer first, which reduces flicker when JobList
            // refreshes tiles.
            DoubleBuffered = true;
        }

        /// <summary>
        /// Gets or sets a value indicating if the item is selected
        /// </summary>
        public bool IsSelected {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the <see cref="dStopsRow"/> to draw
        /// </summary>
        public dStopsRow Job {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the color scheme to use when draw this
        /// </summary>
        public ColorScheme ColorScheme { get; internal set; }

        protected override void OnPaint(PaintEventArgs e) {
            base.OnPaint(e);

            if (Job == null)
                return;

            var clientRect = this.ClientRectangle;

            if (this.IsSelected) {
                // The border colour inverts the background's RGB and keeps its alpha, e.g. a white
                // tile gets a black dashed border.
                using (var pen = new Pen(Color.FromArgb(this.BackColor.ToArgb() ^ 0xFFFFFF), 4F) { DashStyle = DashStyle.Dash })
                    e.Graphics.DrawRectangle(pen, clientRect);
            }

            // Content is inset 5 pixels on each side so it clears the 4-pixel border.
            clientRect.Inflate(-5, -5);

            var layout = new LabelPainter(e.Graphics, clientRect);
            layout.Font = this.Font;
            layout.AutoWrap = false;

            if (Job.JobFailed)
                layout.Draw(new ImageLabelItem(ResourceCache.JobStatusFailed) { Alignment = StringAlignment.Far });
            else if (Job.JobCompleted)
                layout.Draw(new ImageLabelItem(ResourceCache.JobStatusCompleted) { Alignment = StringAlignment.Far });

            if (Job.Dispatched)
                layout.Draw(new TextLabelItem("Ring-in") {
                    Color = Color.White,
                    BackColor = Color.DarkOrange,
                    Margin = 4,
                    InnerHoriAlignment = StringAlignment.Center
                });

            if (Job.HasAlert)
                layout.Draw(new ImageLabelItem(ResourceCache.warning_16) { Alignment = StringAlignment.Far });

            // Bulk and residential setups show the job number; others show the route line.
            var jobNum = AppConfig.Bulk || AppConfig.Residential ? Job.JobNumber : Job.RouteLine;

            // An asterisk marks a modified job; the number is drawn bold at 1.2 times the base
            // size, e.g. 10 pt becomes 12 pt.
            var boldFont = new Font(this.Font.FontFamily,
                this.Font.SizeInPoints * 1.2F,
                FontStyle.Bold);
            layout.Draw(new TextLabelItem(jobNum + (Job.IsModified ? "*" : string.Empty))
            {
                Color = this.ColorScheme.WindowText,
                Margin = 0,
                Font = boldFont,
                NoWrap = true
            });

            // In bulk mode the customer name starts on its own line instead of following the
            // number.
            if (AppConfig.Bulk)
                layout.NextLine();

            layout.Draw(new TextLabelItem(Job.CustName)
            {
                Color = this.ColorScheme.ListText,
                Margin = 0,
                Font = boldFont,
                NoWrap = true
            });

            layout.NextLine();
            // The address gets the full tile width as its minimum width and at most two lines.
            layout.Draw(new TextLabelItem(Job.GetAddressString())
            {
                Color = this.ColorScheme.WindowText,
                MinWidth = this.ClientSize.Width,
                MaxLineCount = 2
            });

            layout.NextLine();
            layout.Draw(new TextLabelItem(Job.ServiceType)
            {
                Color = this.ColorScheme.List,
                BackColor = Color.DimGray,
            });

            // Shows the count to service and the container type, e.g. 3 and a type T give "3 x T".
            layout.Draw(new TextLabelItem(string.Format("{0} x {1}",
                Job.ContainersToService,
                Job.ContainerType))
            {
                Color = this.ColorScheme.WindowText
            });

            // The serviced count appears only for completed jobs with at least one container done.
            if (Job.JobCompleted && Job.ContainersServiced > 0)
                layout.Draw(new TextLabelItem(string.Format("({0} Done)",
                    Job.ContainersServiced))
                {
                    Color = this.ColorScheme.WindowText,
                    BackColor = this.ColorScheme.Succ,
                });

            // The RFID icon marks jobs that list expected bin IDs.
            if (!string.IsNullOrEmpty(Job.ExpectedBinIDs))
                layout.Draw(new ImageLabelItem(ResourceCache.Rfid));

            // The waste type is aligned to the far side of its line.
            layout.Draw(new TextLabelItem(Job.WasteType)
            {
                Color = this.ColorScheme.WindowText,
                Alignment = StringAlignment.Far
            });

            boldFont.Dispose();
        }
    }
}
