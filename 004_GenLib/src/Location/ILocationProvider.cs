/*
 * Internal contract for a position source: sends positions through LocationUpdated, exposes raw
 * and calibrated points, and reports movement through IsStopped, StartMoving and Stopped.
 */
using System;

namespace GenLib.Location
{
    interface ILocationProvider
    {
        /// <summary>
        /// Occurs when new position for device has been received.
        /// </summary>
        event EventHandler<LocationEventArgs> LocationUpdated;
        GpsPoint Location { get; }
        GpsPoint GpsPosCalibrated { get;  }

        bool IsStopped { get; }
        event EventHandler StartMoving;
        event EventHandler Stopped;
    }
}
