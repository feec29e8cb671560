/*
 * Wraps a traffic light switch as a periphery device and tracks both the connection state and the
 * light colour. ConnectAsync creates the switch lazily from validated settings, then reads the
 * lights; Status becomes Connected only if that read returns no error. TurnGreenAsync and
 * TurnRedAsync go through SetLightStatusAsync. It refuses to act unless Status is Connected, sends
 * the command, then re-reads the lights. LightStatus therefore reflects what the device reports
 * rather than what was requested. Each operation returns an error string where null or empty means
 * success, and LastError keeps the latest one. Status changes, light changes and errors are raised
 * on the main thread through ThreadMarshaller.
 */
using System;
using System.Threading.Tasks;
using GenLib.Periphery;
using GenLib.Utils;
using WeighbridgeModule.Config.TrafficLight;
using WeighbridgeModule.Service.TrafficLight.MoxaIoLogik;

namespace WeighbridgeModule.Model.TrafficLight
{
    public class TrafficLight : IPeripheryDevice
    {
        private static readonly string LogSource = "TrafficLight";

        /// <summary>
        /// Null until InitLightSwitch validates the settings successfully; Disconnect resets it to
        /// null, so the next connect validates and builds a new switch.
        /// </summary>
        private ITrafficLightSwitch m_lightSwitch;
        /// <summary>
        /// Starts as NotConnected and changes only through the Status setter, which raises
        /// StatusChanged.
        /// </summary>
        private PeripheryDeviceStatus m_status = PeripheryDeviceStatus.NotConnected;

        /// <summary>
        /// The switch is not created here; creation waits for the first ConnectAsync or
        /// GetCurrentStatusAsync call.
        /// </summary>
        public TrafficLight(TrafficLightSettings settings)
        {
            if (settings == null)
            {
                throw new ArgumentNullException("settings");
            }

            this.Settings = settings;
        }

        /// <summary>
        /// Unlike Disconnect, this leaves Status and the switch field unchanged.
        /// </summary>
        public void Dispose()
        {
            if (this.m_lightSwitch != null)
            {
                this.m_lightSwitch.Dispose();
            }
        }

        public string Id
        {
            get { return this.Settings.Id; }
        }

        public string Name
        {
            get { return this.Settings.Name; }
        }

        public TrafficLightSettings Settings { get; private set; }
        /// <summary>
        /// Written only by GetCurrentStatusAsync from the switch's reply; sending a command never
        /// sets it directly.
        /// </summary>
        public TrafficLightStatus LightStatus { get; private set; }

        #region Methods 

        public async Task<string> TurnGreenAsync()
        {
            return await this.SetLightStatusAsync(TrafficLightStatus.Green);
        }

        public async Task<string> TurnRedAsync()
        {
            return await this.SetLightStatusAsync(TrafficLightStatus.Red);
        }

        /// <summary>
        /// Toggles between Red and Green. For any other LightStatus it returns null without
        /// touching the switch, which looks the same as success to the caller.
        /// </summary>
        public async Task<string> Trigger()
        {
            if (this.LightStatus == TrafficLightStatus.Red)
            {
                return await this.TurnGreenAsync();
            }
            else if (this.LightStatus == TrafficLightStatus.Green)
            {
                return await this.TurnRedAsync();
            }
            else
            {
                return null;
            }
        }

        private async Task<string> SetLightStatusAsync(TrafficLightStatus status)
        {
            // Commands are refused while Connecting, so nothing can switch the lights during
            // ConnectAsync's initial read.
            if (this.Status != PeripheryDeviceStatus.Connected)
            {
                return "Not yet connected";
            }

            Logger.Info(LogSource, string.Format("(MAJOR-EVENT) Setting traffic light \"{0}\" to {1}...", this.Name, status));
            string errorMsg = null;
            // A status other than Red or Green sends no command and leaves errorMsg null, so only
            // a status read follows.
            if (status == TrafficLightStatus.Red)
            {
                errorMsg = await this.m_lightSwitch.TurnRedAsync();
            }
            else if (status == TrafficLightStatus.Green)
            {
                errorMsg = await this.m_lightSwitch.TurnGreenAsync();
            }

            // When the command fails, the status read is skipped and LightStatus keeps its
            // previous value.
            if (!string.IsNullOrEmpty(errorMsg))
            {
                this.OnErrorOccurred(errorMsg);
                return errorMsg;
            }

            return await this.GetCurrentStatusAsync();
        }

