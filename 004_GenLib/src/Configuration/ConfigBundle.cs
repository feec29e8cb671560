using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Collections.ObjectModel;
using System.Text.RegularExpressions;
using System.Drawing;
using System.Drawing.Design;
using Newtonsoft.Json;
using NBug;
using NBug.Enums;
using GenLib.Utils;

namespace GenLib.Configuration
{
    /// <summary>
    /// Typed view over the device's flat key/value configuration. Each property reads its key
    /// through Config._GetSetting and writes it back as a string through Config._SetSetting, so the
    /// stored form of every value is its ToString() text. The attributes drive how the editable
    /// settings grid shows each item: Category groups it, Browsable(false) hides it, ReadOnly
    /// blocks editing, and TypeConverter supplies the value list.
    /// </summary>
    public class ConfigBundle
    {
        #region Properties

        /// <summary>
        /// The colour properties are read-only. Each stored value is 6-digit hex text converted by
        /// HexColor, and the getter's literal is used when the key is absent.
        /// </summary>
        [Category("Appearance")]
        [Description("Panel background color.")]
        [Browsable(false)]
        [Obsolete]
        [ConfigItemName("Clr_PanelBG")]
        public Color ClrPanelBG { get { return Utils.General.HexColor(Config._GetSetting("Clr_PanelBG", "FFFF00")); } }

        [Category("Appearance")]
        [Description("Completed job color.")]
        [Browsable(false)]
        [Obsolete]
        [ConfigItemName("Clr_JobCompleted")]
        public Color ClrJobCompleted { get { return Utils.General.HexColor(Config._GetSetting("Clr_JobCompleted", "94EF94")); } }

        [Category("Appearance")]
        [Description("Dispatched (ring-in) job color.")]
        [Browsable(false)]
        [Obsolete]
        [ConfigItemName("Clr_JobDispatched")]
        public Color ClrJobDispatched { get {return Utils.General.HexColor(Config._GetSetting("Clr_JobDispatched", "E7FFFF")); } }

        [Category("Appearance")]
        [Description("")]
        [Browsable(false)]
        [Obsolete]
        [ConfigItemName("Clr_JobEven")]
        public Color ClrJobEven { get { return Utils.General.HexColor(Config._GetSetting("Clr_JobEven", "FFFF00")); } }

        [Category("Appearance")]
        [Description("Failed job background color.")]
        [Browsable(false)]
        [Obsolete]
        [ConfigItemName("Clr_JobFailed")]
        public Color ClrJobFailed { get { return Utils.General.HexColor(Config._GetSetting("Clr_JobFailed", "FFA27B")); } }

        [Category("Appearance")]
        [Description("")]
        [Obsolete]
        [ConfigItemName("Clr_JobOdd")]
        [Browsable(false)]
        public Color ClrJobOdd { get { return Utils.General.HexColor(Config._GetSetting("Clr_JobOdd", "FFFFFF")); } }

        [Category("Appearance")]
        [Description("Job priority color")]
        [Browsable(false)]
        [Obsolete]
        [ConfigItemName("Clr_JobPriority")]
        public Color ClrJobPriority { get { return Utils.General.HexColor(Config._GetSetting("Clr_JobPriority", "FF9900")); } }

        [Category("CrashReport")]
        [DefaultValue(typeof(FatalErrorAction), "RestartProgram")]
        public FatalErrorAction FatalErrorAction
        {
            get
            {
                FatalErrorAction result;
                // An empty or unknown value fails TryParse and falls back to RestartProgram.
                // Enum.TryParse also accepts numeric text, and its name match is case-sensitive.
                if (!Enum.TryParse(Config._GetSetting("FatalErrorAction", string.Empty), out result))
                {
                    result = FatalErrorAction.RestartProgram;
                }
                return result;
            }
            set
            {
                // Saved as the enum name, then logged so the change shows in the device log.
                Config._SetSetting("FatalErrorAction", value.ToString());
                Log.Add(string.Format("FatalErrorAction={0}", value), "ConfigBundle");
            }
        }

        [Category("CrashReport")]
        [DefaultValue(typeof(MiniDumpType), "Tiny"), Description("What type of Mini Dump file should be generated in case of fatal error.")]
        public MiniDumpType FatalErrorMiniDump
        {
            get
            {
                MiniDumpType type;
                // An empty or unrecognised stored value fails TryParse and becomes Tiny before the
                // Full check below runs.
                if (!Enum.TryParse(Config._GetSetting("FatalErrorMiniDump", string.Empty), out type))
                {
                    type = MiniDumpType.Tiny;
                }
                // Reading this property can write to the configuration. A stored "Full" is
                // accepted only while FatalErrorMiniDumpFullEnabled is true. Otherwise it is
                // downgraded to Tiny and saved back through the setter, which also logs the
                // change. Turning the flag off therefore resets the stored value the next time it
                // is read.
                if (type == MiniDumpType.Full && !this.FatalErrorMiniDumpFullEnabled)
                {
                    type = MiniDumpType.Tiny;
                    this.FatalErrorMiniDump = type;
                }
                return type;
            }
            set
            {
                Config._SetSetting("FatalErrorMiniDump", value.ToString());
                Log.Add(string.Format("FatalErrorMiniDump={0}", value), "ConfigBundle");
            }
        }

        [Category("CrashReport")]
        [ConfigItemName("FatalErrorMiniDumpFullEnabled")]
        [DefaultValue(false)]
        [Description("Whether to allow using \"Full\" Mini Dump.")]
        public bool FatalErrorMiniDumpFullEnabled
        {
            get
            {
                return Config._GetSetting("FatalErrorMiniDumpFullEnabled", false);
            }
            set
            {
                Config._SetSetting("FatalErrorMiniDumpFullEnabled", value.ToString());
            }
        }

        [Category("CrashReport")]
        [ConfigItemName("FatalErrorRebootMaxDelay")]
        [DefaultValue(30)]
        [Description("How many seconds shall we wait (maximum) before rebooting the device when fatal error occures. Device will reboot immediately after mini dump file is generated.")]
        public int FatalErrorRebootMaxDelay
        {
            get
            {
                return Config._GetSetting("FatalErrorRebootMaxDelay", 30);
            }
            set
            {
                Config._SetSetting("FatalErrorRebootMaxDelay", value.ToString());
            }
        }

        [Category("CrashReport")]
        [ConfigItemName("CrashReportSubmissionEnabled")]
        [DefaultValue(true)]
        [Description("Whether to submit crash report.")]
        public bool CrashReportSubmissionEnabled
        {
            get
            {
                return Config._GetSetting("CrashReportSubmissionEnabled", true);
            }
            set
            {
                Config._SetSetting("CrashReportSubmissionEnabled", value.ToString());
            }
        }

        [Category("CrashReport")]
        [ConfigItemName("CrashReportDestinations")]
        [DefaultValue("https://bugreport.example/api")]
        [Description("Crash report destinations.")]
        public string CrashReportDestinations
        {
            get
            {
                return Config._GetSetting("CrashReportDestinations", "https://bugreport.example/api");
            }
            set
            {
                Config._SetSetting("CrashReportDestinations", value.ToString());
            }
        }

        [Category("CrashReport")]
        [ConfigItemName("ProcessMonitorInterval")]
        [DefaultValue(10)]
        [Description("The internval in seconds between process monitor check up.")]
        public int ProcessMonitorInterval
        {
            get
            {
                return Config._GetSetting("ProcessMonitorInterval", 10);
            }
            set
            {
                int piInterval = value;
                // The interval is never saved below 1 second. Values of 0 or less are stored as 1.
                // The getter does not re-check values written by other means.
                if (piInterval < 1) piInterval = 1;
                Config._SetSetting("ProcessMonitorInterval", piInterval.ToString());
            }
        }

        [Category("CrashReport")]
        [ConfigItemName("MemoryUsageAlertThreshold")]
        [DefaultValue(800)]
        [Description("When process memory usage exceeds this amount (in MB), it will trigger an alert / reboot.")]
        public int MemoryUsageAlertThreshold
        {
            get
            {
                return Config._GetSetting("MemoryUsageAlertThreshold", 800);
            }
            set
            {
                int piInterval = value;
                // The threshold is never saved below 500 MB. A value of 300 is stored as 500. The
                // getter returns whatever is stored.
                if (piInterval < 500) piInterval = 500;
                Config._SetSetting("MemoryUsageAlertThreshold", piInterval.ToString());
            }
        }

