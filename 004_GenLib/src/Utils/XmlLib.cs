/*
 * Reads the queue server's XML replies: nodes by XPath from the document, attributes of the root
 * element or of any node (a missing attribute reads as ""), and an element turned into a
 * DataTable of string columns. A table element holds one row element per row, and each row's
 * values are its attributes and the text of its leaf child elements; an element whose children are
 * all distinct leaf elements without attributes, or an element with attributes but no child
 * elements, is read as a table of that one row. The table is named after the element.
 */
using System.Collections.Generic;
using System.Data;
using System.Xml;

namespace GenLib.Utils
{
    public class XmlLib
    {
        readonly XmlDocument m_document;

        public XmlLib(XmlDocument document)
        {
            m_document = document;
        }

        /// <summary>
        /// First node matching the XPath, evaluated from the document (so "out/stoplist" starts at
        /// the root element "out"). Null when nothing matches or there is no document.
        /// </summary>
        public XmlNode GetXmlNode(string xpath)
        {
            if (m_document == null || string.IsNullOrEmpty(xpath)) return null;
            return m_document.SelectSingleNode(xpath);
        }

        /// <summary>
        /// Attribute of the document's root element; "" when it is missing.
        /// </summary>
        public string GetXmlAttribute(string name)
        {
            return GetXmlAttribute(name, m_document == null ? null : m_document.DocumentElement);
        }

        /// <summary>
        /// Attribute of node; "" when the node or the attribute is missing.
        /// </summary>
        public static string GetXmlAttribute(string name, XmlNode node)
        {
            if (node == null || node.Attributes == null || string.IsNullOrEmpty(name)) return string.Empty;
            XmlAttribute attr = node.Attributes[name];
            return attr == null ? string.Empty : attr.Value;
        }

        /// <summary>
        /// The element as a table (see the file header); columns are strings defaulting to "", in
        /// order of first appearance. Null for a null node or one that is not an element.
        /// </summary>
        public static DataTable XmlNodeToDataTable(XmlNode node)
        {
            var element = node as XmlElement;
            if (element == null) return null;

            List<XmlElement> children = ChildElements(element);
            var records = new List<List<KeyValuePair<string, string>>>();
            if (children.Count == 0)
            {
                if (HasValueAttributes(element)) records.Add(ReadRecord(element));
            }
            else if (IsSingleRecord(element, children))
            {
                records.Add(ReadRecord(element));
            }
            else
            {
                foreach (XmlElement row in children) records.Add(ReadRecord(row));
            }

            var table = new DataTable(element.Name);
            foreach (List<KeyValuePair<string, string>> record in records)
            {
                foreach (KeyValuePair<string, string> v in record)
                {
                    if (!table.Columns.Contains(v.Key))
                        table.Columns.Add(new DataColumn(v.Key, typeof(string)) { DefaultValue = string.Empty });
                }
            }
            foreach (List<KeyValuePair<string, string>> record in records)
            {
                DataRow row = table.NewRow();
                foreach (KeyValuePair<string, string> v in record) row[v.Key] = v.Value;
                table.Rows.Add(row);
            }

            table.AcceptChanges();
            return table;
        }

        static bool IsNamespaceDeclaration(XmlAttribute a)
        {
            return a.Name == "xmlns" || a.Prefix == "xmlns";
        }

        static bool HasValueAttributes(XmlElement element)
        {
            foreach (XmlAttribute a in element.Attributes)
            {
                if (!IsNamespaceDeclaration(a)) return true;
            }
            return false;
        }

        static List<XmlElement> ChildElements(XmlElement element)
        {
            var list = new List<XmlElement>();
            foreach (XmlNode child in element.ChildNodes)
            {
                var e = child as XmlElement;
                if (e != null) list.Add(e);
            }
            return list;
        }

        /// <summary>
        /// True when the element is itself one record written as field elements: no attributes,
        /// and children that are leaf elements without attributes and with distinct names.
        /// </summary>
        static bool IsSingleRecord(XmlElement element, List<XmlElement> children)
        {
            if (HasValueAttributes(element)) return false;
            var names = new HashSet<string>();
            foreach (XmlElement c in children)
            {
                if (HasValueAttributes(c) || ChildElements(c).Count > 0 || !names.Add(c.Name)) return false;
            }
            return true;
        }

        /// <summary>
        /// Name/value pairs of one record: its attributes, then its leaf child elements' text.
        /// A bare &lt;item&gt;text&lt;/item&gt; record gives one pair named after the element.
        /// </summary>
        static List<KeyValuePair<string, string>> ReadRecord(XmlElement record)
        {
            var values = new List<KeyValuePair<string, string>>();
            foreach (XmlAttribute a in record.Attributes)
            {
                // Namespace declarations are not values.
                if (IsNamespaceDeclaration(a)) continue;
                values.Add(new KeyValuePair<string, string>(a.Name, a.Value));
            }

            List<XmlElement> fields = ChildElements(record);
            if (fields.Count == 0 && !HasValueAttributes(record))
            {
                values.Add(new KeyValuePair<string, string>(record.Name, record.InnerText));
            }
            foreach (XmlElement f in fields)
            {
                if (ChildElements(f).Count == 0)
                {
                    values.Add(new KeyValuePair<string, string>(f.Name, f.InnerText));
                }
            }
            return values;
        }
    }
}
