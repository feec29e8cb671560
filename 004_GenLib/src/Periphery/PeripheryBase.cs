/*
 * Creates, connects and tears down the vehicle's peripherals from Config.Vars: the RFID reader,
 * arm-lift sensors, hopper-switch sensors, the scale and a location provider. InitAll builds them,
 * ConnectAll starts them, DisconnectAll stops them and disposes the sensors and GPS, and
 * DisposeAll also detaches handlers and disposes the RFID reader and scale. Sensor Lift,
 * ErrorOccurred and StatusChanged events are re-raised as manager events, and lift events carry a
 * position read through Device.Peripheries.GPS. Serial sensors in one list that use the same port
 * share a provider, and the scale and sensors that use the MTData shell share one cached
 * MTDataShellDataProvider.
 */
using System;
using System.Collections.ObjectModel;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using GenLib.Configuration;
using GenLib.Location;
using GenLib.Periphery.DataSource;
using GenLib.Periphery.Rfid;
using GenLib.Periphery.Scale;
using GenLib.Utils;

namespace GenLib.Periphery
{
    public class PeripheryManager
    {
        /// <summary>
        /// Raised for each Lift from an arm-lift sensor, with the sensor, its waste type and a GPS
        /// position. HopperSwitched carries the same data for hopper-switch sensors.
        /// </summary>
        public event EventHandler<ArmLiftedEventArgs> ArmLifted;
        public event EventHandler ArmLiftSensorStatusChanged;
        public event EventHandler<ArmLiftSensorErrorEventArgs> ArmLiftSensorError;
        public event EventHandler<ArmLiftedEventArgs> HopperSwitched;
        public event EventHandler HopperSwitchSensorStatusChanged;
        public event EventHandler<ArmLiftSensorErrorEventArgs> HopperSwitchSensorError;

        /// <summary>
        /// Sensor and WasteType are fixed when the object is built. Location has a public setter so
        /// the manager can fill it in after construction.
        /// </summary>
        public class ArmLiftedEventArgs : EventArgs
        {
            private ArmLiftSensor m_sensor;
            private string m_wasteType;
            private VehiclePos m_location;

            /// <summary>
            /// Reads sensor.WasteType at the moment the event is built, so a later change to the
            /// sensor does not alter this event.
            /// </summary>
            public ArmLiftedEventArgs(ArmLiftSensor sensor):this(sensor, sensor.WasteType)
            {
            }

            public ArmLiftedEventArgs(ArmLiftSensor sensor, string wasteType)
            {
                Sensor = sensor;
                WasteType = wasteType;
            }

            public ArmLiftSensor Sensor
            {
                get { return m_sensor; }
                private set { m_sensor = value; }
            }

            public string WasteType
            {
                get { return m_wasteType; }
                private set { m_wasteType = value; }
            }

            public VehiclePos Location
            {
                get { return m_location; }
                set { m_location = value; }
            }
        }

        /// <summary>
        /// Carries a readable message and the sensor that failed. The manager builds the message
        /// from the sensor's exception and falls back to "Unknown Error." when there is none.
        /// </summary>
        public class ArmLiftSensorErrorEventArgs : EventArgs
        {
            private string m_errorMessage;
            private ArmLiftSensor m_sensor;

            public ArmLiftSensorErrorEventArgs(string errorMessage, ArmLiftSensor sensor)
            {
                ErrorMessage = errorMessage;
                Sensor = sensor;
            }
            public string ErrorMessage
            {
                get { return m_errorMessage; }
                private set { m_errorMessage = value; }
            }

            public ArmLiftSensor Sensor
            {
                get { return m_sensor; }
                private set { m_sensor = value; }
            }
        }
        static readonly string LogSource = "PeripheryManager";
        /// <summary>
        /// Rebuilt by InitHopperSwitchSensor and emptied by DisconnectAll. It is kept apart from
        /// m_armLiftSensors, so serial-port sharing never crosses between the two lists.
        /// </summary>
        List<ArmLiftSensor> m_HopperSwitchSensors = new List<ArmLiftSensor>();
        /// <summary>
        /// The hopper sensor that lifted last. It starts as the first hopper sensor that was built
        /// and is changed only by HopperSwitchSensorLift.
        /// </summary>
        ArmLiftSensor m_CurrentHopper;

