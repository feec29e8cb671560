/*
 * Wraps the VTC1010 IO library for GPIO outputs, the ignition input and the hardware watchdog.
 * Every member first calls Init, which loads the library once and caches the outcome. If loading
 * fails, the members become no-ops and IgnitionOn reports true. Once StartFeeding runs, a Windows
 * Forms timer feeds the watchdog every second by rewriting the timeout level.
 * Device.RestartProgram enables the watchdog and stops that feeding.
 */
using System;
using System.Windows.Forms;

namespace GenLib.VTC
{
    public static class VTCDevice
    {
        private static readonly string LogSource = "VTCDevice";
        static bool _inited = false;
        static bool _initFailed = false;

        /// <summary>
        /// Runs the library setup at most once. A result of 0 or any exception, such as a missing
        /// native library, marks it failed for the rest of the process and it is never retried. On
        /// success it logs the library version and sets up GPIO.
        /// </summary>
        internal static bool Init()
        {
            if (_inited) return true;
            if (_initFailed) return false;
            try
            {
                int initRes = VTC1010IOLib.Library_Initial();
                if (initRes == 0)
                {
                    Utils.Logger.Error("VTCWatchDog", "Failed to init VTC1010_IO Library.");
                    _initFailed = true;
                    return false;
                }
                _inited = true;
                int dwOutVer1 = 0, dwOurVer2 = 0;
                VTC1010IOLib.Get_DLL_Version(ref dwOutVer1, ref dwOurVer2);
                Utils.Logger.Info("VTCWatchDog", String.Format("VTC1010IOLib init succ (version {0}.{1})", dwOutVer1, dwOurVer2));
                // Puts GPIO 1 into the same status SetGpioOutput uses and drives its output low.
                SetupGPIO();
            }
            catch (Exception error)
            {
                Utils.Logger.Error("VTCWatchDog", String.Format("Failed to init VTC1010_IO Library. Error: {0}.", error.Message));
                _inited = false;
                _initFailed = true;
            }
            return _inited;
        }

        private static void SetupGPIO()
        {
            VTC1010IOLib.GPIO_SetGPIO_Status_1(1);
            VTC1010IOLib.GPIO_SetGPO_1(0);
        }

        public static void SetGpioOutput(int index, bool high)
        {
            // Only GPIO 1 to 6 exist; other indexes are silently ignored, and so is every call
            // when the IO library is not there.
            if (index < 1 || index > 6) return;
            if (!Init()) return;
            Utils.Logger.Info(LogSource, String.Format("Setting GPIO {0} to {1}.", index, high ? "High" : "Low"));

            int val = high ? 1 : 0;
            switch (index)
            {
                default:
                    break;
                case 1:
                    // Each case sets the pin's status to 1 before writing its output, as SetupGPIO
                    // does for pin 1.
                    VTC1010IOLib.GPIO_SetGPIO_Status_1(1);
                    VTC1010IOLib.GPIO_SetGPO_1(val);
                    break;
                case 2:
                    VTC1010IOLib.GPIO_SetGPIO_Status_2(1);
                    VTC1010IOLib.GPIO_SetGPO_2(val);
                    break;
                case 3:
                    VTC1010IOLib.GPIO_SetGPIO_Status_3(1);
                    VTC1010IOLib.GPIO_SetGPO_3(val);
                    break;
                case 4:
                    VTC1010IOLib.GPIO_SetGPIO_Status_4(1);
                    VTC1010IOLib.GPIO_SetGPO_4(val);
                    break;
                case 5:
                    VTC1010IOLib.GPIO_SetGPIO_Status_5(1);
                    VTC1010IOLib.GPIO_SetGPO_5(val);
                    break;
                case 6:
                    VTC1010IOLib.GPIO_SetGPIO_Status_6(1);
                    VTC1010IOLib.GPIO_SetGPO_6(val);
                    break;

            }

        }
        public static bool IsDetected
        {
            get
            {
                return Init();
            }
        }
        /// <summary>
        /// Returns true when the library is not available. On hardware, a reading of 1 means the
        /// ignition is on.
        /// </summary>
        public static bool IgnitionOn
        {
            get
            {
                if (!Init()) return true;
                return (VTC1010IOLib.LED_Control_GetIgnition() == 1);
            }
        }
        private static VTCWatchDog _watchDog = new VTCWatchDog();
        public static VTCWatchDog WatchDog { get { return _watchDog; } }
    }
    public class VTCWatchDog
    {
        /// <summary>
        /// A Windows Forms timer ticks on the creating thread's message loop, so feeding pauses
        /// whenever that thread is blocked.
        /// </summary>
        Timer _watchDogTimer;

