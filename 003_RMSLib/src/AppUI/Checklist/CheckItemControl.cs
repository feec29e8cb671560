/*
 * Shows one checklist item as a row: its index, its label, and on the right either a tick box or
 * answer buttons. Callers set CheckItem, and optionally ColorScheme, before the control loads.
 * OnLoad applies the colours and calls UpdateView, which rebuilds the row from the item. Each
 * click handler writes straight into the CheckItem, either toggling IsChecked or setting a
 * ChoiceCheckItem's Answer, then calls UpdateView so the display is redrawn from the item.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using GenLib.UI;
using RMSLib.AppData;
using RMSLib.AppData.Checklist;
using RMSLib.Properties;

namespace RMSLib.AppUI.Checklist
{
    public partial class CheckItemControl : UserControl
    {
        /// <summary>
        /// Buttons that UpdateView creates for ChoiceCheckItem rows; each rebuild removes the
        /// listed buttons from Controls, unhooks them and disposes them before adding new ones.
        /// </summary>
        private readonly List<Button> m_choiceButtons = new List<Button>();

        public CheckItemControl()
        {
            InitializeComponent();

            ColorScheme = ColorScheme.Day;
        }

        public ColorScheme ColorScheme { get; set; }
        public CheckItem CheckItem { get; set; }

        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);

            // The scheme is applied first; UpdateView then reads ColorScheme again for the label
            // colour.
            ColorScheme.ApplyTo(this);
            UpdateView();
        }

        /// <summary>
        /// Rebuilds the row from CheckItem and does nothing while CheckItem is null; plain items
        /// keep the picture tick box, while ChoiceCheckItems drop it in favour of buttons.
        /// </summary>
        private void UpdateView()
        {
            if (CheckItem == null) return;
            labIndex.Text = CheckItem.Index.ToString();
            // Mandatory items get an asterisk, so item 4 shows as "4*".
            if (CheckItem.IsMandatory) labIndex.Text += "*";

            labLabel.Text = CheckItem.Label;
            // Checked items use the disabled text colour; unchecked ones use the normal button
            // text colour.
            if (CheckItem.IsChecked)
                labLabel.ForeColor = ColorScheme.WindowTextDisabled;
            else
                labLabel.ForeColor = ColorScheme.ButtonText;

            labAnswer.Visible = false;

            var choiceCheckItem = CheckItem as ChoiceCheckItem;
            if (choiceCheckItem == null)
            {
                picCheckbox.Image = CheckItem.IsChecked ? Resources.Checked_Checkbox : Resources.Unchecked_Checkbox;
                // Removing the handler before adding it keeps the label subscribed once however
                // often UpdateView runs, so one click toggles the item once.
                labLabel.Click -= picCheckbox_Click;
                labLabel.Click += picCheckbox_Click;
            }
            else
            {
                // Non-compact style: a single Select button opens CodeSelectorForm listing every
                // choice.
                if (!choiceCheckItem.CompactStyle)
                {
                    labAnswer.Visible = false;
                    Controls.Remove(picCheckbox);
                    foreach (var choiceButton in m_choiceButtons)
                    {
                        Controls.Remove(choiceButton);
                        choiceButton.Click -= OnChoiceButtonClicked;
                        choiceButton.Dispose();
                    }
                    // Unhooked here and hooked again below, so a click on the label opens the
                    // selector only once.
                    labLabel.Click -= OnChoiceSelectButtonClicked;

                    var selectButton = new Button();
                    // The button is 250 pixels wide and as tall as the client area; it reads
                    // "Select..." until an answer exists, then shows the answer's description.
                    selectButton.Size = new Size(250, ClientSize.Height);
                    if (choiceCheckItem.Answer == null)
                    {
                        selectButton.Text = "Select...";
                        selectButton.AutoSize = false;
                    }
                    else
                    {
                        selectButton.Text = choiceCheckItem.Answer.Description;
                        selectButton.AutoSize = true;
                    }
                    selectButton.Image = Resources.Edit;
                    selectButton.ImageAlign = ContentAlignment.MiddleRight;
                    selectButton.TextAlign = ContentAlignment.MiddleLeft;
                    selectButton.TextImageRelation = TextImageRelation.TextBeforeImage;
                    selectButton.FlatStyle = FlatStyle.Flat;
                    selectButton.Dock = DockStyle.Right;
                    selectButton.Click += OnChoiceSelectButtonClicked;
                    labLabel.Click += OnChoiceSelectButtonClicked;
                    selectButton.AutoSize = false;

                    m_choiceButtons.Add(selectButton);
                    Controls.Add(selectButton);
                }
                else
                {
                    Controls.Remove(picCheckbox);
                    foreach (var choiceButton in m_choiceButtons)
                    {
                        Controls.Remove(choiceButton);
                        choiceButton.Click -= OnChoiceButtonClicked;
                        choiceButton.Dispose();
                    }
                    // Compact style: one flat button per predefined choice, each tagged with its
                    // Code; the button equal to Answer gets the checked image and the others the
                    // unchecked one.
                    for (int i = 0; i < choiceCheckItem.PredefinedChoices.Count; i++)
                    {
                        var code = choiceCheckItem.PredefinedChoices[i];
                        var selectButton = new Button();
                        selectButton.Size = new Size(50, ClientSize.Height);
                        selectButton.Text = code.Description;
                        var isChecked = choiceCheckItem.Answer == code;
                        selectButton.Image = isChecked ? Resources.Checked_Checkbox : Resources.Unchecked_Checkbox;
                        selectButton.ImageAlign = ContentAlignment.MiddleLeft;
                        selectButton.TextAlign = ContentAlignment.MiddleLeft;
                        selectButton.TextImageRelation = TextImageRelation.ImageBeforeText;
                        selectButton.FlatStyle = FlatStyle.Flat;
                        selectButton.FlatAppearance.BorderSize = 0;
                        selectButton.FlatAppearance.BorderColor = selectButton.FlatAppearance.MouseOverBackColor;
                        selectButton.Dock = DockStyle.Right;

                        selectButton.Tag = code;
                        selectButton.Click += OnChoiceButtonClicked;
                        selectButton.AutoSize = true;
                        m_choiceButtons.Add(selectButton);
                        Controls.Add(selectButton);
                    }
                }
            }
        }

        /// <summary>
        /// Reads the Code stored in the clicked button's Tag, makes it the Answer and rebuilds,
        /// which moves the checked image to that button.
        /// </summary>
        private void OnChoiceButtonClicked(object sender, EventArgs e)
        {
            var button = (sender as Button);
            var code = (button.Tag as Code);
            (CheckItem as ChoiceCheckItem).Answer = code;
            UpdateView();
        }

        /// <summary>
        /// Opens a modal CodeSelectorForm preloaded with the item's label, choices and current
        /// answer; Answer changes only when the dialog returns OK.
        /// </summary>
        private void OnChoiceSelectButtonClicked(object sender, EventArgs e)
        {
            var checkItem = CheckItem as ChoiceCheckItem;
            var codeSelectorForm = new CodeSelectorForm();
            codeSelectorForm.Title = checkItem.Label;
            codeSelectorForm.ColorScheme = ColorScheme;
            codeSelectorForm.PredefinedCodes = checkItem.PredefinedChoices;
            codeSelectorForm.StartPosition = FormStartPosition.CenterParent;
            codeSelectorForm.SelectedCode = checkItem.Answer;
            if (codeSelectorForm.ShowDialog(this) == DialogResult.OK)
            {
                checkItem.Answer = codeSelectorForm.SelectedCode;
                UpdateView();
            }
            codeSelectorForm.Dispose();
        }

        /// <summary>
        /// Only plain items toggle IsChecked; for a ChoiceCheckItem the click just redraws the row.
        /// </summary>
        private void picCheckbox_Click(object sender, EventArgs e)
        {
            var choiceCheckItem = CheckItem as ChoiceCheckItem;
            if (choiceCheckItem == null)
            {
                CheckItem.IsChecked = !CheckItem.IsChecked;
            }
            UpdateView();
        }

        /// <summary>
        /// The label takes the scheme's mouse-down background while pressed and goes back to the
        /// control's BackColor on release.
        /// </summary>
        private void labLabel_MouseDown(object sender, MouseEventArgs e)
        {
            labLabel.BackColor = ColorScheme.ButtonMouseDownBackground;
        }
        private void labLabel_MouseUp(object sender, MouseEventArgs e)
        {
            labLabel.BackColor = BackColor;
        }
    }
}