        List<ArmLiftSensor> m_armLiftSensors = new List<ArmLiftSensor>();
        RfidReader m_rfidReader;
        ScaleDevice m_scale;
        LocationProvider m_locationProvider;
        /// <summary>
        /// Created on first use by GetMTDataProvider and reused afterwards by the scale and by
        /// sensors that use the MTData shell.
        /// </summary>
        MTDataShellDataProvider m_MTDataProvider;

        public event EventHandler Inited;
        /// <summary>
        /// Order is RFID, arm-lift, hopper switch, scale, then GPS. The two sensor init methods
        /// already connect the sensors they build, and Inited fires only after all five steps
        /// return.
        /// </summary>
        public void InitAll()
        {
            InitRfidReader();
            InitArmLiftSensor();
            InitHopperSwitchSensor();
            InitScale();
            InitGps();

            // Handlers are copied nowhere; a null check avoids a NullReferenceException when
            // nobody subscribed.
            if (Inited != null)
            {
                Inited(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// The MTData shell, when enabled, is connected before any device starts. Sensors are
        /// connected again here even though their init methods already called Connect.
        /// </summary>
        public void ConnectAll()
        {
            if (Config.Vars.MTDataShellEnabled)
            {
                GenLib.MTData.MTDataShellWrapper.Instance.SerialPortBaudRate = Config.Vars.MTDataShellSerialPortBaudRate;
                GenLib.MTData.MTDataShellWrapper.Instance.Connect(Config.Vars.MTDataShellAddress);
            }

            // InitRfidReader left the reader connected with reporting stopped, so tags are only
            // reported from this point.
            if (m_rfidReader != null) { m_rfidReader.StartReporting(); }
            if (m_scale != null) { m_scale.Connect(); }
            if(m_HopperSwitchSensors != null && m_HopperSwitchSensors.Count > 0)
            {
                foreach(ArmLiftSensor device in m_HopperSwitchSensors)
                {
                    device.Connect();
                }
            }

            if (m_armLiftSensors != null && m_armLiftSensors.Count > 0)
            {
                foreach (ArmLiftSensor device in m_armLiftSensors)
                {
                    device.Connect();
                }
            }

            // Reading GPS runs InitGps, which creates a provider if none of the configured kind
            // exists, so after DisconnectAll this line builds a new one.
            if (GPS != null) { GPS.Connect(); }
        }

        /// <summary>
        /// Sensors are disposed and their lists emptied, so a later ConnectAll connects no sensors
        /// until InitAll rebuilds them. The RFID reader and scale are only stopped or disconnected
        /// and stay available for reconnecting.
        /// </summary>
        public void DisconnectAll()
        {
            Log.Add("Disconnecting all.", LogSource);
            if (m_rfidReader != null) 
            { 
                m_rfidReader.StopReporting();
                Log.Add("RFID reader stopped reporting.", LogSource);
            }

            if (m_scale != null) 
            { 
                m_scale.Disconnect();
                Log.Add("Scale closed.", LogSource);
            }

            if (m_HopperSwitchSensors != null && m_HopperSwitchSensors.Count > 0)
            {
                foreach (ArmLiftSensor device in m_HopperSwitchSensors)
                {
                    device.Disconnect();
                    device.Dispose();
                }
                // Clearing after disposal keeps disposed sensors out of later connect and
                // disconnect loops.
                m_HopperSwitchSensors.Clear();
                Log.Add("Hopper switch sensor disposed.", LogSource);
            }
            if (m_armLiftSensors != null && m_armLiftSensors.Count > 0)
            {
                foreach (ArmLiftSensor device in m_armLiftSensors)
                {
                    device.Disconnect();
                    device.Dispose();
                }
                m_armLiftSensors.Clear();
                Log.Add("Arm lift sensor disposed.", LogSource);
            }

            DisposeGps();

            // The shared MTData shell wrapper is disposed last, after every device that may read
            // from it has been disconnected.
            MTData.MTDataShellWrapper.Instance.Dispose();
        }

        public void DisposeAll()
        {
            // Handlers on this manager are removed before teardown begins, so the manager's
            // subscribers are not notified of the disconnects that follow.
            EventHelper.RemoveAllEventHandlers(this);
            Log.Add("Disposing all.", LogSource);
            DisconnectAll();

            // The reader is disposed but m_rfidReader keeps its reference, so InitRfidReader would
            // reuse this object instead of creating a new one.
            if (m_rfidReader != null) { m_rfidReader.Dispose(); }
            // DisposeScale also nulls m_scale, so the Scale property returns null afterwards.
            DisposeScale();
            DisposeGps();
        }

        #region RFID
        public RfidReader RfidReader
        {
            get { return m_rfidReader; }
        }

        /// <summary>
        /// The reader is created from config only when none exists yet. It is connected but its
        /// reporting is stopped until ConnectAll.
        /// </summary>
        void InitRfidReader()
        {
            if (!Config.Vars.RfidEnabled)
            {
                Log.Add("RFID Reader is disabled.", LogSource);
                return;
            }

            if (m_rfidReader == null)
            {
                m_rfidReader = RfidReader.FromConfig();
            }

            // FromConfig may yield null, in which case there is no reader and the RFID steps
            // elsewhere are skipped.
            if (m_rfidReader != null)
            {
                m_rfidReader.Connect();
                m_rfidReader.StopReporting();
            }
        }

        #endregion

        #region SCALE
        public ScaleDevice Scale
        {
            get
            {
                return m_scale;
            }
        }

        /// <summary>
        /// Disposes any old scale first, then chooses a provider from LoadCellDataProvider and a
        /// scale class from LoadCellDevice. When no provider can be made the method ends with
        /// m_scale null, because DisposeScale already cleared it.
        /// </summary>
        public void InitScale()
        {
            DisposeScale();
            DataProvider newProvider = null;
            string com = Config.Vars.LoadCellCom;
            int baud = 0;
            if (Config.Vars.LoadCellDataProvider == DataProviderType.SerialPort)
            {
                // A serial provider needs a port name that is neither empty nor "NONE" in any
                // case, and a baud that parses; for example "com4" with "9600" works, while "none"
                // or "96OO" gives no scale.
                if (!string.IsNullOrEmpty(com) && com.ToUpper() != "NONE" && int.TryParse(Config.Vars.LoadCellBaud, out baud))
                {
                    newProvider = new SerialPortDataProvider(com, baud);
                }
            }
            else if (Config.Vars.LoadCellDataProvider == DataProviderType.MTDataShell)
            {
                // The scale shares the cached MTData provider with any sensors that use the MTData
                // shell.
                newProvider = GetMTDataProvider();
            }

            //type validation swith to enum ScaleType
            if (newProvider != null)
            {
                newProvider.VerboseLog = Config.Vars.LoadCellTrace;
                string scalename = Config.Vars.LoadCellDevice;
                ScaleType scaletype = ScaleType.None;
                // Enum.TryParse matches enum names case-sensitively here and also accepts numeric
                // strings. Names it does not know fall back to the aliases "LR920" and
                // "LoadRite920", matched in any case.
                if (!Enum.TryParse(scalename, out scaletype))
                {
                    if (scalename.Equals("LR920", StringComparison.OrdinalIgnoreCase) ||
                        scalename.Equals("LoadRite920", StringComparison.OrdinalIgnoreCase))
                    {
                        scaletype = ScaleType.LoadRite920;
                    }
                }
                // Scale types without a branch here, such as AveryE1205, Cardinal225 and
                // GedgeGS600, fall to the final else and end with no scale.
                if (scaletype == ScaleType.Demo)
                {
                    m_scale = new ScaleDemo(newProvider);
                }
                else if (scaletype == ScaleType.Elphinestone)
                {
                    m_scale = new ScaleElphinstone(newProvider);
                }
                else if (scaletype == ScaleType.LoadRite920)
                {
                    m_scale = new ScaleLoadRiteLR920(newProvider);
                }              
                else if (scaletype == ScaleType.IconixLC44)
                {
                    m_scale = new ScaleIconixLC44(newProvider);
                }
                else if (scaletype == ScaleType.Vishay1300)
                {
                    m_scale = new ScaleVishay1300(newProvider);
                }
                else if (scaletype == ScaleType.VishayPM1800)
                {
                    m_scale = new ScaleVishayPM1800(newProvider);
                }
                else if (scaletype == ScaleType.BilanciaiD400)
                {
                    // The D400 is built to auto-detect both its string format and its MPP reply
                    // type, and it does not fetch MPP data on its own.
                    m_scale = new ScaleBilanciaiD400(newProvider);
                    (m_scale as ScaleBilanciaiD400).StringFormat = ScaleBilanciaiD400.FormatOfString.AutoDetect;
                    (m_scale as ScaleBilanciaiD400).MppReplyType = ScaleBilanciaiD400.TypeOfMppReply.AutoDetect;
                    (m_scale as ScaleBilanciaiD400).RetrieveMppDataAutomatically = false;
                }
                else if (scaletype == ScaleType.DigiSensMetiron)
                {
                    m_scale = new ScaleDigiSensMetiron(newProvider);
                }
                else
                {
                    m_scale = null;
                }
            }

            if(m_scale != null)
            {
                // Tracked only when a scale was actually built.
                CrashReporter.TrackEvent(string.Format("Scale created: {0}", m_scale.ScaleType));
            }
        }

        /// <summary>
        /// Handlers are removed before Disconnect and Dispose. The field is then nulled, so a
        /// second call does nothing and the Scale property returns null.
        /// </summary>
        void DisposeScale()
        {
            if (m_scale != null)
            {
                EventHelper.RemoveAllEventHandlers(m_scale);
                m_scale.Disconnect();
                m_scale.Dispose();
                m_scale = null;
            }
        }
        #endregion

        #region ARM_LIFT_SENSOR
        /// <summary>
        /// With no existing list, a serial sensor always gets its own new SerialPortDataProvider.
        /// </summary>
        public ArmLiftSensor CreateArmLiftSensor(ArmLiftSensorSetting item)
        {
            return CreateArmLiftSensor(item, null);
        }

        /// <summary>
        /// Chooses the provider: the cached MTData one, a new keyboard provider, or, for serial
        /// non-Test sensors, the provider of an existing sensor on the same port (shared,
        /// deviceOwner false). Failing those, a new serial provider owned by the sensor is made.
        /// Example: two GenV entries on COM3; the first gets a new provider, and the second reuses
        /// it as a non-owner.
        /// </summary>
        public ArmLiftSensor CreateArmLiftSensor(ArmLiftSensorSetting item, List<ArmLiftSensor> existing)
        {
            string com = item.ComPort;
            int baud = item.BaudRate;
            ArmLiftSensor device = null;

            bool deviceOwner = true;
            DataProvider provider = null;
            if(item.DataProvider == DataProviderType.MTDataShell)
            {
                provider = GetMTDataProvider();
            }
            else if(item.DataProvider == DataProviderType.Keyboard)
            {
                provider = new KeyboardDataProvider(com);
            }
            else if(item.SensorType != ArmLiftSensorType.Test && existing != null)
            {
                foreach(ArmLiftSensor sensor in existing)
                {
                    if (sensor != null)
                    {
                        // Port names are compared with ==, which is case-sensitive, so "COM3" and
                        // "com3" do not share a provider.
                        if (sensor.DataProvider is SerialPortDataProvider && (sensor.DataProvider as SerialPortDataProvider).PortName == com)
                        {
                            provider = sensor.DataProvider;
                            deviceOwner = false;
                            break;
                        }
                    }
                }
            }

            if(provider == null)
            {
                provider = new SerialPortDataProvider(com, baud);
                deviceOwner = true;
            }

            if (item.SensorType == ArmLiftSensorType.GenV)
            {
                device = new ArmLiftSensorGenv(provider, deviceOwner);
            }
            else if (item.SensorType == ArmLiftSensorType.Switch)
            {
                // Only switch sensors get a pin and an MTData input index from the setting.
                device = new ArmLiftSensorSwitch(provider, deviceOwner, item.Pin) { MTDataInputIndex = item.MTDataInputIndex };
            }

            // Null for sensor types other than GenV and Switch; both init methods skip null
            // results.
            return device;
        }

        /// <summary>
        /// Tears down any earlier hopper sensors, builds one for each enabled setting, connects
        /// them all, and makes the first one the current hopper.
        /// </summary>
        void InitHopperSwitchSensor()
        {
            // Hopper sensors are built only when waste type is taken from the hopper switch.
            if(Config.Vars.WasteTypeDetector != WasteTypeDetector.HopperSwith)
            {
                Log.Add("Hopper switch sensor is disabled.", LogSource);
                return;
            }

            List<ArmLiftSensorSetting> configedHopperSwitchDevices = Config.Vars.HopperSwitchSensors;
            if (configedHopperSwitchDevices == null || configedHopperSwitchDevices.Count == 0)
            {
                Log.Add("No Hopper switch sensor is configed.", LogSource);
                return;
            }
            

            // Old sensors are detached, disconnected and disposed before rebuilding, so calling
            // InitAll again leaves no duplicate handlers or open ports.
            foreach (ArmLiftSensor old in m_HopperSwitchSensors)
            {
                EventHelper.RemoveAllEventHandlers(old);
                old.Disconnect();
                old.Dispose();
            }
            m_HopperSwitchSensors.Clear();

            foreach (ArmLiftSensorSetting item in configedHopperSwitchDevices)
            {
                if (item.Enabled)
                {
                    // Passing the list being filled lets a later setting share the serial port of
                    // an earlier one in this same list.
                    ArmLiftSensor device = CreateArmLiftSensor(item, m_HopperSwitchSensors);
                    if (device != null)
                    {
                        // Hopper sensors take Index from the setting, whereas arm-lift sensors
                        // take WasteType instead.
                        device.Index = item.Index;
                        device.Lift += HopperSwitchSensorLift;
                        device.ErrorOccurred += HopperSwitch_ErrorOccurred;
                        device.StatusChanged += HopperSwitch_StatusChanged;
                        CrashReporter.TrackEvent(string.Format("Hopper sensor created: {0}", device.SensorType));
                        m_HopperSwitchSensors.Add(device);
                    }
                }
            }

            foreach (ArmLiftSensor device in m_HopperSwitchSensors)
            {
                device.Connect();
            }

            // With no enabled or buildable sensors, CurrentHopper keeps whatever value it had
            // before.
            if(m_HopperSwitchSensors.Count > 0)
            {
                CurrentHopper = m_HopperSwitchSensors[0];
            }
        }

        /// <summary>
        /// A read-only view over the live list, so it shows later rebuilds and clears.
        /// </summary>
        public ReadOnlyCollection<ArmLiftSensor> HopperSwitchSensors
        {
            get
            {
                return m_HopperSwitchSensors.AsReadOnly();
            }
        }

        private void HopperSwitch_StatusChanged(object sender, StatusChangedEventArgs e)
        {
            if (HopperSwitchSensorStatusChanged != null)
            {
                HopperSwitchSensorStatusChanged(sender, e);
            }
        }

        /// <summary>
        /// The sender is the sensor: ArmLiftSensor raises its provider's errors with itself as
        /// sender.
        /// </summary>
        private void HopperSwitch_ErrorOccurred(object sender, ErrorEventArgs e)
        {
            // Null when the sender is not an ArmLiftSensor; the event args then carry a null
            // sensor.
            ArmLiftSensor sensor = sender as ArmLiftSensor;

            if (HopperSwitchSensorError != null)
            {
                string msg = string.Empty;
                Exception err = e.GetException();
                if (err != null)
                {
                    msg = err.Message;
                }
                // Covers both a missing exception and an exception with an empty message.
                if (string.IsNullOrEmpty(msg))
                {
                    msg = "Unknown Error.";
                }
                ArmLiftSensorErrorEventArgs args = new ArmLiftSensorErrorEventArgs(msg, sensor);
                HopperSwitchSensorError(sensor, args);
            }
        }

        /// <summary>
        /// CurrentHopper is updated before the subscriber check, so it tracks the last hopper even
        /// when no one listens to HopperSwitched.
        /// </summary>
        void HopperSwitchSensorLift(object sender, EventArgs e)
        {
            ArmLiftSensor sensor = sender as ArmLiftSensor;
            CurrentHopper = sensor;

            if (HopperSwitched == null) { return; }
            VehiclePos pos = new VehiclePos();
            // The calibrated fix is used when present, and only that path sets DirectionInFlux.
            // Otherwise the raw Location supplies latitude, longitude, track and time.
            if (Device.Peripheries.GPS.GpsPosCalibrated != null)
            {
                GpsPoint p = Device.Peripheries.GPS.GpsPosCalibrated;
                pos.Lat = (double)p.Latitude;
                pos.Long = (double)p.Longitude;
                pos.Direction = (double)p.Track;
                pos.DirectionInFlux = false;
                pos.TimeUTC = p.GPSDateTime;
            }
            else
            {
                pos.Lat = (double)Device.Peripheries.GPS.Location.Latitude;
                pos.Long = (double)Device.Peripheries.GPS.Location.Longitude;
                pos.Direction = (double)Device.Peripheries.GPS.Location.Track;
                pos.TimeUTC = Device.Peripheries.GPS.Location.GPSDateTime;
            }

            // The one-argument constructor takes the waste type from the sensor itself.
            ArmLiftedEventArgs le = new ArmLiftedEventArgs(sensor);
            le.Location = pos;
            HopperSwitched(sender, le);
        }

        public ArmLiftSensor CurrentHopper
        {
            get
            {
                return m_CurrentHopper;
            }
            private set
            {
                m_CurrentHopper = value;
            }
        }

        /// <summary>
        /// Does the same as InitHopperSwitchSensor for arm-lift sensors, but it is gated on
        /// ArmLiftSensorEnabled and sets no current sensor.
        /// </summary>
        void InitArmLiftSensor()
        {
            if (!Config.Vars.ArmLiftSensorEnabled)
            {
                Log.Add("Arm-lift sensor is disabled.", LogSource);
                return;
            }

            if (Config.Vars.ArmLiftSensors == null || Config.Vars.ArmLiftSensors.Count == 0)
            {
                Log.Add("No arm-lift sensor is configed.", LogSource);
                return;
            }

            foreach (ArmLiftSensor old in m_armLiftSensors)
            {
                EventHelper.RemoveAllEventHandlers(old);
                old.Disconnect();
                old.Dispose();
            }
            m_armLiftSensors.Clear();

            foreach (ArmLiftSensorSetting item in Config.Vars.ArmLiftSensors)
            {
                if (item.Enabled)
                {
                    ArmLiftSensor device = CreateArmLiftSensor(item, m_armLiftSensors);
                    if (device != null)
                    {
                        // The configured waste type stays with the sensor and is copied into each
                        // ArmLiftedEventArgs it produces.
                        device.WasteType = item.WasteType;
                        device.Lift += ArmLiftSensorLift;
                        device.ErrorOccurred += ArmLiftSensorErrorOccured;
                        device.StatusChanged += ArmLiftSensor_StatusChanged;
                        CrashReporter.TrackEvent(string.Format("Armlift sensor created: {0}", device.SensorType));
                        m_armLiftSensors.Add(device);
                    }
                }
            }

            foreach (ArmLiftSensor device in m_armLiftSensors)
            {
                device.Connect();
            }
        }

        private void ArmLiftSensor_StatusChanged(object sender, StatusChangedEventArgs e)
        {
            if(ArmLiftSensorStatusChanged != null)
            {
                ArmLiftSensorStatusChanged(sender, e);
            }
        }

        public ReadOnlyCollection<ArmLiftSensor> ArmLiftSensors
        {
            get
            {
                return m_armLiftSensors.AsReadOnly();
            }
        }

        /// <summary>
        /// Unlike the hopper handler, this keeps no state, so it does nothing at all without a
        /// subscriber.
        /// </summary>
        private void ArmLiftSensorLift(object sender, EventArgs e)
        {
            if (ArmLifted == null) { return; }
            VehiclePos pos = new VehiclePos();
            if (Device.Peripheries.GPS.GpsPosCalibrated != null)
            {
                GpsPoint p = Device.Peripheries.GPS.GpsPosCalibrated;
                pos.Lat = (double)p.Latitude;
                pos.Long = (double)p.Longitude;
                pos.Direction = (double)p.Track;
                pos.DirectionInFlux = false;
                pos.TimeUTC = p.GPSDateTime;
            }
            else
            {
                pos.Lat = (double)Device.Peripheries.GPS.Location.Latitude;
                pos.Long = (double)Device.Peripheries.GPS.Location.Longitude;
                pos.Direction = (double)Device.Peripheries.GPS.Location.Track;
                pos.TimeUTC = Device.Peripheries.GPS.Location.GPSDateTime;
            }

            // If the sender is not an ArmLiftSensor, the one-argument constructor receives null.
            ArmLiftedEventArgs le = new ArmLiftedEventArgs(sender as ArmLiftSensor);
            le.Location = pos;
            ArmLifted(sender, le);
        }

        /// <summary>
        /// Like hopper errors, the sensor is taken from the sender directly.
        /// </summary>
        private void ArmLiftSensorErrorOccured(object sender, ErrorEventArgs e)
        {
            ArmLiftSensor sensor = sender as ArmLiftSensor;
            if (ArmLiftSensorError != null)
            {
                string msg = string.Empty;
                Exception err = e.GetException();
                if (err != null)
                {
                    msg = err.Message;
                }
                if(string.IsNullOrEmpty(msg))
                {
                    msg = "Unknown Error.";
                }
                ArmLiftSensorErrorEventArgs args = new ArmLiftSensorErrorEventArgs(msg, sensor);
                ArmLiftSensorError(sensor, args);
            }
        }
        #endregion

        /// <summary>
        /// Each read first makes sure the provider matches the current MTDataShellEnabled setting,
        /// creating or replacing it when needed.
        /// </summary>
        public LocationProvider GPS
        {
            get
            {
                InitGps();
                return m_locationProvider;
            }
        }

        /// <summary>
        /// Builds a new provider only when the current one is null or of the wrong kind. Example:
        /// with MTDataShellEnabled true and a GpsSensor in place, an MTDataLocationProvider is
        /// created and the GpsSensor is disposed.
        /// </summary>
        void InitGps()
        {
            LocationProvider newprovider = null;
            if (Config.Vars.MTDataShellEnabled)
            {
                if (!(m_locationProvider is MTData.MTDataLocationProvider))
                {
                    newprovider = new MTData.MTDataLocationProvider(MTData.MTDataShellWrapper.Instance);
                }
            }
            else
            {
                if (!(m_locationProvider is GpsSensor))
                {
                    newprovider = new GpsSensor();
                }
            }

            // The old provider is disposed only after the replacement has been constructed.
            if(newprovider != null)
            {
                DisposeGps();
                m_locationProvider = newprovider;
            }
        }

        void DisposeGps()
        {
            if (m_locationProvider != null)
            {
                // The field is cleared afterwards so the next InitGps builds a new provider.
                m_locationProvider.Dispose();
                m_locationProvider = null;
                Log.Add("GPS sensor disposed.", LogSource);
            }
        }

        /// <summary>
        /// Creates the shared MTData provider on first use and returns the same instance on every
        /// later call.
        /// </summary>
        MTDataShellDataProvider GetMTDataProvider()
        {
            if (m_MTDataProvider == null)
            {
                m_MTDataProvider = new MTDataShellDataProvider(MTData.MTDataShellWrapper.Instance);
            }
            return m_MTDataProvider;
        }
    }
}
