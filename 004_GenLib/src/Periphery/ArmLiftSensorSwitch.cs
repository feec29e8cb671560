/*
 * Counts lifts from a limit switch wired to a serial modem-status pin. It listens to the
 * provider's input-status changes, maps the raised pins to a flags value and drops signals on pins
 * outside the configured mask. A matching signal counts as a lift only when the previous matching
 * signal came more than a second earlier. Rapid repeats count as faulty, and past a limit the
 * sensor raises an error and restarts the provider. For serial providers it also turns DTR on at
 * each connect.
 */
using System;
using System.Timers;
using GenLib.Utils;
using GenLib.Configuration;
using GenLib.Periphery.DataSource;

namespace GenLib.Periphery
{
  /// <summary>
  /// Uses a limit switch to detect arm lift event.
  /// It works with serial port only because it needs to monitor Pin Input signal.
  /// </summary>
  public class ArmLiftSensorSwitch : ArmLiftSensor
  {
    #region Member
    private int m_faultySignalCount = 0;
    private int m_maxFaultySignalCount = 400;

    private const int m_intervalAfterTooManyFaultySignal = 10;

    GenLib.Configuration.ArmLiftSensorSetting.PinsFlag m_pin = ArmLiftSensorSetting.PinsFlag.Any;

    /// <summary>
    /// Time of the last matching signal, whether it was a lift or not; the MinValue start makes the
    /// very first signal a lift.
    /// </summary>
    DateTime m_lastSignalTime = DateTime.MinValue;
    /// <summary>
    /// Pins seen in the last input change, as text such as "Pin1Dcd, Pin8Cts, " with a trailing
    /// separator, or an empty string.
    /// </summary>
    string m_lastDetectedPin;

    static readonly string LogSource = "ArmLiftSensorSwitch";
    #endregion

    #region Constructor and basic properties
    public ArmLiftSensorSwitch(DataProvider dataProvider, ArmLiftSensorSetting.PinsFlag pin)
      : base(dataProvider)
    {
      m_pin = pin;
      Init();
    }
    /// <summary>
    /// Uses PinsFlag.Any as the pin mask.
    /// </summary>
    public ArmLiftSensorSwitch(DataProvider dataProvider, bool isDeviceOwner)
      : this(dataProvider, isDeviceOwner, ArmLiftSensorSetting.PinsFlag.Any)
    {
    }
    public ArmLiftSensorSwitch(DataProvider dataProvider, bool isDeviceOwner, ArmLiftSensorSetting.PinsFlag pin)
      : base(dataProvider, isDeviceOwner)
    {
      m_pin = pin;
      Init();
    }

    /// <summary>
    /// The MTData box input (1-4) this sensor answers when its provider is the box.
    /// </summary>
    public int MTDataInputIndex { get; set; }

    public GenLib.Configuration.ArmLiftSensorSetting.PinsFlag Pin
    {
      get
      {
        return m_pin;
      }
    }

    private void Init()
    {
      this.SensorType = "Switch";

      if (this.DataProvider is SerialPortDataProvider)
      {
        // Set DtrEnable when the serial port is connected
        // DtrEnable is required by the Surtron ARS400i receiver.
        // It won't get any signal from the Pin8 unless DTR is set.
        this.DataProvider.StatusChanged += DataProvider_StatusChanged;
      }

      this.DataProvider.InputStatusChanged += DataProvider_InputStatusChanged;
    }