        internal VTCWatchDog()
        {
            // Goes through the setter so the timeout level is derived as well.
            TimeoutInSec = 32; // the default is 32 sec.
        }

        int _timeoutInSec = 32; // the default is 32 sec.
        /// <summary>
        /// The smallest power-of-two exponent that covers _timeoutInSec, capped at 8.
        /// </summary>
        int _timeoutLevel;

        /// <summary>
        /// The timer is created once and simply re-enabled on later calls. Nothing happens when the
        /// library is unavailable.
        /// </summary>
        public void StartFeeding()
        {
            if (!VTCDevice.Init()) return;
            if (_watchDogTimer == null)
            {
                _watchDogTimer = new Timer();
                _watchDogTimer.Tick += (a, b) => Feed();
                _watchDogTimer.Interval = 1000; // feed the watchdog every 1 seconds.
            }
            _watchDogTimer.Enabled = true;
            Utils.Logger.Info("VTCWatchDog", "Start feeding the watch dog.");
        }
        public void StopFeeding()
        {
            if (_watchDogTimer == null) return;
            _watchDogTimer.Enabled = false;
            Utils.Logger.Warn("VTCWatchDog", "Stop feeding the watch dog.");
        }
        /// <summary>
        /// Negative values become 1 and values above 256 become 256. The level is the smallest n
        /// with 2^n ≥ seconds, so 20 gives 5, 100 gives 7, 300 is clamped to 256 and gives 8, and 0
        /// or 1 gives 0. The stored seconds are not rounded to that power of two.
        /// </summary>
        public int TimeoutInSec
        {
            get { return _timeoutInSec; }
            set
            {
                _timeoutInSec = value;
                if (_timeoutInSec < 0) _timeoutInSec = 1;
                if (_timeoutInSec > 256) _timeoutInSec = 256;
                int level = 0;
                while ((1 << level) < _timeoutInSec && level < 8) level++; // Ex: Level=5, Sec=32.
                _timeoutLevel = level;
                Utils.Logger.Info("VTCWatchDog", String.Format("Timeout: {0} sec, Level:{1}.", _timeoutInSec, _timeoutLevel));
            }
        }
        /// <summary>
        /// Switches the watchdog on and writes the current level, starting its countdown.
        /// </summary>
        public void Enable()
        {
            if (!VTCDevice.Init()) return;
            VTC1010IOLib.WDT_Switch(1);
            VTC1010IOLib.WDT_Time_Setting(_timeoutLevel);
            GenLib.Utils.Logger.Info("VTCWatchDog", String.Format("Watch dog is now enabled, Timeout level: {0}.", _timeoutLevel));
            Utils.CrashReporter.TrackEvent("Watch dog enabled");
        }
        public void Disable()
        {
            if (!VTCDevice.Init()) return;
            VTC1010IOLib.WDT_Switch(0);
            Utils.Logger.Warn("VTCWatchDog", "Watch dog is now DISABLED.");
            Utils.CrashReporter.TrackEvent("Watch dog disabled");
        }

        int _fedCount = 0;
        /// <summary>
        /// Writing the level again restarts the countdown. The count is logged on the first feed
        /// and on every tenth.
        /// </summary>
        public void Feed()
        {
            if (!VTCDevice.Init()) return;
            VTC1010IOLib.WDT_Time_Setting(_timeoutLevel);
            _fedCount++;
            if (_fedCount == 1 || _fedCount % 10 == 0)
            {
                Utils.Logger.Info("VTCWatchDog", String.Format("The watch dog has been fed {0} times.", _fedCount));
            }
        }
    }
}
