/*
 * Turns GPS fixes from a vehicle terminal shell into location updates by following the shell
 * wrapper's connection status. When the wrapper reports Connected, the provider subscribes to the
 * GPSValueChanged event of the wrapper's current shell API. Each fix sets the status to Fixed and
 * is passed to UpdateLocation. Connect only asks the wrapper to connect to the configured address.
 * Disconnect only unsubscribes and marks the status Disconnected, leaving the wrapper's link
 * alone.
 */
using System;
using GenLib.Location;
using GenLib.Periphery;
using GenLib.Utils;
using MTData.Sys.GPS;

namespace GenLib.MTData
{
    public class MTDataLocationProvider : LocationProvider
    {
        private MTDataShellWrapper m_shellWrapper;
        /// <summary>
        /// The API instance currently subscribed to, kept so that handlers can be removed from that
        /// same instance after the wrapper exposes a new one.
        /// </summary>
        private global::MTData.Transport.PC.Shell.API.ShellAPI m_shellApi;
        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="shell"></param>
        public MTDataLocationProvider(MTDataShellWrapper shell)
        {
            // A null shell throws. Status tracking starts here, before Connect is ever called.
            if (shell == null)
                throw new ArgumentNullException("shell");
            m_shellWrapper = shell;
            m_shellWrapper.StatusChanged+=new EventHandler<StatusChangedEventArgs>(shellWrapper_StatusChanged);            
                      
        }

        /// <summary>
        /// Maps wrapper states to GPS states. Connected and Connecting both mean Searching until
        /// the first fix arrives, Disconnected unsubscribes, and ErrorOccured is mirrored. Other
        /// states are ignored.
        /// </summary>
        private void shellWrapper_StatusChanged(object sender, StatusChangedEventArgs e)
        {
            if (e.NewStatus == PeripheryDeviceStatus.Connected)
            {
                Status = GpsSensorStatus.Searching;
                HoockupEvents();
            }
            else if (e.NewStatus == PeripheryDeviceStatus.Connecting)
            {
                Status = GpsSensorStatus.Searching;
            }
            else if (e.NewStatus == PeripheryDeviceStatus.Disconnected)
            {
                Disconnect();
            }
            else if (e.NewStatus == PeripheryDeviceStatus.ErrorOccured)
            {
                Status = GpsSensorStatus.ErrorOccured;
            }
        }
        private void HoockupEvents()
        {
            // Handlers this provider left on the previous API are removed before subscribing
            // again, so repeated Connected reports do not stack duplicate handlers.
            if (m_shellApi != null)
            {
                EventHelper.RemoveAllEventHandlersdSubscribedBySubscriber(m_shellApi,this);
            }
            m_shellApi = m_shellWrapper.ShellApi;
            m_shellApi.GPSValueChanged += ShellApi_GPSValueChanged;
        }
        /// <summary>
        /// Unhook events.
        /// </summary>
        private void UnhookEvents()
        {
            if (m_shellApi != null)
            {
                EventHelper.RemoveAllEventHandlersdSubscribedBySubscriber(m_shellApi,this);               
            }

        }
        private void ShellApi_GPSValueChanged(object sender, GPRMCPosition position)
        {
            Status = GpsSensorStatus.Fixed;
            // The box gives signed degrees and decimal minutes (ddmm.mmmm); GpsPoint holds signed
            // decimal degrees. Speed, heading, satellite count and altitude are cast to decimal.
            var latitude=OpenNETCF.IO.Serial.GPS.Misc.FractionalToDecimalDegrees((decimal) position.Latitude.DegreesDecimalMinutes);
            var longitude=OpenNETCF.IO.Serial.GPS.Misc.FractionalToDecimalDegrees((decimal) position.Longitude.DegreesDecimalMinutes);
            UpdateLocation(true, latitude, longitude, (decimal)position.SpeedAsKmh,
                (decimal)position.Heading, (decimal)position.SatelliteCount, (decimal)position.Altitude, position.UTCDateTime);
        }
        public override void Connect()
        {
            m_shellWrapper.Connect(Config.Vars.MTDataShellAddress);            
        }
        
        public override void Disconnect()
        {
            UnhookEvents();    
            Status = GpsSensorStatus.Disconnected;
        }

    }
}
