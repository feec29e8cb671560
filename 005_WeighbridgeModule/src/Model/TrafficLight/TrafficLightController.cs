/*
 * Drives the traffic lights of one scale from that scale's weight alerts. Start finds the scale's
 * settings in Program.Settings by case-insensitive id, finds the scale through Device.Instance and
 * subscribes to its alert events. It then applies the scale's current state at once. A truck on
 * the scale turns both lights red for each valid direction; when it leaves, the light before the
 * scale turns green and the one after turns red. WhenTicketIsSaved turns the after-scale light
 * green for one direction. Lights whose id is not found are skipped, and TrafficLight reports its
 * own failures through LastError and ErrorOccurred. Stop undoes the subscriptions, and m_started
 * makes repeated Start or Stop calls do nothing.
 */
using System;
using System.Threading.Tasks;
using GenLib.Periphery.Scale;
using GenLib.Utils;

namespace WeighbridgeModule.Model.TrafficLight
{
    /// <summary>
    /// Monitors the inbound/outbound scale and turnes on/off the traffic lights.
    /// </summary>
     public class TrafficLightController
    {
        private static readonly string LogSource = "TrafficLightController";
        /// <summary>
        /// Set only after subscribing succeeds. If Start finds no scale it stays false, so a later
        /// Start retries and Stop does nothing.
        /// </summary>
        private bool m_started;

        public TrafficLightController(string scaleId)
        {
            if (string.IsNullOrWhiteSpace(scaleId))
            {
                throw new ArgumentNullException("ScaleId");
            }

            this.ScaleId = scaleId;
        }

        public string ScaleId { get; private set; }

        /// <summary>
        /// Cached by Start; the alert handlers and WhenTicketIsSaved dereference it, so Start must
        /// have resolved it first.
        /// </summary>
        private WeighbridgeModule.Config.Scale.ScaleSettings ScaleSettings { get; set; }

        public void Start()
        {
            if (this.m_started)
            {
                return;
            }

            // If no configured scale matches the id, Start throws InvalidOperationException.
            this.ScaleSettings = Program.Settings.Scales.Find(e => e.Id.Equals(this.ScaleId, StringComparison.OrdinalIgnoreCase));
            if (this.ScaleSettings == null)
            {
                throw new InvalidOperationException("ScaleSettings cannot be null.");
            }

            var scaleSettings = this.ScaleSettings;
            // When the device is missing, Start returns after a warning with m_started still
            // false, although ScaleSettings stays cached.
            var scale = Device.Instance.FindScale(scaleSettings.Id);
            if (scale == null)
            {
                Logger.Warn(LogSource, string.Format("unable to find a scale by id \"{0}\"", scaleSettings.Id));
                return;
            }

            scale.WeightAlertActivated += this.Scale_WeightAlertActivated;
            scale.WeightAlertDeactivated += this.Scale_WeightAlertDeactivated;

            // Calls a handler directly so that the lights match a truck already standing on the
            // scale; the handlers ignore sender and args, so null is passed.
            if (scale.WeightIsOverThreshold)
            {
                this.Scale_WeightAlertActivated(null, null);
            }
            else
            {
                this.Scale_WeightAlertDeactivated(null, null);
            }

            Logger.Info(LogSource, String.Format("Start monitoring scale \"{0}\", id: {1}", scale.Name, scale.Id));
            this.m_started = true;
        }

        public void Stop()
        {
            if (!this.m_started)
            {
                return;
            }

            var scaleSettings = this.ScaleSettings;
            var scale = Device.Instance.FindScale(scaleSettings.Id);
            if (scale != null)
            {
                // Stop relies on this helper, not on -=, to undo the two subscriptions made in
                // Start.
                EventHelper.RemoveAllEventHandlersdSubscribedBySubscriber(scale, this);
                Logger.Info(LogSource, string.Format("Stopped monitoring scale \"{0}\"", scale.Name));
            }

            this.m_started = false;
        }

