/*
 * Handles the server's "clock" reply at login. The device does not change the system clock (the
 * operating system keeps its own time); the server's time is logged so a difference can be seen.
 */
using GenLib.Threads;
using GenLib.Utils;

namespace GenLib.Responses
{
    public class rsClock
    {
        public static void Process(QResponse pqr)
        {
            Log.Add("Server clock: " + (pqr.XmlDocument == null ? "" : pqr.XmlDocument.OuterXml), "Clock");
        }
    }
}
