/*
 * Holds the device configuration in two forms. The legacy form is a code/value table read from
 * XML, mirrored in a hashtable for lookups. The typed V2 form is a bundle stored as JSON and
 * exposed through Vars. LoadConfig tries the V2 file, then its last-working copy, then the two XML
 * files. XML data is migrated into a new V2 bundle and saved; if nothing loads, a bundle is built
 * from default attributes. After a successful load, server URL schemes are normalised and saved,
 * logging flags are applied and OnLoad is raised.
 */
using System;
using System.Data;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Xml;
using GenLib.Configuration;
using GenLib.Utils;
using log4net;
using AutoMapper;
using Newtonsoft.Json;
using Newtonsoft.Json.Bson;
using Newtonsoft.Json.Converters;
using GenLib;

namespace GenLib
{
    public class Config
    {
        #region DataSet

        /// <summary>
        /// Legacy settings table with code and value columns, created on first use by
        /// ConfigDataTable. _dsConfig wraps it so that ReadXml can fill it.
        /// </summary>
        private static System.Data.DataTable _dtConfig = null;
        private static System.Data.DataSet _dsConfig = null;
        /// <summary>
        /// Legacy XML path and its fallback copy. The shown code only ever reads these two files.
        /// </summary>
        private static string _sConfigFile = GenLib.Utils.General.CodePath + "config.xml.txt";
        private static string _sLastWorkingConfigFile = GenLib.Utils.General.CodePath + "config_Last_Working.xml.txt";
        /// <summary>
        /// JSON paths: SaveConfig writes the main file and SaveConfigAsLastWorking writes the
        /// fallback. LoadConfig tries them in that order.
        /// </summary>
        private static string _sConfigFileV2 = GenLib.Utils.General.CodePath + "config.V2.json";
        private static string _sLastWorkingConfigFileV2 = GenLib.Utils.General.CodePath + "config_Last_Working.v2.json";
        /// <summary>
        /// _oLock guards the table, the dataset and file writes, while _oHTLock guards only
        /// _htConfig. RefreshHT takes _oLock before _oHTLock, and no shown code takes them in the
        /// opposite order.
        /// </summary>
        private static readonly object _oLock = new object();
        private static readonly object _oHTLock = new object();
        /// <summary>
        /// Lookup copy of the table rows keyed by code. RefreshHT rebuilds it in full after each
        /// table change, and _GetSetting reads it.
        /// </summary>
        private static Hashtable _htConfig = new Hashtable();

        private static string LogSource = "Config";

        /// <summary>
        /// Raised only at the end of a successful LoadConfig, while _oLock is still held.
        /// </summary>
        public static event OnLoadDelegate OnLoad;

        public delegate void OnLoadDelegate();

        #region Logging mute

        /// <summary>
        /// Codes the int overload of _GetSetting has already reported as missing. This makes the
        /// info message appear once per code rather than on every read.
        /// </summary>
        private static Dictionary<string, bool> _missedItem = new Dictionary<string, bool>();

        #endregion

        #endregion
        #region IO

        internal static string _GetSetting(string psCode)
        {
            return _GetSetting(psCode, "");
        }

        /// <summary>
        /// Reads under _oHTLock only, so a lookup waits for a hashtable rebuild but not for other
        /// table work. Stored values come back through ToString.
        /// </summary>
        internal static string _GetSetting(string psCode, string psDefault)
        {
            lock (_oHTLock)
            {
                if (_htConfig.ContainsKey(psCode))
                    return _htConfig[psCode].ToString();
                else
                    return psDefault;
            }
        }

        /// <summary>
        /// A missing code reads as the empty string, which bool.TryParse rejects. Both missing and
        /// unparsable values therefore return bDefault. For example, "True" or " false " parse,
        /// because TryParse ignores case and surrounding spaces, but "1" yields bDefault.
        /// </summary>
        internal static bool _GetSetting(string psCode, bool bDefault)
        {
            bool bValue;
            if (bool.TryParse(_GetSetting(psCode), out bValue))
                return bValue;
            else
                return bDefault;
        }

