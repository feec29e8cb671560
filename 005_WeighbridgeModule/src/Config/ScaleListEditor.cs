/*
 * The "Scales" panel of the settings dialog: the scales (model, serial or TCP connection, linked printer,
 * vehicle-on-scale sound, valid directions and the traffic lights before and after the scale in each
 * direction) and the traffic lights those directions name. A traffic light is checked with its own Validate.
 * Scales are numbered in list order, as Program does when it loads them.
 */
namespace WeighbridgeModule.Config
{
    using System;
    using System.Drawing.Printing;
    using System.IO.Ports;
    using System.Linq;
using System.Reflection;
    using System.Windows.Forms;
    using GenLib.Configuration;
    using GenLib.Periphery.Scale;
    using WeighbridgeModule.Config.Scale;
    using WeighbridgeModule.Config.TrafficLight;
    using WeighbridgeModule.Utils;

    /// <summary>
    /// Edits Settings.Scales and Settings.TrafficLights in place through two SettingLists. Settings
    /// must be set before the first LoadConfigVars, which builds both lists.
    /// </summary>
    public class ScaleListEditor : UserControl, IConfigEditor
    {
        private static readonly string LogSource = "ScaleListEditor";
        private SettingList m_scales;
        private SettingList m_lights;

        public Settings Settings { get; set; }

        public void LoadConfigVars()
        {
            if (m_scales == null)
            {
                // The lights are built first, because the scale rows read Settings.TrafficLights
                // when they are built. A light added later reaches them through ItemsChanged.
                m_lights = new SettingList("Traffic lights") { Dock = DockStyle.Bottom, Height = 170, Items = Settings.TrafficLights };
                m_lights.Describe = o => NameOf(((TrafficLightSettings)o).Name);
                m_lights.FieldsFor = o => LightFields((TrafficLightSettings)o);
                // Null when the light's own Validate returns null. Otherwise it is that message
                // with the light's name in front, e.g. Traffic light "Gate": followed by the
                // message.
                m_lights.Validate = o => ((TrafficLightSettings)o).Validate() is string error ? $"Traffic light \"{NameOf(((TrafficLightSettings)o).Name)}\": {error}" : null;
                // The default name counts the existing lights, e.g. with two lights the new one is
                // "Traffic light 3". After a removal, names can repeat.
                m_lights.AddButton("Add light", () => new TrafficLightSettings { Name = "Traffic light " + (Settings.TrafficLights.Count + 1) });
                m_scales = new SettingList("Scales") { Dock = DockStyle.Fill, Items = Settings.Scales };
                m_scales.Describe = o => NameOf(((ScaleSettings)o).Name);
                m_scales.FieldsFor = o => ScaleFields((ScaleSettings)o);
                // Index is the new item's 1-based position, e.g. with two scales this gives "Scale
                // 3" with Index 3. SaveConfigVars renumbers after removals.
                m_scales.AddButton("Add scale", () => new ScaleSettings { Name = "Scale " + (Settings.Scales.Count + 1), Index = Settings.Scales.Count + 1 });
                // A direction offers the traffic lights in the list, so an added or removed light shows at once.
                m_lights.ItemsChanged += (s, e) => m_scales.ShowAgain();
                // Added after the scales, so the bottom-docked lights are laid out first and the
                // filled scale list takes only the space left above them.
                this.Controls.Add(m_scales);
                this.Controls.Add(m_lights);
            }
            // The lights are refilled before the scales, and their ItemsChanged rebuilds the shown
            // scale's fields, so the light choices match the list.
            m_lights.LoadList();
            m_scales.LoadList();
        }

        public bool SaveConfigVars(bool validate)
        {
            // The lights are saved and checked first. When one is invalid, m_scales.Save is not
            // called and the shown scale fields are not written on this call.
            string error = m_lights.Save(validate) ?? m_scales.Save(validate);
            // Renumbers every scale by its list position on each save, valid or not. For example,
            // after removing the first of three scales, the other two become 1 and 2.
            for (int i = 0; i < Settings.Scales.Count; i++)
                Settings.Scales[i].Index = i + 1;
            if (error == null)
                return true;
            FormLogger.ShowMessageBoxWithLog(this, error, "Settings", MessageBoxButtons.OK, MessageBoxIcon.Warning, MessageBoxDefaultButton.Button1, LogSource);
            return false;
        }

        /// <summary>
        /// Blank or null names read "(no name)", both in the lists and in the messages.
        /// </summary>
        private static string NameOf(string name)
        {
            return string.IsNullOrWhiteSpace(name) ? "(no name)" : name;
        }

