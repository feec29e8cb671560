/*
 * Holds one validation finding, made of its type, the field it concerns and a message. Only
 * Category can change after construction, and ValidationResult filters on it.
 */
using System;

namespace RMSLib.AppData
{
    /// <summary>
    /// Result of validation of an item.
    /// </summary>
    public class ValidationResultItem
    {
        /// <summary>
        /// Field name which the validation performed on.
        /// </summary>
        public readonly string FieldName;

        /// <summary>
        /// Error message if any.
        /// </summary>
        public readonly string ErrorMessage;

        /// <summary>
        /// Initializes a new ValidationResultItem with a Category, Error type, Field Name and Error message
        /// </summary>
        /// <param name="type">Type of the result of validation.</param>
        /// <param name="fieldName">Field name which the validation performed on.</param>
        /// <param name="errMsg">Error message if any</param>
        public ValidationResultItem(ValidationResultType type, string fieldName, string errMsg)
        {
            // ResultType is fixed here because it decides which list ValidationResult.Add puts the
            // item in. Category stays null until a caller sets it.
            ResultType = type;
            FieldName = fieldName;
            ErrorMessage = errMsg;
        }

        /// <summary>
        /// Gets or sets the category value which will be used when filtering.
        /// </summary>
        public string Category { get; set; }

        /// <summary>
        /// Gets the type of the result of validation.
        /// </summary>
        public ValidationResultType ResultType { get; private set; }
    }
}
