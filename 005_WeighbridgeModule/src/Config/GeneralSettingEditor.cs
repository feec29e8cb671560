/*
 * The "General" panel of the settings dialog: the server, company and site of this installation, and the
 * ticket options read by the booking editor and the customer lists. The site number must be a number, since
 * the session converts it to one.
 */
namespace WeighbridgeModule.Config
{
    using System.Windows.Forms;
    using WeighbridgeModule.Utils;

    /// <summary>
    /// Binds the installation's server, company, site and branch fields, and three customer-list
    /// options from Settings, to one SettingFields list built on first load. Text values are
    /// trimmed as they are written back. Saving writes every field first. When validate is true it
    /// then checks that the site number parses as a decimal, showing a warning and returning false
    /// when it does not.
    /// </summary>
    public class GeneralSettingEditor : UserControl, IConfigEditor
    {
        private static readonly string LogSource = "GeneralSettingEditor";
        private SettingFields m_fields;

        public GeneralSettingEditor()
        {
            this.AutoScroll = true;
        }

        public Settings Settings { get; set; }

        public InstallationSettings InstallationSettings { get; set; }

        public void LoadConfigVars()
        {
            if (m_fields == null)
            {
                // The installation fields keep the InstallationSettings object captured here,
                // while the three check boxes read the Settings property on every call.
                var inst = InstallationSettings;
                m_fields = new SettingFields();
                m_fields.AddText("Server URL", () => inst.ServerUrl, v => inst.ServerUrl = v.Trim());
                m_fields.AddText("Company", () => inst.Company, v => inst.Company = v.Trim());
                m_fields.AddText("Site number", () => inst.SiteNumber, v => inst.SiteNumber = v.Trim());
                m_fields.AddText("Branch titles", () => inst.BranchTitles, v => inst.BranchTitles = v.Trim());
                m_fields.AddCheck("Only customers of this branch", () => Settings.FilterCustomersBySiteBranch, v => Settings.FilterCustomersBySiteBranch = v);
                m_fields.AddCheck("Suburb from customer address", () => Settings.AutoFillSuburbUsingCustomerAddress, v => Settings.AutoFillSuburbUsingCustomerAddress = v);
                m_fields.AddCheck("Suburb is mandatory", () => Settings.SuburbMandatory, v => Settings.SuburbMandatory = v);
                this.Controls.Add(m_fields);
            }
            m_fields.LoadAll();
        }

        public bool SaveConfigVars(bool validate)
        {
            // Values are written before the check, so a false return still leaves the unparsable
            // site number in InstallationSettings.
            m_fields.SaveAll();
            decimal number;
            // With the current culture, "400.0" passes, while "" or "A1" fails; with validate
            // false the check is skipped.
            if (validate && !decimal.TryParse(InstallationSettings.SiteNumber, out number))
            {
                FormLogger.ShowMessageBoxWithLog(this, "The site number must be a number, e.g. 400.0.", "Settings",
                    MessageBoxButtons.OK, MessageBoxIcon.Warning, MessageBoxDefaultButton.Button1, LogSource);
                return false;
            }
            return true;
        }
    }
}