        /// <summary>
        /// A missing or empty value gives piDefault, with one info log per code. Text that
        /// Int32.Parse rejects, such as "12a" or a number beyond Int32 range, lands in the catch.
        /// That path logs a warning on every call and also returns piDefault.
        /// </summary>
        internal static int _GetSetting(string psCode, int piDefault)
        {
            int iValue = 0;
            string sCode = _GetSetting(psCode);

            try
            {
                if (String.IsNullOrEmpty(sCode))
                {
                    bool foundInDic = false;
                    lock (_missedItem)
                    if (!_missedItem.TryGetValue(psCode, out foundInDic))
                    {
                        //need to add into dict
                        _missedItem.Add(psCode, true);

                        string message = string.Format("Parameter \"{0}\" not found in config, using its default value \"{1}\".", psCode, piDefault);
                        Logger.Info(LogSource, message);
                    }

                    iValue = piDefault;
                }
                else
                {
                    iValue = Int32.Parse(sCode);
                }
            }
            catch (Exception)
            {
                string message = string.Format("Parameter \"{0}\" has an invalid value \"{1}\", using its default value \"{2}\" instead.", psCode, sCode, piDefault);
                Logger.Warn(LogSource, message);

                iValue = piDefault;
            }

            return iValue;
        }

        /// <summary>
        /// Updates the first row whose code matches, or appends a new row if none does. Either way
        /// the changes are accepted and the whole hashtable is rebuilt, so each call makes a full
        /// pass over the rows.
        /// </summary>
        internal static void _SetSetting(string psCode, string psValue)
        {
            lock (_oLock)
            {
                foreach (DataRow dr in ConfigDataTable.Rows)
                {
                    if ((string)dr["code"] == psCode)
                    {
                        dr["value"] = psValue;
                        ConfigDataTable.AcceptChanges();
                        Config.RefreshHT();

                        return;
                    }
                }
                ConfigDataTable.Rows.Add(new object[] { psCode, psValue });
                ConfigDataTable.AcceptChanges();
                Config.RefreshHT();
                return;
            }
        }

        /// <summary>
        /// Removes only the first matching row. An unknown code changes nothing and skips the
        /// rebuild.
        /// </summary>
        internal static void RemoveSetting(string psCode)
        {
            lock (_oLock)
            {
                foreach (DataRow dr in ConfigDataTable.Rows)
                {
                    if ((string)dr["code"] == psCode)
                    {
                        // The return right after Remove ends the loop at once, so enumeration
                        // never continues over the changed Rows collection.
                        ConfigDataTable.Rows.Remove(dr);
                        ConfigDataTable.AcceptChanges();
                        Config.RefreshHT();

                        return;
                    }
                }
            }
        }