    void DataProvider_StatusChanged(object sender, StatusChangedEventArgs e)
    {
      // DTR is set on every transition to Connected, including the one that follows the restart
      // below.
      if (e.NewStatus == PeripheryDeviceStatus.Connected)
      {
        var serialPortProvider = sender as SerialPortDataProvider;
        if (serialPortProvider != null)
        {
          serialPortProvider.SerialPort.DtrEnable = true;
        }
      }
    }
    //.................................................................
    void DataProvider_InputStatusChanged(object sender, DataProvider.InputStatusEventArgs e)
    {
      string pinString = string.Empty;
      ArmLiftSensorSetting.PinsFlag pinFlag = ArmLiftSensorSetting.PinsFlag.None;

      if (e.PinsTurnedOn.Contains(1))
      {
        pinFlag |= ArmLiftSensorSetting.PinsFlag.Pin1Dcd;
        pinString += "Pin1Dcd, ";
      }
      if (e.PinsTurnedOn.Contains(6))
      {
        pinFlag |= ArmLiftSensorSetting.PinsFlag.Pin6Dsr;
        pinString += "Pin6Dsr, ";
      }
      if (e.PinsTurnedOn.Contains(8))
      {
        pinFlag |= ArmLiftSensorSetting.PinsFlag.Pin8Cts;
        pinString += "Pin8Cts, ";
      }

      // The MTData box reports its inputs 1-4 as pins 1-4: only the sensor's own input is its
      // signal, on whatever pins the sensor is set to.
      if (this.DataProvider is MTDataShellDataProvider)
      {
        pinFlag = e.PinsTurnedOn.Contains(MTDataInputIndex) ? Pin : ArmLiftSensorSetting.PinsFlag.None;
        pinString = pinFlag == ArmLiftSensorSetting.PinsFlag.None ? string.Empty : "Input" + MTDataInputIndex + ", ";
      }

      // Recorded before any filtering, so it also reflects signals that are ignored or do not
      // match.
      this.m_lastDetectedPin = pinString;

      if (pinFlag == ArmLiftSensorSetting.PinsFlag.None)
      {
        return;// we only interested in arm lift sensor switch, nothing else
      }

      if ((pinFlag & Pin) == 0)
      {
        // Wrong pin detected, don't process it
        Log.Add(string.Format("Pin detected: {0}, but doesn't match expecting pin:{1}", pinFlag, Pin), LogSource);
        return;
      }

      // Trace with signals at 0, 0.4, 1.2 and 2.5 s: the signal at 0 is a lift. The ones at 0.4
      // and 1.2 are faulty, each falling within a second of the one before, because the time
      // updates on every signal. The one at 2.5 is a lift and resets the count.
      if (m_lastSignalTime.AddSeconds(1) < DateTime.Now)
      {
        m_faultySignalCount = 0;
        Log.Add(String.Format("Pin detected: {0}", pinString), ArmLiftSensorSwitch.LogSource); 
        OnLift();
      }
      else
      {
        m_faultySignalCount++;
        // With the default of 400, the 401st rapid repeat triggers this. The count is not reset
        // here, so every further rapid repeat raises the error and restarts the provider again.
        if (m_faultySignalCount > m_maxFaultySignalCount)
        {
          // If keep getting 'Switch Changed' signal, it must becuase of bad wiring. 
          // Restarting the serial port will confirm this.
          string error = "Error: keep getting 'Switch Changed' signal, this can be caused by bad wiring. Restarting the serial port.";
          this.DataProvider.RaiseError(new ApplicationException(error));
          this.DataProvider.Disconnect();
          this.DataProvider.ReconnectAfterInterval(ArmLiftSensorSwitch.m_intervalAfterTooManyFaultySignal, true);
          
        }
      }

      m_lastSignalTime = DateTime.Now;

    }
    public int FaultySignalCount
    {
      get
      {
        return m_faultySignalCount;
      }
    }
    public int MaxFaultySignalCount
    {
      get
      {
        return m_maxFaultySignalCount;
      }
      set
      {
        // Values below the constant are raised to it: setting 3 stores 10, while setting 50 stores
        // 50.
        if (value < ArmLiftSensorSwitch.m_intervalAfterTooManyFaultySignal)
        {
          m_maxFaultySignalCount = ArmLiftSensorSwitch.m_intervalAfterTooManyFaultySignal;
        }
        else
        {
          m_maxFaultySignalCount = value;
        }
      }
    }
    public string LastDetectedPin
    {
      get
      {
        return m_lastDetectedPin;
      }
    }
    #endregion

    #region others
    //.................................................................
    public override string GetDescString()
    {
      // Produces the provider name, then the pin flags' enum text, then "Switch", for example
      // "Name:Pin8Cts,Switch".
      return string.Format(@"{0}:{1},{2}", this.DataProvider.Name, this.Pin, this.SensorType);
    }
    #endregion

  }
}
