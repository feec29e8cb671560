/*
 * Defines two specialised checklist items, each with its own Validate rule. A choice item is
 * answered by choosing a predefined code or by entering custom text. A numeric item validates a
 * text value as a number, optionally required to be positive or an integer.
 */
using System;
using System.Collections.Generic;


namespace RMSLib.AppData.Checklist
{
    [Serializable]
    public class ChoiceCheckItem : CheckItem
    {
        Code m_answer;

        List<Code> m_predefinedChoices = new List<Code>();

        public ChoiceCheckItem()
        {
        }

        public ChoiceCheckItem(string id, string label)
            : base(id, label)
        {
        }

        public ChoiceCheckItem(string id, string label, List<Code> predefinedChoices)
            : base(id, label)
        {
            // A null or empty list leaves the item with no choices, and the given list is copied
            // rather than kept.
            if (predefinedChoices != null && predefinedChoices.Count > 0)
            {
                m_predefinedChoices.AddRange(predefinedChoices);
            }
        }

        public bool CompactStyle { get; set; }

        public List<Code> PredefinedChoices
        {
            get { return m_predefinedChoices; }
        }

        /// <summary>
        /// Setting an answer marks the item as checked, which raises CheckStatusChanged. Setting it
        /// back to null does not clear the check.
        /// </summary>
        public Code Answer
        {
            get { return m_answer; }
            set
            {
                m_answer = value;
                if (m_answer != null)
                {
                    this.IsChecked = true;
                }
            }
        }

        public bool AllowCustomText { get; set; }
        public string CustomText { get; set; }


        /// <summary>
        /// Only mandatory items can fail, and Enabled and IsChecked are not consulted. A non-empty
        /// CustomText satisfies the check even when AllowCustomText is false.
        /// </summary>
        public override ValidationResult Validate()
        {
            var result = new ValidationResult();
            if (IsMandatory)
            {
                if (Answer == null && string.IsNullOrEmpty(CustomText))
                {
                    result.Add(ValidationResultType.Error, Label, string.Format("Please check \"{0}\"", Label));
                }
            }

            return result;
            
        }
    }


    [Serializable]
    public class NumericCheckItem : CheckItem
    {
        public NumericCheckItem()
        {
        }

        public NumericCheckItem(string id, string label):base(id, label)
        {

        }

        public bool MustBeInteger { get; set; }

        public bool MustBePositive { get; set; }

        public string Value { get; set; }
        /// <summary>
        /// IsMandatory and Enabled are ignored, so an empty Value always fails the parse. The
        /// integer check runs last and replaces any earlier message. For example, "-2.5" with both
        /// flags set first gets the positive-number message and ends with the integer message.
        /// </summary>
        public override ValidationResult Validate()
        {
            string errorMessage =null;

            float v;
            if (!float.TryParse(this.Value, out v))
            {
                errorMessage = "Invalid numeric format.";
            }
            else
            {

                if (v < 0 && MustBePositive)
                {
                    errorMessage = "Please provide a positive number.";
                }
            }

            int i;
            if (MustBeInteger)
            {
                if (!int.TryParse(this.Value, out i))
                {
                    errorMessage = "Invalid numeric format (must be an integer).";
                }
            }

            var r = new ValidationResult();
            if (errorMessage != null)
            {
                r.Add(ValidationResultType.Error, Label, errorMessage);
            }
            return r;
        }
    }
}