        /// <summary>
        /// Writes a fixed set of sample values into the legacy table only; m_varsV2 and the JSON
        /// files are untouched. Each of the fifty _SetSetting calls rebuilds the hashtable.
        /// </summary>
        public static void SampleConfig()
        {
            _SetSetting("Clr_JobEven", "FFFF00");
            _SetSetting("Clr_JobOdd", "FFFFFF");
            _SetSetting("Clr_JobFailed", "FFA27B");
            _SetSetting("Clr_JobPriority", "FF9900");
            _SetSetting("Clr_JobCompleted", "94EF94");
            _SetSetting("Clr_JobDispatched", "E7FFFF");
            _SetSetting("Debug", bool.TrueString);
            _SetSetting("Config_Version", "www2");
            _SetSetting("GPS_Baud", "9600");
            _SetSetting("GPS_Com", "None");
            _SetSetting("GPS_Interval", "60");
            _SetSetting("GPS_MaxTries", "3");
            _SetSetting("GPS_Timeout1", "15");
            _SetSetting("GPS_Timeout2", "10");
            _SetSetting("Queue_Interval", "60");
            _SetSetting("Queue_KeepLog", bool.TrueString);
            _SetSetting("Queue_MaxTries", "3");
            _SetSetting("Queue_SendMax1", "50");
            _SetSetting("Queue_SendMax2", "30");
            _SetSetting("Queue_SendMax3", "10");
            _SetSetting("Queue_SyncTimeout", "15");
            _SetSetting("Queue_SyncUrl", "http://www2.dalvaria.example/scripts/cgiip.exe/WService=wsRMS/MDT/WEB/qmgr.p");
            _SetSetting("Queue_Timeout1", "30");
            _SetSetting("Queue_Timeout2", "20");
            _SetSetting("Queue_Timeout3", "10");
            _SetSetting("Queue_Url", "http://www2.dalvaria.example/scripts/cgiip.exe/WService=wsRMS/MDT/WEB/qmgr.p");
            _SetSetting("Ras_Name", "None");
            _SetSetting("Resume", bool.TrueString);
            _SetSetting("Site_Name", "Default");
            _SetSetting("Signature", bool.TrueString);
            _SetSetting("Update_Fuel", false.ToString());
            _SetSetting("Update_Tip", false.ToString());
            _SetSetting("Correction_Thread_Period", "10");
            _SetSetting("ModMin", "1");
            _SetSetting("LoginAutoRetry_MinInterval", "15");
            _SetSetting("LoginAutoRetry_MaxInterval", "40");
            _SetSetting("LoginAutoRetry_MaxAttempt", "0");
            _SetSetting("LoginAutoRetry_MaxDuration", "300");
            _SetSetting("LoginAutoRetry_AutoReboot", bool.TrueString);
            _SetSetting("LoginAutoRetry_MaxRebootCount", "2");
            _SetSetting("AutoLogin_Enabled", "true");
            _SetSetting("AutoLogin_IdleTime", "120");
            _SetSetting("Map_Enabled", "false");
            _SetSetting("Phone_Enabled", "false");
            _SetSetting("Phone_DialpadEnabled", "false");
            _SetSetting("Phone_Provider", "Skype");
            _SetSetting("Phone_CountryCode", "+61");
            _SetSetting("Phone_MaxDigitCount", "9");
            _SetSetting("Skype_AccountUsername", "");
            _SetSetting("Skype_AccountPassword", "");
        }

        /// <summary>
        /// Clears and refills the hashtable from every row, so if two rows share a code, the later
        /// row wins. Holding _oLock first keeps the rows from changing mid-copy.
        /// </summary>
        private static void RefreshHT()
        {
            lock (_oLock)
            {
                lock (_oHTLock)
                {
                    _htConfig.Clear();
                    foreach (DataRow dr in ConfigDataTable.Rows)
                        _htConfig[dr["code"]] = dr["value"];
                }
            }
        }
        #endregion

        #region waypad config file

        /// <summary>
        /// In the shown code, m_vars serves only as the source read during migration. m_varsV2 is
        /// the live bundle returned by Vars, and each load or migration replaces it.
        /// </summary>
        private static ConfigBundle m_vars = new ConfigBundle();
        private static ConfigBundleV2 m_varsV2 = new ConfigBundleV2();

        /// <summary>
        /// The fallback order is main JSON, last-working JSON, main XML, last-working XML, then
        /// defaults. The whole sequence runs under _oLock. The nested locks in SaveConfig,
        /// DoSaveConfigToFileV2 and RefreshHT re-enter it on the same thread, because Monitor locks
        /// are reentrant.
        /// </summary>
        public static bool LoadConfig()
        {
            lock (_oLock)
            {
                bool loadFileSucc = DoLoadFromFileV2(_sConfigFileV2);
                if (!loadFileSucc)
                {
                    loadFileSucc = DoLoadFromFileV2(_sLastWorkingConfigFileV2);
                }
                
                if (!loadFileSucc)
                {
                    //try v1 config file
                    loadFileSucc = DoLoadFromFile(_sConfigFile);
                    if (!loadFileSucc)
                    {
                        // DataLoadFailed
                        loadFileSucc = DoLoadFromFile(_sLastWorkingConfigFile);
                    }

                    // On the XML path, the hashtable is first rebuilt from the rows just read so
                    // that _GetSetting sees them. The legacy bundle is then mapped into a V2
                    // bundle and saved, so the next start takes the JSON path. The save runs only
                    // when migration succeeds; a false from migration is what LoadConfig returns.
                    if (loadFileSucc)
                    {
                        // Success or LastWorkingConfigSuccess

                        RefreshHT();

                        // migrate old config to config V2
                        loadFileSucc = MigrateConfigsToV2();

                        if (loadFileSucc)
                            SaveConfig();
                    }
                    else
                    {
                        // Here a default bundle is built, but loadFileSucc stays false. The URL
                        // correction, logging flags and OnLoad below are therefore skipped,
                        // nothing is saved, and the caller gets false.
                        Logger.Info(LogSource, "Unable to load any old / new config file, creating a new one.");
                        
                        //unable to load old config file, creating new file
                        m_varsV2 = new ConfigBundleV2();
                        ResetToDefaultValues(m_varsV2);

                        m_varsV2.AppendLog("Newly created and reset to default values.");
                    }
                }

                if (loadFileSucc)
                {
                    // Runs after every successful load and ends in SaveConfig, so the main JSON
                    // file is rewritten on each start.
                    UpdateAllUrlWithCorrectScheme();

                    Log.LogFirstChanceException = Vars.LogFirstChanceExceptions;
                    Logger.DebugEnabled = Vars.Debug;

                    // Invoke event.
                    if (OnLoad != null)
                    {
                        // Handlers run while _oLock is held, so another thread calling into Config
                        // blocks until they return.
                        OnLoad();
                    }
                }

                return loadFileSucc;
            }
        }