        [Category("Debug")]
        [DefaultValue(false)]
        public bool Debug
        {
            get { return Config._GetSetting("Debug", false); }
            set
            {
                Config._SetSetting("Debug", value.ToString());
                Log.Add(string.Format("Debug={0}", value), "ConfigBundle");
            }
        }

        [Category("Debug")]
        [DefaultValue(false)]
        [Description("Whether to log First Chance Exceptions.")]
        public bool LogFirstChanceExceptions
        {
            get { return Config._GetSetting("LogFirstChanceExceptions", false); }
            set
            {
                Config._SetSetting("LogFirstChanceExceptions", value.ToString());
                Log.Add(string.Format("LogFirstChanceExceptions={0}", value), "ConfigBundle");
            }
        }

        [Category("Debug")]
        [ConfigItemName("Exit_Code"), DefaultValue(true)]
        [Description("Whether to ask for exit code when trying to quit the program.")]
        public bool ExitCode
        {
            get { return Config._GetSetting("Exit_Code", true); }
            set
            {
                Config._SetSetting("Exit_Code", value.ToString());
            }
        }

        [Category("Debug")]
        [ConfigItemName("Config_Version")]
        public string ConfigVersion
        {
            get { return Config._GetSetting("Config_Version"); }
            set { Config._SetSetting("Config_Version", value); }
        }

        [Category("Debug"), ConfigItemName("WatchDogEnabled"), DefaultValue(true)]
        [Description("Whether to enable Watch Dog on device (will reboot on program hangs).")]
        public bool WatchDogEnabled
        {
            get { return Config._GetSetting("WatchDogEnabled", true); }
            set { Config._SetSetting("WatchDogEnabled", value.ToString()); }
        }

        [Category("Debug"), ConfigItemName("WatchDogTimeout"), DefaultValue(60)]
        [Description("How many seconds before the Watch Dog reboot device.")]
        public int WatchDogTimeout
        {
            get { return Config._GetSetting("WatchDogTimeout", 60); }
            set { Config._SetSetting("WatchDogTimeout", value.ToString()); }
        }

        [Category("Server")]
        [ConfigItemName("Queue_Interval"), ReadOnly(true)]
        [DefaultValue(60)]
        [Description("(Config on server) The time interval (in seconds) between each contact with the server.")]
        public int QueueInterval
        {
            get { return Config._GetSetting("Queue_Interval", 60); }
            set { Config._SetSetting("Queue_Interval", value.ToString()); }
        }

        [Category("Server")]
        [ConfigItemName("Queue_MaxTries")]
        [DefaultValue(1)]
        [Description("")]
        [Browsable(false)]
        public int QueueMaxTries { get { return Config._GetSetting("Queue_MaxTries", 1); } }

        [Category("Server")]
        [DefaultValue(20)]
        [Description("")]
        [Browsable(false)]
        public int QueueSendMax(int piNum)
        {
            // A per-queue key is formed by appending the number. For example, piNum 2 reads
            // "Queue_SendMax2", with 20 when that key is absent.
            return Config._GetSetting("Queue_SendMax" + piNum.ToString(), 20);
        }

        [Category("Server")]
        [DefaultValue(25)]
        [Description("The time out threshold (in seconds) while contacting the server.")]
        [Browsable(false)]
        public int QueueTimeout(int piNum)
        {
            // Per-queue key, for example "Queue_Timeout2". Defaults to 25 seconds.
            return Config._GetSetting("Queue_Timeout" + piNum.ToString(), 25);
        }

        [Browsable(false)]
        public string getActionSettings(int piNum)
        {
            // Per-action key, for example "Action_3". Defaults to empty text.
            return Config._GetSetting("Action_" + piNum.ToString(), "");
        }

        [Category("Server")]
        [ConfigItemName("Queue_SyncTimeout")]
        [DefaultValue(25)]
        [Description("The time out threshold (in seconds) while making synchronise call to server.")]
        [Browsable(false)]
        public int QueueSyncTimeout
        {
            get
            {
                // Always returns 120, whatever is stored under Queue_SyncTimeout.
                return 120;
            }
        }

        [Category("Server")]
        [ConfigItemName("Queue_SyncUrl")]
        [DefaultValue("http://www2.server.example/scripts/cgiip.exe/WService=wsRMS/MDT/WEB/qmgr.p")]
        [Description("Server URL for synchronised calls.")]
        [TypeConverter(typeof(ServerUrlConverter))]
        public string QueueSyncUrl
        {
            get { return Config._GetSetting("Queue_SyncUrl"); }
            set
            {
                // An empty URL is rejected before anything is written. The getter has no fallback,
                // so an unset key returns whatever _GetSetting gives for a missing item.
                if (string.IsNullOrEmpty(value)) { throw new ArgumentNullException("QueueSyncUrl cannot be empty."); }
                Config._SetSetting("Queue_SyncUrl", value);
            }
        }

        [Category("Server")]
        [ConfigItemName("Queue_Url")]
        [DefaultValue("http://www2.server.example/scripts/cgiip.exe/WService=wsRMS/MDT/WEB/qmgr.p")]
        [Description("Server URL.")]
        [TypeConverter(typeof(ServerUrlConverter))]
        public string QueueUrl
        {
            get { return Config._GetSetting("Queue_Url"); }
            set
            {
                // Same empty-value rejection as QueueSyncUrl.
                if (string.IsNullOrEmpty(value)) { throw new ArgumentNullException("QueueUrl cannot be empty."); }
                Config._SetSetting("Queue_Url", value);
            }
        }

        [Obsolete]
        [ConfigItemName("Ras_Name")]
        [Browsable(false)]
        public string RasName { get { return Config._GetSetting("Ras_Name"); } }

        [Category("")]
        [ConfigItemName("Resume")]
        [DefaultValue(false)]
        [Description("Whether to show \"Resume\" button on Login page.")]
        public bool Resume
        {
            get { return Config._GetSetting("Resume", false); }
            set { Config._SetSetting("Resume", value.ToString()); }
        }

        [Category("")]
        [ConfigItemName("AutoResumeTimeout")]
        [DefaultValue(30)]
        [Description("The time out (in seconds) when automatically resume previous session after reboot.")]
        public int AutoResumeTimeoutInSec
        {
            get { return Config._GetSetting("AutoResumeTimeout", 30); }
            set { Config._SetSetting("AutoResumeTimeout", value.ToString()); }
        }

        [Obsolete]
        [ConfigItemName("Restart_Code")]
        [Browsable(false)]
        public bool RestartCode { get { return Config._GetSetting("Restart_Code", false); } }

        [Category("")]
        [ConfigItemName("Site_Name")]
        public string SiteName { get { return Config._GetSetting("Site_Name"); } }

        [Obsolete]
        [ConfigItemName("Signature")]
        [Browsable(false)]
        public bool Signature { get { return Config._GetSetting("Signature", false); } set { Config._SetSetting("Signature", value.ToString()); } }

        [Browsable(false)]
        [ConfigItemName("Update_Fuel")]
        public bool UpdateFuel { get { return Config._GetSetting("Update_Fuel", false); } }

        [Browsable(false)]
        [ConfigItemName("Update_Tip")]
        public bool UpdateTip { get { return Config._GetSetting("Update_Tip", false); } }

        public int Correction_Thread_Period { get { return Config._GetSetting("Correction_Thread_Period", 0); } }

        [Category("Server")]
        [ConfigItemName("ModMin")]
        [Description("The maximum time (in minutes) allowing to reset a job after it's failed or completed.")]
        public int ModMin
        {
            get { return Config._GetSetting("ModMin", 1); }
            set { Config._SetSetting("ModMin", value.ToString()); }
        }

        [Browsable(false)]
        [Obsolete]
        public bool WebInterface
        {
            get { return Config._GetSetting("Web_Interface", false); }
        }

        [Browsable(false)]
        [Obsolete]
        [ConfigItemName("RFID_Heart_Beat_Port")]
        public int RFIDHeartBeatPort { get { return Config._GetSetting("RFID_Heart_Beat_Port", 3988); } }

