/*
 * Collects validation problems in two separate lists, one for errors and one for warnings, filled
 * through Add according to each item's ResultType. Reading is done through read-only views, status
 * flags, filtering by category or field name, and bulleted message text. Combine merges two
 * results into a new one and can drop items that match on category, field name and message. Every
 * query works on the live lists, so whatever has been added so far is reflected at once.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace RMSLib.AppData
{
    public class ValidationResult
    {
        /// <summary>
        /// Add alone sorts items into these two lists. An item whose ResultType is neither Error
        /// nor Warning is stored in neither.
        /// </summary>
        private List<ValidationResultItem> m_errors = new List<ValidationResultItem>();
        private List<ValidationResultItem> m_warnings = new List<ValidationResultItem>();

        public IReadOnlyList<ValidationResultItem> Errors
        {
            get { return m_errors.AsReadOnly(); }
        }

        public IReadOnlyList<ValidationResultItem> Warnings
        {
            get { return m_warnings.AsReadOnly(); }
        }

        /// <summary>
        /// Builds a new list on every call, errors first and then warnings. Callers get a snapshot
        /// that later Add calls do not change.
        /// </summary>
        public IReadOnlyList<ValidationResultItem> All
        {
            get
            {
                var items = new List<ValidationResultItem>();
                items.AddRange(m_errors);
                items.AddRange(m_warnings);
                return items.AsReadOnly();
            }
        }

        /// <summary>
        /// Matches Category with ordinal string equality, so an item whose Category was never set
        /// only matches a null argument. Each match goes back through Add, so it lands in the same
        /// error or warning list in the new result.
        /// </summary>
        public ValidationResult FilterByCategory(string category)
        {
            var result = new ValidationResult();
            foreach (var item in All)
            {
                if (item.Category == category)
                {
                    result.Add(item);
                }
            }
            return result;
        }

        /// <summary>
        /// Searches errors before warnings and returns the first match. It returns null when no
        /// item has that field name.
        /// </summary>
        public ValidationResultItem FindByFieldName(string name)
        {
            var item = m_errors.Find(e => e.FieldName == name);
            if (item != null)
            {
                return item;
            }
            return m_warnings.Find(e => e.FieldName == name);
        }

        /// <summary>
        /// Copies the items of both inputs into a new result, with a's items ahead of b's in each
        /// list. Neither input is changed.
        /// </summary>
        public static ValidationResult Combine(ValidationResult a, ValidationResult b, bool removeDuplicated = true)
        {
            var result = new ValidationResult();
            result.m_errors.AddRange(a.m_errors);
            result.m_errors.AddRange(b.m_errors);
            result.m_warnings.AddRange(a.m_warnings);
            result.m_warnings.AddRange(b.m_warnings);

            if (removeDuplicated)
            {
                result.m_errors = result.m_errors.Distinct(new ValidationResultItemComparer()).ToList();
                result.m_warnings = result.m_warnings.Distinct(new ValidationResultItemComparer()).ToList();
            }
            return result;
        }

        public ValidationResultItem Add(ValidationResultType type, string fieldName, string errMsg)
        {
            var r = new ValidationResultItem(type, fieldName, errMsg);
            return Add(r);
        }
        
        /// <summary>
        /// An item whose type is neither Error nor Warning is still returned, but it is not kept.
        /// </summary>
        public ValidationResultItem Add(ValidationResultItem item)
        {
            if (item == null) throw new System.ArgumentNullException("item");
            var resulType = item.ResultType;
            if (resulType == ValidationResultType.Error)
            {
                m_errors.Add(item);

            }
            else if (resulType == ValidationResultType.Warning)
            {
                m_warnings.Add(item);
            }
            return item;
        }

        public bool HasWarning
        {
            get
            {
                return m_warnings.Count > 0;
            }
        }

        public bool HasError
        {
            get
            {
                return m_errors.Count > 0;
            }
        }

        public bool AllGood
        {
            get { return !HasError && !HasWarning; }
        }



        /// <summary>
        /// Writes one line per error in the form "* message", in the order added. It returns an
        /// empty string when there are no errors.
        /// </summary>
        public string GetAllErrorMessages()
        {
            if (!HasError)
            {
                return string.Empty;
            }
            

            var sb = new StringBuilder();
            foreach (var err in m_errors)
            {
                sb.AppendFormat("* {0}", err.ErrorMessage);
                sb.AppendLine();
            }
            return sb.ToString();
        }

        public string GetAllWarningMessages()
        {
            if (!HasWarning)
            {
                return string.Empty;
            }

            var sb = new StringBuilder();
            foreach (var err in m_warnings)
            {
                sb.AppendFormat("* {0}", err.ErrorMessage);
                sb.AppendLine();
            }
            return sb.ToString();
        }

        /// <summary>
        /// Item equality compares Category, FieldName and ErrorMessage but ignores ResultType. That
        /// is enough for Combine, which removes duplicates within the error list and the warning
        /// list separately.
        /// </summary>
        private class ValidationResultItemComparer : IEqualityComparer<ValidationResultItem>
        {
            public bool Equals(ValidationResultItem x, ValidationResultItem y)
            {
                var isEqual = x.Category == y.Category
                    && x.FieldName == y.FieldName
                    && x.ErrorMessage == y.ErrorMessage;
                return isEqual;
            }

            public int GetHashCode(ValidationResultItem obj)
            {
                return (obj.Category ?? "").GetHashCode() ^ (obj.FieldName ?? "").GetHashCode() ^ (obj.ErrorMessage ?? "").GetHashCode();
            }
        }
    }



}
