/*
 * Hands the server's queued replies to their handlers: every unprocessed reply (sent with the
 * queue or with a login) goes, oldest first, to the handler of its process name. Replies the login
 * itself reads ("login", "ready") are left to it. A handler that fails is logged and the next reply
 * is handled.
 */
using System;
using GenLib.Responses;
using GenLib.Threads;
using GenLib.Utils;
using RMSLib.AppResponses;

namespace RMSLib.App
{
    public class aResponses
    {
        private static readonly string LogSource = "aResponses";
        private static readonly object _oLock = new object();

        private static readonly string[] Processes = { "clock", "qupload", "qmove", "upgrade", "codes", "route", "stops", "job", "rjob", "msgtruck" };

        public static void Process()
        {
            lock (_oLock)
            {
                foreach (string sProcess in Processes)
                {
                    foreach (bool bSync in new[] { true, false })
                    {
                        QResponse qr;
                        while ((qr = tQueue.GetResponse(sProcess, bSync)) != null)
                        {
                            try
                            {
                                Handle(qr);
                            }
                            catch (Exception ex)
                            {
                                Log.Add(String.Format("Reply {0} ({1}) failed: {2}", qr.QueueId, qr.Process, ex), LogSource);
                            }
                        }
                    }
                }
            }
        }

        private static void Handle(QResponse pqr)
        {
            switch (pqr.Process)
            {
                case "clock": rsClock.Process(pqr); break;
                case "qupload": rsQUpload.Process(pqr); break;
                case "qmove": rsQMove.Process(pqr); break;
                case "upgrade":
                    string sError = "";
                    bool bLater = false;
                    rsUpgrade.Process(pqr, ref sError, ref bLater);
                    break;
                case "codes": rsCodes.Process(pqr); break;
                case "route": rsRoute.Process(pqr); break;
                case "stops": rsStops.Process(pqr); break;
                case "job": rsIncomingJobs.Process(pqr); break;
                case "rjob": rsRemoveJob.Process(pqr); break;
                case "msgtruck": rsMsgTruck.Process(pqr); break;
            }
        }
    }
}