        [Browsable(false)]
        [Obsolete]
        [ConfigItemName("Read_RFIDs")]
        public bool ReadRFIDs { get { return Config._GetSetting("Read_RFIDs", false) == true; } }

        [Category("Arm-lift")]
        [ConfigItemName("Lift_Complete_Threshold")]
        [DefaultValue(60)]
        [Description("")]
        public int LiftCompleteThreshold { get { return Config._GetSetting("Lift_Complete_Threshold", 60); } set { Config._SetSetting("Lift_Complete_Threshold", value.ToString()); } }

        [Category("Arm-lift")]
        [ConfigItemName("Side_Of_Street_Confirmation")]
        [DefaultValue(false)]
        [Description("")]
        public bool SideOfStreetConfirmation { get { return Config._GetSetting("Side_Of_Street_Confirmation", false); } set { Config._SetSetting("Side_Of_Street_Confirmation", value.ToString()); } }

        [Category("Arm-lift")]
        [ConfigItemName("Arm_Lift_Sensor_Enabled")]
        [DefaultValue(false)]
        [Description("")]
        public bool ArmLiftSensorEnabled { get { return Config._GetSetting("Arm_Lift_Sensor_Enabled", false); } set { Config._SetSetting("Arm_Lift_Sensor_Enabled", value.ToString()); } }

        [Category("Arm-lift")]
        [ConfigItemName("Arm_Lift_Debug_Mode"), DefaultValue(false)]
        [Description("")]
        public bool ArmLiftDebugMode { get { return Config._GetSetting("Arm_Lift_Debug_Mode", false); } set { Config._SetSetting("Arm_Lift_Debug_Mode", value.ToString()); } }

        [Category("Arm-lift")]
        [ConfigItemName("Arm_Lift_Search_Method")]
        [DefaultValue("0")]
        [Description("")]
        [Browsable(false)]
        public string ArmLiftSearchMethod { get { return Config._GetSetting("Arm_Lift_Search_Method", "0"); } set { Config._SetSetting("Arm_Lift_Search_Method", value.ToString()); } }

        [Category("Arm-lift")]
        [ConfigItemName("Arm_Lift_Sensor_Type")]
        [DefaultValue("")]
        [Description("")]
        [TypeConverter(typeof(ArmLiftSensorTypeConverter))]
        public string ArmLiftSensorType { get { return Config._GetSetting("Arm_Lift_Sensor_Type"); } set { Config._SetSetting("Arm_Lift_Sensor_Type", value.ToString()); } }

        [Category("Arm-lift")]
        [ConfigItemName("Serial_Arm_Lift_Sensor_Port")]
        [DefaultValue("COM1")]
        [Description("")]
        public string SerialArmLiftSensorPort { get { return Config._GetSetting("Serial_Arm_Lift_Sensor_Port", "COM1"); } set { Config._SetSetting("Serial_Arm_Lift_Sensor_Port", value.ToString()); } }

        [Category("Arm-lift")]
        [ConfigItemName("Serial_Arm_Lift_Sensor_Baud_Rate")]
        [DefaultValue(9600)]
        [Description("")]
        public int SerialArmLiftSensorBaudRate { get { return Config._GetSetting("Serial_Arm_Lift_Sensor_Baud_Rate", 9600); } set { Config._SetSetting("Serial_Arm_Lift_Sensor_Baud_Rate", value.ToString()); } }

        [Category("Arm-lift")]
        [ConfigItemName("Serial_Arm_Lift_Sensor_Trace"), DefaultValue(false)]
        [Description("")]
        public bool ArmliftSensorTrace { get { return Config._GetSetting("Serial_Arm_Lift_Sensor_Trace", false); } set { Config._SetSetting("Serial_Arm_Lift_Sensor_Trace", value.ToString()); } }

        [Category("Image Capture")]
        [ConfigItemName("ImageUpload_URL")]
        [DefaultValue("http://www2.server.example/scripts/cgiip.exe/WService=wsRMS/MDT/WEB/imgr.p")]
        [TypeConverter(typeof(ImageUploadUrlConverter))]
        public string ImageUploadURL { get { return Config._GetSetting("ImageUpload_URL", ""); } set { Config._SetSetting("ImageUpload_URL", value.ToString()); } }

        [Category("Image Capture")]
        [ConfigItemName("ImageDownload_URL")]
        [DefaultValue("")]
        public string ImageDownloadURL { get { return Config._GetSetting("ImageDownload_URL", ""); } set { Config._SetSetting("ImageDownload_URL", value.ToString()); } }

        [Category("Image Capture")]
        [ConfigItemName("Image_Timeout")]
        [DefaultValue(60)]
        public int ImageTimeout { get { return Config._GetSetting("Image_Timeout", 60); } set { Config._SetSetting("Image_Timeout", value.ToString()); } }

        [Category("Image Capture")]
        [ConfigItemName("Image_MaxTries"), DefaultValue(3)]
        public int ImageMaxTries { get { return Config._GetSetting("Image_MaxTries", 3); } set { Config._SetSetting("Image_MaxTries", value.ToString()); } }


        [Category("Image Capture")]
        [ConfigItemName("ImageCapture_Enabled")]
        [DefaultValue(false)]
        [Description("Is image capture feature enabled.")]
        public bool ImageCaptureEnabled { get { return Config._GetSetting("ImageCapture_Enabled", false); } set { Config._SetSetting("ImageCapture_Enabled", value.ToString()); } }

        [Category("Image Capture")]
        [ConfigItemName("ImageRecording_Enabled")]
        [DefaultValue(false)]
        [Description("Is image recording feature enabled (taking and saving a image every second).")]
        public bool ImageRecordingEnabled { get { return Config._GetSetting("ImageRecording_Enabled", false); } set { Config._SetSetting("ImageRecording_Enabled", value.ToString()); } }

        [Category("GPS")]
        [ConfigItemName("GPS_Com"), DefaultValue("COM1")]
        [Description("COM port of GPS device")]
        public string GPSCom { get { return Config._GetSetting("GPS_Com", "COM1"); } set { Config._SetSetting("GPS_Com", value); } }

        [Category("GPS")]
        [ConfigItemName("GPS_Baud"), DefaultValue("9600")]
        [Description("Baud rate of GPS COM port")]
        public string GPSBaud { get { return Config._GetSetting("GPS_Baud"); } set { Config._SetSetting("GPS_Baud", value); } }

        [Category("GPS")]
        [ConfigItemName("GPS_Interval")]
        [DefaultValue(10)]
        [Description("(Comes from server) The interval time (in seconds) between each GPS points.")]
        [ReadOnly(true)]
        public int GPSInterval { get { return Config._GetSetting("GPS_Interval", 10); } set { Config._SetSetting("GPS_Interval", value.ToString()); } }

        [Category("GPS")]
        [ConfigItemName("GPS_MaxTries")]
        [DefaultValue(1)]
        [Description("")]
        [Browsable(false)]
        public int GPSMaxTries { get { return Config._GetSetting("GPS_MaxTries", 1); } set { Config._SetSetting("GPS_MaxTries", value.ToString()); } }

        /// <summary>
        /// Per-channel key, for example "GPS_Timeout1". Defaults to 15.
        /// </summary>
        public int GPSTimeout(int piNum) { return Config._GetSetting("GPS_Timeout" + piNum.ToString(), 15); }

        [Category("GPS")]
        [ConfigItemName("Speed_Limit")]
        [DefaultValue(-1)]
        [Description("")]
        [Browsable(false)]
        [Obsolete]
        public int SpeedLimit { get { return Config._GetSetting("Speed_Limit", -1); } set { Config._SetSetting("Speed_Limit", value.ToString()); } }

        [Category("GPS")]
        [ConfigItemName("Track_Threshold")]
        [DefaultValue(-1)]
        [Description("")]
        public int TrackThreshold { get { return Config._GetSetting("Track_Threshold", -1); } set { Config._SetSetting("Track_Threshold", value.ToString()); } }

        [Category("GPS")]
        [ConfigItemName("GPS_Accuracy")]
        [DefaultValue(30)]
        [Description("")]
        [Browsable(false)]
        [Obsolete]
        public int GPSAccuracy { get { return Config._GetSetting("GPS_Accuracy", 30); } set { Config._SetSetting("GPS_Accuracy", value.ToString()); } }

