using GenLib.Utils;

namespace RMSLib.AppData
{
    /// <summary>
    /// The (rfid) dataset in the RMS webservice, the list of tags that the the web service
    /// returns to the application when a location is sent to the webservice, the webservice
    /// checks to see if the location has any corresponding tags assigned to this location and
    /// returns them.
    /// Fields are as per the protocol with the WS.
    /// </summary>
    public class dRfidTag : _base
    {
        public dRfidTag()
        {
            TableIn = "rfid";
            TableLocal = "rfid";
        }

        public override string FieldName(int piNum)
        {
            return ((Fields)piNum).ToString();
        }

        public struct FieldOut
        {
            public const string TagNum = "TagNum";
            public const string TagAntenna = "TagAntenna";
            public const string TimeUtc = "TimeUTC";
        }

        /// <summary>
        /// FieldName maps index to name; the order must match the tag table's columns.
        /// </summary>
        public enum Fields : int
        {
            TagNum = 0,
            TagAntenna,
            TimeUtc
        }
    }
}
