/*
 * Stores a Codes response: the whole document goes into dStaticList with its NewCRC attribute, the
 * list is saved, and only then is the queue entry marked processed.
 */
using System.Xml;
using GenLib.Threads;
using GenLib.Utils;
using RMSLib.AppData;




namespace RMSLib.AppResponses
{
    /// <summary>
    /// Class to handle processing of the "Codes" response type
    /// </summary>
    public class rsCodes
    {
        public static void Process( QResponse pqr)
        {
            Logger.Info("rsCodes", string.Format("Processing codes message (id={0}).", pqr.QueueId));
            dStaticList.Set(pqr.XmlDocument, pqr.XmlData.GetXmlAttribute("NewCRC"));
            dStaticList.Save();

            tQueue.ResponseProcessed(pqr.QueueId);
        }
    }
}
