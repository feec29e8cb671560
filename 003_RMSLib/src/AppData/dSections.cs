using System.Data;
using GenLib.Utils;

namespace RMSLib.AppData
{
    /// <summary>
    /// Dataset for sections in the appdata.
    /// The sections table is used to hide the dirver trip panel, unit trip panels not used in this rms site.
    /// Tables are load from the webservice when a user logs in.
    /// </summary>
    public class dSections : _base
    {
        public dSections()
        {
            TableIn = "sections";
            TableLocal = "sections";
            // Section numbers must be unique; a duplicate row from a load throws on add.
            DataTable.Columns[dSections.Fields.SectionNumber.ToString()].Unique = true;
        }

        public override string FieldName(int piNum)
        {
            return ((Fields)piNum).ToString();
        }

        public override void InitInFields()
        {
            FieldIn[Fields.SectionNumber] = "section_no";
            FieldIn[Fields.Description] = "description";
            FieldIn[Fields.FirstStop] = "first_stop";
        }

        public enum Fields
        {
            SectionNumber,
            Description,
            FirstStop
        }
    }
}