        [Category("GPS")]
        [ConfigItemName("Track_Flux_Threshold")]
        [DefaultValue(150)]
        [Description("")]
        [Browsable(false)]
        [Obsolete]
        public int TrackFluxThreshold { get { return Config._GetSetting("Track_Flux_Threshold", 150); } set { Config._SetSetting("Track_Flux_Threshold", value.ToString()); } }

        [Category("GPS")]
        [ConfigItemName("Distance_Threshold")]
        [DefaultValue(-1)]
        [Description("")]
        public int DistanceThreshold { get { return Config._GetSetting("Distance_Threshold", -1); } set { Config._SetSetting("Distance_Threshold", value.ToString()); } }

        [Category("GPS")]
        [ConfigItemName("GPS_HDOP_Max_Error")]
        [DefaultValue(6)]
        [Description("")]
        [Browsable(false)]
        public int GPSHDOPMaxError { get { return Config._GetSetting("GPS_HDOP_Max_Error", 6); } set { Config._SetSetting("GPS_HDOP_Max_Error", value.ToString()); } }

        [Category("GPS")]
        [ConfigItemName("GPS_Drift_Threshold")]
        [DefaultValue(5)]
        [Description("")]
        public int GpsDriftThreshold { get { return Config._GetSetting("GPS_Drift_Threshold", 5); } set { Config._SetSetting("GPS_Drift_Threshold", value.ToString()); } }

        [Category("Login")]
        [ConfigItemName("LoginAutoRetry_MinInterval"), DefaultValue(15)]
        [Description("The minimum time internval (in seconds) between login attemps.")]
        public int LoginAutoRetryMinInterval { get { return Config._GetSetting("LoginAutoRetry_MinInterval", 15); } set { Config._SetSetting("LoginAutoRetry_MinInterval", value.ToString()); } }

        [Category("Login")]
        [ConfigItemName("LoginAutoRetry_MaxInterval"), DefaultValue(40)]
        [Description("The maxinum time internval (in seconds) between login attemps.")]
        public int LoginAutoRetryMaxInterval { get { return Config._GetSetting("LoginAutoRetry_MaxInterval", 40); } set { Config._SetSetting("LoginAutoRetry_MaxInterval", value.ToString()); } }

        [Category("Login")]
        [ConfigItemName("LoginAutoRetry_MaxAttempt"), DefaultValue(0)]
        [Description("The maximum number of login attempts. 0 means no limitation.")]
        public int LoginAutoRetryMaxAttempt { get { return Config._GetSetting("LoginAutoRetry_MaxAttempt", 0); } set { Config._SetSetting("LoginAutoRetry_MaxAttempt", value.ToString()); } }

        [Category("Login")]
        [ConfigItemName("LoginAutoRetry_MaxDuration"), DefaultValue(300)]
        [Description("The maximum time duration (in seconds) for login attempts.")]
        public int LoginAutoRetryMaxDuration { get { return Config._GetSetting("LoginAutoRetry_MaxDuration", 300); } set { Config._SetSetting("LoginAutoRetry_MaxDuration", value.ToString()); } }

        [Category("Login")]
        [ConfigItemName("LoginAutoRetry_AutoReboot"), DefaultValue(false)]
        [Description("Whether to reboot the device if failed to login too many times.")]
        public bool LoginAutoRetryAutoReboot { get { return Config._GetSetting("LoginAutoRetry_AutoReboot", false); } set { Config._SetSetting("LoginAutoRetry_AutoReboot", value.ToString()); } }

        [Category("Login")]
        [ConfigItemName("LoginAutoRetry_MaxRebootCount"), DefaultValue(2)]
        [Description("How many reboot attempts before geving up.")]
        public int LoginAutoRetryMaxRebootCount { get { return Config._GetSetting("LoginAutoRetry_MaxRebootCount", 2); } set { Config._SetSetting("LoginAutoRetry_MaxRebootCount", value.ToString()); } }

        [Category("Login")]
        [ConfigItemName("RunDate_Always_Today"), DefaultValue(true)]
        [Description("Whether to always set the \"Run date\" on login page to today when app starts.")]
        public bool RunDateAlwaysToday { get { return Config._GetSetting("RunDate_Always_Today", true); } set { Config._SetSetting("RunDate_Always_Today", value.ToString()); } }

        [Category("Login")]
        [ConfigItemName("AutoLogin_Enabled"), DefaultValue(false)]
        [Description("Whether login automatically when program starts up (if username/password/... are provided)")]
        public bool AutoLoginEnabled { get { return Config._GetSetting("AutoLogin_Enabled", false); } set { Config._SetSetting("AutoLogin_Enabled", value.ToString()); } }

        [Category("Login")]
        [ConfigItemName("AutoLogin_IdleTime"), DefaultValue(120)]
        [Description("How many seconds shall we wait before login automatically (Only work when AutoLoginEnabled=true)")]
        public int AutoLoginIdleTime { get { return Config._GetSetting("AutoLogin_IdleTime", 120); } set { Config._SetSetting("AutoLogin_IdleTime", value.ToString()); } }

        [Category("Log Off")]
        [ConfigItemName("LogOff_Interval")]
        [ReadOnly(true)]
        [Description("(Config on server) How many seconds of inactivity before logging-off automatically.")]
        public int LogOffInterval
        {
            get
            {
                var logOffInterval = Config._GetSetting("LogOff_Interval", 0);
                // Zero and negative values pass through unchanged. Only a positive value shorter
                // than MinLogOffInterval minutes is raised. With MinLogOffInterval = 1, a stored
                // 30 reads back as 60, while 0 stays 0.
                if (logOffInterval > 0 && logOffInterval < MinLogOffInterval * 60)
                {
                    logOffInterval = MinLogOffInterval * 60;
                }
                return logOffInterval;
            }
            set { Config._SetSetting("LogOff_Interval", value.ToString()); }
        }

        [Category("Log Off")]
        [ConfigItemName("Reboot_Interval")]
        [Description("How many minutes before rebooting the device automatically (for resource clear-up).")]
        public int RebootIntervalInMinute
        {
            // -1 is returned when the key is absent.
            get { return Config._GetSetting("Reboot_Interval", -1); }
            set { Config._SetSetting("Reboot_Interval", value.ToString()); }
        }

        [Category("Map")]
        [ConfigItemName("Map_Enabled")]
        [DefaultValue(false)]
        [Description("Is map feature enabled")]
        public bool MapEnabled { get { return Config._GetSetting("Map_Enabled", false); } set { Config._SetSetting("Map_Enabled", value.ToString()); } }

        [Category("Map")]
        [ConfigItemName("Map_UseRealGps")]
        [DefaultValue(true)]
        [Description("Whether to use real GPS signal (instead of keyboard simulation)")]
        [Browsable(false)]
        public bool MapUseRealGps { get { return Config._GetSetting("Map_UseRealGps", true); } set { Config._SetSetting("Map_UseRealGps", value.ToString()); } }

        [Category("Map")]
        [ConfigItemName("Map_RecordGpsData")]
        [DefaultValue(false)]
        [Description("Whether to automatically record GPS data and store locally (for route replay)")]
        public bool MapRecordGpsData { get { return Config._GetSetting("Map_RecordGpsData", false); } set { Config._SetSetting("Map_RecordGpsData", value.ToString()); } }

        [Category("Map")]
        [ConfigItemName("Map_RouteReplay")]
        [DefaultValue(false)]
        [Description("Whether to enable route replay feature.")]
        public bool MapRouteReplayEnabled { get { return Config._GetSetting("Map_RouteReplay", false); } set { Config._SetSetting("Map_RouteReplay", value.ToString()); } }

        [Category("Map")]
        [ConfigItemName("Map_RouteReplayVoice")]
        [DefaultValue(true)]
        [Description("Whether to enable route replay voice instruction.")]
        public bool MapRouteReplayVoice { get { return Config._GetSetting("Map_RouteReplayVoice", true); } set { Config._SetSetting("Map_RouteReplayVoice", value.ToString()); } }

        [Category("Map")]
        [ConfigItemName("Map_NavigationEnabled")]
        [DefaultValue(false)]
        [Description("Is map navigation feature enabled")]
        public bool MapNavigationEnabled { get { return Config._GetSetting("Map_NavigationEnabled", false); } set { Config._SetSetting("Map_NavigationEnabled", value.ToString()); } }

