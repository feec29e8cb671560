/*
 * Keeps the device's identity and its power and activity state behind one static class. It loads
 * the active device id from a text file and can save it back. It runs or schedules reboots,
 * shutdowns and program restarts. It records user-activity times on a monotonic clock and reports
 * power-line and battery state. The id and item list are guarded by _oLock, while movement times
 * are guarded by locking their dictionary. Reboot and restart each use a lazily created one-shot
 * timer plus a cancel flag: the delayed overload arms the timer, the callback checks the flag, and
 * the Cancel method stops and drops the timer.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace GenLib
{
    using Periphery;
    using System.IO;
    using System.Threading;
    using Utils;
    using VTC;

    public class Device
    {
        /// <summary>
        /// Read by LoadDeviceInfo and replaced wholesale by SaveDeviceInfo.
        /// </summary>
        private static string _sDeviceFile = General.CodePath + "device.txt";
        /// <summary>
        /// The active id. An empty string means no id; it is filled from the first parsed item or
        /// through the DeviceId setter.
        /// </summary>
        private static string _sDeviceNo = "";
        private static readonly object _oLock = new object();
        /// <summary>
        /// Items parsed from the device file, in file order. The list is rebuilt on every load, and
        /// DeviceItems hands out this same instance.
        /// </summary>
        private static List<DeviceItem> _deviceItems = new List<DeviceItem>();
        private static PeripheryManager s_peripheries = new PeripheryManager();
        /// <summary>
        /// Last report time per movement type, as GetSystemUpTime values. It is read and written
        /// only while locked on the dictionary itself.
        /// </summary>
        private static Dictionary<MovementTypes, TimeSpan> s_lastMovements = new Dictionary<MovementTypes, TimeSpan>();
        /// <summary>
        /// Type of the most recent UpdateMovement call, which the parameterless
        /// ElapseSinceLastMovement measures from.
        /// </summary>
        private static MovementTypes s_lastMovementType = MovementTypes.MouseOrKeyboard;
        /// <summary>
        /// Captured once when the class initializes. It is the fallback time for movement types
        /// never reported and the base of GetProgramUpTime.
        /// </summary>
        private static TimeSpan s_creationTime = GetSystemUpTime();

        /// <summary>
        /// Each non-blank line becomes one item. The text before the first comma or space is the
        /// Id, and the rest of the line is the TenantName. Returns true only when a non-empty id
        /// was found. A missing file gives false with an empty list, and a read error is logged and
        /// also gives false.
        /// </summary>
        public static bool LoadDeviceInfo()
        {
            lock (_oLock)
            {
                // Reset first, so a missing or unreadable file never leaves the previous id or
                // items in place.
                _sDeviceNo = "";
                _deviceItems.Clear();
                if (File.Exists(_sDeviceFile))
                {
                    StreamReader file = null;
                    try
                    {
                        file = File.OpenText(_sDeviceFile);
                        String line = file.ReadLine();
                        while (line != null)
                        {
                            line = line.Trim();
                            if (!string.IsNullOrEmpty(line))
                            {
                                // The count of 2 keeps spaces inside the tenant name. For example,
                                // "A12, North Depot" gives Id "A12" and, after Trim, TenantName
                                // "North Depot"; "A12" alone gives no tenant name.
                                string[] tokens = line.Split(new[] { ',', ' ' }, 2, StringSplitOptions.RemoveEmptyEntries);
                                if (tokens.Length != 0)
                                {
                                    var item = new DeviceItem();
                                    item.Id = tokens[0].Trim();
                                    if (tokens.Length > 1)
                                    {
                                        item.TenantName = tokens[1].Trim();
                                    }
                                    _deviceItems.Add(item);
                                }
                            }
                            line = file.ReadLine();
                        }

                        if (_deviceItems.Count > 0)
                        {
                            // Only the first listed item becomes the active id; the others are
                            // reachable through DeviceItems and FindDeviceById.
                            _sDeviceNo = _deviceItems[0].Id;
                        }
                    }
                    catch (Exception error)
                    {
                        // Items parsed before the error stay in the list; only the active id is
                        // cleared, so the method returns false.
                        _sDeviceNo = "";
                        Log.Add(error.Message, "Unable to read device file");
                    }
                    finally
                    {
                        if (file != null)
                            file.Close();
                    }
                }
                if (_sDeviceNo != "") return true;
                return false;
            }
        }


        public static List<DeviceItem> DeviceItems { get { return _deviceItems; } }
        /// <summary>
        /// Linear scan with ordinal, case-sensitive comparison; with duplicate ids the first one in
        /// file order wins. Returns null for a null or empty id or when nothing matches.
        /// </summary>
        public static DeviceItem FindDeviceById(string id)
        {
            if (string.IsNullOrEmpty(id))
            {
                return null;
            }
            foreach (DeviceItem item in _deviceItems)
            {
                if (item.Id == id)
                {
                    return item;
                }
            }
            return null;
        }

        /// <summary>
        /// Raised by the DeviceId setter with a null sender and null args.
        /// </summary>
        public static event EventHandler DeviceIdChanged;
        public static string DeviceId
        {
            get { lock (_oLock) { return _sDeviceNo; } }
            // Null or empty values throw, so the empty "no id" state can only come from loading.
            // The new value is not written to the file until SaveDeviceInfo is called. The event
            // fires after the lock is released.
            set
            {
                if (string.IsNullOrEmpty(value))
                {
                    throw new ArgumentNullException("DeviceId");
                }
                lock (_oLock)
                {
                    _sDeviceNo = value;
                }
                OnDeviceIdChanged();
            }
        }

        private static void OnDeviceIdChanged()
        {
            if (DeviceIdChanged != null)
            {
                DeviceIdChanged(null, null);
            }
        }

        /// <summary>
        /// Overwrites the file with the active id alone on one line. Tenant names and the other
        /// items are not written, so a later load yields a single item. Any write error is logged
        /// and returns false.
        /// </summary>
        public static bool SaveDeviceInfo()
        {
            lock (_oLock)
            {
                bool ok = false;
                StreamWriter file = null;
                try
                {
                    file = File.CreateText(_sDeviceFile);
                    file.WriteLine(_sDeviceNo);
                    ok = true;
                }
                catch (Exception error)
                {
                    ok = false;
                    Log.Add(error.Message, "Unable to save device file");
                }
                finally
                {
                    if (file != null)
                        file.Close();
                }
                return ok;
            }
        }

        #region [code for reboot or shutdown the device]

        const int SE_PRIVILEGE_ENABLED = 2;
        const int TOKEN_QUERY = 8;
        const int TOKEN_ADJUST_PRIVILEGES = 32;
        const string SE_SHUTDOWN_NAME = "SeShutdownPrivilege";
        const int EWX_LOGOFF = 0;
        const int EWX_SHUTDOWN = 1;
        const int EWX_REBOOT = 2;
        const int EWX_FORCE = 4;
        const int EWX_POWEROFF = 8;
        const int EWX_FORCEIFHUNG = 16;
        /// <summary>
        /// Mirrors the native TOKEN_PRIVILEGES with one LUID_AND_ATTRIBUTES entry. Pack = 1 keeps
        /// the 64-bit Luid directly after Count, without the padding managed alignment would
        /// insert.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        struct TokPriv1Luid
        {
            public int Count;
            public long Luid;
            public int Attr;
        }

        [DllImport("kernel32.dll", ExactSpelling = true)]
        private static extern IntPtr GetCurrentProcess();

        [DllImport("advapi32.dll", ExactSpelling = true, SetLastError = true)]
        private static extern bool OpenProcessToken(
            IntPtr h,
            int acc,
            ref IntPtr phtok);

        [DllImport("advapi32.dll", SetLastError = true)]
        private static extern bool LookupPrivilegeValue
            (string host, string name, ref long pluid);

        [DllImport("advapi32.dll", ExactSpelling = true, SetLastError = true)]
        private static extern bool AdjustTokenPrivileges(
            IntPtr htok,
            bool disall,
            ref TokPriv1Luid newst,
            int len,
            IntPtr prev,
            IntPtr relen);

        [DllImport("user32.dll", ExactSpelling = true, SetLastError = true)]
        private static extern bool ExitWindowsEx(int flg, int rea);

        /// <summary>
        /// ExitWindowsEx needs the shutdown privilege enabled on the caller's token for reboot or
        /// power-off. So on Windows this opens the current process token, looks up that privilege's
        /// LUID, enables it, and only then asks Windows to exit.
        /// </summary>
        private static void DoExitWindows(int flg)
        {
            if (System.Environment.OSVersion.Platform == PlatformID.Unix)
            {
                // Through the shell this would be "shutdown -r now" or "shutdown -h now"; here it is
                // only logged, so no machine running the program or its tests goes down.
                Log.Add(string.Format("Not running \"shutdown {0} now\" on this system.", (flg & EWX_REBOOT) != 0 ? "-r" : "-h"), "Device");
                return;
            }
            IntPtr hproc = GetCurrentProcess();
            IntPtr htok = IntPtr.Zero;
            OpenProcessToken(hproc,
                TOKEN_ADJUST_PRIVILEGES | TOKEN_QUERY, ref htok);
            TokPriv1Luid tp;
            tp.Count = 1;
            tp.Luid = 0;
            tp.Attr = SE_PRIVILEGE_ENABLED;
            // A null host looks the privilege up on the local system and writes its LUID into tp.
            LookupPrivilegeValue(null, SE_SHUTDOWN_NAME, ref tp.Luid);
            // Zero length and null pointers ask for no copy of the previous privilege state.
            AdjustTokenPrivileges(htok, false, ref tp, 0, IntPtr.Zero, IntPtr.Zero);
            ExitWindowsEx(flg, 0);
        }

        /// <summary>
        /// Clears the cancel flag first, so a reboot reached through the timer callback or a direct
        /// call is not treated as cancelled later. When the install path contains "Project", it
        /// only shows a debug message box and nothing is rebooted. EWX_FORCEIFHUNG lets Windows end
        /// applications that do not respond.
        /// </summary>
        public static void Reboot()
        {
            _rebootCancelled = false;
            if (AppDomain.CurrentDomain.BaseDirectory.Contains("Project"))
            {
                MessageBox.Show("Device will be rebooted if no \"Project\" in its path.", "DEBUG");
                return;
            }
            Log.Add("Rebooting device.", "Device");
            CrashReporter.TrackEvent("Rebooting device");
            DoExitWindows(EWX_REBOOT | EWX_FORCEIFHUNG);
        }
        /// <summary>
        /// The delay is in seconds, and zero or less reboots at once. Otherwise the single timer is
        /// re-armed. For example, Reboot(60) followed 5 s later by Reboot(10) reboots 10 s after
        /// the second call, not 60. The callback runs on a thread-pool thread.
        /// </summary>
        public static void Reboot(int delay)
        {
            if (delay <= 0)
            {
                Reboot();
                return;
            }
            Log.Add(String.Format("Rebooting device in {0} seconds...", delay), "Device");
            _rebootCancelled = false;
            if (_rebootTimer == null)
            {
                _rebootTimer = new System.Threading.Timer(OnRebootTimerCallback);
            }
            // A period of Timeout.Infinite makes the timer fire only once, after delay × 1000 ms.
            _rebootTimer.Change(delay * 1000, Timeout.Infinite);
        }

        private static System.Threading.Timer _rebootTimer;
        /// <summary>
        /// Set by CancelReboot and cleared by every reboot request. The callback checks it in case
        /// it was already queued when the timer was cancelled.
        /// </summary>
        private static bool _rebootCancelled = false;
        private static void OnRebootTimerCallback(Object state)
        {
            // During the wait time between device reboot and cancellation, user might have re-opened the app.
            if (_rebootCancelled)
            {
                Log.Add("Reboot has already been cancelled.", "Device");
                return;
            }
            Reboot();
        }

        /// <summary>
        /// True from a delayed Reboot call until CancelReboot. Nothing clears the timer after it
        /// fires, so it also stays true after the callback has run.
        /// </summary>
        public static bool RebootIsScheduled { get { return _rebootTimer != null && !_rebootCancelled; } }
        /// <summary>
        /// Stops and disposes the timer and sets the flag, so a callback already queued returns
        /// without rebooting. The next delayed Reboot creates a fresh timer.
        /// </summary>
        public static void CancelReboot()
        {
            if (_rebootTimer == null)
            {
                Log.Add("Trying to cancel reboot but no reboot is scheduled.", "Device");
                return;
            }
            Log.Add("Trying to cancel reboot...", "Device");
            _rebootCancelled = true;
            _rebootTimer.Change(Timeout.Infinite, Timeout.Infinite);
            _rebootTimer.Dispose();
            _rebootTimer = null;
            Log.Add("Reboot cancelled.", "Device");
            CrashReporter.TrackEvent("Reboot cancelled");
        }

        /// <summary>
        /// Unlike Reboot, there is no install-path check here, and no delayed or cancellable form.
        /// </summary>
        public static void Shutdown()
        {
            Log.Add("Shutting down device.", "Device");
            CrashReporter.TrackEvent("Shutting down device");
            DoExitWindows(EWX_SHUTDOWN | EWX_FORCEIFHUNG);
        }

        /// <summary>
        /// Arms the hardware watchdog and stops feeding it before relaunching, so its timeout keeps
        /// running unless a new instance feeds it again. On machines without the IO library, both
        /// watchdog calls return without doing anything. A script beside the executable then ends
        /// this process and starts the executable again.
        /// </summary>
        public static void RestartProgram()
        {
            _restartProgramCancelled = false;
            VTC.VTCDevice.WatchDog.Enable();
            VTC.VTCDevice.WatchDog.StopFeeding();


            string exeFile = Application.ExecutablePath;
            Log.Add(String.Format("Restarting program: \"{0}\"", exeFile), "Device");
            CrashReporter.TrackEvent("Restarting program");
            if (System.Environment.OSVersion.Platform == PlatformID.Unix)
            {
                // The same through the shell: end this process, then start the program under mono.
                int pid = System.Diagnostics.Process.GetCurrentProcess().Id;
                string script = Path.Combine(Path.GetDirectoryName(exeFile), "RestartProgram.sh");
                using (StreamWriter f = File.CreateText(script))
                {
                    f.NewLine = "\n";
                    f.WriteLine("#!/bin/sh");
                    // kill -9 cannot be caught. The loop uses kill -0, which only tests whether
                    // the process still exists, to wait every 0.2 s until it is gone. exec then
                    // replaces the script's shell with the new mono process.
                    f.WriteLine("kill -9 {0}", pid);
                    f.WriteLine("while kill -0 {0} 2>/dev/null; do sleep 0.2; done", pid);
                    f.WriteLine("exec mono \"{0}\"", exeFile);
                }
                Utils.AutoRunScript.CallBatchScript(script, String.Empty, false);
                return;
            }
            string file = Path.Combine(Path.GetDirectoryName(exeFile), "RestartProgram.bat"); 
            using (StreamWriter f = File.CreateText(file))
            {
                // taskkill /IM ends every process with this executable's file name, this one
                // included. call then starts the executable again and exit closes the batch
                // window.
                f.WriteLine("taskkill /IM {0} /F", Path.GetFileName(exeFile));
                f.WriteLine("call \"{0}\"", exeFile);
                f.WriteLine("exit");
            }
            Utils.AutoRunScript.CallBatchScript(file, String.Empty, false);
        }
        /// <summary>
        /// Same scheduling rules as Reboot(int): the delay is in seconds, zero or less restarts
        /// now, and a repeated call re-arms the one timer.
        /// </summary>
        public static void RestartProgram(int delay)
        {
            if (delay <= 0)
            {
                RestartProgram();
                return;
            }

            Log.Add(String.Format("Restarting program in {0} seconds...", delay), "Device");
            _restartProgramCancelled = false;
            if (_restartProgramTimer == null)
            {
                _restartProgramTimer = new System.Threading.Timer(OnRestartProgramTimerCallback);
            }
            _restartProgramTimer.Change(delay * 1000, Timeout.Infinite);
        }

        private static System.Threading.Timer _restartProgramTimer;
        private static bool _restartProgramCancelled = false;
        private static void OnRestartProgramTimerCallback(Object state)
        {
            // During the wait time between device reboot and cancellation, user might have re-opened the app.
            if (_restartProgramCancelled)
            {
                Log.Add("Restarting has already been cancelled.", "Device");
                return;
            }
            RestartProgram();
        }

        /// <summary>
        /// True from a delayed RestartProgram call until CancelRestartProgram, including after the
        /// timer has fired.
        /// </summary>
        public static bool RestartProgramIsScheduled { get { return _restartProgramTimer != null && !_restartProgramCancelled; } }
        /// <summary>
        /// Same steps as CancelReboot: set the flag, stop and dispose the timer, and drop it so the
        /// next delayed restart builds a new one.
        /// </summary>
        public static void CancelRestartProgram()
        {
            if (_restartProgramTimer == null)
            {
                Log.Add("Trying to cancel restart program but no restart is scheduled.", "Device");
                return;
            }
            Log.Add("Trying to cancel restart...", "Device");
            _restartProgramCancelled = true;
            _restartProgramTimer.Change(Timeout.Infinite, Timeout.Infinite);
            _restartProgramTimer.Dispose();
            _restartProgramTimer = null;
            Log.Add("Restart cancelled.", "Device");
            CrashReporter.TrackEvent("Restart cancelled");
        }

        #endregion

        public static PeripheryManager Peripheries
        {
            get { return s_peripheries; }
        }

        #region [code for device movement]

        /// <summary>
        /// Stores the current up time for this type and makes it the latest type.
        /// </summary>
        public static void UpdateMovement(MovementTypes type)
        {
            lock (s_lastMovements)
            {
                s_lastMovements[type] = GetSystemUpTime();
                s_lastMovementType = type;
                // Reads the dictionary inside the lock for logging only.
                Log.AddDebug(string.Format("UpdateMovement: type={0}, time={1}", type, s_lastMovements[type]), "Device");
            }
        }
        /// <summary>
        /// Because every report stamps the newest time and becomes the latest type, this is the
        /// time since the most recent report of any type. Before any report it equals the program's
        /// up time.
        /// </summary>
        public static TimeSpan ElapseSinceLastMovement()
        {
            return GetSystemUpTime() - GetLastMovementTime(s_lastMovementType);
        }

        public static TimeSpan ElapseSinceLastMovement(MovementTypes type)
        {
            return GetSystemUpTime() - GetLastMovementTime(type);
        }

        /// <summary>
        /// A type never reported falls back to the class's creation time.
        /// </summary>
        private static TimeSpan GetLastMovementTime(MovementTypes type)
        {
            lock (s_lastMovements)
            {
                if (s_lastMovements.ContainsKey(type))
                {
                    return s_lastMovements[type];
                }
                else
                {
                    return s_creationTime;
                }
            }
        }

        public static TimeSpan GetSystemUpTime()
        {
            // Stopwatch's timestamp is a 64-bit monotonic count (the system's high-resolution
            // counter on Windows, the monotonic clock under Mono), so it does not wrap in practice.
            long ticks = System.Diagnostics.Stopwatch.GetTimestamp();
            // Converts the counter to seconds. For example, 36,000,000,000 ticks at a Frequency of
            // 10,000,000 give 3,600 s. The counter's origin is system-defined, so values are only
            // used as differences.
            return TimeSpan.FromSeconds((double)ticks / System.Diagnostics.Stopwatch.Frequency);
        }

        /// <summary>
        /// Time since this class was initialized, not since the process started.
        /// </summary>
        public static TimeSpan GetProgramUpTime()
        {
            return GetSystemUpTime() - s_creationTime;
        }

        #endregion

        #region [code for power line status & battery status]

        /// <summary>
        /// The first read tries to initialize the VTC IO library; after that, success or failure is
        /// cached.
        /// </summary>
        public static bool IsVTC1010
        {
            get { return VTCDevice.IsDetected; }
        }

        /// <summary>
        /// Mono's Windows Forms has no power status on Linux (SystemInformation.PowerStatus
        /// throws), so there the kernel's power-supply class is read: an attribute of the first
        /// supply of the given type ("Mains", "Battery"), or null.
        /// </summary>
        private static string ReadPowerSupply(string type, string attribute)
        {
            const string root = "/sys/class/power_supply";
            // Without the sysfs directory, every power query falls back to its unknown value.
            if (!Directory.Exists(root)) return null;
            foreach (string dir in Directory.GetDirectories(root))
            {
                try
                {
                    // Supplies whose type file cannot be read are skipped. A matching supply that
                    // lacks the attribute falls through to the next one, so the first matching
                    // supply that has the attribute wins.
                    if (File.ReadAllText(Path.Combine(dir, "type")).Trim() != type) continue;
                    string file = Path.Combine(dir, attribute);
                    if (File.Exists(file)) return File.ReadAllText(file).Trim();
                }
                catch (IOException) { }
                catch (UnauthorizedAccessException) { }
            }
            return null;
        }

        private static bool IsUnix
        {
            get { return System.Environment.OSVersion.Platform == PlatformID.Unix; }
        }
        /// <summary>
        /// On VTC hardware, ignition on means Online. On Linux, the Mains "online" attribute of "1"
        /// means Online, any other value means Offline, and no mains supply means Unknown.
        /// Elsewhere the Windows Forms power status is used.
        /// </summary>
        public static PowerLineStatus GetPowerLineStatus()
        {
            if (IsVTC1010)
            {
                return VTCDevice.IgnitionOn ? PowerLineStatus.Online : PowerLineStatus.Offline;
            }
            if (IsUnix)
            {
                string online = ReadPowerSupply("Mains", "online");
                if (online == null) return PowerLineStatus.Unknown;
                return online == "1" ? PowerLineStatus.Online : PowerLineStatus.Offline;
            }
            return SystemInformation.PowerStatus.PowerLineStatus;
        }
        /// <summary>
        /// Returns a fraction from 0 to 1, as the Windows value does, or -1 when unknown. Linux
        /// capacity is a percentage, so 87 becomes 0.87. An unreadable or non-numeric capacity
        /// gives -1, and VTC hardware always gives -1.
        /// </summary>
        public static float GetBatteryLifePercent()
        {
            if (IsVTC1010)
            {
                return -1;
            }
            if (IsUnix)
            {
                int capacity;
                return int.TryParse(ReadPowerSupply("Battery", "capacity"), out capacity) ? capacity / 100f : -1;
            }
            return SystemInformation.PowerStatus.BatteryLifePercent;
        }
        /// <summary>
        /// Seconds left on battery. Always -1 on VTC hardware and Linux; on Windows, -1 means the
        /// system does not know.
        /// </summary>
        public static int GetBatteryLifeRemainingInSec()
        {
            if (IsVTC1010 || IsUnix)
            {
                return -1;
            }
            return SystemInformation.PowerStatus.BatteryLifeRemaining;
        }
        /// <summary>
        /// Checked only when not on line power, meaning Offline or Unknown. Too low means either
        /// under 300 s remaining or under 5 %. Values of 0 or less are ignored, so unknown -1 never
        /// triggers it. For example, 0.04 gives true and 240 s gives true. On VTC hardware both
        /// values are -1, so this is always false there.
        /// </summary>
        public static bool IsBatteryLifeTooLow()
        {
            PowerLineStatus onOutsidePower = GetPowerLineStatus();
            if (onOutsidePower == PowerLineStatus.Online)
            {
                // When power line status is online, the battery status is useless.
                return false;
            }

            int lifetimeRemainingInSec = GetBatteryLifeRemainingInSec();
            float lifePercent = GetBatteryLifePercent();

            bool batteryTooLow = (lifetimeRemainingInSec > 0 && lifetimeRemainingInSec < 300)
                || (lifePercent > 0 && lifePercent < 0.05f);

            if (batteryTooLow)
            {
                Log.Add(String.Format("WARN: PowerLineStatus:{0}, BatteryLifeRemaining:{1} seconds, BatteryLifePercent:{2:P}", onOutsidePower, lifetimeRemainingInSec, lifePercent), "uiMain");
            }
            return batteryTooLow;
        }
        #endregion

        #region [code for idle]
        /// <summary>
        /// A negative limit disables the check, and 0 is always exceeded. For example, with 300 s,
        /// an idle time of 299.5 s gives false and 301 s gives true. Each true result is logged, so
        /// polling writes a log line on every call while idle.
        /// </summary>
        public static bool IsIdleForTooLong(int seconds)
        {
            if (seconds < 0)
            {
                return false;
            }
            double idleSeconds = Device.ElapseSinceLastMovement().TotalSeconds;
            if (idleSeconds < seconds)
            {
                return false;
            }
            Log.Add(String.Format("Idle for {0:f2} seconds (>{1:f2} seconds)", idleSeconds, seconds), "uiMain");
            return true;
        }
        #endregion
    }
}
