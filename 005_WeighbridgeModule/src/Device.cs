/*
 * Keeps one process-wide set of weighbridge hardware objects (scales, cameras, payment terminals,
 * traffic lights and one light controller per scale), builds them from the Settings property and
 * tears them down again. ConnectAll first disconnects everything, then connects scales, cameras,
 * POS terminals and traffic lights in that order. Scales must come before traffic lights because
 * the light controllers are made from the scale list as it stands. Settings must be assigned
 * before any connect or create method runs, because they dereference it directly. DisconnectAll
 * undoes the steps in reverse, and Dispose only calls it.
 */
using GenLib.Camera;
using GenLib.Configuration;
using GenLib.Periphery.DataSource;
using GenLib.Periphery.Scale;
using GenLib.Utils;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.IO.Ports;
using System.Linq;
using System.Threading.Tasks;
using WeighbridgeModule.Config;
using WeighbridgeModule.Config.PaymentTerminal;
using WeighbridgeModule.Config.Scale;
using WeighbridgeModule.Model.PaymentTerminal;
using WeighbridgeModule.Model.PaymentTerminal.PCEFTPOS;
using WeighbridgeModule.Model.PaymentTerminal.SmartPay;
using WeighbridgeModule.Model.TrafficLight;
using WeighbridgeModule.Utils;

namespace WeighbridgeModule
{
    //Host device runtime status
    internal class Device : IDisposable
    {
        private static readonly string LogSource = "Device";

        /// <summary>
        /// Created eagerly when the class is first used; with the private constructor this is the
        /// only instance, so Instance and this always refer to the same object.
        /// </summary>
        private static Device _instance = new Device();

        private List<ScaleDevice> _scales = new List<ScaleDevice>();
        private List<CameraBase> _cameras = new List<CameraBase>();
        private List<IPaymentTerminal> _posTerminals = new List<IPaymentTerminal>();
        private List<TrafficLight> _trafficLights = new List<TrafficLight>();
        /// <summary>
        /// Holds one entry per scale in _scales, each tied to its scale by Id;
        /// UpdateTrafficLightWhenTicketIsSaved looks controllers up by that Id.
        /// </summary>
        private List<TrafficLightController> _trafficLightControllers = new List<TrafficLightController>();

        private Device()
        { }

        public static Device Instance
        {
            get { return _instance; }
        }

        public Settings Settings { get; set; }

        #region Scales
        /// <summary>
        /// Returns the live list, not a copy, so anything a caller adds or removes is also what
        /// DisconnectScales later disconnects and disposes.
        /// </summary>
        public List<ScaleDevice> Scales
        {
            get { return _scales; }
        }

        /// <summary>
        /// Disconnecting first means repeated calls never leave duplicate devices in the lists,
        /// since the connect methods append without checking for existing entries.
        /// </summary>
        public void ConnectAll()
        {
            DisconnectAll();

            ConnectScales();
            ConnectCameras();
            ConnectPosTerminals();
            ConnectTrafficLights();
        }

        /// <summary>
        /// Returns the first scale whose Id matches ignoring case, or null when none does.
        /// </summary>
        public ScaleDevice FindScale(string id)
        {
            return _scales.Find((e) => { return e.Id.Equals(id, StringComparison.OrdinalIgnoreCase); });
        }

