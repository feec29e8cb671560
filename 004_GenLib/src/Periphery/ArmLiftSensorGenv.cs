/*
 * Turns text lines from a GenV arm-lift sensor into lift notifications. Init sets up the shared
 * data provider (trace flag, a trace file named per provider and per day, and the line separator)
 * and subscribes Device_TextReceived to its TextReceived event. A line counts only if it is
 * exactly 7 characters: char 0x02, 'B', then 'U' or 'D', then four digits. A lift is raised
 * through the base OnLift only when that number differs from the last one, and a number that fails
 * to parse makes the provider raise an error, disconnect and reconnect later.
 */
using System;
using GenLib.Utils;
using GenLib.Periphery.DataSource;

namespace GenLib.Periphery
{
    public class ArmLiftSensorGenv : ArmLiftSensor
    {
        /// <summary>
        /// Last bin count that caused a lift. It starts at 0, so a first frame whose count is 0
        /// raises no lift.
        /// </summary>
        int iLastSignal = 0;

        public ArmLiftSensorGenv(DataProvider dataProvider, bool isDeviceOwner)
            :base(dataProvider, isDeviceOwner)
        {
            // Init runs once per instance, so the text handler is attached once for each sensor
            // object.
            Init();
        }
        
        void Init()
        {
            SensorType = "GenV";
            this.DataProvider.VerboseLog = Config.Vars.ArmliftSensorTrace;
            // The date is taken when the sensor is built, so one sensor object keeps writing to
            // the same day's file name.
            this.DataProvider.TraceFile = string.Format("armlift_genv_rawdata_{0}_{1}.txt", DataProvider.SafeName, DateTime.Today.ToString("yyyy-MM-dd"));
            this.DataProvider.LineSeparator = "\x03\n\r";// "\x03\x0A\x0D";
            this.DataProvider.TextReceived += Device_TextReceived;
        }

        static readonly string LogSource = "ArmLiftSensorGenv";
        /// <summary>
        /// Frames of the wrong length, wrong header or unknown direction letter are dropped without
        /// any event.
        /// </summary>
        void Device_TextReceived(object sender, TextReadyEventArgs e)
        {
            string failmsg = null;
            string txt = e.Text;
            if (txt.Length != 7)
            {
                failmsg = string.Format("Invalid length ({0}, expecting 7.", txt.Length);
                return;
            }

            failmsg = null;
            // Example: "\x02BU0012" passes this check and the 'U' check, and Substring(3, 4) gives
            // "0012", which parses as 12.
            if (txt[0] == 0x02 && txt[1]=='B')
            {
                if (txt[2] == 'U' || txt[2] == 'D')
                {
                    txt = txt.Substring(3, 4);

                    int signal = 0;
                    try
                    {
                        signal = int.Parse(txt);
                        // Repeated frames with the same count are ignored; for example 12, 12, 13
                        // gives two lifts (at 12 and at 13).
                        if (signal != iLastSignal)
                        {
                            Log.Add(string.Format("Positive Match, bin count={0}!!!!!", signal), LogSource);
                            iLastSignal = signal;
                            base.OnLift();
                        }
                        // Returns whether or not a lift was raised, so the error path below runs
                        // only when parsing fails.
                        return;
                    }
                    catch(Exception exp)
                    {
                        failmsg = string.Format("Unable to parse bin number: {0}", txt);
                        // The error goes out through the provider, so sensor owners learn of it by
                        // their usual error subscription.
                        DataProvider.RaiseError(new ApplicationException(failmsg, exp));
                        // The connection is dropped first and then a reconnect is scheduled with
                        // an interval of 300 and a flag of true.
                        DataProvider.Disconnect();
                        DataProvider.ReconnectAfterInterval(300, true);
                    }
                }
            }
        }
    }
}
