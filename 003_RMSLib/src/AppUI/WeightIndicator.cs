/*
 * A gauge control that shows the truck's load as a filled bar with the weight in kilograms.
 * Setting CurrentWeight clamps it between 0 and MaxWeight, works out the fill fraction, and picks
 * Normal or OverweightWarning by comparing the weight with WarningWeight. Status then updates the
 * label text, icon and colours, and OnPaint draws the bar over the weight label's area. The gauge
 * starts in NoData until a weight is set or SetAsNoData(false) is called.
 */
using System;
using System.Windows.Forms;
using System.Drawing;
using System.ComponentModel;
using GenLib.UI;

namespace RMSLib.AppUI
{
    public class WeightIndicator : UserControl
    {
        /// <summary>
        /// Must be positive and not below WarningWeight. Changing it does not re-clamp or redraw
        /// the current weight.
        /// </summary>
        [System.ComponentModel.DefaultValue(3000)]
        public float MaxWeight
        {
            get
            {
                return m_maxWeight;
            }
            set
            {
                // validation
                if (value <= 0 || value < m_warningWeight)
                    throw new ArgumentOutOfRangeException("MaxWeight");

                if (m_maxWeight == value)
                    return;

                m_maxWeight = value;
            }
        }

        /// <summary>
        /// Must be positive and not above MaxWeight. To lower both limits from 3000/2000 to
        /// 1000/500, set WarningWeight to 500 before setting MaxWeight to 1000.
        /// </summary>
        [System.ComponentModel.DefaultValue(2000)]
        public float WarningWeight
        {
            get
            {
                return m_warningWeight;
            }
            set
            {
                // validation
                if (value <= 0 || value > m_maxWeight)
                    throw new ArgumentOutOfRangeException("WarningWeight");

                m_warningWeight = value;
            }
        }

        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public float CurrentWeight
        {
            get { return m_currentWeight; }
            set
            {
                // apply only different values
                if (m_currentWeight == value)
                {
                    // Setting the same value again still leaves NoData, so a first reading of 0 is
                    // shown even though the stored weight already starts at 0.
                    if (m_status == WeightStatus.NoData)
                        OnWeightUpdated();
                    return;
                }

                m_currentWeight = value;

                // Example: with MaxWeight 3000, a reading of 3500 is stored and shown as 3000, and
                // -20 is stored as 0.
                if (m_currentWeight < 0)
                    m_currentWeight = 0;
                if (m_currentWeight > m_maxWeight)
                    m_currentWeight = m_maxWeight;

                OnWeightUpdated();
            }
        }


        public WeightIndicator()
        {
            InitializeComponent();


            // Schemes are indexed by the WeightStatus value, so their slots must match the enum
            // order.
            Colors = new ColorScheme[3];
            // normal (greenish)
            ColorScheme colorScheme = new ColorScheme();
            colorScheme.Background = Color.Black;
            colorScheme.Bar = Color.YellowGreen;
            colorScheme.Text = Color.White;
            Colors[(int)WeightStatus.Normal] = colorScheme;
            // warning (red)
            colorScheme = new ColorScheme();
            colorScheme.Background = Color.Black;
            colorScheme.Bar = Color.DarkRed;
            colorScheme.Text = Color.White;
            Colors[(int)WeightStatus.OverweightWarning] = colorScheme;
            // no data (gray)
            colorScheme = new ColorScheme();
            colorScheme.Background = Color.Black;
            colorScheme.Bar = Color.Gray;
            colorScheme.Text = Color.FromArgb(50, 50, 50);
            Colors[(int)WeightStatus.NoData] = colorScheme;
        }

        /// <summary>
        /// NoData is set on load, so the gauge shows NO DATA until a reading arrives.
        /// </summary>
        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);

