/*
 * Closes the upload session. Process restores the saved session and holds back new requests. It
 * then sends everything still queued, followed by an endq request. Once no request with a session
 * key remains, it waits for the server's ready reply and clears the session. The return value
 * tells the caller whether the session was closed.
 */
using System.Threading;
using GenLib.Threads;
using RMSLib.App;
using GenLib.Utils;
using System.Collections;

namespace RMSLib.AppResponses
{
    /// <summary>
    /// Class to handle processing of the "QUpload" response type
    /// </summary>
    public class rsQUpload
    {
        private static readonly string LogSource = "rsQUpload";

        /// <summary>
        /// This function ends the current session.
        /// </summary>
        public static bool Process(QResponse pqr)
        {
            aSession.Restore();

            // Abort if we don't have a session key
            if (string.IsNullOrEmpty(aSession.SessionKey))
            {
                // With no key there is nothing to close: the session and queue are cleared and
                // true is returned.
                aSession.Clear(true);
                aSession.SetQueue(true);
                tQueue.ClearQueue(true);
                return true;
            }

            // Removing the session key will merge all request into the
            // general queue. SendNextQueuedMessage will only process
            // request with no session key because it already knows the
            // header is gone.
            aSession.SetQueue(false);

            // Add a data end request at the end of the queue.
            // The data end request triggers an "ok" reply from the server
            // which is needed for the client to know that all data
            // has been transferred successfully and that it is safe to clear the session
            tQueue.AddRequest("endq", new Hashtable());
            
            // set block on requests to ensure that new requests do not get sent out after endq
            tQueue.AcceptNewRequests = false;

            tQueue.RemoveRequestsWithoutSessionKey();


            // Send all the remaining messages
            tQueue.SendQueue(true); // force send!!!!


            // Wait for the server to tell us we are "ready"
            bool bReady = false;

            // If requests with a session key are still queued after the send, the session is kept
            // and false is returned; AcceptNewRequests is reopened either way.
            if (tQueue.RequestCountWithSessionKey == 0)
            {
                bReady = true;
                WaitForServerReady();


                aSession.Clear(true);
                aSession.SetQueue(true);
            }
  

            // Restart the server queue now that we're 'naked' once more
            tQueue.AcceptNewRequests = true;

            // clear to process responses (new queue is now processing)
            return bReady;
        }

        /// <summary>
        /// Sends the queue and checks for a "ready" response up to five times, sleeping 10 seconds
        /// after each miss, about 50 seconds in all. It only logs the outcome, so Process clears
        /// the session whether or not ready arrived.
        /// </summary>
        private static void WaitForServerReady()
        {
            QResponse pqr = null;
            for (int i = 0; pqr == null && i < 5; i++)
            {
                Log.Add(string.Format("Waiting for server's \"ready\" response ({0} of 5 attempts).", i), LogSource);
                tQueue.SendQueue(true);
                pqr = tQueue.GetResponse("ready", false);
                if (pqr != null)
                    break;
                Thread.Sleep(10000); // 10 seconds
            }
            if (pqr == null)
            {
                Log.Add("Didn't get \"ready\" response from server.", LogSource);
                return;
            }

            Log.Add("Got \"ready\" response from server.", LogSource);
        }

    }
}
