/*
 * Configures a demo scale's data feed: an interval of at least 500 ms, a list of weight strings
 * and an auto-feed flag. The list is edited with the Windows Forms string collection editor, and
 * TabJoinedListConverter displays it as one tab-separated string.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing.Design;
using System.Windows.Forms.Design;

namespace GenLib.Periphery.Scale
{
    [Serializable]
    public class ScaleDemoSetting
    {
        private int m_dataIntervalInMs = 1000;
        [DefaultValue(1000)]
        [Description("The time interval (in milli-seconds) between each demo data.")]
        public int DataIntervalInMs
        {
            get { return m_dataIntervalInMs; }
            set
            {
                m_dataIntervalInMs = value;
                // Values below 500 are stored as 500; for example, 100 becomes 500.
                if (m_dataIntervalInMs < 500) m_dataIntervalInMs = 500;
            }
        }
        [Editor("System.Windows.Forms.Design.StringCollectionEditor,System.Design, Version=2.0.0.0, Culture=neutral, PublicKeyToken=b03f5f7f11d50a3a", typeof(UITypeEditor))]
        [TypeConverter(typeof(TabJoinedListConverter))]
        public List<string> DemoData
        {
            // The getter never returns null, because a missing list is replaced with an empty one.
            // There is no setter, so callers change the contents only.
            get
            {
                if (m_demoData == null)
                {
                    m_demoData = new List<string>();
                }
                return m_demoData;
            }
        }

        private List<string> m_demoData = new List<string>();

        public bool AutoDataFeed { get; set; }

        /// <summary>
        /// Replaces any existing entries with nine samples. Six are in kg and three in t, so a
        /// consumer sees a change of unit partway through the sequence.
        /// </summary>
        public void GenerateDemoData()
        {
            this.DemoData.Clear();
            this.DemoData.Add("1900 kg");
            this.DemoData.Add("1911 kg");
            this.DemoData.Add("1922 kg");
            this.DemoData.Add("1933 kg");
            this.DemoData.Add("1944 kg");
            this.DemoData.Add("1955 kg");
            this.DemoData.Add("2.0 t");
            this.DemoData.Add("2.1 t");
            this.DemoData.Add("2.2 t");
        }
    }
    public class TabJoinedListConverter : TypeConverter
    {
        /// <summary>
        /// Converting to a string joins the items with tabs; for example, "1900 kg" and "2.0 t"
        /// become "1900 kg\t2.0 t". Any other destination type is passed to the base TypeConverter.
        /// </summary>
        public override object ConvertTo(
           ITypeDescriptorContext context,
           System.Globalization.CultureInfo culture,
           object value,
           Type destinationType)
        {
            var list = value as List<string>;
            if (destinationType == typeof(string))
            {
                return string.Join("\t", list.ToArray());
            }

            return base.ConvertTo(context, culture, value, destinationType);
        }
    }
}