        /// <summary>
        /// Builds a scale and its data provider but does not connect it; ConnectScales adds it to
        /// the list and connects it. It returns null for type None or an unknown provider type, and
        /// throws ApplicationException for a scale type it has no case for.
        /// </summary>
        public ScaleDevice CreateScale(ScaleSettings settings)
        {
            string desc = string.Format("Scale \"{0}\", Type:{1}, Connection: {2}, Id: {3}", settings.Name, settings.TypeOfScale, settings.GetConnDesc(), settings.Id);

            // Checked before any data provider is built, so a disabled scale creates no port or
            // socket object.
            if (settings.TypeOfScale == ScaleType.None)
            {
                Logger.Info(LogSource, string.Format("Skipping scale type: {0}", settings.TypeOfScale));
                return null;
            }

            Logger.Info(LogSource, string.Format("Creating {0}", desc));


            DataProvider dataProvider = null;
            if (settings.DataProviderType == DataProviderType.SerialPort)
            {
                dataProvider = new SerialPortDataProvider(new SerialPortSettings()
                {
                    PortName = settings.Port,
                    BaudRate = settings.BaudRate,
                    DataBits = settings.DataBits,
                    Parity = settings.Parity,
                    StopBits = settings.StopBits
                });
            }
            else if (settings.DataProviderType == DataProviderType.Tcp)
            {
                dataProvider = new TcpDataProvider(settings.TcpServerHostName, settings.TcpServerPort);
            }

            // Reached when DataProviderType is neither SerialPort nor Tcp.
            if (dataProvider == null)
            {
                Logger.Error(LogSource, string.Format("Failed to create DataProvider \"{0}\"", settings.GetConnDesc()));
                return null;
            }

            // Taken from the global Settings rather than the scale's own settings, so every
            // provider shares one verbosity flag.
            dataProvider.VerboseLog = Settings.VerboseLog;

            ScaleDevice scale = null;
            switch (settings.TypeOfScale)
            {
                case ScaleType.Demo:
                    scale = new ScaleDemo(dataProvider);

                    // Without demo settings the ScaleDemo keeps whatever defaults it sets itself.
                    var demoSetting = settings.ScaleDemoSettings;
                    if (demoSetting != null)
                    {
                        (scale as ScaleDemo).Settings = demoSetting;
                    }
                    break;
                case ScaleType.Elphinstone:
                    scale = new ScaleElphinstone(dataProvider);
                    break;
                case ScaleType.LoadRiteLR920:
                    scale = new ScaleLoadRiteLR920(dataProvider);
                    break;
                case ScaleType.LoadIndicator:
                    scale = new ScaleIconixLC44(dataProvider);
                    break;
                case ScaleType.VishayD1300:
                    scale = new ScaleVishay1300(dataProvider);
                    break;
                case ScaleType.VishayPM1800:
                    scale = new ScaleVishayPM1800(dataProvider);
                    break;
                case ScaleType.BilanciaiD400:
                    scale = new ScaleBilanciaiD400(dataProvider);
                    ScaleBilanciaiD400 bilanciaiScale = scale as ScaleBilanciaiD400;
                    // With no D400 settings only three values are forced: RAW string format,
                    // MissingCount reply type and automatic retrieval. Protocol and the other
                    // retrieval options keep the class defaults.
                    var bilanciaiScaleSetting = settings.ScaleBilanciaiD400Settings;
                    if (bilanciaiScaleSetting != null)
                    {
                        bilanciaiScale.StringFormat = bilanciaiScaleSetting.StringFormat;
                        bilanciaiScale.Protocol = bilanciaiScaleSetting.Protocol;
                        bilanciaiScale.MppReplyType = bilanciaiScaleSetting.MppReplyType;
                        bilanciaiScale.RetrieveMppDataAutomatically = bilanciaiScaleSetting.RetrieveMppDataAutomatically;
                        bilanciaiScale.RetrieveMppDataIntervalInMs = bilanciaiScaleSetting.RetrieveMppDataIntervalInMs;
                        bilanciaiScale.RetrieveMppDataRepeatedly = bilanciaiScaleSetting.RetrieveMppDataRepeatedly;
                        bilanciaiScale.ClearMppBeforeRetrieve = bilanciaiScaleSetting.ClearMppBeforeRetrieve;
                    }
                    else
                    {
                        bilanciaiScale.StringFormat = ScaleBilanciaiD400.FormatOfString.RAW;
                        bilanciaiScale.MppReplyType = ScaleBilanciaiD400.TypeOfMppReply.MissingCount;
                        bilanciaiScale.RetrieveMppDataAutomatically = true;
                    }
                    break;
                case ScaleType.CustomGeneral:
                    scale = new ScaleAvery(dataProvider);
                    break;
                case ScaleType.CustomPT200:
                    scale = new ScaleAveryE1205(dataProvider);
                    break;
                case ScaleType.CustomGedgeVQ600:
                    scale = new ScaleGedgeGS600(dataProvider);
                    break;
                case ScaleType.CustomSR920:
                    scale = new ScaleRinstrum(dataProvider);
                    break;
                case ScaleType.CustomIND570:
                    scale = new ScaleMettlerToledoIND570(dataProvider);
                    if (settings.ScaleMettlerToledoIND570Settings != null)
                    {
                        (scale as ScaleMettlerToledoIND570).Settings = settings.ScaleMettlerToledoIND570Settings;
                    }
                    break;
                case ScaleType.CustomJAC320SB400:
                    scale = new ScaleNuweighJAC320SB400(dataProvider);
                    break;
                case ScaleType.CustomJAC350:
                    scale = new ScaleNuweighJAC350(dataProvider);
                    break;
                case ScaleType.CustomCI225:
                    scale = new ScaleCardinal225(dataProvider);
                    break;
                default:
                    string msg = string.Format("Unsupported scale type: {0}", settings.TypeOfScale);
                    Logger.Error(LogSource, msg);
                    // When CreateScale is called from ConnectScales this exception is caught
                    // there, logged as a warning, and that scale is skipped.
                    throw new ApplicationException(msg);

            }

            if (scale != null)
            {
                //Scale settings
                scale.Id = settings.Id;
                if (scale != null)
                {
                    // A blank name falls back to index and type, e.g. index 2 with type Demo gives
                    // "2-Demo".
                    if (string.IsNullOrWhiteSpace(settings.Name))
                    {
                        scale.Name = string.Format("{0}-{1}", settings.Index, settings.TypeOfScale);
                    }
                    else
                    {
                        scale.Name = settings.Name.Trim();
                    }
                }

                // The alert handler is only attached when beeping is enabled, and PlayBeepSound
                // checks the same flag again. The threshold is set either way: the traffic light
                // controllers follow the same alert events.
                scale.WeightAlertThresholdInKg = settings.BeepSoundWeightThresholdInKg;
                if (settings.BeepSoundEnabled)
                {
                    scale.WeightAlertActivated += Scale_WeightAlertActivated;
                }

                // Storing the settings here is what lets PlayBeepSound read the beep flag and file
                // name back from the event sender.
                scale.Tag = settings;
            }

            return scale;
        }