            // show NO DATA
            Status = WeightStatus.NoData;
        }

        public WeightStatus Status
        {
            get { return m_status; }
            private set
            {
                m_status = value;
                UpdateView();
            }
        }

        private void UpdateView()
        {
            // When called off the UI thread, the update is queued onto that thread with
            // BeginInvoke and this call returns at once.
            if ( InvokeRequired )
            {
                BeginInvoke(new MethodInvoker(UpdateView));
                return;
            }
            // update display values
            switch (m_status)
            {
                case WeightStatus.NoData:
                    labWeight.Text = "NO DATA";
                    labIcon.Image = RMSLib.Properties.Resources.warning_16;
                    break;

                case WeightStatus.OverweightWarning:
                    // Example: 2500.4 is shown as 2,500 kg, with the group separator depending on
                    // the culture.
                    labWeight.Text = String.Format("{0:#,0} kg", m_currentWeight);
                    labIcon.Image = RMSLib.Properties.Resources.warning_16;
                    break;

                default:// - 0 normal
                    labWeight.Text = String.Format("{0:#,0} kg", m_currentWeight);
                    labIcon.Image = null;
                    break;
            }

            // colors
            ColorScheme colorScheme = Colors[(int)m_status];
            // Only the text and background colours are set here; OnPaint reads the bar colour from
            // the same scheme.
            labWeight.ForeColor = colorScheme.Text;
            BackColor = colorScheme.Background;
        }

        /// <summary>
        /// Passing false re-evaluates the stored weight, which returns the gauge to Normal or
        /// OverweightWarning.
        /// </summary>
        public void SetAsNoData(bool nodata)
        {
            // if we're to set  no data, just set the status to that
            // otherwise, check the current weight and update display accordingly
            if (nodata)
            {
                Status = WeightStatus.NoData;
                return;
            }

            OnWeightUpdated();
        }

        private void OnWeightUpdated()
        {
            // Fraction of capacity used to size the bar; for example, 1500 of 3000 gives 0.5.
            m_percent = m_currentWeight / m_maxWeight;
            Console.WriteLine("m_currentWeight={0}", m_currentWeight);

            // update status
            if (m_currentWeight >= m_warningWeight)
                Status = WeightStatus.OverweightWarning;
            else
                Status = WeightStatus.Normal;

            // update view
            Invalidate();
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);

            // draw the part bar
            Rectangle bounds = labWeight.Bounds;
            // The bar fills the weight label's bounds scaled by the fraction, so a 124-pixel label
            // at 0.5 gets a 62-pixel bar. The labels have transparent backgrounds, so the bar
            // shows behind the text.
            bounds.Width = (int)(m_percent * bounds.Width);
            using (SolidBrush brush = new SolidBrush(Colors[(int)m_status].Bar))
                e.Graphics.FillRectangle(brush, bounds);
        }

        #region WINDOWS FORMS STUFF

        private System.ComponentModel.IContainer components;
        private System.Windows.Forms.Label labWeight;
        private System.Windows.Forms.Label labIcon;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Component Designer generated code

        /// <summary> 
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.labWeight = new System.Windows.Forms.Label();
            this.labIcon = new System.Windows.Forms.Label();
            this.SuspendLayout();
            // 
            // labWeight
            // 
            this.labWeight.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
                        | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.labWeight.AutoEllipsis = true;
            this.labWeight.BackColor = System.Drawing.Color.Transparent;
            this.labWeight.ImageAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.labWeight.Location = new System.Drawing.Point(29, 0);
            this.labWeight.Name = "labWeight";
            this.labWeight.Size = new System.Drawing.Size(124, 33);
            this.labWeight.TabIndex = 0;
            this.labWeight.Text = "label1";
            this.labWeight.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // labIcon
            // 
            this.labIcon.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
                        | System.Windows.Forms.AnchorStyles.Left)));
            this.labIcon.BackColor = System.Drawing.Color.Transparent;
            this.labIcon.ImageAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.labIcon.Location = new System.Drawing.Point(3, 0);
            this.labIcon.Name = "labIcon";
            this.labIcon.Size = new System.Drawing.Size(20, 33);
            this.labIcon.TabIndex = 0;
            this.labIcon.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            // 
            // WeightIndicator
            // 
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.None;
            this.Controls.Add(this.labIcon);
            this.Controls.Add(this.labWeight);
            this.Name = "WeightIndicator";
            this.Size = new System.Drawing.Size(155, 33);
            this.ResumeLayout(false);

        }

        #endregion

        #endregion

        /// <summary>
        /// Initial values match the DefaultValue attributes on MaxWeight and WarningWeight.
        /// </summary>
        WeightStatus m_status = WeightStatus.NoData;
        float m_maxWeight = 3000;
        float m_warningWeight = 2000;
        float m_currentWeight = 0;
        float m_percent = 0;
        public ColorScheme[] Colors = new ColorScheme[3];

        public enum WeightStatus
        {
            Normal,
            OverweightWarning,
            NoData,
        }

        public class ColorScheme
        {
            public Color Bar;
            public Color Text;
            public Color Background;
        }

    }
}
