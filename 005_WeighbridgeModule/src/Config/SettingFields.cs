/*
 * The rows of a settings panel: a two-column table of labels and controls, each control tied to the setting it
 * edits by a getter and a setter. LoadAll fills the controls from the settings and SaveAll writes them back. A
 * text left as it was is not written, so a setting that is null stays null. Each control is named after its
 * label.
 */
namespace WeighbridgeModule.Config
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Windows.Forms;

    internal class SettingFields : TableLayoutPanel
    {
        private readonly List<Action> m_loads = new List<Action>();
        private readonly List<Action> m_saves = new List<Action>();

        public SettingFields()
        {
            this.ColumnCount = 2;
            this.ColumnStyles.Add(new ColumnStyle(SizeType.Absolute, 210));
            this.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100));
            this.Dock = DockStyle.Top;
            this.AutoSize = true;
            this.AutoSizeMode = AutoSizeMode.GrowAndShrink;
            this.Padding = new Padding(4);
        }

        public T Add<T>(string label, T control, Action load, Action save) where T : Control
        {
            control.Name = label;
            control.Anchor = control is CheckBox ? AnchorStyles.Left : AnchorStyles.Left | AnchorStyles.Right;
            this.Controls.Add(new Label { Text = label, AutoSize = true, Anchor = AnchorStyles.Left }, 0, this.RowCount);
            this.Controls.Add(control, 1, this.RowCount);
            this.RowCount++;
            m_loads.Add(load);
            m_saves.Add(save);
            return control;
        }

        public TextBox AddText(string label, Func<string> get, Action<string> set)
        {
            var box = new TextBox();
            return Add(label, box, () => box.Text = get() ?? string.Empty, () => { if (box.Text != (get() ?? string.Empty)) set(box.Text); });
        }

        /// <summary>
        /// An editable combo box offering the given texts.
        /// </summary>
        public ComboBox AddTextChoice(string label, IEnumerable<string> choices, Func<string> get, Action<string> set)
        {
            var box = new ComboBox { DropDownStyle = ComboBoxStyle.DropDown };
            box.Items.AddRange(choices.Cast<object>().ToArray());
            return Add(label, box, () => box.Text = get() ?? string.Empty, () => { if (box.Text != (get() ?? string.Empty)) set(box.Text); });
        }

        /// <summary>
        /// A fixed list, shown through text when given; a value not in it shows nothing selected and is kept.
        /// </summary>
        public ComboBox AddChoice<T>(string label, IEnumerable<T> choices, Func<T> get, Action<T> set, Func<T, string> text = null)
        {
            var box = new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList };
            box.Items.AddRange(choices.Cast<object>().ToArray());
            if (text != null)
            {
                box.FormattingEnabled = true;
                box.Format += (s, e) => e.Value = text((T)e.ListItem);
            }
            return Add(label, box, () => box.SelectedItem = get(), () => { if (box.SelectedItem != null && !Equals(box.SelectedItem, get())) set((T)box.SelectedItem); });
        }

        public NumericUpDown AddNumber(string label, int min, int max, Func<int> get, Action<int> set)
        {
            var box = new NumericUpDown { Minimum = min, Maximum = max };
            return Add(label, box, () => box.Value = Math.Max(min, Math.Min(max, get())), () => set((int)box.Value));
        }

        public CheckBox AddCheck(string label, Func<bool> get, Action<bool> set)
        {
            var box = new CheckBox { AutoSize = true };
            return Add(label, box, () => box.Checked = get(), () => set(box.Checked));
        }

        public void LoadAll()
        {
            m_loads.ForEach(load => load());
        }

        public void SaveAll()
        {
            m_saves.ForEach(save => save());
        }
    }
}