        /// <summary>
        /// Rewrites the four server URLs in the live bundle and saves, even when none of them
        /// changed.
        /// </summary>
        private static void UpdateAllUrlWithCorrectScheme()
        {
            Vars.QueueUrl = UpdateUrlWithCorrectScheme(Vars.QueueUrl);
            Vars.QueueSyncUrl = UpdateUrlWithCorrectScheme(Vars.QueueSyncUrl);
            Vars.ImageUploadURL = UpdateUrlWithCorrectScheme(Vars.ImageUploadURL);
            Vars.ImageDownloadURL = UpdateUrlWithCorrectScheme(Vars.ImageDownloadURL);

            SaveConfig();
        }

        /// <summary>
        /// When the scheme already matches, the URL text is returned unchanged. Otherwise it is
        /// rebuilt from the new scheme, Authority (host plus any explicit port) and PathAndQuery,
        /// so a fragment or user info is not carried over. A host that contains either listed
        /// domain, matched as a substring of the lowercased host, must use https; every other host
        /// gets http unless it already uses https.
        /// </summary>
        private static string UpdateUrlWithCorrectScheme(string url)
        {
            // Null, empty and blank input all come back as the empty string, and that is what the
            // next save stores.
            if (string.IsNullOrWhiteSpace(url))
            {
                return string.Empty;
            }

            try
            {
                // A relative or malformed string makes the Uri constructor throw, and the catch
                // then returns the input unchanged.
                var uri = new Uri(url);

                string desiredScheme = uri.Scheme.ToLower();
                string host = uri.Host.ToLower();

                if (host.Contains("dalvaria.example") || host.Contains("dalvaria-uk.example"))
                {
                    if (desiredScheme == "https")
                    {
                        return url;
                    }

                    desiredScheme = "https";
                }
                else
                {
                    if (desiredScheme == "http" || desiredScheme == "https")
                    {
                        return url;
                    }

                    desiredScheme = "http";
                }

                // Example: a listed host given with scheme http, port 8080 and path /q.p?a=1
                // comes back with scheme https, port 8080 and the same path and query.
                var newUrl = string.Format("{0}://{1}{2}", desiredScheme, uri.Authority, uri.PathAndQuery);
                Logger.Info(LogSource, string.Format("Changed URL \"{0}\" to \"{1}\"", url, newUrl));
                return newUrl;
            }
            catch (Exception e)
            {
                Logger.Warn(LogSource, string.Format("Failed to parse URL \"{0}\": {1}", url, e.Message));
                return url;
            }
        }