        private void ConnectScales()
        {
            var scaleSettings = Settings.Scales;
            // With no scales configured, nothing is created, and ConnectTrafficLights later
            // creates no controllers.
            if (scaleSettings == null || scaleSettings.Count == 0) return;

            for (int i = 0; i < scaleSettings.Count; i++)
            {
                ScaleSettings settings = scaleSettings[i];

                Logger.Info(LogSource, string.Format("Creating scale #{0} \"{1}\"...", settings.Index, settings.Name));

                ScaleDevice scale = null;
                // Only creation is guarded; the scale is added to _scales before Connect, so
                // DisconnectScales will still dispose it if connecting runs into trouble.
                try
                {
                    scale = Device.Instance.CreateScale(settings);
                }
                catch (Exception ex)
                {
                    Logger.Warn(LogSource, string.Format("Error occured when creating scale: {0}", ex.Message));
                    continue;
                }

                if (scale != null)
                {
                    _scales.Add(scale);
                    scale.Connect();
                }
            }
        }

        private void Scale_WeightAlertActivated(object sender, EventArgs e)
        {
            PlayBeepSound(sender as ScaleDevice);
        }

        /// <summary>
        /// Plays the file at AppDataPath/BeepSoundFolderName/BeepSoundFileName. A blank file name
        /// returns quietly, and playback errors are logged, not rethrown, so they do not propagate
        /// to the code that raised the alert.
        /// </summary>
        private void PlayBeepSound(ScaleDevice scale)
        {
            var setting = scale.Tag as ScaleSettings;

            if (!setting.BeepSoundEnabled || string.IsNullOrWhiteSpace(setting.BeepSoundFileName))
            {
                return;
            }

            string filePath = Path.Combine(Path.Combine(Program.AppDataPath, ScaleSettings.BeepSoundFolderName), setting.BeepSoundFileName);

            try
            {
                Shared.PlayAudioFile(filePath);
            }
            catch (Exception ex)
            {
                Logger.Error(LogSource, string.Format("Error when playing sound file \"{0}\": {1}", filePath, ex.Message));
            }
        }

        #endregion


        #region Cameras
        /// <summary>
        /// DisconnectCameras empties _cameras, so CreateOrGetCamera builds fresh camera objects
        /// instead of reusing the disposed ones.
        /// </summary>
        public void ReconnectAllCameras()
        {
            DisconnectCameras();
            ConnectCameras();
        }

        /// <summary>
        /// Only enabled cameras are connected; a disabled camera already in _cameras is left
        /// untouched. A camera that cannot be initialised is logged and the loop moves on to the
        /// next.
        /// </summary>
        public void ConnectCameras()
        {
            foreach (var settings in Settings.Cameras)
            {
                if (settings.Enabled)
                {
                    Logger.Info(LogSource, string.Format("Initing camera with DevicePath \"{0}\"...", settings.DevicePath));
                    var cam = CreateOrGetCamera(settings);
                    if (cam == null)
                    {
                        Logger.Error(LogSource, string.Format("Failed to init camera with DevicePath \"{0}\"...", settings.DevicePath));
                        continue;
                    }
                    else
                    {
                        Logger.Info(LogSource, string.Format("SUCC init camera with DevicePath \"{0}\"...", settings.DevicePath));
                    }
                }
            }

        }