        /// <summary>
        /// Being async void, this lets the scale's event call return at the first await, and
        /// exceptions are not handed back to the scale.
        /// </summary>
        private async void Scale_WeightAlertActivated(object sender, EventArgs e)
        {
            Logger.Info(LogSource, string.Format("(MAJOR-EVENT) Truck is on scale \"{0}\".", this.ScaleSettings.Name));
            var settings = this.ScaleSettings;
            // Inbound and Outbound are checked separately, so a scale valid in both directions
            // updates both sets of lights, inbound first.
            if (settings.ValidDirections.HasFlag(WeighbridgeModule.Config.Scale.ScaleDirection.Inbound))
            {
                await this.WhenTruckIsOnScale(settings.InboundSettings);
            }

            if (settings.ValidDirections.HasFlag(WeighbridgeModule.Config.Scale.ScaleDirection.Outbound))
            {
                await this.WhenTruckIsOnScale(settings.OutboundSettings);
            }
        }

        private async void Scale_WeightAlertDeactivated(object sender, EventArgs e)
        {
            Logger.Info(LogSource, string.Format("(MAJOR-EVENT) Truck is off scale \"{0}\".", this.ScaleSettings.Name));
            var settings = this.ScaleSettings;
            if (settings.ValidDirections.HasFlag(WeighbridgeModule.Config.Scale.ScaleDirection.Inbound))
            {
                await this.WhenTruckIsOffScale(settings.InboundSettings);
            }

            if (settings.ValidDirections.HasFlag(WeighbridgeModule.Config.Scale.ScaleDirection.Outbound))
            {
                await this.WhenTruckIsOffScale(settings.OutboundSettings);
            }
        }

        /// <summary>
        /// The string results of TurnRedAsync are ignored here.
        /// </summary>
        private async Task WhenTruckIsOnScale(WeighbridgeModule.Config.Scale.ScaleDirectionSettings dir)
        {
            var trafficLightBefore = Device.Instance.FindTrafficLight(dir.IdOfTrafficLightBeforeScale);
            if (trafficLightBefore != null)
            {
                await trafficLightBefore.TurnRedAsync();
            }

            var trafficLightAfter = Device.Instance.FindTrafficLight(dir.IdOfTrafficLightAfterScale);
            if (trafficLightAfter != null)
            {
                await trafficLightAfter.TurnRedAsync();
            }
        }

        /// <summary>
        /// Green before the scale lets the next truck drive on; the after-scale light stays red.
        /// </summary>
        private async Task WhenTruckIsOffScale(WeighbridgeModule.Config.Scale.ScaleDirectionSettings dir)
        {
            var trafficLightBefore = Device.Instance.FindTrafficLight(dir.IdOfTrafficLightBeforeScale);
            if (trafficLightBefore != null)
            {
                await trafficLightBefore.TurnGreenAsync();
            }

            var trafficLightAfter = Device.Instance.FindTrafficLight(dir.IdOfTrafficLightAfterScale);
            if (trafficLightAfter != null)
            {
                await trafficLightAfter.TurnRedAsync();
            }
        }

        /// <summary>
        /// For example, with ValidDirections set to Inbound, an Outbound call only logs and
        /// returns. A direction that is neither exactly Inbound nor exactly Outbound selects no
        /// settings and changes nothing.
        /// </summary>
        public async Task WhenTicketIsSaved(WeighbridgeModule.Config.Scale.ScaleDirection direction)
        {
            Logger.Info(LogSource, string.Format("Ticket is saved. Scale: \"{0}\", Direction: {1}", this.ScaleSettings.Name, direction));
            if (!this.ScaleSettings.ValidDirections.HasFlag(direction))
            {
                Logger.Info(LogSource, string.Format("Invalid direction: {0}", direction));
                return;
            }

            WeighbridgeModule.Config.Scale.ScaleDirectionSettings dirSettings = null;
            if (direction == WeighbridgeModule.Config.Scale.ScaleDirection.Inbound)
            {
                dirSettings = this.ScaleSettings.InboundSettings;
            }
            else if (direction == WeighbridgeModule.Config.Scale.ScaleDirection.Outbound)
            {
                dirSettings = this.ScaleSettings.OutboundSettings;
            }

            if (dirSettings != null)
            {
                // Only the after-scale light is released; the before-scale light is left as it is.
                var trafficLight = Device.Instance.FindTrafficLight(dirSettings.IdOfTrafficLightAfterScale);
                if (trafficLight != null)
                {
                    await trafficLight.TurnGreenAsync();
                }
            }
        }
     }    
}