        /// <summary>
        /// Gives each writable public property that carries a DefaultValueAttribute that
        /// attribute's value, passed to SetValue as is. Properties without the attribute keep what
        /// the constructor gave them. Only the top-level object is visited.
        /// </summary>
        private static void ResetToDefaultValues(object obj)
        {
            var pis = obj.GetType().GetProperties();

            foreach (var pi in pis)
            {
                if (!pi.CanWrite)
                {
                    // readonly property
                    Logger.Info(LogSource, string.Format("\"{0}\" is readonly.", pi.Name));
                    continue;
                }

                bool findDefaults = false;
                foreach (var attr in pi.GetCustomAttributes(false))
                {
                    var defaultattr = attr as System.ComponentModel.DefaultValueAttribute;
                    if (defaultattr != null)
                    {
                        Logger.Info(LogSource, string.Format("Set \"{0}\" to default value \"{1}\"", pi.Name, defaultattr.Value));
                        pi.SetValue(obj, defaultattr.Value, null);

                        findDefaults = true;
                        break;
                    }
                }

                if (!findDefaults)
                {
                    Logger.Info(LogSource, string.Format("\"{0}\" doesn't have default value.", pi.Name));
                }
            }
        }

        /// <summary>
        /// The first pass only reads and logs each legacy property. A getter that throws is logged
        /// and skipped, so one bad value does not end the listing, and only the mapping step below
        /// can make the migration return false.
        /// </summary>
        private static bool MigrateConfigsToV2()
        {
            Logger.Info(LogSource, "Start migrating config to configV2...");

            // try to read all properties of in old config
            Logger.Info(LogSource, "Trying to load all properties in old config file...");
            var pis = m_vars.GetType().GetProperties();
            foreach (var pi in pis)
            {
                try
                {
                    var value = pi.GetValue(m_vars, null);
                    Logger.Info(LogSource, string.Format("\"{0}\"=\"{1}\"", pi.Name, value));
                }
                catch (Exception ex)
                {
                    Logger.Warn(LogSource, string.Format("Error when loading \"{0}\": {1}", pi.Name, ex.Message));
                }
            }

            Logger.Info(LogSource, "Converting to configV2...");

            try
            {
                // AutoMapper copies same-named properties into a fresh ConfigBundleV2, which
                // replaces m_varsV2. Mapper.Initialize resets the static mapper configuration on
                // each call.
                Mapper.Initialize(cfg => cfg.CreateMap<ConfigBundle, ConfigBundleV2>());
                m_varsV2 = Mapper.Map<ConfigBundleV2>(m_vars);

                // Must follow the Map call, because it writes the detector and streams into the
                // m_varsV2 that Map just created.
                MigrateWasteStreamConfigs(m_vars);

                Logger.Info(LogSource, "Succ migrating config to configV2");

                m_varsV2.AppendLog("Succ migrated from old config file.");
            }
            catch (Exception ex)
            {
                Logger.Warn(LogSource, string.Format("Failed to migrate config to configV2: {0}", ex.Message));
                return false;
            }

            return true;
        }

