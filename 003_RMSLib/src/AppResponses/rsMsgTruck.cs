/*
 * Handles a dispatcher text message. The message is added to the message table with the current
 * local time, and is read aloud and shown when it is non-empty. The queue entry is then marked
 * processed and MessageReceived is raised for subscribers.
 */
using System;
using System.Data;
using GenLib.Threads;
using RMSLib.AppData;
using GenLib.Utils;
using Dalvaria.Mapping;




namespace RMSLib.AppResponses
{
    public class rsMsgTruck
    {
        public delegate void MessageReceivedDelegate();
        public static event MessageReceivedDelegate MessageReceived;

        public static void Process( QResponse pqr)
        {
            // Without a txt node nothing is stored; the queue entry is still marked processed.
            if (pqr.XmlData.GetXmlNode("out/txt") == null) 
            {
                tQueue.ResponseProcessed(pqr.QueueId);
                return;
            }

            var row = AppVars.dataMsgTruck.DataTable.NewRow();                
            row[dMsgTruck.Fields.DateTime.ToString()] = DateTime.Now.ToString();
            row[dMsgTruck.Fields.MsgText.ToString()] = pqr.XmlData.GetXmlNode("out/txt").InnerText;
            AppVars.dataMsgTruck.DataTable.Rows.Add(row);
            AppVars.dataMsgTruck.DataTable.AcceptChanges();

            var text = pqr.XmlData.GetXmlNode("out/txt").InnerText;

            // An empty text is still stored as a row but is neither spoken nor shown.
            if (!string.IsNullOrEmpty(text))
            {
                TextToSpeech.Speak("New Message from Dispatcher: " + text + ".\n");
                GenLib.ElvoRix.piMessage.Show(text, "Message from Dispatcher");
            }

            tQueue.ResponseProcessed(pqr.QueueId);

            if (MessageReceived != null)
            {
                MessageReceived();
            }

        }

    }
}