        /// <summary>
        /// string.Equals also matches when both paths are null, and returns null when no camera
        /// matches.
        /// </summary>
        public CameraBase FindCamera(string devicePath)
        {
            return _cameras.Find((e) => { return string.Equals(e.DevicePath, devicePath, StringComparison.OrdinalIgnoreCase); });
        }

        /// <summary>
        /// Reuses a camera already registered for the device path, so login, name overlay and
        /// display name are only applied when the camera is first created. The photo path and
        /// KeepAllPhotosOnDisk are reset on every call, and Connect runs only while the camera is
        /// not in the Connected state.
        /// </summary>
        public CameraBase CreateOrGetCamera(CameraSettings setting)
        {
            CameraBase cam = null;
            cam = FindCamera(setting.DevicePath);

            if (cam == null)
            {
                if (setting.IsIpCamera)
                {
                    cam = new IpCamera() { Username = setting.Username, Password = setting.Password };
                }
                else
                {
                    cam = new Camera();
                }

                cam.TimestampOnPhoto = true;
                cam.CameraNameOnPhoto = true;
                // An empty or null DisplayName falls back to the device name.
                cam.DisplayName = string.IsNullOrEmpty(setting.DisplayName) ? setting.DeviceName : setting.DisplayName;

                _cameras.Add(cam);
            }

            cam.KeepAllPhotosInPath = Path.Combine(Program.AppDataPath, "ImageRecorded");
            cam.KeepAllPhotosOnDisk = false;

            if (cam.Status != CameraStatus.Connected)
            {
                cam.Connect(setting.DevicePath);
            }

            return cam;
        }

        /// <summary>
        /// The wrapper stops callers from adding or removing cameras, but the camera objects in it
        /// are the live ones.
        /// </summary>
        public ReadOnlyCollection<CameraBase> Cameras
        {
            get
            {
                return _cameras.AsReadOnly();
            }
        }

        /// <summary>
        /// Does nothing when no camera has this path; otherwise the camera is disposed and removed
        /// so a later CreateOrGetCamera makes a new one.
        /// </summary>
        public void DisconnectCamera(string devicePath)
        {
            var cam = FindCamera(devicePath);

            if (cam != null)
            {
                cam.Dispose();
                _cameras.Remove(cam);
            }
        }
       

        #endregion


        #region POS Terminals
        public List<IPaymentTerminal> PosTerminals
        {
            get
            {
                return _posTerminals;
            }
        }

        /// <summary>
        /// Picks the factory by the runtime type of each settings entry; any other settings type,
        /// or a null result from Create, adds nothing and logs no success line. It does not clear
        /// _posTerminals first; ConnectAll relies on DisconnectAll for that.
        /// </summary>
        public void ConnectPosTerminals()
        {
            foreach (var device in Settings.PosTerminals)
            {
                Logger.Info(LogSource, string.Format("Connecting to POS Termnial \"{0}\" (ID:{1}, Desc:\"{2}\")...", device.Name, device.Guid, device.Description));

                IPaymentTerminal terminal = null;

                if (device is PcEftPOSSettings)
                {
                    terminal = PcEftPOSTerminal.Create(device as PcEftPOSSettings);
                }
                else if (device is SmartPayPosSettings)
                {
                    terminal = SmartPayTerminal.Create(device as SmartPayPosSettings);
                }

                if (terminal != null)
                {
                    _posTerminals.Add(terminal);
                    Logger.Info(LogSource, string.Format("Connected to POS Termnial \"{0}\" (ID:{1}, Desc:\"{2}\")...", device.Name, device.Guid, device.Description));
                }

            }
        }

        /// <summary>
        /// Disposes every terminal and empties the list, so the next ConnectPosTerminals starts
        /// from scratch.
        /// </summary>
        private void DisconnectPosTerminals()
        {
            foreach (var t in _posTerminals)
            {
                t.Dispose();
            }
            _posTerminals.Clear();
        }

        #endregion


        #region TrafficLights
        /// <summary>
        /// Case-insensitive Id match; null when no light has that Id.
        /// </summary>
        public TrafficLight FindTrafficLight(string id)
        {
            return _trafficLights.Find((e) => { return e.Id.Equals(id, StringComparison.OrdinalIgnoreCase); });
        }

