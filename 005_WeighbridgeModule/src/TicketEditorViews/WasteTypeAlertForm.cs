using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using WeighbridgeModule.Model;

namespace WeighbridgeModule.TicketEditorViews
{
    /// <summary>
    /// Shows a waste type's alert message and its questions, one list of options each; OK stores
    /// the chosen option of each question in its AnswerValue.
    /// </summary>
    public class WasteTypeAlertForm : Form
    {
        public string Title { get; set; }
        public string Message { get; set; }
        public List<Question> Questions { get; set; } = new List<Question>();

        private readonly FlowLayoutPanel _panel = new FlowLayoutPanel { Dock = DockStyle.Fill, FlowDirection = FlowDirection.TopDown, WrapContents = false, AutoScroll = true, Padding = new Padding(10) };
        private readonly List<ComboBox> _answers = new List<ComboBox>();

        public WasteTypeAlertForm()
        {
            Size = new Size(640, 480);
            StartPosition = FormStartPosition.CenterParent;
            var btnOk = new Button { Text = "OK", Dock = DockStyle.Bottom, Height = 32 };
            // Index i of _answers matches index i of Questions because OnLoad adds one combo per
            // question in the same order; each SelectedValue is the chosen option's Key, cast to
            // string.
            btnOk.Click += (s, e) => { for (int i = 0; i < _answers.Count; i++) Questions[i].AnswerValue = (string)_answers[i].SelectedValue; DialogResult = DialogResult.OK; };
            Controls.Add(_panel);
            Controls.Add(btnOk);
            AcceptButton = btnOk;
        }

        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
            Text = Title;
            // Labels wrap at this width and the combos are made as wide.
            int width = ClientSize.Width - 40;
            _panel.Controls.Add(new Label { Text = Message, AutoSize = true, MaximumSize = new Size(width, 0), ForeColor = Color.DarkRed });
            foreach (Question q in Questions)
            {
                _panel.Controls.Add(new Label { Text = q.Title, AutoSize = true, MaximumSize = new Size(width, 0), Margin = new Padding(3, 12, 3, 3) });
                var answer = new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList, Width = width, DisplayMember = "Value", ValueMember = "Key", DataSource = q.Options };
                _panel.Controls.Add(answer);
                // The combo is already in the panel, so it has the form's binding context and its
                // bound options when the stored answer is looked up by key.
                answer.SelectedValue = q.AnswerValue ?? string.Empty;
                _answers.Add(answer);
            }
        }
    }
}
