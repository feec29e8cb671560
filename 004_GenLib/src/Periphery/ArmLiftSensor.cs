/*
 * Serves as the base for sensors that count container lifts from a DataProvider. The constructor
 * subscribes to the provider's status and error events and re-raises them from the sensor, keeping
 * the sensor's own Status in step. Subclasses call OnLift when they detect a lift; OnLift marks
 * the sensor connected, bumps LiftCount, logs the event and raises Lift. Connect, Disconnect and
 * Dispose pass through to the provider only when this sensor owns it, so several sensors can share
 * one provider while only the owner opens and closes it.
 */
using System;
using System.Timers;
using System.IO;
using GenLib.Utils;
using GenLib.Configuration;
using GenLib.Periphery.DataSource;

namespace GenLib.Periphery
{
  //===================================================================
  /// <summary>
  /// Base class for a container-lift sensor
  /// It's not thread-safe, it's only for UI thread use only
  /// </summary>
  public abstract class ArmLiftSensor : IDisposable
  {
    static readonly string LogSource = "ArmLiftSensor";
    #region Member
    DataProvider m_dataProvider;
    string m_wasteType;
    int m_liftCount;
    string m_sensorType;

    // Whether this Object initiate the DataProvider object
    bool m_isDeviceOwner = true; 

    /// <summary>
    /// Starts as Disconnected and changes only through the Status setter.
    /// </summary>
    PeripheryDeviceStatus m_status = PeripheryDeviceStatus.Disconnected;

    bool m_isDisposed;
    #endregion

    #region Constructor and basic properties
    /// <summary>
    /// Protected shortcut that makes this sensor the owner of its provider.
    /// </summary>
    protected ArmLiftSensor(DataProvider dataProvider)
      : this(dataProvider, true)
    {
    }
    public ArmLiftSensor(DataProvider dataProvider, bool isDeviceOwner)
    {
      if (dataProvider == null)
      {
        throw new ArgumentNullException("dataProvider");
      }

      m_isDeviceOwner = isDeviceOwner;
      m_dataProvider = dataProvider;
      WireUpEvents();
      Log.Add(String.Format("Sensor created: \"{0}\", DeviceOwner:{1}", dataProvider.Name, isDeviceOwner), LogSource);
    }
    public int Index
    {
      set;
      get;
    }
    //.................................................................
    void WireUpEvents()
    {
      m_dataProvider.StatusChanged += m_device_StatusChanged;
      m_dataProvider.ErrorOccurred += m_device_ErrorOccurred;
    }
    //.................................................................
    void m_device_ErrorOccurred(object sender, ErrorEventArgs e)
    {
      // An error moves Status to ErrorOccured, then forwards the provider's error args with this
      // sensor as the sender.
      Status = PeripheryDeviceStatus.ErrorOccured;
      if (ErrorOccurred != null)
        ErrorOccurred(this, e);
    }
    public event EventHandler<ErrorEventArgs> ErrorOccurred;
    //.................................................................
    /// <summary>
    /// Status property has ThreadMarshaller built in 
    /// and StatusChanged event will be called on main GUI thread
    /// </summary>
    public PeripheryDeviceStatus Status
    {
      get
      {
        return m_status;
      }
      internal set
      {
        // An unchanged value raises nothing. A change is raised through ThreadMarshaller, so
        // StatusChanged handlers run on the main thread with both the old and the new status.
        if (value == m_status)
          return;

        PeripheryDeviceStatus oldStatus = m_status;
        m_status = value;

        ThreadMarshaller.InvokeOnMainThread(StatusChanged, this, new StatusChangedEventArgs(oldStatus, m_status));
      }
    }
    //.................................................................
    void m_device_StatusChanged(object sender, StatusChangedEventArgs e)
    {
      Status = e.NewStatus;
    }
    public event EventHandler<StatusChangedEventArgs> StatusChanged;
    //.................................................................
    public DataProvider DataProvider
    {
      get
      {
        return m_dataProvider;
      }
    }
    //.................................................................
    public virtual void Connect()
    {
      if (m_dataProvider == null)
      {
        throw new InvalidOperationException();
      }

      // A sensor that does not own the provider leaves it alone; the owner connects it.
      if (m_isDeviceOwner)
      {
        m_dataProvider.Connect();
      }
    }
    //.................................................................
    public virtual void Disconnect()
    {
      if (m_dataProvider == null)
      {
        throw new InvalidOperationException();
      }

      if (m_isDeviceOwner)
      {
        m_dataProvider.Disconnect();
      }
    }
    //.................................................................
    public event EventHandler Lift;

    protected void OnLift()
    {
      // Any lift moves Status to Connected, which clears, for example, an earlier ErrorOccured.
      Status = PeripheryDeviceStatus.Connected;
      // The count keeps running until ResetLiftCount is called; the value logged below already
      // includes this lift.
      LiftCount++;
      Logger.Info(LogSource,
        String.Format(@"(MAJOR-EVENT) Positive match from ""{0}"", LiftCount:{1}", DataProvider.Name, LiftCount));

      CrashReporter.TrackEvent("Arm lift detected");

      if (Lift != null)
      {
        Lift(this, EventArgs.Empty);
      }
    }
    //.................................................................
    public string WasteType
    {
      get
      {
        return m_wasteType;
      }
      set
      {
        m_wasteType = value;
      }
    }
    //.................................................................
    public int LiftCount
    {
      get
      {
        return m_liftCount;
      }
      protected set
      {
        m_liftCount = value;
      }
    }
    public void ResetLiftCount()
    {
      LiftCount = 0;
    }
    //.................................................................
    public string SensorType
    {
      get
      {
        return m_sensorType;
      }
      protected set
      {
        m_sensorType = value;
      }
    }
    #endregion

    #region Disposble
    //.................................................................
    public void Dispose()
    {
      Dispose(true);
    }
    //.................................................................
    protected virtual void Dispose(bool explicitly)
    {
      // Subscribers are detached through EventHelper before the provider is disconnected;
      // Disconnect here again affects the provider only when this sensor owns it.
      EventHelper.RemoveAllEventHandlers(this);

      if (explicitly && m_dataProvider != null)
      {
        this.Disconnect();
      }

      if (m_dataProvider != null)
      {
        m_dataProvider.StatusChanged -= m_device_StatusChanged;
        m_dataProvider.ErrorOccurred -= m_device_ErrorOccurred;
      }

      m_isDisposed = true;
    }
    //.................................................................
    public bool IsDisposed
    {
      get
      {
        return m_isDisposed;
      }
    }
    #endregion

    /// <summary>
    /// Gives a short label for display and logs; the switch sensor overrides it with more detail.
    /// </summary>
    public virtual string GetDescString()
    {
      return this.DataProvider.SafeName;
    }

  }
  //===================================================================
}