        /// <summary>
        /// Has no Connected check, because ConnectAsync calls it while Status is still Connecting.
        /// </summary>
        public async Task<string> GetCurrentStatusAsync()
        {
            // Creates the switch lazily; if the settings are invalid it stays null and the
            // validation error is returned instead.
            var initError = this.InitLightSwitch();
            if (!string.IsNullOrEmpty(initError))
            {
                this.LastError = initError;
                return initError;
            }

            Logger.Info(LogSource, string.Format("Getting current status of the lights..."));
            var result = await this.m_lightSwitch.GetCurrentStatusAsync();

            // The change event fires only when the reported colour differs, so repeated reads of
            // the same colour raise nothing.
            if (this.LightStatus != result.LightStatus)
            {
                this.LightStatus = result.LightStatus;
                this.OnLigthStatusChanged();
            }

            // Every read overwrites LastError, so a successful read clears an earlier error.
            this.LastError = result.ErrorMessage;
            return result.ErrorMessage;
        }
        
        public string LastError { get; private set; }         

        #endregion Methods

        #region Events

        private void OnLigthStatusChanged()
        {
            Logger.Info(LogSource, string.Format("Traffic light \"{0}\" changed to {1}.", this.Name, this.LightStatus));
            // Handlers run on the main thread, so subscribers can touch UI state directly.
            ThreadMarshaller.InvokeOnMainThread(LigthStatusChanged, this, EventArgs.Empty);
        }

        public event EventHandler LigthStatusChanged;
        #endregion Events

        #region IPeripheryDevice

        public PeripheryDeviceStatus Status
        {
            get { return this.m_status; }
            // Assigning the current value does nothing, so StatusChanged reports only real
            // transitions and carries the old and new values.
            protected set
            {
                if (value == this.m_status)
                {
                    return;
                }

                var oldValue = this.m_status;
                this.m_status = value;
                ThreadMarshaller.InvokeOnMainThread(StatusChanged, this, new StatusChangedEventArgs(oldValue, this.m_status));
            }
        }

        /// <summary>
        /// Returns null when a switch already exists or has just been created, and the validation
        /// message otherwise. Validation runs only while no switch exists.
        /// </summary>
        private string InitLightSwitch()
        {
            if (this.m_lightSwitch != null)
            {
                return null;
            }

            Logger.Info(LogSource, "Initing light switch...");
            var errorMsg = this.Settings.Validate();
            if (!string.IsNullOrEmpty(errorMsg))
            {
                Logger.Error(LogSource, string.Format("Failed to init light switch: {0}", errorMsg));
            }
            else
            {
                this.m_lightSwitch = new MoxaTrafficLightSwitch(this.Settings);
            }

            return errorMsg;
        }

        public event EventHandler<StatusChangedEventArgs> StatusChanged;
        public event EventHandler<System.IO.ErrorEventArgs> ErrorOccurred;

        private void OnErrorOccurred(string error)
        {
            Logger.Error(LogSource, string.Format("Error occurred: \"{0}\".", error));
            this.LastError = error;
            // The message is wrapped in an ApplicationException so that it fits
            // System.IO.ErrorEventArgs.
            var e = new System.IO.ErrorEventArgs(new System.ApplicationException(error));            
            ThreadMarshaller.InvokeOnMainThread(this.ErrorOccurred, this, e);
        }

        #region Connection

        public async Task ConnectAsync()
        {
            // The result is ignored here; GetCurrentStatusAsync calls InitLightSwitch again and
            // returns any validation error, which then takes the NotConnected branch.
            this.InitLightSwitch();

            Logger.Info(LogSource, string.Format("Connecting to \"{0}\"...", this.Name));
            this.Status = PeripheryDeviceStatus.Connecting;
            var errorMsg = await this.GetCurrentStatusAsync();
            if (string.IsNullOrEmpty(errorMsg))
            {
                this.Status = PeripheryDeviceStatus.Connected;
                Logger.Info(LogSource, string.Format("Connected to \"{0}\".", this.Name));
            }
            else
            {
                this.Status = PeripheryDeviceStatus.NotConnected;
                this.OnErrorOccurred(errorMsg);
            }

            this.LastError = errorMsg;
        }

        /// <summary>
        /// Blocking wrapper that runs ConnectAsync on the thread pool and waits; an exception
        /// thrown there reaches the caller wrapped in an AggregateException by Wait.
        /// </summary>
        public void Connect()
        {
            var t = Task.Run(() => this.ConnectAsync());
            t.Wait();
        }

        /// <summary>
        /// Raises StatusChanged twice, first for Disconnecting and then for NotConnected, even if
        /// the light was never connected.
        /// </summary>
        public void Disconnect()
        {
            Logger.Info(LogSource, string.Format("Disconnecting \"{0}\"...", this.Name));
            this.Status = PeripheryDeviceStatus.Disconnecting;
            if (this.m_lightSwitch != null)
            {
                this.m_lightSwitch.Dispose();
                this.m_lightSwitch = null;
            }

            this.Status = PeripheryDeviceStatus.NotConnected;
            Logger.Info(LogSource, string.Format("Disconnected \"{0}\".", this.Name));
        }

        #endregion Connection

        #endregion IPeripheryDevice
    }
}
