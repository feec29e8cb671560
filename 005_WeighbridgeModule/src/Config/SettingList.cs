/*
 * A list of settings items with the selected item's fields beside it: a ListBox with Add/Remove buttons on the
 * left, and on the right the fields FieldsFor builds for the selected item. Showing another item first writes
 * the shown fields into their item. Save writes the shown fields and, when validating, shows the first item
 * Validate finds fault with and returns that message.
 */
namespace WeighbridgeModule.Config
{
    using System;
    using System.Collections;
    using System.Windows.Forms;

    internal class SettingList : Panel
    {
        private readonly ListBox m_list = new ListBox { Dock = DockStyle.Fill, IntegralHeight = false };
        private readonly FlowLayoutPanel m_buttons = new FlowLayoutPanel { Dock = DockStyle.Bottom, AutoSize = true };
        private readonly Panel m_details = new Panel { Dock = DockStyle.Fill, AutoScroll = true };
        private SettingFields m_fields;
        private object m_shown;
        private bool m_filling;

        public SettingList(string title)
        {
            this.Name = title;
            var left = new Panel { Dock = DockStyle.Left, Width = 200 };
            left.Controls.Add(m_list);
            left.Controls.Add(m_buttons);
            left.Controls.Add(new Label { Text = title, Dock = DockStyle.Top });
            this.Controls.Add(m_details);
            this.Controls.Add(left);
            m_list.SelectedIndexChanged += (s, e) => { if (!m_filling) ShowItem(m_list.SelectedIndex); };
            NewButton("Remove", () => { if (m_shown != null) { Items.Remove(m_shown); m_shown = null; Fill(null); } });
        }

        public IList Items { get; set; }
        public Func<object, string> Describe { get; set; }
        public Func<object, SettingFields> FieldsFor { get; set; }
        public Func<object, string> Validate { get; set; }

        /// <summary>
        /// Raised when the list has been filled again: loaded, or an item added or removed.
        /// </summary>
        public event EventHandler ItemsChanged;

        /// <summary>
        /// Adds a button, before Remove, that appends create() to the list and shows it.
        /// </summary>
        public void AddButton(string text, Func<object> create)
        {
            var button = NewButton(text, () =>
            {
                SaveShown();
                var item = create();
                Items.Add(item);
                Fill(item);
            });
            m_buttons.Controls.SetChildIndex(button, m_buttons.Controls.Count - 2);
        }

        private Button NewButton(string text, Action click)
        {
            var button = new Button { Text = text, Name = text, AutoSize = true };
            button.Click += (s, e) => click();
            m_buttons.Controls.Add(button);
            return button;
        }

        public void LoadList()
        {
            m_shown = null;
            Fill(null);
        }

        /// <summary>
        /// Null when every item is valid (or validate is false), otherwise the message of the first invalid item.
        /// </summary>
        public string Save(bool validate)
        {
            SaveShown();
            for (int i = 0; validate && Validate != null && i < Items.Count; i++)
            {
                string error = Validate(Items[i]);
                if (error != null)
                {
                    ShowItem(i);
                    return error;
                }
            }
            return null;
        }

        private void Fill(object select)
        {
            m_filling = true;
            m_list.Items.Clear();
            foreach (var item in Items)
                m_list.Items.Add(Describe(item));
            m_filling = false;
            ShowItem(select != null ? Items.IndexOf(select) : Items.Count > 0 ? 0 : -1);
            ItemsChanged?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Builds the shown item's fields again, e.g. when the choices they offer have changed.
        /// </summary>
        public void ShowAgain()
        {
            ShowItem(m_list.SelectedIndex);
        }

        private void ShowItem(int index)
        {
            SaveShown();
            m_shown = index >= 0 ? Items[index] : null;
            m_details.Controls.Clear();
            m_fields?.Dispose();
            m_fields = m_shown == null ? null : FieldsFor(m_shown);
            if (m_fields != null)
            {
                m_details.Controls.Add(m_fields);
                m_details.AutoScrollMinSize = new System.Drawing.Size(0, m_fields.PreferredSize.Height);
                m_fields.LoadAll();
            }
            m_filling = true;
            m_list.SelectedIndex = index;
            m_filling = false;
        }

        private void SaveShown()
        {
            int index = m_shown == null ? -1 : Items.IndexOf(m_shown);
            if (index < 0) return;
            m_fields.SaveAll();
            m_filling = true;
            if (!Equals(m_list.Items[index], Describe(m_shown)))
                m_list.Items[index] = Describe(m_shown);
            m_filling = false;
        }
    }
}
