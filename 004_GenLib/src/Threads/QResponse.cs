namespace GenLib.Threads
{
    #region Using Directives
    using System;
    using System.Xml;
    using GenLib.Utils;
    #endregion

    /// <summary>
    ///  Queue response data access
    /// </summary>
    public class QResponse
    {
        #region Fields

        /// <summary>
        /// Tag for log entries about response XML that fails to parse.
        /// </summary>
        private static readonly string LogSource = "QResponse";
        /// <summary>
        /// Values in the response table's column order: queueid, process, acklevel, xmlstring, syn,
        /// processed. The array is used as given, not copied.
        /// </summary>
        private object[] _oData;

        #endregion

        /// <summary>
        /// Create a response object
        /// </summary>
        /// <param name="poData"></param>
        public QResponse(object[] poData)
        {
            _oData = poData;
        }

        #region Properties

        /// <summary>
        /// Queue ID of this response
        /// </summary>
        public string QueueId
        {
            get
            {
                return (string)_oData[0];
            }
        }

        /// <summary>
        /// Process of this response
        /// </summary>
        public string Process
        {
            get
            {
                return (string)_oData[1];
            }
        }

        /// <summary>
        /// Acknowledge request level of this response
        /// </summary>
        public int AckLevel
        {
            get
            {
                // Throws if the value is DBNull, for example in a row read from a file without an
                // acklevel.
                return (int)_oData[2];
            }
        }

        /// <summary>
        /// XML data of this response
        /// </summary>
        public XmlDocument XmlDocument
        {
            get
            {
                XmlDocument xdReturn = new XmlDocument();
                // External entities and DTDs are not resolved when the stored XML is loaded.
                xdReturn.XmlResolver = null;
                try
                {
                    // Reparsed on every access; callers that need it more than once should keep
                    // the result. Returns null when the XML is invalid.
                    xdReturn.LoadXml((string)_oData[3]);
                }
                catch (Exception e)
                {
                    Log.Add($"Invalid XML data in response: {e.Message}", LogSource);
                    return null;
                }
                return xdReturn;
            }
        }

        /// <summary>
        /// XML data of this request as an XmlLib object
        /// </summary>
        public XmlLib XmlData
        {
            get
            {
                XmlDocument xdReturn = new XmlDocument();
                xdReturn.XmlResolver = null;
                try
                {
                    xdReturn.LoadXml((string)_oData[3]);
                }
                catch (Exception e)
                {
                    Log.Add($"Invalid XML data in response: {e.Message}", LogSource);
                    return null;
                }
                return new XmlLib(xdReturn);
            }
        }

        /// <summary>
        /// Synchronous response flag of this reponse
        /// </summary>
        public bool Sync
        {
            get
            {
                // True for responses that came back from SyncRequest; these are not written to the
                // queue file.
                return (bool)_oData[4];
            }
        }

        #endregion
    }
}