        /// <summary>
        /// Builds waste streams from the legacy sensor lists. With dual collection on, there is one
        /// stream per hopper switch sensor, marked as configured on the server, with its arm-lift
        /// flag taken from ArmLiftSensorEnabled; the detector is forced to hopper switch. Otherwise
        /// there is one stream per arm-lift sensor, with the detector set to arm lift. With
        /// neither, the list is empty and the legacy detector is kept.
        /// </summary>
        private static void MigrateWasteStreamConfigs(ConfigBundle vars)
        {
            var wasteStreams = new List<WasteStream>();

            Logger.Info(LogSource, "Loading Waste Stream configs...");
            Logger.Info(LogSource, string.Format("WasteTypeDetector: {0}", vars.WasteTypeDetector));

            var detector = vars.WasteTypeDetector;

            if (vars.DualCollectionEnabled)
            {
                var configs = vars.HopperSwitchSensors;
                for (int i = 0; i < configs.Count; ++i)
                {
                    var config = configs[i];

                    var wasteStream = new WasteStream();
                    wasteStream.WasteType = config.WasteType;
                    wasteStream.WasteTypeConfiguredOnServer = true;
                    wasteStream.HasArmLiftSensor = vars.ArmLiftSensorEnabled;
                    wasteStream.ArmLiftSensorIndex = i;
                    wasteStreams.Add(wasteStream);
                }

                //ensure detector is hopperswitch in multi v1
                detector = WasteTypeDetector.HopperSwith;
            }
            else if (vars.ArmLiftSensors.Count > 0)
            {
                var configs = vars.ArmLiftSensors;
                for (int i = 0; i < configs.Count; ++i)
                {
                    var config = configs[i];

                    var wasteStream = new WasteStream();
                    wasteStream.WasteType = config.WasteType;
                    wasteStream.WasteTypeConfiguredOnServer = false;
                    wasteStream.HasArmLiftSensor = true;
                    wasteStream.ArmLiftSensorIndex = i;
                    wasteStreams.Add(wasteStream);
                }

                detector = WasteTypeDetector.ArmLift;
            }

            m_varsV2.WasteTypeDetector = detector;
            m_varsV2.WasteStreams = wasteStreams;

            // Stream numbers follow list order, and at most one stream gets the RFID reader,
            // always as reader 0. Example: RFID and load cell enabled, RfidReaderWasteTypeIndex of
            // 1, and ScaleWasteTypeIndex holding 0 and 1. Stream 0 then gets a scale only, and
            // stream 1 gets both the reader and a scale.
            for (int index = 0; index < wasteStreams.Count; ++index)
            {
                var toUpdate = wasteStreams[index];

                toUpdate.Index = index;
                toUpdate.HasRfidReader = vars.RfidEnabled && vars.RfidReaderWasteTypeIndex == index;
                toUpdate.RfidReaderIndex = 0;
                toUpdate.HasScale = vars.LoadCellEnabled && vars.ScaleWasteTypeIndex.Contains(index);

                // The log numbers streams from 1, while Index starts at 0.
                Logger.Info(LogSource, string.Format("WasteStream #{0}: Type:\"{1}\", ArmLift:{2}, RFID:{3}, Weight:{4}",
                    index + 1, toUpdate.WasteType, toUpdate.HasArmLiftSensor, toUpdate.HasRfidReader, toUpdate.HasScale));
            }

            Logger.Info(LogSource, string.Format("{0} Waste Stream loaded.", wasteStreams.Count));
        }

        /// <summary>
        /// The dataset is cleared before ReadXml, so rows from an earlier failed attempt do not mix
        /// in. A true result only means the XML was read; LoadConfig refreshes the hashtable
        /// afterwards.
        /// </summary>
        private static bool DoLoadFromFile(string filename)
        {
            Logger.Info(LogSource, string.Format("Loading config file:\"{0}\"", filename));
            if (!File.Exists(filename))
            {
                Logger.Info(LogSource, string.Format("Config file not found:\"{0}\"", filename));
                return false;
            }

            try
            {
                dsConfig.Clear();
                dsConfig.ReadXml(filename);
                Logger.Info(LogSource, "Config file loaded succ.");
                return true;
            }
            catch (Exception ex)
            {
                Logger.Warn(LogSource, string.Format("Unable to load config file: {0}", ex.Message));
                return false;
            }
        }

        /// <summary>
        /// IgnoreAndPopulate fills members missing from the file with their DefaultValueAttribute
        /// values, and ignored nulls leave constructor values in place. A file with fewer settings
        /// therefore still loads. An empty file deserializes to null, which is turned into an
        /// exception so that the caller falls back to the next file.
        /// </summary>
        private static bool DoLoadFromFileV2(string filename)
        {
            Logger.Info(LogSource, string.Format("Loading config file:\"{0}\"", filename));
            if (!File.Exists(filename))
            {
                Logger.Info(LogSource, string.Format("Config file not found:\"{0}\"", filename));
                return false;
            }

            try
            {
                using (StreamReader sr = new StreamReader(filename))
                using (JsonReader reader = new JsonTextReader(sr))
                {
                    JsonSerializer serializer = new JsonSerializer();
                    serializer.DefaultValueHandling = DefaultValueHandling.IgnoreAndPopulate;
                    serializer.NullValueHandling = NullValueHandling.Ignore;

                    var loaded = serializer.Deserialize<ConfigBundleV2>(reader);

                    if (loaded == null)
                    {
                        throw new ApplicationException("Deserialize returned nothing, config file is probably corrupted.");
                    }

                    m_varsV2 = loaded;
                }

                Logger.Info(LogSource, "Config file loaded succ.");

                return true;
            }
            catch (Exception ex)
            {
                Logger.Warn(LogSource, string.Format("Unable to load config file: {0}", ex.Message));
                return false;
            }
        }

