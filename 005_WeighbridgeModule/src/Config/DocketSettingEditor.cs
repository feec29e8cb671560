/*
 * The "Docket" panel of the settings dialog: the default printer and the Jasper file of each docket kind,
 * chosen from the files in the JasperFiles folder (or typed; a missing file is reported when printing).
 */
namespace WeighbridgeModule.Config
{
    using System.Drawing.Printing;
    using System.IO;
    using System.Linq;
    using System.Windows.Forms;
    using WeighbridgeModule.JasperPrinting;

    /// <summary>
    /// Builds one SettingFields list of text choices the first time it loads. The printer field
    /// offers the installed printers. Each docket template field offers the .jasper file names in
    /// DocketPdfBuilder.JasperFilesPath. Every field is bound by lambdas to a Settings property.
    /// LoadConfigVars must run before SaveConfigVars, and saving writes every field back and always
    /// returns true.
    /// </summary>
    public class DocketSettingEditor : UserControl, IConfigEditor
    {
        private SettingFields m_fields;

        public DocketSettingEditor()
        {
            this.AutoScroll = true;
        }

        public Settings Settings { get; set; }

        public void LoadConfigVars()
        {
            if (m_fields == null)
            {
                var s = Settings;
                // The folder is listed once, when the fields are built, so files added later are
                // not offered by this editor; only names without their folder are offered, and a
                // missing folder makes Directory.GetFiles throw.
                var jasperFiles = Directory.GetFiles(DocketPdfBuilder.JasperFilesPath, "*.jasper").Select(Path.GetFileName).ToArray();
                m_fields = new SettingFields();
                // InstalledPrinters is a non-generic collection, so Cast<string> turns it into the
                // string sequence AddTextChoice takes.
                m_fields.AddTextChoice("Default printer", PrinterSettings.InstalledPrinters.Cast<string>(), () => s.DefaultPrinter, v => s.DefaultPrinter = v);
                m_fields.AddTextChoice("First weight docket", jasperFiles, () => s.DocketTemplaetForFirstTicket, v => s.DocketTemplaetForFirstTicket = v);
                m_fields.AddTextChoice("Tax invoice", jasperFiles, () => s.DocketTemplaetForTaxInvoice, v => s.DocketTemplaetForTaxInvoice = v);
                m_fields.AddTextChoice("Bill by quantity", jasperFiles, () => s.DocketTemplaetForBillByQuantity, v => s.DocketTemplaetForBillByQuantity = v);
                m_fields.AddTextChoice("Bill by volume", jasperFiles, () => s.DocketTemplaetForBillByVolume, v => s.DocketTemplaetForBillByVolume = v);
                m_fields.AddTextChoice("Overweight notice", jasperFiles, () => s.DocketTemplaetForOverweightNotice, v => s.DocketTemplaetForOverweightNotice = v);
                this.Controls.Add(m_fields);
            }
            // Runs on every call, so each field is refreshed from Settings.
            m_fields.LoadAll();
        }

        public bool SaveConfigVars(bool validate)
        {
            m_fields.SaveAll();
            return true;
        }
    }
}