        [Category("Map")]
        [ConfigItemName("Map_OptionsMgrEnabled")]
        [DefaultValue(false)]
        [Description("Is map options feature enabled")]
        [Browsable(false)]
        public bool MapOptionsMgrEnabled { get { return Config._GetSetting("Map_OptionsMgrEnabled", false); } set { Config._SetSetting("Map_OptionsMgrEnabled", value.ToString()); } }

        [Category("Map")]
        [ConfigItemName("Map_ShowWayPoints")]
        [DefaultValue(false)]
        [Description("[XRE only] Whether to show sections on the map (as way points)")]
        public bool MapShowWayPoints { get { return Config._GetSetting("Map_ShowWayPoints", false); } set { Config._SetSetting("Map_ShowWayPoints", value.ToString()); } }

        [Category("Map")]
        [ConfigItemName("Map_OptimiseWayPoints")]
        [DefaultValue(false)]
        [Description("Is map way point optimisation feature enabled.")]
        [Browsable(false)]
        public bool MapOptimiseWayPoints { get { return Config._GetSetting("Map_OptimiseWayPoints", false); } set { Config._SetSetting("Map_OptimiseWayPoints", value.ToString()); } }

        [Category("Map")]
        [ConfigItemName("Map_OptimiseWayPointsTimeout")]
        [Description("Maximum time allowed for way point optimisation (in seconds)")]
        [DefaultValue(20)]
        [Browsable(false)]
        public int MapOptimiseWayPointsTimeout { get { return Config._GetSetting("Map_OptimiseWayPointsTimeout", 20); } }

        [Category("Map")]
        [ConfigItemName("Map_ShowResidentialJobStops")]
        [DefaultValue(false)]
        [Description("[XRE only] Whether to show residential job stops on the map.")]
        public bool MapShowResidentialJobStops { get { return Config._GetSetting("Map_ShowResidentialJobStops", false); } set { Config._SetSetting("Map_ShowResidentialJobStops", value.ToString()); } }

        [Category("Map")]
        [ConfigItemName("Map_TruckTracker")]
        [DefaultValue(false)]
        [Description("Whether to enable truck tracker feature.")]
        public bool MapTruckTrackerEnabled { get { return Config._GetSetting("Map_TruckTracker", false); } set { Config._SetSetting("Map_TruckTracker", value.ToString()); } }

        [Category("Phone")]
        [ConfigItemName("Phone_Enabled")]
        [DefaultValue(false)]
        [Description("Is phone feature enabled.")]
        [Browsable(true)]
        public bool PhoneEnabled { get { return Config._GetSetting("Phone_Enabled", false); } set { Config._SetSetting("Phone_Enabled", value.ToString()); } }

        [Category("Phone")]
        [ConfigItemName("Phone_DialpadEnabled")]
        [DefaultValue(true)]
        [Description("Is phone dialpad visible to driver.")]
        [Browsable(false)]
        [Obsolete]
        public bool PhoneDialpadEnabled { get { return Config._GetSetting("Phone_DialpadEnabled", true); } }

        [Category("Phone")]
        [ConfigItemName("Phone_Provider")]
        [DefaultValue("Skype")]
        [Description("Phone provider.")]
        [Browsable(true)]
        [TypeConverter(typeof(PhoneProviderConverter))]
        public string PhoneProvider { get { return Config._GetSetting("Phone_Provider", "Skype"); } set { Config._SetSetting("Phone_Provider", value); } }

        [Category("Phone")]
        [ConfigItemName("Phone_Dialer_Path")]
        [DefaultValue("")]
        [Description("The full path of the external phone dialer program. (Only used when PhoneProvider is \"Other\")")]
        [Browsable(true)]
        public string PhoneDialerPath { get { return Config._GetSetting("Phone_Dialer_Path", string.Empty); } set { Config._SetSetting("Phone_Dialer_Path", value); } }

        [Category("Phone")]
        [ConfigItemName("Phone_Dialer_Name")]
        [DefaultValue("")]
        [Description("The name of the external phone dialer program. (Only used when PhoneProvider is \"Other\")")]
        [Browsable(true)]
        public string PhoneDialerName { get { return Config._GetSetting("Phone_Dialer_Name", string.Empty); } set { Config._SetSetting("Phone_Dialer_Name", value); } }

        [Category("Phone")]
        [ConfigItemName("Phone_Dialer_Window_Embedded")]
        [DefaultValue(false)]
        [Description("Whether the main window of the external phone dialer program can be embedded in our program's Phone tab. (Only used when PhoneProvider is \"Other\")")]
        [Browsable(true)]
        public bool PhoneDialerWindowEmbedded { get { return Config._GetSetting("Phone_Dialer_Window_Embedded", false); } set { Config._SetSetting("Phone_Dialer_Window_Embedded", value.ToString()); } }

        [Category("Phone")]
        [ConfigItemName("Phone_Dialer_Window_Offset_Top")]
        [DefaultValue(0)]
        [Description("The top offset of the main window of the external phone dialer program when it's embedded in our program's Phone tab. (Only used when PhoneProvider is \"Other\")")]
        [Browsable(true)]
        public int PhoneDialerWindowOffsetTop { get { return Config._GetSetting("Phone_Dialer_Window_Offset_Top", 0); } set { Config._SetSetting("Phone_Dialer_Window_Offset_Top", value.ToString()); } }

        [Category("Phone")]
        [ConfigItemName("Phone_Dialer_Window_Offset_Left")]
        [DefaultValue(0)]
        [Description("The Left offset of the main window of the external phone dialer program when it's embedded in our program's Phone tab. (Only used when PhoneProvider is \"Other\")")]
        [Browsable(true)]
        public int PhoneDialerWindowOffsetLeft { get { return Config._GetSetting("Phone_Dialer_Window_Offset_Left", 0); } set { Config._SetSetting("Phone_Dialer_Window_Offset_Left", value.ToString()); } }

        [Category("Phone")]
        [ConfigItemName("Phone_Dialer_Window_Offset_Right")]
        [DefaultValue(0)]
        [Description("The Right offset of the main window of the external phone dialer program when it's embedded in our program's Phone tab. (Only used when PhoneProvider is \"Other\")")]
        [Browsable(true)]
        public int PhoneDialerWindowOffsetRight { get { return Config._GetSetting("Phone_Dialer_Window_Offset_Right", 0); } set { Config._SetSetting("Phone_Dialer_Window_Offset_Right", value.ToString()); } }

        [Category("Phone")]
        [ConfigItemName("Phone_Dialer_Window_Offset_Bottom")]
        [DefaultValue(0)]
        [Description("The Bottom offset of the main window of the external phone dialer program when it's embedded in our program's Phone tab. (Only used when PhoneProvider is \"Other\")")]
        [Browsable(true)]
        public int PhoneDialerWindowOffsetBottom { get { return Config._GetSetting("Phone_Dialer_Window_Offset_Bottom", 0); } set { Config._SetSetting("Phone_Dialer_Window_Offset_Bottom", value.ToString()); } }

        [Category("Phone")]
        [ConfigItemName("Phone_CountryCode")]
        [DefaultValue("+61")]
        [Description("The country code for making calls to landline / mobile .")]
        [Browsable(false)]
        [Obsolete]
        public string PhoneCountryCode { get { return Config._GetSetting("Phone_CountryCode", "+61"); } }

        [Category("Phone")]
        [ConfigItemName("Phone_MaxDigitCount")]
        [DefaultValue(9)]
        [Description("The maximum digit count for making calls to landline / mobile (excluding country code)")]
        [Browsable(false)]
        [Obsolete]
        public int PhoneMaxDigitCount { get { return Config._GetSetting("Phone_MaxDigitCount", 9); } }

        [Category("Phone")]
        [ConfigItemName("Skype_AccountUsername"), DefaultValue("")]
        [Description("Skype acount user name.")]
        [Browsable(false)]
        [Obsolete]
        public string SkypeAccountUsername { get { return Config._GetSetting("Skype_AccountUsername", ""); } }

