/*
 * Holds every device setting in one serializable object. Category, Description, DefaultValue,
 * ReadOnly and Browsable attributes drive how a property grid shows and resets each value, and
 * Newtonsoft.Json writes the public properties plus the private fields marked JsonProperty.
 * Settings that vary by index sit in private lists and are read through GetItemOrDefault, which
 * falls back to a fixed value. Some getters clamp or derive their value from other settings, and
 * ScaleWasteTypeIndex is kept outside the object through Config. The waste-stream lookups map an
 * RFID antenna or a waste-type name to a configured stream and fall back to the first stream.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using GenLib.Periphery.Scale;
using Newtonsoft.Json;

namespace GenLib.Configuration
{
    /// <summary>
    /// This class is the configuration bundle.
    ///
    /// Note:
    /// -----
    /// 1. Use "DefaultValue" to specify the default value for an item, otherwise other (such as PropertyGrid) won't work properly.
    /// </summary>
    [Serializable]
    public class ConfigBundleV2
    {
        /// <summary>
        /// DefaultValue attributes never assign anything, so a new instance holds 0, false or null
        /// except where this constructor or an initializer sets a value. Creating the lists here
        /// means ChangeLogs, the sensor lists and WasteStreams start empty rather than null, so
        /// AppendLog and the waste-stream lookups can run on a new instance.
        /// </summary>
        public ConfigBundleV2()
        {
            ConfigVersion = string.Empty;
            ChangeLogs = new List<string>();
            HopperSwitchSensors = new List<ArmLiftSensorSetting>();
            ArmLiftSensors = new List<ArmLiftSensorSetting>();
            WasteStreams = new List<WasteStream>();
        }

        #region Log file related

        /// <summary>
        /// Has no setter, so the list created in the constructor is the only one for the object's
        /// life. Callers add to it through AppendLog and never replace it.
        /// </summary>
        [Category("Debug"), Description("Change logs of this config file")]
        public List<string> ChangeLogs { get; }

        /// <summary>
        /// Each entry is the local time in the "s" pattern (yyyy-MM-ddTHH:mm:ss), then a tab and a
        /// space, then the message. Entries are appended in call order and nothing here trims the
        /// list, so it grows with every call.
        /// </summary>
        public void AppendLog(string msg)
        {
            ChangeLogs.Add($"{DateTime.Now.ToString("s")}\t {msg}");
        }

        #endregion Log file related

        #region CrashReport category

        /// <summary>
        /// The property grid shows this as default only while it equals RestartProgram. Because the
        /// enum declares RestartProgram = 0, a new instance already starts with that value.
        /// </summary>
        [Category("CrashReport")]
        [DefaultValue(FatalErrorAction.RestartProgram)]
        public FatalErrorAction FatalErrorAction { get; set; }

        [Category("CrashReport")]
        [DefaultValue(NBug.Enums.MiniDumpType.Tiny)]
        public NBug.Enums.MiniDumpType FatalErrorMiniDump { get; set; }

        [Category("CrashReport")]
        [Description("How many seconds shall we wait (maximum) before rebooting the device when fatal error occures. Device will reboot immediately after mini dump file is generated.")]
        [DefaultValue(30)]
        public int FatalErrorRebootMaxDelay { get; set; }

        /// <summary>
        /// Read together with CrashReportDestinations, which holds the target used when submission
        /// is on.
        /// </summary>
        [Category("CrashReport")]
        [Description("Whether to submit crash report.")]
        [ConfigItemName("CrashReportSubmissionEnabled")]
        [DefaultValue(true)]
        public bool CrashReportSubmissionEnabled { get; set; }

        [Category("CrashReport")]
        [Description("Crash report destinations.")]
        [ConfigItemName("CrashReportDestinations")]
        [DefaultValue("https://bugreport.example/api")]
        public string CrashReportDestinations { get; set; }


        /// <summary>
        /// Expressed in seconds, with a default check every 10 seconds. Pairs with
        /// MemoryUsageAlertThreshold, which is given in megabytes.
        /// </summary>
        [Category("CrashReport")]
        [Description("The internval in seconds between process monitor check up.")]
        [ConfigItemName("ProcessMonitorInterval")]
        [DefaultValue(10)]
        public int ProcessMonitorInterval { get; set; }

        [Category("CrashReport")]
        [Description("When process memory usage exceeds this amount (in MB), it will trigger an alert / reboot.")]
        [ConfigItemName("MemoryUsageAlertThreshold")]
        [DefaultValue(800)]
        public int MemoryUsageAlertThreshold { get; set; }

        #endregion CrashReport category

        #region Defaults category

        [Category("Debug")]
        [DefaultValue(false)]
        public bool Debug { get; set; }

        [Category("Debug")]
        [DefaultValue(false)]
        public bool DebugVerboseLog { get; set; }

        [Category("Debug")]
        [DefaultValue(false)]
        [Description("Whether to log First Chance Exceptions.")]
        public bool LogFirstChanceExceptions { get; set; }

        /// <summary>
        /// The stored key differs from the property name, so text that searches for the key must
        /// use the attribute's value and not "ExitCode".
        /// </summary>
        [Category("Debug")]
        [Description("Whether to ask for exit code when trying to quit the program.")]
        [ConfigItemName("Exit_Code")]
        [DefaultValue(true)]
        public bool ExitCode { get; set; }

        /// <summary>
        /// The constructor sets this to string.Empty to match the DefaultValue, so a new instance
        /// shows as unmodified in the grid.
        /// </summary>
        [Category("Debug")]
        [ConfigItemName("Config_Version")]
        [DefaultValue("")]
        public string ConfigVersion { get; set; }

        /// <summary>
        /// Works with WatchDogTimeout, whose default is 60 seconds.
        /// </summary>
        [Category("Debug")]
        [Description("Whether to enable Watch Dog on device (will reboot on program hangs).")]
        [ConfigItemName("WatchDogEnabled")]
        [DefaultValue(true)]
        public bool WatchDogEnabled { get; set; }

        [Category("Debug")]
        [Description("How many seconds before the Watch Dog reboot device.")]
        [ConfigItemName("WatchDogTimeout")]
        [DefaultValue(60)]
        public int WatchDogTimeout { get; set; }

        #endregion Defaults category

        #region Server category

        /// <summary>
        /// ReadOnly(true) lets the grid show the value but not edit it there. The setter stays
        /// public, so code and deserialization can still change it.
        /// </summary>
        [Category("Server")]
        [DefaultValue(60)]
        [Description("(Config on server) The time interval (in seconds) between each contact with the server.")]
        [ReadOnly(true)]
        [ConfigItemName("Queue_Interval")]
        public int QueueInterval { get; set; }

        /// <summary>
        /// Browsable(false) hides this from the property grid. It can still be set in code or from
        /// JSON.
        /// </summary>
        [Category("Server")]
        [DefaultValue(1)]
        [Description("")]
        [Browsable(false)]
        [ConfigItemName("Queue_MaxTries")]
        public int QueueMaxTries { get; set; }

        /// <summary>
        /// Returns list[index] when the list has an entry at that position and defaultValue when
        /// the list is null or too short. For list [30, 40], index 1 gives 40 and index 2 gives the
        /// default. A negative index passes the count test and makes the list indexer throw
        /// ArgumentOutOfRangeException.
        /// </summary>
        private T GetItemOrDefault<T>(List<T> list, int index, T defaultValue)
        {
            if (list == null || list.Count <= index)
            {
                return defaultValue;
            }

            return list[index];
        }

        /// <summary>
        /// The attributes only describe the grid entry; the value comes from the private list
        /// below.
        /// </summary>
        [Category("Server")]
        [Description("")]
        [Browsable(false)]
        public int GetQueueSendMax(int piNum)
        {
            // Looks up by piNum and falls back to 20. With an empty list, every piNum returns 20.
            return GetItemOrDefault(_queueSendMax, piNum, 20);
        }

        /// <summary>
        /// Private, but JsonProperty makes Newtonsoft.Json read and write it under the key
        /// "QueueSendMax". The initializer keeps it non-null for a new instance.
        /// </summary>
        [JsonProperty("QueueSendMax")]
        List<int> _queueSendMax = new List<int>();

        [Category("Server")]
        [DefaultValue(25)]
        [Description("The time out threshold (in seconds) while contacting the server.")]
        [Browsable(false)]
        public int GetQueueTimeout(int piNum)
        {
            // Falls back to 25 seconds whenever _queueTimeout has no entry at piNum.
            return GetItemOrDefault(_queueTimeout, piNum, 25);
        }

        /// <summary>
        /// Saved under the key "QueueTimeout". Entry i belongs to piNum i.
        /// </summary>
        [JsonProperty("QueueTimeout")]
        List<int> _queueTimeout = new List<int>();

        [Browsable(false)]
        public string getActionSettings(int piNum)
        {
            // Falls back to string.Empty, never null, when no entry exists at piNum.
            return GetItemOrDefault(_actionSettings, piNum, string.Empty);
        }

        /// <summary>
        /// Saved under the key "ActionSettings", indexed the same way as the other per-piNum lists.
        /// </summary>
        [JsonProperty("ActionSettings")]
        List<string> _actionSettings = new List<string>();

        /// <summary>
        /// An expression-bodied getter with no backing field, so it always returns 2 × 60 = 120
        /// seconds and cannot be changed from the grid or from JSON.
        /// </summary>
        [Category("Server")]
        [DefaultValue(25)]
        [Description("The time out threshold (in seconds) while making synchronise call to server.")]
        [Browsable(false)]
        public int QueueSyncTimeout => (60 * 2);

        /// <summary>
        /// ServerUrlConverter controls how the grid converts and offers values for this string.
        /// QueueUrl below uses the same converter.
        /// </summary>
        [Category("Server")]
        [DefaultValue("https://mdt-server.example/scripts/cgiip.exe/WService=wsRMS/MDT/WEB/qmgr.p")]
        [Description("Server URL for synchronised calls.")]
        [TypeConverter(typeof(ServerUrlConverter))]
        [ConfigItemName("Queue_SyncUrl")]
        public string QueueSyncUrl { get; set; }

        [Category("Server")]
        [DefaultValue("https://mdt-server.example/scripts/cgiip.exe/WService=wsRMS/MDT/WEB/qmgr.p")]
        [Description("Server URL.")]
        [TypeConverter(typeof(ServerUrlConverter))]
        [ConfigItemName("Queue_Url")]
        public string QueueUrl { get; set; }

        #endregion Server category

        #region Login category

        /// <summary>
        /// An empty category string puts this group under a blank heading in the grid, apart from
        /// the named categories.
        /// </summary>
        [Category("")]
        [DefaultValue(true)]
        [Description("Whether to show \"Resume\" button on Login page.")]
        [ConfigItemName("Resume")]
        public bool Resume { get; set; }

        /// <summary>
        /// The property name ends in InSec, while the stored key does not.
        /// </summary>
        [Category("")]
        [DefaultValue(30)]
        [Description("The time out (in seconds) when automatically resume previous session after reboot.")]
        [ConfigItemName("AutoResumeTimeout")]
        public int AutoResumeTimeoutInSec { get; set; }

        [Browsable(false)]
        [ConfigItemName("Restart_Code")]
        [Obsolete]
        public bool RestartCode { get; set; }

        [Category("")]
        [ConfigItemName("Site_Name")]
        [DefaultValue("")]
        public string SiteName { get; set; }

        /// <summary>
        /// Has no attributes besides Browsable(false), so it is kept only through JSON and code.
        /// </summary>
        [Browsable(false)]
        public bool UpdateFuel { get; set; }

        [Browsable(false)]
        [ConfigItemName("Update_Tip")]
        public bool UpdateTip { get; set; }

        /// <summary>
        /// Has no Category attribute, so the property grid lists it in its default "Misc" group,
        /// and it carries no ConfigItemName.
        /// </summary>
        [DefaultValue(10)]
        public int Correction_Thread_Period { get; set; }

        /// <summary>
        /// Listed under "Server" in the grid even though it sits in the login region of the class.
        /// </summary>
        [Category("Server")]
        [Description("The maximum time (in minutes) allowing to reset a job after it's failed or completed.")]
        [ConfigItemName("ModMin")]
        [DefaultValue(1)]
        public int ModMin { get; set; }

        #endregion Login category

        #region Arm-lift category

        [Browsable(false)]
        [Obsolete]
        public bool WebInterface { get; set; }

        [Category("Arm-lift")]
        [DefaultValue(60)]
        [Description("")]
        [ConfigItemName("Lift_Complete_Threshold")]
        public int LiftCompleteThreshold { get; set; }

        [Category("Arm-lift")]
        [DefaultValue(false)]
        [Description("")]
        [ConfigItemName("Side_Of_Street_Confirmation")]
        public bool SideOfStreetConfirmation { get; set; }

        /// <summary>
        /// Unlike most flags here, the initializer makes the real starting value match
        /// DefaultValue(true), so a new instance completes on the first lift.
        /// </summary>
        [Category("Arm-lift")]
        [DefaultValue(true)]
        [Description("Complete the job when the first bin is lifted. Subsequent bin lifts will be sent back via 'binLifted' messages.")]
        [ConfigItemName("Finish_Job_On_First_Lift")]
        public bool CompleteJobOnFirstLift { get; set; } = true;

        [Category("Arm-lift")]
        [DefaultValue(false)]
        [Description("")]
        [ConfigItemName("Arm_Lift_Sensor_Enabled")]
        public bool ArmLiftSensorEnabled { get; set; }

        [Category("Arm-lift")]
        [DefaultValue(false)]
        [Description("")]
        [ConfigItemName("Arm_Lift_Debug_Mode")]
        public bool ArmLiftDebugMode { get; set; }

        /// <summary>
        /// Stored as a string, so a consumer must parse "0" or any other value itself.
        /// </summary>
        [Category("Arm-lift")]
        [DefaultValue("0")]
        [Description("")]
        [Browsable(false)]
        [ConfigItemName("Arm_Lift_Search_Method")]
        public string ArmLiftSearchMethod { get; set; }

        [Category("Arm-lift")]
        [DefaultValue(false)]
        [Description("")]
        [ConfigItemName("Serial_Arm_Lift_Sensor_Trace")]
        public bool ArmliftSensorTrace { get; set; }

        /// <summary>
        /// Created empty by the constructor. It holds the same setting type as HopperSwitchSensors.
        /// </summary>
        [Category("Arm-lift")]
        public List<ArmLiftSensorSetting> ArmLiftSensors { get; set; }

        #endregion Arm-lift category

        #region ImageCapture category

        /// <summary>
        /// Computed on each read from ImageCaptureEnabled and ImageUploadURL; it has no setter and
        /// stores nothing. It is true only when capture is on and Utils.General.IsValidUrl accepts
        /// the upload URL.
        /// </summary>
        public bool ImageCaptureIsValid
        {
            get
            {
                // && stops early, so the URL is checked only when capture is enabled.
                return ImageCaptureEnabled &&
                    Utils.General.IsValidUrl(ImageUploadURL);
            }
        }

        [Category("Image Capture")]
        [DefaultValue(false)]
        [ConfigItemName("ImageUpload_ToAzure")]
        public bool ImageUploadToAzure { get; set; }

        /// <summary>
        /// The grid converts and offers values for this string through ImageUploadUrlConverter.
        /// </summary>
        [Category("Image Capture")]
        [DefaultValue("https://mdt-server.example/scripts/cgiip.exe/WService=wsRMS/MDT/WEB/imgr.p")]
        [TypeConverter(typeof(ImageUploadUrlConverter))]
        [ConfigItemName("ImageUpload_URL")]
        public string ImageUploadURL { get; set; }

        [Category("Image Capture")]
        [DefaultValue("")]
        [ConfigItemName("ImageDownload_URL")]
        public string ImageDownloadURL { get; set; }

        [Category("Image Capture")]
        [DefaultValue(60)]
        [ConfigItemName("Image_Timeout")]
        public int ImageTimeout { get; set; }

        [Category("Image Capture")]
        [DefaultValue(3)]
        [ConfigItemName("Image_MaxTries")]
        public int ImageMaxTries { get; set; }

        /// <summary>
        /// ImageCaptureIsValid reads this flag, so turning it off makes that property false
        /// whatever the URL holds.
        /// </summary>
        [Category("Image Capture")]
        [DefaultValue(false)]
        [Description("Is image capture feature enabled.")]
        [ConfigItemName("ImageCapture_Enabled")]
        public bool ImageCaptureEnabled { get; set; }

        [Category("Image Capture")]
        [DefaultValue(false)]
        [Description("Is image recording feature enabled (taking and saving a image every second).")]
        [ConfigItemName("ImageRecording_Enabled")]
        public bool ImageRecordingEnabled { get; set; }

        #endregion ImageCapture category

        #region GPS category

        /// <summary>
        /// Port name and baud rate are both kept as strings; code that opens the port must convert
        /// GPSBaud to a number.
        /// </summary>
        [Category("GPS")]
        [DefaultValue("COM1")]
        [Description("COM port of GPS device")]
        [ConfigItemName("GPS_Com")]
        public string GPSCom { get; set; }

        [Category("GPS")]
        [DefaultValue("9600")]
        [Description("Baud rate of GPS COM port")]
        [ConfigItemName("GPS_Baud")]
        public string GPSBaud { get; set; }

        /// <summary>
        /// Read-only in the grid, like QueueInterval, because the value is provided by the server.
        /// </summary>
        [Category("GPS")]
        [DefaultValue(10)]
        [Description("(Comes from server) The interval time (in seconds) between each GPS points.")]
        [ReadOnly(true)]
        [ConfigItemName("GPS_Interval")]
        public int GPSInterval { get; set; }

        [Category("GPS")]
        [DefaultValue(1)]
        [Description("")]
        [Browsable(false)]
        [ConfigItemName("GPS_MaxTries")]
        public int GPSMaxTries { get; set; }

        /// <summary>
        /// Same lookup as the queue settings, falling back to 15 when _gpsTimeout has no entry at
        /// piNum.
        /// </summary>
        public int GPSTimeout(int piNum)
        {
            return GetItemOrDefault(_gpsTimeout, piNum, 15);
        }

        /// <summary>
        /// Unlike the queue lists, this private field carries no JsonProperty attribute.
        /// </summary>
        List<int> _gpsTimeout = new List<int>();

        [Category("GPS")]
        [DefaultValue(-1)]
        [Description("")]
        [ObsoleteAttribute]
        [Browsable(false)]
        [ConfigItemName("Speed_Limit")]
        public int SpeedLimit { get; set; }

        /// <summary>
        /// Defaults to -1 here, as DistanceThreshold below does.
        /// </summary>
        [Category("GPS")]
        [DefaultValue(-1)]
        [Description("")]
        [ConfigItemName("Track_Threshold")]
        public int TrackThreshold { get; set; }

        [Category("GPS")]
        [DefaultValue(30)]
        [Description("")]
        [ObsoleteAttribute]
        [Browsable(false)]
        [ConfigItemName("GPS_Accuracy")]
        public int GPSAccuracy { get; set; }

        [Category("GPS")]
        [DefaultValue(150)]
        [Description("")]
        [ObsoleteAttribute]
        [Browsable(false)]
        [ConfigItemName("Track_Flux_Threshold")]
        public int TrackFluxThreshold { get; set; }

        [Category("GPS")]
        [DefaultValue(-1)]
        [Description("")]
        [ConfigItemName("Distance_Threshold")]
        public int DistanceThreshold { get; set; }

        [Category("GPS")]
        [DefaultValue(6)]
        [Description("")]
        [Browsable(false)]
        [ConfigItemName("GPS_HDOP_Max_Error")]
        public int GPSHDOPMaxError { get; set; }

        [Category("GPS")]
        [DefaultValue(5)]
        [Description("")]
        [ConfigItemName("GPS_Drift_Threshold")]
        public int GpsDriftThreshold { get; set; }

        #endregion GPS category

        #region Login category

        /// <summary>
        /// Together with LoginAutoRetryMaxInterval this sets a range of 15 to 40 seconds by
        /// default. Nothing in this class checks that the minimum stays below the maximum.
        /// </summary>
        [Category("Login")]
        [DefaultValue(15)]
        [Description("The minimum time internval (in seconds) between login attemps.")]
        [ConfigItemName("LoginAutoRetry_MinInterval")]
        public int LoginAutoRetryMinInterval { get; set; }

        [Category("Login")]
        [DefaultValue(40)]
        [Description("The maxinum time internval (in seconds) between login attemps.")]
        [ConfigItemName("LoginAutoRetry_MaxInterval")]
        public int LoginAutoRetryMaxInterval { get; set; }

        /// <summary>
        /// Zero is the special "no limit" value described above, so it must not be treated as "no
        /// attempts".
        /// </summary>
        [Category("Login")]
        [DefaultValue(0)]
        [Description("The maximum number of login attempts. 0 means no limitation.")]
        [ConfigItemName("LoginAutoRetry_MaxAttempt")]
        public int LoginAutoRetryMaxAttempt { get; set; }

        /// <summary>
        /// Gives the whole retry period in seconds (300 by default), separate from the attempt
        /// count limit.
        /// </summary>
        [Category("Login")]
        [DefaultValue(300)]
        [Description("The maximum time duration (in seconds) for login attempts.")]
        [ConfigItemName("LoginAutoRetry_MaxDuration")]
        public int LoginAutoRetryMaxDuration { get; set; }

        [Category("Login")]
        [DefaultValue(false)]
        [Description("Whether to reboot the device if failed to login too many times.")]
        [ConfigItemName("LoginAutoRetry_AutoReboot")]
        public bool LoginAutoRetryAutoReboot { get; set; }

        /// <summary>
        /// Read together with LoginAutoRetryAutoReboot, which turns automatic reboots on or off.
        /// </summary>
        [Category("Login")]
        [DefaultValue(2)]
        [Description("How many reboot attempts before geving up.")]
        [ConfigItemName("LoginAutoRetry_MaxRebootCount")]
        public int LoginAutoRetryMaxRebootCount { get; set; }

        [Category("Login")]
        [Description("Whether to always set the \"Run date\" on login page to today when app starts.")]
        [DefaultValue(true)]
        [ConfigItemName("RunDate_Always_Today")]
        public bool RunDateAlwaysToday { get; set; }

        [Category("Login")]
        [DefaultValue(false)]
        [Description("Whether login automatically when program starts up (if username/password/... are provided)")]
        [ConfigItemName("AutoLogin_Enabled")]
        public bool AutoLoginEnabled { get; set; }

        /// <summary>
        /// 2 * 60 gives a default of 120 seconds.
        /// </summary>
        [Category("Login")]
        [DefaultValue(2 * 60)]
        [Description("How many seconds shall we wait before login automatically (Only work when AutoLoginEnabled=true)")]
        [ConfigItemName("AutoLogin_IdleTime")]
        public int AutoLoginIdleTime { get; set; }

        #endregion Login category

        #region Log off category

        /// <summary>
        /// JsonIgnore keeps this property out of JSON. The raw value is saved instead through the
        /// _logOffInterval field under the same key name, so the file keeps exactly what was set
        /// and only the getter applies the minimum.
        /// </summary>
        [Category("Log Off")]
        [Description("(Config on server) How many seconds of inactivity before logging-off automatically.")]
        [ReadOnly(true)]
        [ConfigItemName("LogOff_Interval")]
        [JsonIgnore]
        public int LogOffInterval
        { 
            get 
            {
                // Only a positive value below MinLogOffInterval * 60 = 60 seconds is raised. For
                // example 45 reads as 60, 120 stays 120, and 0 or a negative value comes back
                // unchanged.
                int time = _logOffInterval;

                if (time > 0 && time < (MinLogOffInterval * 60))
                {
                    time = (MinLogOffInterval * 60);
                }
                
                return time; 
            }
            set
            {
                _logOffInterval = value;
            }
        }

        /// <summary>
        /// Unlike LogOffInterval, this public property is serialized through its getter and its
        /// backing field is not, so a value of 30 is written back to JSON as 60.
        /// </summary>
        [Category("Log Off")]
        [Description("How many minutes before rebooting the device automatically (for resource clear-up).")]
        [ConfigItemName("Reboot_Interval")]
        [DefaultValue(0)]
        public int RebootIntervalInMinute
        {
            get
            {
                // Positive values below 60 minutes are raised to 60. For example 15 reads as 60,
                // and 0, the default, stays 0.
                int time = _rebootIntervalInMinute;

                // Let's stick to the minimum interval of 60 mins (1hr).
                if (time > 0 && time < 60)
                {
                    time = 60;
                }

                return time;
            }
            set
            {
                _rebootIntervalInMinute = value;
            }
        }

        /// <summary>
        /// Instance and readonly, so it is fixed at 1 for every object. LogOffInterval multiplies
        /// it by 60 to compare it with seconds.
        /// </summary>
        private readonly int MinLogOffInterval = 1;    // In minutes
        /// <summary>
        /// Holds the unclamped log-off value; JsonProperty makes this private field the one that is
        /// serialized.
        /// </summary>
        [JsonProperty("LogOffInterval")]
        private int _logOffInterval;
        /// <summary>
        /// Has no JSON attribute; its value reaches JSON only through the RebootIntervalInMinute
        /// getter.
        /// </summary>
        private int _rebootIntervalInMinute;

        #endregion

        #region Map category

        [Category("Map")]
        [DefaultValue(true)]
        [Description("Is map feature enabled")]
        [ConfigItemName("Map_Enabled")]
        public bool MapEnabled { get; set; }

        /// <summary>
        /// Hidden from the grid, and its starting value is false until it is set, whatever
        /// DefaultValue says.
        /// </summary>
        [Category("Map")]
        [DefaultValue(true)]
        [Description("Whether to use real GPS signal (instead of keyboard simulation)")]
        [ConfigItemName("Map_UseRealGps")]
        [Browsable(false)]
        public bool MapUseRealGps { get; set; }

        [Category("Map")]
        [DefaultValue(false)]
        [Description("Whether to automatically record GPS data and store locally (for route replay)")]
        [ConfigItemName("Map_RecordGpsData")]
        public bool MapRecordGpsData { get; set; }

        [Category("Map")]
        [DefaultValue(false)]
        [Description("Whether to enable route replay feature.")]
        [ConfigItemName("Map_RouteReplay")]
        public bool MapRouteReplayEnabled { get; set; }

        [Category("Map")]
        [DefaultValue(true)]
        [Description("Whether to enable route replay voice instruction.")]
        [ConfigItemName("Map_RouteReplayVoice")]
        public bool MapRouteReplayVoice { get; set; }

        [Category("Map")]
        [DefaultValue(false)]
        [Description("Is map navigation feature enabled")]
        [ConfigItemName("Map_NavigationEnabled")]
        public bool MapNavigationEnabled { get; set; }

        [Category("Map")]
        [DefaultValue(false)]
        [Description("Is map options feature enabled")]
        [ConfigItemName("Map_OptionsMgrEnabled")]
        [Browsable(false)]
        public bool MapOptionsMgrEnabled { get; set; }

        [Category("Map")]
        [DefaultValue(false)]
        [Description("[XRE only] Whether to show sections on the map (as way points)")]
        [ConfigItemName("Map_ShowWayPoints")]
        public bool MapShowWayPoints { get; set; }

        [Category("Map")]
        [DefaultValue(false)]
        [Description("Is map way point optimisation feature enabled.")]
        [ConfigItemName("Map_OptimiseWayPoints")]
        [Browsable(false)]
        public bool MapOptimiseWayPoints { get; set; }

        /// <summary>
        /// A timeout in seconds that belongs with MapOptimiseWayPoints.
        /// </summary>
        [Category("Map")]
        [DefaultValue(20)]
        [Description("Maximum time allowed for way point optimisation (in seconds)")]
        [ConfigItemName("Map_OptimiseWayPointsTimeout")]
        [Browsable(false)]
        public int MapOptimiseWayPointsTimeout { get; set; }

        [Category("Map")]
        [DefaultValue(false)]
        [Description("Whether to enable truck tracker feature.")]
        [ConfigItemName("Map_TruckTracker")]
        public bool MapTruckTrackerEnabled { get; set; }

        #endregion Map category

        #region Misc category

        [Category("Misc")]
        [DefaultValue(true)]
        [Description("Is Tip page visible.")]
        [ConfigItemName("Tip_Enabled")]
        public bool TipEnabled { get; set; }

        [Category("Misc")]
        [DefaultValue(true)]
        [Description("Whether to raise an error if the tip docket number is duplicated.")]
        [ConfigItemName("TipDocketNumDuplicatedCheckEnabled")]
        public bool TipDocketNumDuplicatedCheckEnabled { get; set; }

        [Category("Misc")]
        [DefaultValue(true)]
        [Description("Whether to send back device status back to server when something important happens, eg. failed to open GPS port, armlift wrong wiring detected, power cable offline, etc..")]
        [ConfigItemName("DeviceStatusNote_Enabled")]
        public bool DeviceStatusNoteEnabled { get; set; }

        [Category("Misc")]
        [DefaultValue(true)]
        [Description("Whether to show a \"Remember Pin\" checkbox on Login page.")]
        [ConfigItemName("Allow_Remember_Pin")]
        public bool AllowRememberPin { get; set; }

        [Category("Misc")]
        [DefaultValue(false)]
        [Description("Whether to use \"Hourmeter\" instead of \"Odometer\" in login and logoff pages.")]
        [ConfigItemName("Hourmeter_Enabled")]
        [Browsable(false)]
        public bool HourmeterEnabled { get; set; }

        /// <summary>
        /// A free-form string; this class does not restrict it to the two values named in the
        /// description.
        /// </summary>
        [Category("Misc")]
        [DefaultValue("Manual")]
        [Description("Where to get Hourmeter data. (can be 'Manual' or 'OBD2')")]
        [ConfigItemName("Hourmeter_Provider")]
        [Browsable(false)]
        public string HourmeterProvider { get; set; }

        #endregion Misc category

        #region Load Cell category
        
        /// <summary>
        /// The grid presents and parses the enum through DataProviderTypeConverter.
        /// </summary>
        [Category("Load Cell")]
        [DefaultValue(DataProviderType.SerialPort)]
        [Description("The data provider type of weighing device.")]
        [TypeConverter(typeof(DataProviderTypeConverter))]
        [ConfigItemName("Load_Cell_DataProvider")]
        public DataProviderType LoadCellDataProvider { get; set; }

        /// <summary>
        /// The text "None" is the value for "no device"; LoadCellEnabled checks for that exact,
        /// case-sensitive string.
        /// </summary>
        [Category("Load Cell")]
        [DefaultValue("None")]
        [Description("The name of weighing device.")]
        [TypeConverter(typeof(LoadCellDeviceNameConverter))]
        [ConfigItemName("Load_Cell_Device")]
        public string LoadCellDevice { get; set; }

        /// <summary>
        /// Derived from LoadCellDevice on each read, with no setter.
        /// DesignerSerializationVisibility.Hidden keeps designer serialization from writing it.
        /// </summary>
        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public bool LoadCellEnabled
        {
            // True only for a non-empty name other than "None". null, "" and "None" all give
            // false, and a different spelling such as "none" counts as a device.
            get { return LoadCellDevice != "None" && !string.IsNullOrEmpty(LoadCellDevice); }
        }

        /// <summary>
        /// Kept as strings like the GPS port settings, so the consumer parses the baud rate itself.
        /// </summary>
        [Category("Load Cell")]
        [DefaultValue("COM17")]
        [Description("Port name for serial port weighing device.")]
        [ConfigItemName("Load_Cell_Com")]
        public string LoadCellCom { get; set; }

        [Category("Load Cell")]
        [DefaultValue("1200")]
        [Description("Baud rate for serial port weighing device.")]
        [ConfigItemName("Load_Cell_Baud")]
        public string LoadCellBaud { get; set; }

        [Category("Load Cell")]
        [DefaultValue(false)]
        [Description("(Ralvobex only) Whether to show a weight indicator on the status bar.")]
        [ConfigItemName("Load_Cell_Show_Indicator")]
        [Obsolete]
        public bool LoadCellShowIndicator { get; set; }

        /// <summary>
        /// The default warning weight of 30000 sits below this 40000 maximum. Nothing here makes
        /// sure the warning stays below the maximum.
        /// </summary>
        [Category("Load Cell")]
        [DefaultValue(40000)]
        [Description("(Ralvobex only) The maxinum weight of weighing device.")]
        [ConfigItemName("Load_Cell_Max_Weight")]
        public int LoadCellMaxWeight { get; set; }

        [Category("Load Cell")]
        [DefaultValue(30000)]
        [Description("(Ralvobex only) The warning weight of weighing device.")]
        [ConfigItemName("Load_Cell_Warning_Weight")]
        public int LoadCellWarningWeight { get; set; }

        [Category("Load Cell")]
        [DefaultValue("")]
        [Description("The file for weighing device's debug information.")]
        [ConfigItemName("Load_Cell_Trace_File")]
        public string LoadCellTraceFile { get; set; }

        [Category("Load Cell")]
        [DefaultValue(false)]
        [Description("Whether to log debug information from weighing device.")]
        [ConfigItemName("Load_Cell_Trace")]
        public bool LoadCellTrace { get; set; }

        [Category("Load Cell")]
        [DefaultValue(UnitOfMessure.Kg)]
        [Description("The display unit of messurement for weight.")]
        [ConfigItemName("Display_Weight_Unit")]
        public UnitOfMessure DisplayWeightUnit { get; set; }

        /// <summary>
        /// Has no backing field. Each get builds a new list from Config, so changing the returned
        /// list in place saves nothing; assign a whole list to store it.
        /// </summary>
        [Category("Load Cell")]
        [Description("On multipe waste type truck, the index (could be multiple) of the waste type that's linked to the scale.")]
        public List<int> ScaleWasteTypeIndex
        {
            // If Config holds no value, the default "0" gives the list [0].
            get { return GetIntList("Scale_Waste_Type_Index", "0"); }
            // Writes the list as comma-separated text through SaveIntList. A null value makes
            // string.Join throw ArgumentNullException.
            set { SaveIntList("Scale_Waste_Type_Index", value); }
        }
        
        /// <summary>
        /// A static array shared by all instances and used only as the Split separator.
        /// </summary>
        private static char[] _separator = new char[] { ',' };
        /// <summary>
        /// Reads one setting as text and returns the integers in it, in order. For example "0,
        /// 2,,x" gives [0, 2]: the empty entry is removed by Split, " 2" parses because
        /// int.TryParse allows surrounding spaces, and "x" is skipped.
        /// </summary>
        private List<int> GetIntList(string name, string defaultValue)
        {
            string rawVal = Config._GetSetting(name, defaultValue);
            // RemoveEmptyEntries drops the gaps left by doubled or trailing commas, so "1,2,"
            // gives two entries.
            string[] strVals = rawVal.Split(_separator, StringSplitOptions.RemoveEmptyEntries);
            List<int> scaleWasteTypeIndex = new List<int>();

            foreach (string val in strVals)
            {
                int intVal;
                // Values that do not parse, or that overflow int, are left out without an error,
                // so the result can be shorter than the stored list or even empty.
                if (int.TryParse(val, out intVal))
                {
                    scaleWasteTypeIndex.Add(intVal);
                }
            }

            return scaleWasteTypeIndex;
        }

        /// <summary>
        /// Turns the list into text in the form GetIntList reads back; for example [0, 2] becomes
        /// "0,2". The same text is returned to the caller.
        /// </summary>
        private string SaveIntList(string name, List<int> list)
        {
            string result = string.Join(",", list);

            Config._SetSetting(name, result);

            return result;
        }

        #endregion Load Cell category

        #region Driver Fatigue Tab

        [Category("Misc")]
        [DefaultValue(false)]
        [ConfigItemName("Driver_Fatigue_Tab_Enabled")]
        [Description("Whether to show \"Fatigue\" tab on the screen.")]
        public bool DriverFatigueTabEnabled { get; set; }

        #endregion

        #region Rfid category

        /// <summary>
        /// A master switch; the reader connection settings below are edited separately and are not
        /// cleared when this is off.
        /// </summary>
        [Category("RFID")]
        [DefaultValue(false)]
        [Description("Whether to enable RFID reader.")]
        [ConfigItemName("Rfid_Enabled")]
        public bool RfidEnabled { get; set; }

        /// <summary>
        /// The manufacturer/provider of the RFID reader, which defines how to talk to the RFID reader (TCP / serial port, protocol, etc..)
        /// </summary>
        [Category("RFID")]
        [DefaultValue(RfidReaderModels.Alien9900)]
        [Description("The model of RFID reader.")]
        [ConfigItemName("Rfid_Reader_Model")]
        public RfidReaderModels RfidReaderModel { get; set; }

        /// <summary>
        /// Chooses which connection settings apply: the network address and port, or the COM port
        /// and baud rate.
        /// </summary>
        [Category("RFID")]
        [Description("The connection type of RFID reader.")]
        [ConfigItemName("Rfid_Reader_Connection")]
        [DefaultValue(RfidReaderConnectionType.Network)]
        public RfidReaderConnectionType RfidReaderConnection { get; set; }

        [Category("RFID")]
        [DefaultValue("192.168.2.100")]
        [Description("The address of RFID reader.")]
        [ConfigItemName("Rfid_Reader_Address")]
        public string RfidReaderAddress { get; set; }

        /// <summary>
        /// Has no DefaultValue, so the grid always shows it in bold as changed, and a new instance
        /// holds null.
        /// </summary>
        [Category("RFID")]
        [Description("The MAC address of RFID reader.")]
        [ConfigItemName("Rfid_Reader_MacAddress")]
        public string RfidReaderMacAddress { get; set; }

        [Category("RFID")]
        [DefaultValue(23)]
        [Description("The port number of the RFID reader url.")]
        [ConfigItemName("Rfid_Reader_AddressPort")]
        public int RfidReaderAddressPort { get; set; }

        [Category("RFID")]
        [Description("The serial port name of RFID reader.")]
        [ConfigItemName("Rfid_Reader_ComPort")]
        public string RfidReaderComPort { get; set; }

        [Category("RFID")]
        [DefaultValue(115200)]
        [Description("The serial port baud rate of RFID reader.")]
        [ConfigItemName("Rfid_Reader_ComBaudRate")]
        public int RfidReaderComBaudRate { get; set; }

        [Category("RFID")]
        [DefaultValue(false)]
        [Description("Whether to beep when a tag is read.")]
        [ConfigItemName("Rfid_Beep_On_Read")]
        public bool RfidBeepOnRead { get; set; }

        /// <summary>
        /// A negative dBm threshold, so a tag at -60 is weaker than the default limit and a tag at
        /// -40 is stronger.
        /// </summary>
        [Category("RFID")]
        [DefaultValue(-50)]
        [Description("The minimum RSSI (in dbm) when detecting tag.")]
        [ConfigItemName("Rfid_Rssi_Threshold")]
        public int RfidRssiThreshold { get; set; }

        /// <summary>
        /// This setting and the ones below it have no ConfigItemName and are stored only under
        /// their property names.
        /// </summary>
        [Category("RFID")]
        [DefaultValue(true)]
        [Description("Whether to send a high signal to GPIO port when a tag is detected.")]
        public bool RfidVtcGpioEnabled { get; set; }

        [Category("RFID")]
        [DefaultValue(1)]
        [Description("The index of the GPIO port.")]
        public int RfidVtcGpioIndex { get; set; }

        [Category("RFID")]
        [DefaultValue(2)]
        [Description("The timeout in seconds to reset GPIO port from high to low.")]
        public int RfidVtcGpioTimeout { get; set; }

        /// <summary>
        /// A single index, unlike ScaleWasteTypeIndex, which can list several waste types.
        /// </summary>
        [Category("RFID")]
        [DefaultValue(0)]
        [Description("On multipe waste type truck, the index of the waste type that's linked to the RFID reader.")]
        public int RfidReaderWasteTypeIndex { get; set; }

        [Category("RFID")]
        [DefaultValue(6)]
        [Description("How long (in seconds) before a detected RFID tag is removed from the list.")]
        public int RfidTagListPersistTimeInSec { get; set; }

        [Category("RFID")]
        [DefaultValue(3)]
        [Description("Maximum number of tags that can be detected / reported at the same time.")]
        public int RfidMaxConcurrentTagCount { get; set; }

        /// <summary>
        /// The reader accounts below keep their default when an old config file is migrated.
        /// </summary>
        [Category("RFID")]
        [DefaultValue("alien")]
        [Description("The user name for logging in to a networked Alien RFID reader.")]
        public string RfidReaderLoginUser { get; set; } = "alien";

        [Category("RFID")]
        [DefaultValue("password")]
        [Description("The password for logging in to a networked Alien RFID reader.")]
        public string RfidReaderLoginPassword { get; set; } = "password";

        [Category("RFID")]
        [DefaultValue("root")]
        [Description("The user name of the Impinj reader's shell, used to reboot it.")]
        public string RfidReaderShellUser { get; set; } = "root";

        [Category("RFID")]
        [DefaultValue("impinj")]
        [Description("The password of the Impinj reader's shell, used to reboot it.")]
        public string RfidReaderShellPassword { get; set; } = "impinj";

        /// <summary>
        /// ExpandableObjectConverter lets the grid open the nested settings object in place so its
        /// own properties can be edited.
        /// </summary>
        [Category("RFID")]
        [Description("Settings for AMCS RFID reader.")]
        [TypeConverter(typeof(ExpandableObjectConverter))]
        public GenLib.Periphery.Rfid.AmcsRfidReaderSettings AmcsRfidReaderSetting 
        {
            get
            {
                // Replaces a null, such as one assigned through the setter or read from JSON, with
                // a fresh default object, so the getter never returns null.
                if (m_amcsRfidReaderSettings == null)
                {
                    m_amcsRfidReaderSettings = new Periphery.Rfid.AmcsRfidReaderSettings();
                }
                return m_amcsRfidReaderSettings; 
            }
            set
            {
                m_amcsRfidReaderSettings = value;
            }
        }
        /// <summary>
        /// The initializer gives a new instance a settings object before the getter is first used.
        /// </summary>
        private Periphery.Rfid.AmcsRfidReaderSettings m_amcsRfidReaderSettings = new Periphery.Rfid.AmcsRfidReaderSettings();

        #endregion Rfid category

        #region Dual Collection category

        [Category("Dual Collection")]
        [Description("Whether to complete the selected job automatically when truck starts moving.")]
        [ConfigItemName("Auto_Complete_On_Start_Moving")]
        [DefaultValue(true)]
        public bool AutoCompleteOnStartMoving { get; set; }

        /// <summary>
        /// The property name and the stored key name differ. The value is in seconds, with a
        /// default of 30.
        /// </summary>
        [Category("Dual Collection")]
        [Description("The max interval (in seconds) between multiple signals (arm lift sensor, RFID reader, and scale).")]
        [ConfigItemName("Rfid_Weight_Max_Interval_Sec")]
        [DefaultValue(30)]
        public int MultiSignalMaxIntervalSec { get; set; }

        [Category("Dual Collection")]
        [Description("How to switch between waste types (0 = By Hopper Switch; 1 = By multiple arm-lift sensors)")]
        [ConfigItemName("Waste_Type_Detector")]
        [DefaultValue(WasteTypeDetector.ArmLift)]
        public WasteTypeDetector WasteTypeDetector { get; set; }

        /// <summary>
        /// Created empty by the constructor, with the same element type as ArmLiftSensors.
        /// </summary>
        [Category("Dual Collection")]
        public List<ArmLiftSensorSetting> HopperSwitchSensors { get; set; }

        /// <summary>
        /// Hidden from the grid, so streams are set only through code or JSON. The three lookups
        /// below read it and fail with NullReferenceException if it is set to null.
        /// </summary>
        [Browsable(false)]
        public List<WasteStream> WasteStreams { get; set; }

        public WasteStream GetWasteStreamByRfidAntenna(int antennaId)
        {
            // Only streams with HasRfidReader true are candidates. The first one whose
            // RfidReaderIndex equals antennaId wins.
            WasteStream stream = WasteStreams.Find(e => e.HasRfidReader && e.RfidReaderIndex == antennaId);

            // If no stream matches, the first stream is returned, so an unknown antenna maps to
            // stream 0. The result is null only when the list is empty.
            if (stream == null && WasteStreams.Count > 0)
            {
                stream = WasteStreams[0];
            }

            return stream;
        }

        public WasteStream GetWasteStream(string wasteType)
        {
            // The comparison ignores case, so "General" matches "general". The first match in list
            // order is returned.
            WasteStream stream = WasteStreams.Find(e => string.Compare(e.WasteType, wasteType, true) == 0);

            // Falls back to the first stream the same way as the antenna lookup, so an unknown
            // waste type never returns null unless the list is empty.
            if (stream == null && WasteStreams.Count > 0)
            {
                stream = WasteStreams[0];
            }

            return stream;
        }

        public WasteStream GetWasteStreamExpectingWeight()
        {
            // Returns the first stream with HasScale. Unlike the other two lookups it has no
            // fallback, so it returns null when no stream has a scale.
            return WasteStreams.Find(e => e.HasScale);
        }

        #endregion Dual Collection category

        #region MTData Shell category

        /// <summary>
        /// These shell settings default to off. The address and baud rate below apply only when
        /// this is enabled.
        /// </summary>
        [Category("MTData")]
        [DefaultValue(false)]
        [ConfigItemName("MTDataShellEnabled")]
        [Description("Whether to use MTData Shell.")]
        public bool MTDataShellEnabled { get; set; }

        [Category("MTData")]
        [DefaultValue("10.1.2.1")]
        [ConfigItemName("MTDataShellAddress")]
        [Description("MTData Shell target address (IP address).")]
        public string MTDataShellAddress { get; set; }

        [Category("MTData")]
        [DefaultValue(9600)]
        [ConfigItemName("MTDataShellSeiralPortBaudRate")]
        [Description("MTData Shell serial port baud rate.")]
        public int MTDataShellSerialPortBaudRate { get; set; }

        #endregion
    }

    /// <summary>
    /// The numbers are set explicitly, and an enum value saved as a number in JSON keeps its
    /// meaning only while these values stay the same. RestartProgram being 0 is what makes a new
    /// instance start with the default action.
    /// </summary>
    public enum FatalErrorAction
    {
        RestartProgram = 0,
        ExitProgram = 1
    }
}
