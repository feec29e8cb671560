/*
 * The "Advanced" panel of the settings dialog: verbose logging, how far back tickets and bookings are kept and
 * searched, how long a truck's tare weight stays valid, the dataset re-download intervals and the photo upload.
 */
namespace WeighbridgeModule.Config
{
    using System.Windows.Forms;

    /// <summary>
    /// Builds one SettingFields list the first time it loads. The list holds check boxes and number
    /// fields, each bound by getter and setter lambdas to an advanced Settings property. After
    /// that, loading and saving move values between that list and the Settings object.
    /// LoadConfigVars must run before SaveConfigVars, because the list only exists after the first
    /// load. Saving writes every field back and never rejects a value.
    /// </summary>
    public class AdvancedSettingEditor : UserControl, IConfigEditor
    {
        private SettingFields m_fields;

        public AdvancedSettingEditor()
        {
            this.AutoScroll = true;
        }

        public Settings Settings { get; set; }

        public void LoadConfigVars()
        {
            // The lambdas capture the Settings object present at the first call, so every later
            // load and save reads and writes that same object.
            if (m_fields == null)
            {
                var s = Settings;
                m_fields = new SettingFields();
                m_fields.AddCheck("Verbose log", () => s.VerboseLog, v => s.VerboseLog = v);
                // The two numbers are the lower and upper bounds passed to AddNumber, here 1 to
                // 3650 days.
                m_fields.AddNumber("Show tickets of the last (days)", 1, 3650, () => s.DisplayTicketsUpdatedInDays, v => s.DisplayTicketsUpdatedInDays = v);
                m_fields.AddNumber("Search bookings of the last (days)", 1, 3650, () => s.SearchBookingsInLastDays, v => s.SearchBookingsInLastDays = v);
                m_fields.AddNumber("Tare weight valid for (days)", 1, 36500, () => s.TruckTareWeightExpiryDays, v => s.TruckTareWeightExpiryDays = v);
                m_fields.AddCheck("Re-download the truck list", () => s.TruckListAutoDownload, v => s.TruckListAutoDownload = v);
                m_fields.AddNumber("Truck list every (minutes)", 1, 10080, () => s.TruckListAutoDownloadIntervalMin, v => s.TruckListAutoDownloadIntervalMin = v);
                m_fields.AddNumber("Waste inventory every (minutes)", 1, 10080, () => s.WasteInventoryAutoDownloadIntervalMin, v => s.WasteInventoryAutoDownloadIntervalMin = v);
                m_fields.AddCheck("Upload photos to Azure", () => s.UploadImageToAzure, v => s.UploadImageToAzure = v);
                this.Controls.Add(m_fields);
            }
            // Runs on every call, so values changed elsewhere since the last load are shown again.
            m_fields.LoadAll();
        }

        /// <summary>
        /// validate is not used.
        /// </summary>
        public bool SaveConfigVars(bool validate)
        {
            m_fields.SaveAll();
            return true;
        }
    }
}