        [Category("Phone")]
        [ConfigItemName("Skype_AccountPassword"), DefaultValue("")]
        [Description("Skype acount user password.")]
        [Browsable(false)]
        [Obsolete]
        public string SkypeAccountPassword { get { return Config._GetSetting("Skype_AccountPassword", ""); } }

        [Category("Phone")]
        [ConfigItemName("Skype_ChangeFullname"), DefaultValue(true)]
        [Description("Whether to change Skype account's fullname to a more readable format such as \"ASP02B (Sam Driver)\"")]
        [Browsable(false)]
        [Obsolete]
        public bool SkypeChangeFullname { get { return Config._GetSetting("Skype_ChangeFullname", true); } }

        [Category("Phone")]
        [ConfigItemName("Skype_ChangeMoodText"), DefaultValue(true)]
        [Description("Whether to change Skype account's moodtext to the route name.")]
        [Browsable(false)]
        [Obsolete]
        public bool SkypeChangeMoodText { get { return Config._GetSetting("Skype_ChangeMoodText", true); } }

        [Category("Misc")]
        [ConfigItemName("Tip_Enabled"), DefaultValue(true)]
        [Description("Is Tip page visible.")]
        public bool TipEnabled { get { return Config._GetSetting("Tip_Enabled", true); } set { Config._SetSetting("Tip_Enabled", value.ToString()); } }

        [Category("Misc")]
        [ConfigItemName("DeviceStatusNote_Enabled"), DefaultValue(true)]
        [Description("Whether to send back device status back to server when something important happens, eg. failed to open GPS port, armlift wrong wiring detected, power cable offline, etc..")]
        public bool DeviceStatusNoteEnabled { get { return Config._GetSetting("DeviceStatusNote_Enabled", true); } set { Config._SetSetting("DeviceStatusNote_Enabled", value.ToString()); } }

        [Category("Misc")]
        [ConfigItemName("Allow_Remember_Pin"), DefaultValue(true)]
        [Description("Whether to show a \"Remember Pin\" checkbox on Login page.")]
        public bool AllowRememberPin { get { return Config._GetSetting("Allow_Remember_Pin", true); } set { Config._SetSetting("Allow_Remember_Pin", value.ToString()); } }

        [Category("Misc")]
        [ConfigItemName("Hourmeter_Enabled"), DefaultValue(false)]
        [Browsable(false)]
        [Description("Whether to use \"Hourmeter\" instead of \"Odometer\" in login and logoff pages.")]
        public bool HourmeterEnabled { get { return Config._GetSetting("Hourmeter_Enabled", false); } }

        /// <summary>
        /// Trimmed and lower-cased, so stored values such as " OBD2" or "Manual" compare as "obd2"
        /// or "manual".
        /// </summary>
        [Category("Misc")]
        [ConfigItemName("Hourmeter_Provider"), DefaultValue(false)]
        [Browsable(false)]
        [Description("Where to get Hourmeter data. (can be 'Manual' or 'OBD2')")]
        public string HourmeterProvider { get { return Config._GetSetting("Hourmeter_Provider", "obd2").ToString().Trim().ToLower(); } }

        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        [Browsable(false)]
        public bool LoadCellEnabled
        {
            get
            {
                // Enabled unless the device name is exactly "None" (case-sensitive) or empty.
                // Because the getter's default is "elphinstone", an unset device counts as
                // enabled.
                return LoadCellDevice != "None" && !string.IsNullOrEmpty(LoadCellDevice);
            }
        }

        [Category("Load Cell")]
        [ConfigItemName("Load_Cell_DataProvider")]
        [DefaultValue(typeof(DataProviderType), "SerialPort")]
        [Description("The data provider type of weighing device.")]
        [TypeConverter(typeof(DataProviderTypeConverter))]
        public DataProviderType LoadCellDataProvider
        {
            get
            {
                DataProviderType result;
                if (!Enum.TryParse(Config._GetSetting("Load_Cell_DataProvider", DataProviderType.SerialPort.ToString()), out result))
                {
                    result = DataProviderType.SerialPort;
                }
                return result;
            }
            set
            {
                Config._SetSetting("Load_Cell_DataProvider", value.ToString());
            }
        }

        [Category("Load Cell")]
        [ConfigItemName("Load_Cell_Device")]
        [DefaultValue("elphinstone")]
        [Description("The name of weighing device.")]
        [TypeConverter(typeof(LoadCellDeviceNameConverter))]
        public string LoadCellDevice
        {
            get { return Config._GetSetting("Load_Cell_Device", "elphinstone"); }
            set { Config._SetSetting("Load_Cell_Device", value); }
        }

        [Category("Load Cell")]
        [ConfigItemName("Load_Cell_Com")]
        [DefaultValue("COM17")]
        [Description("Port name for serial port weighing device.")]
        public string LoadCellCom
        {
            get { return Config._GetSetting("Load_Cell_Com", "COM17"); }
            set { Config._SetSetting("Load_Cell_Com", value); }
        }

        [Category("Load Cell")]
        [ConfigItemName("Load_Cell_Baud")]
        [DefaultValue("1200")]
        [Description("Baud rate for serial port weighing device.")]
        public string LoadCellBaud
        {
            get { return Config._GetSetting("Load_Cell_Baud", "1200"); }
            set { Config._SetSetting("Load_Cell_Baud", value); }
        }

        [Category("Load Cell")]
        [ConfigItemName("Load_Cell_Show_Indicator")]
        [DefaultValue(false)]
        [Description("(Elphinestone only) Whether to show a weight indicator on the status bar.")]
        [Obsolete]
        public bool LoadCellShowIndicator
        {
            get { return Config._GetSetting("Load_Cell_Show_Indicator", false); }
            set { Config._SetSetting("Load_Cell_Show_Indicator", value.ToString()); }
        }

        [Category("Load Cell")]
        [ConfigItemName("Load_Cell_Max_Weight")]
        [Description("(Elphinestone only) The maxinum weight of weighing device.")]
        [DefaultValue(40000)]
        public int LoadCellMaxWeight
        {
            get { return Config._GetSetting("Load_Cell_Max_Weight", 30000); }
            set { Config._SetSetting("Load_Cell_Max_Weight", value.ToString()); }
        }

        [Category("Load Cell")]
        [ConfigItemName("Load_Cell_Warning_Weight")]
        [Description("(Elphinestone only) The warning weight of weighing device.")]
        [DefaultValue(30000)]
        public int LoadCellWarningWeight
        {
            get { return Config._GetSetting("Load_Cell_Warning_Weight", 20000); }
            set { Config._SetSetting("Load_Cell_Warning_Weight", value.ToString()); }
        }

        [Category("Load Cell")]
        [ConfigItemName("Load_Cell_Trace_File"), Description("The file for weighing device's debug information.")]
        public string LoadCellTraceFile
        {
            get { return Config._GetSetting("Load_Cell_Trace_File"); }
            set { Config._SetSetting("Load_Cell_Trace_File", value); }
        }

        [Category("Load Cell")]
        [ConfigItemName("Load_Cell_Trace"), DefaultValue(false)]
        [Description("Whether to log debug information from weighing device.")]
        public bool LoadCellTrace
        {
            get { return Config._GetSetting("Load_Cell_Trace", false); }
            set { Config._SetSetting("Load_Cell_Trace", value.ToString()); }
        }

        [Category("Load Cell")]
        [ConfigItemName("Weight_Arm_Lift_Max_Interval")]
        [DefaultValue(30)]
        [Description("The max interval (in seconds) between weight and arm lift signal.")]
        public int WeightArmfLiftMaxInterval
        {
            get { return Config._GetSetting("Weight_Arm_Lift_Max_Interval", 30); }
            set { Config._SetSetting("Weight_Arm_Lift_Max_Interval", value.ToString()); }
        }

        [Category("Load Cell")]
        [DefaultValue(0)]
        [Description("On multipe waste type truck, the index (could be multiple) of the waste type that's linked to the scale.")]
        public List<int> ScaleWasteTypeIndex
        {
            // The default "0" means a single scale linked to waste type 0.
            get { return GetIntList("Scale_Waste_Type_Index", "0"); }
            set { SaveIntList("Scale_Waste_Type_Index", value); }
        }