        /// <summary>
        /// Clears old lights and controllers itself before creating the new ones from
        /// Settings.TrafficLights. Lights are only constructed here; connecting happens in
        /// StartTrafficLightControllersWhenConnected.
        /// </summary>
        private void ConnectTrafficLights()
        {
            DisconnectTrafficLights();

            foreach (var setting in Settings.TrafficLights)
            {
                Logger.Info(LogSource, string.Format("Creating traffic light, name:\"{0}\", id:\"{1}\"", setting.Name, setting.Id));

                TrafficLight light = new TrafficLight(setting);

                _trafficLights.Add(light);
            }

            foreach (var scale in _scales)
            {
                // Created in the stopped state's place in the list; nothing starts it until the
                // lights have tried to connect.
                TrafficLightController controller = new TrafficLightController(scale.Id);
                _trafficLightControllers.Add(controller);
            }

            // This method returns before the lights are connected. The controllers start once every light has
            // tried to connect, since a light refuses to switch before that and a controller applies the weight
            // already on its scale when it starts.
            StartTrafficLightControllersWhenConnected(_trafficLightControllers.ToList()).FireAndForget();
        }

        /// <summary>
        /// Receives a snapshot of the controller list, so clearing _trafficLightControllers does
        /// not change what it holds. Filtering the snapshot by the current list is how it skips
        /// controllers removed meanwhile. If any light fails, WhenAll still waits for all of them,
        /// the first exception is logged, and the controllers are started anyway.
        /// </summary>
        private async Task StartTrafficLightControllersWhenConnected(List<TrafficLightController> controllers)
        {
            try { await Task.WhenAll(_trafficLights.Select(light => light.ConnectAsync())); }
            catch (Exception ex) { Logger.Error(LogSource, "Failed to connect a traffic light: " + ex.Message); }
            // Controllers of lights disconnected meanwhile stay stopped.
            try { controllers.Where(_trafficLightControllers.Contains).ToList().ForEach(c => c.Start()); }
            catch (Exception ex) { Logger.Error(LogSource, "Failed to start the traffic light controllers: " + ex.Message); }
        }

        /// <summary>
        /// Finds the controller by scale Id ignoring case; a scale without a controller is ignored.
        /// The update is not awaited, so the caller returns before the light changes.
        /// </summary>
        public void UpdateTrafficLightWhenTicketIsSaved(string scaleId, ScaleDirection direction)
        {
            var controller = _trafficLightControllers.Find((e) => { return e.ScaleId.Equals(scaleId, StringComparison.OrdinalIgnoreCase); });
            if (controller != null)
            {
                controller.WhenTicketIsSaved(direction).FireAndForget();
            }
        }

        /// <summary>
        /// Lights are disconnected and disposed before controllers stop. Emptying
        /// _trafficLightControllers is what keeps a still-pending start-up task from starting these
        /// controllers.
        /// </summary>
        private void DisconnectTrafficLights()
        {
            foreach (var t in _trafficLights)
            {
                t.Disconnect();
                t.Dispose();
            }
            _trafficLights.Clear();

            foreach (var t in _trafficLightControllers)
            {
                t.Stop();
            }
            _trafficLightControllers.Clear();
        }

        #endregion

        /// <summary>
        /// Tears down in the reverse order of ConnectAll, so lights and controllers go before the
        /// scales they follow.
        /// </summary>
        public void DisconnectAll()
        {
            DisconnectTrafficLights();
            DisconnectPosTerminals();
            DisconnectCameras();
            DisconnectScales();
        }

        /// <summary>
        /// Removing every event handler first detaches Scale_WeightAlertActivated and any outside
        /// subscribers, so no handler runs while the scale is being disconnected and disposed.
        /// </summary>
        public void DisconnectScales()
        {
            if (_scales != null)
            {
                foreach (ScaleDevice scale in _scales)
                {
                    EventHelper.RemoveAllEventHandlers(scale);
                    scale.Disconnect();
                    scale.Dispose();
                }
                _scales.Clear();
            }
        }

        /// <summary>
        /// Handlers are removed before each camera is disposed, and the list is emptied so later
        /// FindCamera calls return null.
        /// </summary>
        public void DisconnectCameras()
        {
            foreach (var c in _cameras)
            {
                EventHelper.RemoveAllEventHandlers(c);

                c.Dispose();
            }

            _cameras.Clear();
        }

        /// <summary>
        /// Only empties the lists, so the singleton can be connected again later with ConnectAll.
        /// </summary>
        public void Dispose()
        {
            DisconnectAll();
        }
    }
}
