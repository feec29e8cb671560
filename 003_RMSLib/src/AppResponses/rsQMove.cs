/*
 * Handles QMove by archiving the request queue, then marking this response processed.
 */
using GenLib.Threads;

namespace RMSLib.AppResponses
{
    /// <summary>
    /// Class to handle processing of the "QMove" response type
    /// </summary>
    public class rsQMove
    {
        public static void Process( QResponse pqr)
        {
            tQueue.ArchiveQueue();

            tQueue.ResponseProcessed(pqr.QueueId);
        }
    }
}
