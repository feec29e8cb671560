/*
 * The "Legislation" panel of the settings dialog. No code of this program reads a legislation setting of the
 * installation (the trucks' gross mass limits come from the server with the truck list), so the panel only says
 * so.
 */
namespace WeighbridgeModule.Config
{
    using System.Windows.Forms;

    public class LegislationSettingEditor : UserControl, IConfigEditor
    {
        public LegislationSettingEditor()
        {
            this.Controls.Add(new Label { Text = "The trucks' gross mass limits come from the server with the truck list; there is nothing to set here.", Dock = DockStyle.Top, Height = 40 });
        }

        public InstallationSettings InstallationSettings { get; set; }

        public void LoadConfigVars()
        {
        }

        public bool SaveConfigVars(bool validate)
        {
            return true;
        }
    }
}