        /// <summary>
        /// The light choices are read from Settings.TrafficLights when these rows are built, which
        /// is why the lights list's ItemsChanged rebuilds them.
        /// </summary>
        private SettingFields ScaleFields(ScaleSettings s)
        {
            var f = new SettingFields();
            f.AddText("Name", () => s.Name, v => s.Name = v);
            // Each type under its first name (Avery, not its alias CustomGeneral), so every entry is named alike.
            f.AddChoice("Scale type", Enum.GetValues(typeof(ScaleType)).Cast<ScaleType>().Distinct(), () => s.TypeOfScale, v => s.TypeOfScale = v,
                v => typeof(ScaleType).GetFields(BindingFlags.Public | BindingFlags.Static).First(x => v.Equals(x.GetValue(null))).Name);
            // Only serial port and TCP are offered. Any other stored provider shows no selection
            // and is kept.
            f.AddChoice("Connection", new[] { DataProviderType.SerialPort, DataProviderType.Tcp }, () => s.DataProviderType, v => s.DataProviderType = v,
                v => v == DataProviderType.Tcp ? "TCP" : "Serial port");
            // Port names are those present when the rows are built; a typed name that is not in
            // the list is saved as well.
            f.AddTextChoice("Serial port", SerialPort.GetPortNames(), () => s.Port, v => s.Port = v);
            // Number rows clamp a stored value into their range on load and always write back,
            // e.g. a stored baud rate of 0 is shown and saved as 110.
            f.AddNumber("Baud rate", 110, 921600, () => s.BaudRate, v => s.BaudRate = v);
            f.AddNumber("Data bits", 5, 8, () => s.DataBits, v => s.DataBits = v);
            f.AddChoice("Parity", (Parity[])Enum.GetValues(typeof(Parity)), () => s.Parity, v => s.Parity = v);
            // StopBits.None is not offered.
            f.AddChoice("Stop bits", new[] { StopBits.One, StopBits.OnePointFive, StopBits.Two }, () => s.StopBits, v => s.StopBits = v);
            f.AddText("TCP host", () => s.TcpServerHostName, v => s.TcpServerHostName = v.Trim());
            f.AddNumber("TCP port", 0, 65535, () => s.TcpServerPort, v => s.TcpServerPort = v);
            f.AddTextChoice("Linked printer", PrinterSettings.InstalledPrinters.Cast<string>(), () => s.LinkedPrinter, v => s.LinkedPrinter = v);
            f.AddCheck("Vehicle-on-scale sound", () => s.BeepSoundEnabled, v => s.BeepSoundEnabled = v);
            f.AddText("Sound file (in " + ScaleSettings.BeepSoundFolderName + ")", () => s.BeepSoundFileName, v => s.BeepSoundFileName = v.Trim());
            f.AddNumber("Vehicle on scale above (kg)", 0, 1000000, () => s.BeepSoundWeightThresholdInKg, v => s.BeepSoundWeightThresholdInKg = v);
            // An empty id comes first and stands for no light; the rest are the ids of the lights
            // listed now.
            var lightIds = new[] { string.Empty }.Concat(Settings.TrafficLights.Select(l => l.Id)).ToArray();
            // The empty id reads "(none)". Any other id shows the name of the light found by a
            // case-insensitive id lookup.
            Func<string, string> lightName = id => id == string.Empty ? "(none)" : NameOf(Settings.FindTrafficLight(id)?.Name);
            foreach (var dir in new[] { s.InboundSettings, s.OutboundSettings })
            {
                var d = dir;
                // Sets or clears only this direction's flag; e.g. unchecking Inbound on Inbound |
                // Outbound leaves Outbound.
                f.AddCheck(d.Direction.ToString(), () => s.ValidDirections.HasFlag(d.Direction),
                    v => s.ValidDirections = v ? s.ValidDirections | d.Direction : s.ValidDirections & ~d.Direction);
                // A null id loads as "(none)" but stays null unless another choice is made, since
                // an unchanged choice is not written. Picking "(none)" after a light stores an
                // empty id.
                f.AddChoice(d.Direction + ": light before the scale", lightIds, () => d.IdOfTrafficLightBeforeScale ?? string.Empty, v => d.IdOfTrafficLightBeforeScale = v, lightName);
                f.AddChoice(d.Direction + ": light after the scale", lightIds, () => d.IdOfTrafficLightAfterScale ?? string.Empty, v => d.IdOfTrafficLightAfterScale = v, lightName);
            }
            return f;
        }

        private static SettingFields LightFields(TrafficLightSettings l)
        {
            var f = new SettingFields();
            f.AddText("Name", () => l.Name, v => l.Name = v);
            // Host and port go in one text, as the label asks; the light's Validate judges it on
            // save.
            f.AddText("Controller address (host:port)", () => l.MoxaIoLogikSettings.IpAddr, v => l.MoxaIoLogikSettings.IpAddr = v.Trim());
            f.AddText("Red light relay", () => l.RedLightChannel, v => l.RedLightChannel = v.Trim());
            f.AddText("Green light relay", () => l.GreenLightChannel, v => l.GreenLightChannel = v.Trim());
            return f;
        }
    }
}
