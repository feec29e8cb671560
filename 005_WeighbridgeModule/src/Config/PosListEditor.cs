/*
 * The "POS Term." panel of the settings dialog: the payment terminals, a PC-EFTPOS client (address and port,
 * checked with PcEftPOSSettings.Validate, without which no terminal is created) or a SmartPay register (the
 * register details sent to the SmartPay cloud at its URL, and its pairing with a terminal by the code the terminal
 * shows, through SmartPayTerminal.PairAsync).
 */
namespace WeighbridgeModule.Config
{
    using System.Windows.Forms;
    using WeighbridgeModule.Config.PaymentTerminal;
    using WeighbridgeModule.Model.PaymentTerminal;
    using WeighbridgeModule.Model.PaymentTerminal.SmartPay;
    using WeighbridgeModule.Utils;

    /// <summary>
    /// Edits Settings.PosTerminals in place through one SettingList. Settings must be set before
    /// the first LoadConfigVars, and SaveConfigVars needs a LoadConfigVars before it, since m_list
    /// is built there.
    /// </summary>
    public class PosListEditor : UserControl, IConfigEditor
    {
        private static readonly string LogSource = "PosListEditor";
        /// <summary>
        /// Built once on the first LoadConfigVars and kept; later loads only refill it.
        /// </summary>
        private SettingList m_list;

        public Settings Settings { get; set; }

        public void LoadConfigVars()
        {
            if (m_list == null)
            {
                // Items is the settings list itself, so Add and Remove change
                // Settings.PosTerminals directly, with nothing to copy back.
                m_list = new SettingList("Payment terminals") { Dock = DockStyle.Fill, Items = Settings.PosTerminals };
                // An entry reads as name and kind, e.g. "Front gate (PC-EFTPOS)". Any item that is
                // not PC-EFTPOS is labelled SmartPay.
                m_list.Describe = o => string.Format("{0} ({1})", string.IsNullOrWhiteSpace(((PosSettingsBase)o).Name) ? "(no name)" : ((PosSettingsBase)o).Name, o is PcEftPOSSettings ? "PC-EFTPOS" : "SmartPay");
                m_list.FieldsFor = o => PosFields((PosSettingsBase)o);
                // Null means valid. A PC-EFTPOS item fails on a blank address or a port outside 1
                // to 65535; its port field allows 0, so 0 is caught only here. A SmartPay item
                // fails unless Url is an absolute URI.
                m_list.Validate = o => o is PcEftPOSSettings pc && !pc.Validate()
                    ? string.Format("PC-EFTPOS terminal \"{0}\": enter the address of its EFT-Client and a port from 1 to 65535.", pc.Name)
                    : o is SmartPayPosSettings sp && !System.Uri.IsWellFormedUriString(sp.Url, System.UriKind.Absolute)
                    ? string.Format("SmartPay terminal \"{0}\": enter the SmartPay cloud URL, e.g. https://api.smart-connect.cloud/.", sp.Name) : null;
                m_list.AddButton("Add PC-EFTPOS", () => new PcEftPOSSettings { Name = "PC-EFTPOS" });
                m_list.AddButton("Add SmartPay", () => new SmartPayPosSettings { Name = "SmartPay" });
                this.Controls.Add(m_list);
            }
            // Runs on every load: it drops the shown item and refills the entries, selecting the
            // first one if there is any.
            m_list.LoadList();
        }

        /// <summary>
        /// Writes the shown fields into their item. With validate, the first invalid terminal is
        /// selected, and its message is shown as a warning and logged.
        /// </summary>
        public bool SaveConfigVars(bool validate)
        {
            string error = m_list.Save(validate);
            if (error == null)
                return true;
            FormLogger.ShowMessageBoxWithLog(this, error, "Settings", MessageBoxButtons.OK, MessageBoxIcon.Warning, MessageBoxDefaultButton.Button1, LogSource);
            return false;
        }

        /// <summary>
        /// Builds fresh rows bound by closures to this one item. SettingList calls it each time the
        /// item is shown.
        /// </summary>
        private static SettingFields PosFields(PosSettingsBase pos)
        {
            var f = new SettingFields();
            f.AddText("Name", () => pos.Name, v => pos.Name = v);
            f.AddText("Description", () => pos.Description, v => pos.Description = v);
            if (pos is PcEftPOSSettings pc)
            {
                // The address is trimmed on save. An unchanged text is not written back, so a null
                // address stays null.
                f.AddText("EFT-Client address", () => pc.IpAddress, v => pc.IpAddress = v.Trim());
                f.AddNumber("EFT-Client port", 0, 65535, () => pc.Port, v => pc.Port = v);
            }
            else if (pos is SmartPayPosSettings sp)
            {
                // The register object is edited in place; its RegisterID has no row and keeps the
                // value it was made with.
                var r = sp.Register;
                f.AddText("Register name", () => r.Name, v => r.Name = v);
                f.AddText("Business name", () => r.BusinessName, v => r.BusinessName = v);
                f.AddText("Vendor name", () => r.VendorName, v => r.VendorName = v);
                f.AddText("Address", () => r.Address, v => r.Address = v);
                f.AddText("City", () => r.City, v => r.City = v);
                f.AddText("State", () => r.State, v => r.State = v);
                f.AddText("Zip code", () => r.ZipCode, v => r.ZipCode = v);
                f.AddText("Email", () => r.Email, v => r.Email = v);
                f.AddText("Phone", () => r.Phone, v => r.Phone = v);
                f.AddText("SmartPay cloud URL", () => sp.Url, v => sp.Url = v.Trim());
                // The pairing code is never stored: its getter yields an empty text and its setter
                // drops what was typed.
                var code = f.AddText("Pairing code", () => string.Empty, v => { });
                // The button and the label have no-op load and save steps, so LoadAll and SaveAll
                // leave them alone.
                var pair = f.Add("Pair with the terminal", new Button { Text = "Pair", AutoSize = true }, () => { }, () => { });
                var result = f.Add("Pairing result", new Label { AutoSize = true }, () => { }, () => { });
                pair.Click += async (s, e) =>
                {
                    // The register is paired as the fields show it.
                    f.SaveAll();
                    // Disabled while one pairing is awaited, so a second can't start; it is
                    // enabled again after a result or an exception.
                    pair.Enabled = false;
                    result.Text = "Pairing...";
                    try
                    {
                        // Built from sp as just saved, and disposed once the pairing ends.
                        using (var terminal = SmartPayTerminal.Create(sp))
                        {
                            // An accepted result shows the success text. Otherwise the terminal's
                            // error text is shown, or the generic text for the result code when
                            // that error is blank.
                            TransactionResult paired = await terminal.PairAsync(code.Text.Trim());
                            result.Text = paired.Result == TransactionResultEnum.OkAccepted ? "The register is paired with the terminal."
                                : string.IsNullOrWhiteSpace(paired.Error) ? PaymentTerminalHelper.GetTransactionResultText(paired.Result) : paired.Error;
                        }
                    }
                    catch (System.Exception ex)
                    {
                        // e.g. a cloud URL that is no URL
                        result.Text = ex.Message;
                    }
                    pair.Enabled = true;
                };
            }
            return f;
        }
    }
}
