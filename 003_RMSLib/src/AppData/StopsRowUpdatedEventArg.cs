/*
 * Carries the stop row that changed to handlers of a stop-updated event.
 */
using System;

namespace RMSLib.AppData
{
    public class StopsRowUpdatedEventArg : EventArgs
    {
        public readonly dStopsRow StopsRow;

        public StopsRowUpdatedEventArg(dStopsRow stop)
        {
            this.StopsRow = stop;
        }
    }
}