        /// <summary>
        /// Writes the current bundle to the fallback JSON path, which LoadConfig tries second.
        /// </summary>
        public static bool SaveConfigAsLastWorking()
        {
            return DoSaveConfigToFileV2(_sLastWorkingConfigFileV2);
        }

        /// <summary>
        /// Logging flags are reapplied after every save, whether or not the write succeeded. A
        /// change to Vars.Debug or Vars.LogFirstChanceExceptions therefore takes effect at the next
        /// SaveConfig.
        /// </summary>
        public static bool SaveConfig()
        {
            bool result = DoSaveConfigToFileV2(_sConfigFileV2);

            Log.LogFirstChanceException = Vars.LogFirstChanceExceptions;
            Logger.DebugEnabled = Vars.Debug;

            return result;
        }

        /// <summary>
        /// StreamWriter replaces the target file's contents. Include writes every property even
        /// when it equals its default, and the converter stores enum names rather than numbers.
        /// Nulls are left out, and the load settings repopulate those members from their defaults.
        /// </summary>
        private static bool DoSaveConfigToFileV2(string filename)
        {
            lock (_oLock)
            {
                Logger.Info(LogSource, string.Format("Saving config file to:\"{0}\"", filename));
                try
                {
                    using (StreamWriter sw = new StreamWriter(filename))
                    using (JsonWriter writer = new JsonTextWriter(sw))
                    {
                        JsonSerializer serializer = new JsonSerializer();
                        serializer.DefaultValueHandling = DefaultValueHandling.Include;
                        serializer.NullValueHandling = NullValueHandling.Ignore;
                        serializer.Formatting = Newtonsoft.Json.Formatting.Indented;
                        serializer.Converters.Add(new StringEnumConverter() { CamelCaseText = false });
                        serializer.Serialize(writer, m_varsV2);
                    }

                    Logger.Info(LogSource, string.Format("Config saved succ to:\"{0}\"", filename));
                }
                catch (Exception ex)
                {
                    Logger.Warn(LogSource, string.Format("Unable to save config file: {0}", ex.Message));
                    return false;
                }

                return true;
            }
        }

        /// <summary>
        /// Empties the legacy table and the hashtable; the V2 bundle returned by Vars stays as it
        /// is.
        /// </summary>
        public static void Clear()
        {
            lock (_oLock)
            {
                ConfigDataTable.Rows.Clear();
                RefreshHT();
            }
        }

        /// <summary>
        /// Built once on first use around ConfigDataTable, so ReadXml fills that same table. Its
        /// default view is sorted by code.
        /// </summary>
        private static DataSet dsConfig
        {
            get
            {
                lock (_oLock)
                {
                    if (_dsConfig == null)
                    {
                        ConfigDataTable.DefaultView.Sort = "code";
                        _dsConfig = new DataSet("dsConfig");
                        _dsConfig.Tables.Add(ConfigDataTable);
                    }

                    return _dsConfig;
                }
            }
        }

        /// <summary>
        /// Created once, with two columns whose data type defaults to string; the string casts in
        /// _SetSetting and RemoveSetting rely on that.
        /// </summary>
        private static DataTable ConfigDataTable
        {
            get
            {
                lock (_oLock)
                {
                    if (_dtConfig == null)
                    {
                        _dtConfig = new DataTable("config");
                        _dtConfig.Columns.Add("code");
                        _dtConfig.Columns.Add("value");
                    }

                    return _dtConfig;
                }
            }
        }

        #endregion

        #region Public

        /// <summary>
        /// Private, so the class is used only through its static members.
        /// </summary>
        private Config()
        {
        }

        /// <summary>
        /// Official/public access methods
        /// </summary>
        public static ConfigBundleV2 Vars
        {
            // Each load or migration replaces this instance, so a reference taken before
            // LoadConfig keeps the old values.
            get { return m_varsV2; }
        }

        #endregion
    }
}
