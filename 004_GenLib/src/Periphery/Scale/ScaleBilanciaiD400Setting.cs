/*
 * Holds the D400 options as a serializable object suited to a property grid. Each property carries
 * DefaultValue, Description and Category attributes, and each backing field starts at the value
 * its DefaultValue attribute names. The setters repeat two rules of the device class: choosing Mpp
 * forces AckNak, and the poll interval is raised to at least 500 ms. Nothing in this class applies
 * the values to a device.
 */
using System;
using System.ComponentModel;
using System.Drawing.Design;
using System.Windows.Forms;
using System.Windows.Forms.Design;

namespace GenLib.Periphery.Scale
{
    [Serializable]
    public class ScaleBilanciaiD400Setting
    {
        [DefaultValue(ScaleBilanciaiD400.FormatOfString.Mpp)]
        [Description("The data format from scale.")]
        [Category("General")]
        public ScaleBilanciaiD400.FormatOfString StringFormat
        {
            get { return m_stringFormat; }
            set
            {
                m_stringFormat = value;
                // As on the device class, Mpp forces AckNak. Other formats leave Protocol
                // unchanged.
                if (m_stringFormat == ScaleBilanciaiD400.FormatOfString.Mpp)
                {
                    Protocol = ScaleBilanciaiD400.ProtocolsForCynclicStrings.AckNak;
                }
            }
        }
        [DefaultValue(ScaleBilanciaiD400.ProtocolsForCynclicStrings.AckNak)]
        [Description("The protocol for cynclic strings from scale.")]
        [Category("General")]
        public ScaleBilanciaiD400.ProtocolsForCynclicStrings Protocol
        {
            get { return m_protocol; }
            set
            {
                m_protocol = value;
            }
        }
        /// <summary>
        /// The field starts at the enum's first member, AutoDetect, which matches this attribute.
        /// </summary>
        [DefaultValue(ScaleBilanciaiD400.TypeOfMppReply.AutoDetect)]
        [Description("The type of MPP Reply")]
        [Category("MPP")]
        public ScaleBilanciaiD400.TypeOfMppReply MppReplyType
        {
            get { return m_mppReplyType; }
            set
            {
                m_mppReplyType = value;
            }
        }

        [DefaultValue(true)]
        [Description("When in MPP mode, whether to retrieve weight data from scale automatically.")]
        [Category("MPP")]
        public bool RetrieveMppDataAutomatically
        {
            get { return m_retrieveMppDataAutomatically; }
            set
            {
                m_retrieveMppDataAutomatically = value;
            }
        }
        [DefaultValue(500)]
        [Description("When in MPP mode, how often (in milli-seconds) we should retrieve weight data from scale.")]
        [Category("MPP")]
        public int RetrieveMppDataIntervalInMs
        {
            get { return m_retrieveMppDataIntervalInMs; }
            set { 
                // Values below 500 are stored as 500; for example, 0 becomes 500.
                m_retrieveMppDataIntervalInMs = value;
                if (m_retrieveMppDataIntervalInMs < 500)
                {
                    m_retrieveMppDataIntervalInMs = 500;
                }
            }
        }
        [DefaultValue(false)]
        [Description("When in MPP mode, whether to retrieve weight data repeatedly (polling).")]
        [Category("MPP")]
        public bool RetrieveMppDataRepeatedly
        {
            get { return m_retrieveMppDataRepeatedly; }
            set
            {
                m_retrieveMppDataRepeatedly = value;
            }
        }
        /// <summary>
        /// The attribute matches the field default, which starts true.
        /// </summary>
        [DefaultValue(true)]
        [Description("When in MPP mode, whether to clear the momorized weight data before retrieving new one.")]
        [Category("MPP")]
        public bool ClearMppBeforeRetrieve
        {
            get { return m_clearMppBeforeRetrieve; }
            set
            {
                m_clearMppBeforeRetrieve = value;
            }
        }

        #region Fields

        private ScaleBilanciaiD400.FormatOfString m_stringFormat = ScaleBilanciaiD400.FormatOfString.Mpp;

        /// <summary>
        /// An unset enum field takes its first member, AckNak, which matches the DefaultValue
        /// attribute.
        /// </summary>
        private ScaleBilanciaiD400.ProtocolsForCynclicStrings m_protocol;

        /// <summary>
        /// Defaults to AutoDetect here, which is a different starting value from the device class's
        /// Standard.
        /// </summary>
        private ScaleBilanciaiD400.TypeOfMppReply m_mppReplyType;

        private bool m_retrieveMppDataAutomatically = true;

        private int m_retrieveMppDataIntervalInMs = 500;

        /// <summary>
        /// Starts false, so with automatic retrieval on, the device class sends only one request
        /// per port open.
        /// </summary>
        private bool m_retrieveMppDataRepeatedly;

        private bool m_clearMppBeforeRetrieve = true;

        #endregion
    }
}