        private List<int> GetIntList(string name, string defaultValue)
        {
            var result = new List<int>();
            var setting = Config._GetSetting(name, defaultValue);
            // Comma-separated. Empty entries are dropped and non-integer entries are skipped
            // silently, so "1,,x,3" yields [1, 3]. An empty setting yields an empty list.
            var items = setting.Split(_separator, StringSplitOptions.RemoveEmptyEntries);
            foreach (var item in items)
            {
                int index;
                if (int.TryParse(item, out index))
                {
                    result.Add(index);
                }
            }
            return result;
        }

        private string SaveIntList(string name, List<int> list)
        {
            // Writes the same comma form that GetIntList reads. [0, 2] is stored as "0,2".
            var result = string.Join(",", list);
            Config._SetSetting(name, result);
            return result;
        }

        [Category("Misc")]
        [ConfigItemName("Driver_Fatigue_Tab_Enabled")]
        [DefaultValue(false)]
        [Description("Whether to show \"Fatigue\" tab on the screen.")]
        public bool DriverFatigueTabEnabled { get { return Config._GetSetting("Driver_Fatigue_Tab_Enabled", false); } set { Config._SetSetting("Driver_Fatigue_Tab_Enabled", value.ToString()); } }

        [Category("RFID")]
        [ConfigItemName("Rfid_Enabled")]
        [DefaultValue(false)]
        [Description("Whether to enable RFID reader.")]
        public bool RfidEnabled
        {
            get
            {
                return Config._GetSetting("Rfid_Enabled", false);
            }
            set
            {
                Config._SetSetting("Rfid_Enabled", value.ToString());
            }
        }

        [Category("RFID")]
        [ConfigItemName("Rfid_Reader_Model")]
        [Description("The model of RFID reader.")]
        public RfidReaderModels RfidReaderModel
        {
            get
            {
                string s = Config._GetSetting("Rfid_Reader_Model");
                // Prefix match, ignoring case. Anything else, including an empty value, reads as
                // Alien9900. The setter stores the enum name, and "ImpinjSpeedway" and "Test" both
                // match their own prefixes on read-back.
                if (s.StartsWith("Impinj", StringComparison.OrdinalIgnoreCase))
                {
                    return RfidReaderModels.ImpinjSpeedway;
                }
                else if (s.StartsWith("test", StringComparison.OrdinalIgnoreCase))
                {
                    return RfidReaderModels.Test;
                }
                return RfidReaderModels.Alien9900;
            }
            set
            {
                Config._SetSetting("Rfid_Reader_Model", value.ToString());
            }
        }

        [Category("RFID")]
        [ConfigItemName("Rfid_Reader_Connection")]
        [Description("The connection type of RFID reader.")]
        public RfidReaderConnectionType RfidReaderConnection
        {
            get
            {
                var strConn = Config._GetSetting("Rfid_Reader_Connection");
                // Only a value starting with "Serial" (any case) selects SerialPort. Everything
                // else, empty included, is Network. The stored name "SerialPort" round-trips.
                if (strConn.StartsWith("Serial", StringComparison.OrdinalIgnoreCase))
                {
                    return RfidReaderConnectionType.SerialPort;
                }
                else
                {
                    return RfidReaderConnectionType.Network;
                }
            }
            set
            {
                Config._SetSetting("Rfid_Reader_Connection", value.ToString());
            }
        }

        [Category("RFID")]
        [ConfigItemName("Rfid_Reader_Address")]
        [Description("The address of RFID reader.")]
        public string RfidReaderAddress
        {
            get
            {
                return Config._GetSetting("Rfid_Reader_Address");
            }
            set
            {
                Config._SetSetting("Rfid_Reader_Address", value);
            }
        }

        [Category("RFID")]
        [ConfigItemName("Rfid_Reader_MacAddress")]
        [Description("The MAC address of RFID reader.")]
        public string RfidReaderMacAddress
        {
            get
            {
                return Config._GetSetting("Rfid_Reader_MacAddress");
            }
            set
            {
                Config._SetSetting("Rfid_Reader_MacAddress", value);
            }
        }

        [Category("RFID")]
        [ConfigItemName("Rfid_Reader_AddressPort")]
        [DefaultValue(23)]
        [Description("The port number of the RFID reader url.")]
        public int RfidReaderAddressPort
        {
            get
            {
                return Config._GetSetting("Rfid_Reader_AddressPort", 23);
            }
            set
            {
                Config._SetSetting("Rfid_Reader_AddressPort", value.ToString());
            }
        }

        [Category("RFID")]
        [ConfigItemName("Rfid_Reader_ComPort")]
        [Description("The serial port name of RFID reader.")]
        public string RfidReaderComPort
        {
            get
            {
                return Config._GetSetting("Rfid_Reader_ComPort");
            }
            set
            {
                Config._SetSetting("Rfid_Reader_ComPort", value);
            }
        }

        [Category("RFID")]
        [ConfigItemName("Rfid_Reader_ComBaudRate")]
        [DefaultValue(115200)]
        [Description("The serial port baud rate of RFID reader.")]
        public int RfidReaderComBaudRate
        {
            get
            {
                return Config._GetSetting("Rfid_Reader_ComBaudRate", 115200);
            }
            set
            {
                Config._SetSetting("Rfid_Reader_ComBaudRate", value.ToString());
            }
        }

        [Category("RFID")]
        [ConfigItemName("Rfid_Beep_On_Read")]
        [DefaultValue(false)]
        [Description("Whether to beep when a tag is read.")]
        public bool RfidBeepOnRead
        {
            get
            {
                return Config._GetSetting("Rfid_Beep_On_Read", false);
            }
            set
            {
                Config._SetSetting("Rfid_Beep_On_Read", value.ToString());
            }
        }

        [Category("RFID")]
        [ConfigItemName("Rfid_Rssi_Threshold")]
        [DefaultValue(-50)]
        [Description("The minimum RSSI (in dbm) when detecting tag.")]
        public int RfidRssiThreshold
        {
            get
            {
                return Config._GetSetting("Rfid_Rssi_Threshold", -50);
            }
            set
            {
                Config._SetSetting("Rfid_Rssi_Threshold", value.ToString());
            }
        }

        [Category("RFID")]
        [ConfigItemName("Rfid_External_Output_Timeout")]
        [DefaultValue(3)]
        [Description("The timeout in seconds to reset External Output (Alien 9900 reader).")]
        public int RfidExternalOutputTimeout
        {
            get
            {
                return Config._GetSetting("Rfid_External_Output_Timeout", 3);
            }
            set
            {
                Config._SetSetting("Rfid_External_Output_Timeout", value.ToString());
            }
        }

        [Category("RFID")]
        [ConfigItemName("Rfid_Weight_Max_Interval")]
        [DefaultValue(10)]
        [Description("The max interval between (in seconds) RFID tag signal and weight data.")]
        public int RfidWeightMaxInterval
        {
            get
            {
                return Config._GetSetting("Rfid_Weight_Max_Interval", 10);
            }
            set
            {
                Config._SetSetting("Rfid_Weight_Max_Interval", value.ToString());
            }
        }

        [Category("RFID")]
        [DefaultValue(0)]
        [Description("On multipe waste type truck, the index of the waste type that's linked to the RFID reader.")]
        public int RfidReaderWasteTypeIndex
        {
            get
            {
                // A single index, unlike ScaleWasteTypeIndex, which can hold several.
                return Config._GetSetting("Rfid_Reader_Waste_Type_Index", 0);
            }
            set
            {
                Config._SetSetting("Rfid_Reader_Waste_Type_Index", value.ToString());
            }
        }

