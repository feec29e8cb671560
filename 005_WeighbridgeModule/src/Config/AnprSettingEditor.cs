/*
 * The "ANPR" panel of the settings dialog: for each valid direction of each scale, which cameras read number
 * plates (ScaleCameraLinkSettings.ForANPR) and which show in the side panel (ShowInSidePanel). A camera ticked
 * in neither list is linked to nothing there.
 */
namespace WeighbridgeModule.Config
{
    using System;
    using System.Collections.Generic;
    using System.Windows.Forms;
    using WeighbridgeModule.Config.Scale;

    /// <summary>
    /// Shows one row per pair of valid scale direction and camera, in two checked lists. Both lists
    /// share their row order with m_rows, so index i in either list and in m_rows refers to the
    /// same pair. Loading ticks a row from that direction's existing link to that camera. Saving
    /// updates that link, or adds one for a row ticked in either list.
    /// </summary>
    public class AnprSettingEditor : UserControl, IConfigEditor
    {
        /// <summary>
        /// Name doubles as label text: the constructor lowercases it into the caption above the
        /// list.
        /// </summary>
        private readonly CheckedListBox m_anpr = new CheckedListBox { Name = "Read number plates", CheckOnClick = true, Dock = DockStyle.Fill };
        private readonly CheckedListBox m_panel = new CheckedListBox { Name = "Show in the side panel", CheckOnClick = true, Dock = DockStyle.Fill };
        /// <summary>
        /// Parallel to the items of both lists; the direction and camera of row i.
        /// </summary>
        private readonly List<Tuple<ScaleDirectionSettings, CameraSettings>> m_rows = new List<Tuple<ScaleDirectionSettings, CameraSettings>>();

        public AnprSettingEditor()
        {
            var table = new TableLayoutPanel { Dock = DockStyle.Fill, ColumnCount = 1, RowCount = 4 };
            foreach (var list in new[] { m_anpr, m_panel })
            {
                table.RowStyles.Add(new RowStyle(SizeType.AutoSize));
                table.RowStyles.Add(new RowStyle(SizeType.Percent, 50));
                table.Controls.Add(new Label { Text = "Cameras of each scale direction that " + list.Name.ToLower() + ":", AutoSize = true });
                table.Controls.Add(list);
            }
            this.Controls.Add(table);
        }

        public Settings Settings { get; set; }

        public void LoadConfigVars()
        {
            // All three are cleared together so the indices stay aligned on a reload.
            m_rows.Clear();
            m_anpr.Items.Clear();
            m_panel.Items.Clear();
            foreach (var scale in Settings.Scales)
                foreach (var dir in new[] { scale.InboundSettings, scale.OutboundSettings })
                    foreach (var cam in Settings.Cameras)
                    {
                        // A direction not in ValidDirections gets no row in any of the three
                        // lists.
                        if (!scale.ValidDirections.HasFlag(dir.Direction)) continue;
                        // Links are matched by device path; Find gives the first match, or null
                        // when the direction has no link to this camera.
                        var link = dir.LinkedCameras.Find(l => l.CameraDevicePath == cam.DevicePath);
                        // Reads as "scale name (direction): camera", with the device name used
                        // when the display name is empty.
                        string text = string.Format("{0} ({1}): {2}", scale.Name, dir.Direction, string.IsNullOrEmpty(cam.DisplayName) ? cam.DeviceName : cam.DisplayName);
                        m_anpr.Items.Add(text, link != null && link.ForANPR);
                        m_panel.Items.Add(text, link != null && link.ShowInSidePanel);
                        m_rows.Add(Tuple.Create(dir, cam));
                    }
        }

        public bool SaveConfigVars(bool validate)
        {
            for (int i = 0; i < m_rows.Count; i++)
            {
                var dir = m_rows[i].Item1;
                string path = m_rows[i].Item2.DevicePath;
                bool anpr = m_anpr.GetItemChecked(i), panel = m_panel.GetItemChecked(i);
                var link = dir.LinkedCameras.Find(l => l.CameraDevicePath == path);
                // A row without a link and ticked in neither list adds nothing; an existing link
                // with both unticked is kept with both flags false.
                if (link == null && !anpr && !panel) continue;
                if (link == null)
                    dir.LinkedCameras.Add(link = new ScaleCameraLinkSettings { CameraDevicePath = path });
                link.ForANPR = anpr;
                link.ShowInSidePanel = panel;
            }
            // validate is not used.
            return true;
        }
    }
}
