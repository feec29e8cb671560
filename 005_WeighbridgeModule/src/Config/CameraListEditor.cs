/*
 * The "Cameras" panel of the settings dialog: the list of cameras, each added or edited in
 * CameraSettingsEditorForm. The form edits a copy, which is copied back only on OK, so Cancel (also after Test)
 * leaves the camera as it was. Cameras are numbered in list order; the number shows on the camera tiles.
 */
namespace WeighbridgeModule.Config
{
    using System.Windows.Forms;
    using GenLib.Utils;

    public class CameraListEditor : UserControl, IConfigEditor
    {
        private readonly ListBox m_list = new ListBox { Name = "Cameras", Dock = DockStyle.Fill, IntegralHeight = false };

        public CameraListEditor()
        {
            var buttons = new FlowLayoutPanel { Dock = DockStyle.Bottom, AutoSize = true };
            foreach (var button in new[] { new Button { Text = "Add..." }, new Button { Text = "Edit..." }, new Button { Text = "Remove" } })
            {
                button.Name = button.Text;
                button.AutoSize = true;
                buttons.Controls.Add(button);
            }
            buttons.Controls[0].Click += (s, e) => EditCamera(new CameraSettings());
            buttons.Controls[1].Click += (s, e) => EditSelected();
            buttons.Controls[2].Click += (s, e) =>
            {
                if (m_list.SelectedIndex < 0) return;
                Settings.Cameras.RemoveAt(m_list.SelectedIndex);
                Renumber();
            };
            m_list.DoubleClick += (s, e) => EditSelected();
            this.Controls.Add(m_list);
            this.Controls.Add(buttons);
        }

        public Settings Settings { get; set; }

        public void LoadConfigVars()
        {
            m_list.Items.Clear();
            foreach (var cam in Settings.Cameras)
                m_list.Items.Add(string.Format("{0}. {1}{2}", cam.Index, string.IsNullOrEmpty(cam.DisplayName) ? cam.DeviceName : cam.DisplayName, cam.Enabled ? "" : " (disabled)"));
        }

        public bool SaveConfigVars(bool validate)
        {
            return true;
        }

        private void EditSelected()
        {
            if (m_list.SelectedIndex >= 0)
                EditCamera(Settings.Cameras[m_list.SelectedIndex]);
        }

        private void EditCamera(CameraSettings camera)
        {
            var copy = General.CopyFrom(camera);
            using (var dlg = new CameraSettingsEditorForm { Settings = Settings, CameraSetting = copy })
            {
                if (dlg.ShowDialog(this) != DialogResult.OK)
                    return;
            }
            General.OverwriteFieldValues(copy, camera);
            if (!Settings.Cameras.Contains(camera))
                Settings.Cameras.Add(camera);
            Renumber();
        }

        private void Renumber()
        {
            for (int i = 0; i < Settings.Cameras.Count; i++)
                Settings.Cameras[i].Index = i + 1;
            LoadConfigVars();
        }
    }
}