        private List<ArmLiftSensorSetting> m_armLiftSensors;
        [Category("Arm-lift")]
        public List<ArmLiftSensorSetting> ArmLiftSensors
        {
            // Built once and cached in m_armLiftSensors. Configuration changes made later through
            // other paths are not reflected until a new ConfigBundle is created.
            get
            {
                if (m_armLiftSensors == null)
                {
                    m_armLiftSensors = new List<ArmLiftSensorSetting>();
                    // Slots Arm_Lift_Sensor_1 to Arm_Lift_Sensor_10 are scanned. Empty or
                    // unparsable slots are skipped, so gaps are allowed, and each item keeps its
                    // slot number as Index.
                    for (int i = 1; i <= 10; i += 1)
                    {
                        var item = ArmLiftSensorSetting.Parse(Config._GetSetting("Arm_Lift_Sensor_" + i.ToString()));
                        if (item != null)
                        {
                            item.Index = i;
                            m_armLiftSensors.Add(item);
                        }
                    }
                    // With no slot configured, one sensor is built from the single-sensor
                    // settings. The text has the form ";port;baud;type" with an empty first field.
                    // With the defaults and no type set, that is ";COM1;9600;". The result is
                    // given Index 1.
                    if (m_armLiftSensors.Count == 0)
                    {
                        // Same single-sensor fallback text as in ArmLiftSensors, parsed by
                        // ArmLiftSensorSetting.Parse. A null result leaves the list empty.
                        var item = ArmLiftSensorSetting.Parse(string.Format("{0};{1};{2};{3}", string.Empty, this.SerialArmLiftSensorPort, this.SerialArmLiftSensorBaudRate.ToString(), this.ArmLiftSensorType));
                        if (item != null)
                        {
                            item.Index = 1;
                            m_armLiftSensors.Add(item);
                        }
                    }
                }
                return m_armLiftSensors;
            }
            set
            {
                // The old indices are captured before the list is replaced. They drive the removal
                // loop below.
                var oldIndices = ArmLiftSensors.Select(s => s.Index).ToList();
                // The new items are copied before Clear. A caller that hands back the same list
                // the getter returned would otherwise see its items wiped before AddRange.
                var items = new List<ArmLiftSensorSetting>(value);
                m_armLiftSensors.Clear();
                m_armLiftSensors.AddRange(items);
                // Each item is saved under its own Index, not under its position in the list.
                foreach (var item in m_armLiftSensors)
                {
                    Config._SetSetting("Arm_Lift_Sensor_" + item.Index, item.ToString());
                }
                // Stale keys are removed by slot: every old index not kept in the new list. For
                // example, dropping the sensor in slot 3 removes Arm_Lift_Sensor_3.
                foreach (var i in oldIndices.Except(m_armLiftSensors.Select(s => s.Index)))
                {
                    Config.RemoveSetting("Arm_Lift_Sensor_" + i.ToString());
                }
            }
        }

        [Category("Dual Collection")]
        [ConfigItemName("Dual_Collection_Enabled")]
        [DefaultValue(false)]
        [Description("Whether Dual Collection is enabled.")]
        public bool DualCollectionEnabled
        {
            get
            {
                return Config._GetSetting("Dual_Collection_Enabled", false);
            }
            set
            {
                Config._SetSetting("Dual_Collection_Enabled", value.ToString());
            }
        }

        [Category("Dual Collection")]
        [ConfigItemName("Auto_Complete_On_Start_Moving")]
        [DefaultValue(true)]
        [Description("Whether to complete the selected job automatically when truck starts moving.")]
        public bool AutoCompleteOnStartMoving
        {
            get
            {
                return Config._GetSetting("Auto_Complete_On_Start_Moving", true);
            }
            set
            {
                Config._SetSetting("Auto_Complete_On_Start_Moving", value.ToString());
            }
        }

        [Category("Dual Collection")]
        [ConfigItemName("Rfid_Weight_Max_Interval_Sec")]
        [DefaultValue(10)]
        [Description("The max interval (in seconds) between weight data and RFID tag.")]
        public int RfidWeightMaxIntervalSec
        {
            get
            {
                return Config._GetSetting("Rfid_Weight_Max_Interval_Sec", 10);
            }
            set
            {
                Config._SetSetting("Rfid_Weight_Max_Interval_Sec", value.ToString());
            }
        }

        [Category("Dual Collection")]
        [ConfigItemName("Waste_Type_Detector")]
        [Description("How to switch between waste types (0 = By Hopper Switch; 1 = By multiple arm-lift sensors)")]
        public WasteTypeDetector WasteTypeDetector
        {
            get
            {
                // Stored as an integer and cast without a range check. A number outside the enum
                // reads back as an undefined WasteTypeDetector value.
                return (WasteTypeDetector)Config._GetSetting("Waste_Type_Detector", (int)WasteTypeDetector.ByHopperSwitch);
            }
            set
            {
                Config._SetSetting("Waste_Type_Detector", ((int)value).ToString());
            }
        }

        private List<ArmLiftSensorSetting> m_hopperSwitchSensors;
        [Category("Dual Collection")]
        public List<ArmLiftSensorSetting> HopperSwitchSensors
        {
            get
            {
                // Same caching and 1..10 slot scan as ArmLiftSensors, using the
                // Hopper_Switch_Sensor_ keys.
                if (m_hopperSwitchSensors == null)
                {
                    m_hopperSwitchSensors = new List<ArmLiftSensorSetting>();
                    for (int i = 1; i <= 10; i += 1)
                    {
                        var item = ArmLiftSensorSetting.Parse(Config._GetSetting("Hopper_Switch_Sensor_" + i.ToString()));
                        if (item != null)
                        {
                            item.Index = i;
                            m_hopperSwitchSensors.Add(item);
                        }
                    }
                    // The fallback also draws on the arm-lift single-sensor settings (port, baud,
                    // type), because no hopper-specific equivalents exist.
                    if (m_hopperSwitchSensors.Count == 0)
                    {
                        var item = ArmLiftSensorSetting.Parse(string.Format("{0};{1};{2};{3}", string.Empty, this.SerialArmLiftSensorPort, this.SerialArmLiftSensorBaudRate.ToString(), this.ArmLiftSensorType));
                        if (item != null)
                        {
                            item.Index = 1;
                            m_hopperSwitchSensors.Add(item);
                        }
                    }
                }
                return m_hopperSwitchSensors;
            }
            set
            {
                var oldIndices = HopperSwitchSensors.Select(s => s.Index).ToList();
                // Copied before Clear for the same reason as in ArmLiftSensors: the incoming list
                // may be the cached one.
                var items = new List<ArmLiftSensorSetting>(value);
                m_hopperSwitchSensors.Clear();
                m_hopperSwitchSensors.AddRange(items);
                foreach (var item in m_hopperSwitchSensors)
                {
                    Config._SetSetting("Hopper_Switch_Sensor_" + item.Index, item.ToString());
                }
                // Removes hopper keys by slot for every old index not kept. Dropping the sensor
                // in slot 2 removes Hopper_Switch_Sensor_2.
                foreach (var i in oldIndices.Except(m_hopperSwitchSensors.Select(s => s.Index)))
                {
                    Config.RemoveSetting("Hopper_Switch_Sensor_" + i.ToString());
                }
            }
        }

        [Category("MTData")]
        [ConfigItemName("MTDataShellEnabled")]
        [DefaultValue(false)]
        [Description("Whether to use MTData Shell.")]
        public bool MTDataShellEnabled
        {
            get
            {
                return Config._GetSetting("MTDataShellEnabled", false);
            }
            set
            {
                Config._SetSetting("MTDataShellEnabled", value.ToString());
            }
        }

        [Category("MTData")]
        [ConfigItemName("MTDataShellAddress")]
        [DefaultValue("10.1.2.1")]
        [Description("MTData Shell target address (IP address).")]
        public string MTDataShellAddress
        {
            get
            {
                return Config._GetSetting("MTDataShellAddress", "10.1.2.1");
            }
            set
            {
                Config._SetSetting("MTDataShellAddress", value);
            }
        }

        [Category("MTData")]
        [ConfigItemName("MTDataShellSeiralPortBaudRate")]
        [DefaultValue("9600")]
        [Description("MTData Shell serial port baud rate.")]
        public int MTDataShellSerialPortBaudRate
        {
            get
            {
                // The key is spelled "MTDataShellSeiralPortBaudRate". Stored configurations use
                // this exact spelling, so renaming it would lose existing values.
                return Config._GetSetting("MTDataShellSeiralPortBaudRate", 9600);
            }
            set
            {
                Config._SetSetting("MTDataShellSeiralPortBaudRate", value.ToString());
            }
        }
        #endregion

        /// <summary>
        /// In minutes. LogOffInterval multiplies it by 60 to compare against its value in seconds.
        /// </summary>
        private readonly int MinLogOffInterval = 1;

        /// <summary>
        /// Shared by all instances and used only for splitting. Only commas separate list items.
        /// </summary>
        private static char[] _separator = new char[] { ',' };
    }
}
