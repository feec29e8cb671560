/*
 * Connects to an Alien RFID reader over a serial port or the network and turns its replies into
 * tag events. FromConfig copies all settings from Config.Vars. DoConnect creates the library
 * reader once, connects (logging in on network links), and arms a one-shot timer. Each PollingTags
 * round sends "get taglist" and then "ExternalOutput?". Replies arrive in mReader_MessageReceived,
 * which pauses the timer while it parses tags or the output value and then re-arms it.
 * OnTagListUpdated drives the external output from the tag count, and Dispose detaches handlers,
 * disconnects and disposes the reader and timer.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Threading;

using nsAlien = nsAlienRFID2;

using GenLib.Utils;

namespace GenLib.Periphery.Rfid {
  public class AlienRfidReader : RfidReader {

    static private readonly string LogSource = "AlienRfidReader";
    /// <summary>
    /// Created on the first DoConnect and reused on every later connect, so its MessageReceived and
    /// Disconnected handlers are attached only once.
    /// </summary>
    private nsAlien.clsReader m_reader;

    private nsAlien.ComInterface m_readerConnType;
    private string m_serialPortName;
    private int m_serialBaudRate;
    /// <summary>
    /// Delay in milliseconds before the next poll; the timer is always armed one-shot with period
    /// Timeout.Infinite and re-armed by PollingTags and mReader_MessageReceived.
    /// </summary>
    private int m_pollingInterval = 500; // 500msec
    private System.Threading.Timer m_pollingTimer;

    /// <summary>
    /// Counts commands sent since construction; it only appears in debug log text.
    /// </summary>
    private int m_commandCount = 0;

    // ctor ---------------------------------------------------

    internal AlienRfidReader() {
      ;
    }

    public nsAlien.ComInterface ConnectionType {
      get { return m_readerConnType; }
      private set { m_readerConnType = value; }
    }

    public string SerialPortName {
      get { return m_serialPortName; }
      private set { m_serialPortName = value; }
    }

    public int SerialPortBaudRate {
      get { return m_serialBaudRate; }
      private set { m_serialBaudRate = value; }
    }

    /// <summary>
    /// Builds a reader without connecting. Both serial and network settings are copied, and
    /// RfidReaderConnection decides which one DoConnect uses and what ConnDescription shows, e.g. a
    /// serial port COM3 at 115200 gives "Serial Port:COM3, Baud Rate:115200".
    /// </summary>
    static public AlienRfidReader FromConfig() {
      AlienRfidReader reader = new AlienRfidReader();
      if (reader != null) {
        reader.SerialPortName = Config.Vars.RfidReaderComPort;
        reader.SerialPortBaudRate = Config.Vars.RfidReaderComBaudRate;
        reader.ReaderAddress = Config.Vars.RfidReaderAddress;
        reader.ReaderAddressPort = Config.Vars.RfidReaderAddressPort;
        if (Config.Vars.RfidReaderConnection == GenLib.Configuration.RfidReaderConnectionType.SerialPort) {
          reader.ConnectionType = nsAlien.ComInterface.Serial;
          reader.ConnDescription = string.Format("Serial Port:{0}, Baud Rate:{1}",
            reader.SerialPortName, reader.SerialPortBaudRate);
        } else {
          reader.ConnectionType = nsAlien.ComInterface.Network;
          reader.ConnDescription = string.Format("Address:\"{0}:{1}\"",
            reader.ReaderAddress, reader.ReaderAddressPort);
        }
        reader.BeepOnTagReport = Config.Vars.RfidBeepOnRead;
        reader.RssiThresholdInDbm = Config.Vars.RfidRssiThreshold;
        reader.TagListPersistTimeInSec = Config.Vars.RfidTagListPersistTimeInSec;
        reader.MaxConcurrentTagCount = Config.Vars.RfidMaxConcurrentTagCount;
      }
      return reader;
    }

    // protected -------------------------------------------
    
    protected override void DoConnect(DoWorkEventArgs e) {
      // The library reader and the timer are created only on the first call; reconnects reuse
      // them, so handlers are not attached twice.
      if (m_reader == null) {
        m_reader = new nsAlien.clsReader(); // connection type Serial if not specified
        m_reader.MessageReceived += new nsAlien.CBaseReader.MessageReceivedEventHandler(mReader_MessageReceived);
        m_reader.Disconnected += new nsAlien.CBaseReader.DisconnectedEventHandler(mReader_Disconnected);
      }
      if (m_pollingTimer == null) {
        // Created with no due time, so it stays idle until a successful connect arms it.
        m_pollingTimer = new Timer(new TimerCallback(PollingTags));
      }

      // Serial port and baud rate must be set before InitOnCom; the library takes the baud rate as
      // text.
      if (ConnectionType == nsAlien.ComInterface.Serial) {
        m_reader.SerialPort = this.SerialPortName;
        m_reader.SerialBaudRate = this.SerialPortBaudRate.ToString();
        // BaudRate of 115200/57600/38400/19200/9600 are available on Alien reader
        m_reader.InitOnCom();
      } else {
        m_reader.InitOnNetwork(this.ReaderAddress, this.ReaderAddressPort);
      }
      // Failure is detected through IsConnected; the returned text only becomes the exception
      // message.
      string msg = m_reader.Connect();
      if (!m_reader.IsConnected) {
        // if connection fails return immediately
        throw new ApplicationException(msg);
      } else {
        // Network links also need a login with the configured user and password; on rejection the
        // link is closed before throwing.
        if (ConnectionType == nsAlien.ComInterface.Network && !m_reader.Login(Config.Vars.RfidReaderLoginUser, Config.Vars.RfidReaderLoginPassword)) {
          m_reader.Disconnect();
          throw new ApplicationException(msg);
        }
        m_reader.AutoMode = "On";
        // After a successful connect the reader's name becomes this object's Name, and the first
        // poll runs m_pollingInterval ms later.
        this.Name = m_reader.ReaderName;
        m_pollingTimer.Change(m_pollingInterval, Timeout.Infinite);
      }
    }

    // replies are handled in mReader_MessageReceived
    private void PollingTags(object state) {
      // Send failures are only logged, so the timer below is still re-armed and polling continues.
      try {
        if (m_reader != null && m_reader.IsConnected) {
          m_reader.Send(@"get taglist", false);
          m_commandCount++;
          Log.AddDebug(string.Format(@"""get TagList"" command sent (Count={0})", m_commandCount), LogSource);
          // Delayed for replay from the reader.
          Thread.Sleep(500); // 0.5秒
          m_reader.Send(@"ExternalOutput?", false);
          m_commandCount++;
          Log.AddDebug(string.Format(@"""get TagList"" command sent (Count={0})", m_commandCount), LogSource);
        }
      } catch (Exception ex) {
        Log.Add(string.Format(@"Failed to set command: {0}", ex.Message), LogSource);
      }
      try {
        m_pollingTimer.Change(m_pollingInterval, Timeout.Infinite);
      } catch (ObjectDisposedException) {
        // Disposed while this round ran: no next round.
      }
    }


    private void mReader_Disconnected(string data) {
      Log.Add("Connection lost.", LogSource);
      this.Status = ConnectionStatus.Disconnected;
      Reconnect();
    }


    /// <summary>
    /// Empty data returns before the timer is touched. Any other reply stops polling at entry and
    /// re-arms it at the end, so the next poll is scheduled 500 ms after the reply is handled.
    /// </summary>
    private void mReader_MessageReceived(string data) {
      if (string.IsNullOrEmpty(data)) { return; }
      // cancel polling tags
      m_pollingTimer.Change(Timeout.Infinite, Timeout.Infinite);
      Log.AddDebug(string.Format(@">>> MessageReceived:""{0}""", data), LogSource);
      if (data.StartsWith("Tag:", StringComparison.OrdinalIgnoreCase)) {
        // A tag-list reply may hold several lines. Each line is parsed on its own, and lines the
        // parser rejects or whose ID is all zeros are dropped. OnTagDetected fires only if at
        // least one tag remains, with every tag stamped with the UTC receive time.
        string[] lines = data.Split(new char[] { '\n', '\r' }, StringSplitOptions.RemoveEmptyEntries);
        RfidTagEventArgs evtArgs = new RfidTagEventArgs();
        foreach (var line in lines) {
          var x = nsAlien.AlienUtils.ParseTagData(line);
          if (x != null && IsValidTagID(x.TagID)) {
            RfidTag tag = new RfidTag();
            tag.TagID = x.TagID;
            tag.PeakRssiInDbm = x.RSSI;
            tag.AntennaPortNumber = x.Antenna;
            tag.TimeLastSeenUTC = DateTime.UtcNow;
            evtArgs.Tags.Add(tag);
          }
        }
        if (evtArgs.Tags.Count > 0) {
          OnTagDetected(evtArgs);
        }
      } else if (data.StartsWith("ExternalOutput", StringComparison.OrdinalIgnoreCase)) {
        // The value is the third token, e.g. "ExternalOutput = 3" splits into "ExternalOutput",
        // "=", "3" and gives 3; non-numeric or out-of-byte-range values leave the status
        // unchanged.
        string[] parts = data.Split(new char[] { ' ', '\n', '\r' }, StringSplitOptions.RemoveEmptyEntries);
        if (parts.Length >= 3) {
          byte v = 0;
          if (byte.TryParse(parts[2], out v)) {
            ExternalOutputStatus = v;
            Logger.Info(LogSource, string.Format("ExternalOutputStatus is now {0}", v));
          }
        }
      }
      m_pollingTimer.Change(m_pollingInterval, Timeout.Infinite);
    }

    /// <summary>
    /// Returns true at the first character that is neither a space nor '0', e.g. "00 01" returns
    /// true at '1'; an empty ID or one of only zeros and spaces returns false.
    /// </summary>
    private bool IsValidTagID(string id) {
      for (int i = 0; i < id.Length; ++i) {
        if (id[i] == ' ') { continue; }
        if (id[i] == '0') { continue; } // ID="00 0000000000 00 00000000000 00" is ignored.
        return true;
      }
      return false;
    }


    // メンバ ------------------
    private byte m_externalOutputStatus = 0;
    /// <summary>
    /// Set only from parsed "ExternalOutput" replies, not from sent commands;
    /// ExternalOutputStatusChanged fires only when the value actually changes.
    /// </summary>
    public byte ExternalOutputStatus {
      get { return m_externalOutputStatus; }
      private set {
        if (m_externalOutputStatus == value) { return; }
        m_externalOutputStatus = value;
        if (ExternalOutputStatusChanged != null) {
          ExternalOutputStatusChanged(this, EventArgs.Empty);
        }
      }
    }
    
    public event EventHandler ExternalOutputStatusChanged = null;
    /// <summary>
    /// When the tag list changed, the tag count maps to an output value: 0 tags gives 0, 1 gives 1,
    /// two or more give 3. The command is sent only if that differs from the last value the reader
    /// reported. Since that value updates only on the next "ExternalOutput?" reply, the same
    /// command can be sent again until then. Errors are logged as warnings, and the base handler
    /// runs either way.
    /// </summary>
    protected override void OnTagListUpdated(TagListUpdatedEventArgs updateArgs) {
      try {
        // Update External Output LED Status
        if (updateArgs.Updated) {
          int tagCount = TagList.Count;
          byte extOutStatus;
          if (tagCount <= 0) {
            extOutStatus = 0; // ExternalOutput LED is off
          } else if (tagCount == 1) {
            extOutStatus = 1;
          } else {
            extOutStatus = 3;
          }
          if (ExternalOutputStatus != extOutStatus) {
            string command = string.Format(@"ExternalOutput = {0}", extOutStatus);
            m_reader.Send(command, false);
            Logger.Info(LogSource, string.Format("Command sent: {0}.", command));
          }
        }
      } catch (Exception ex) {
        Logger.Warn(LogSource, string.Format("Failed to set External Output: {0}", ex.Message));
      }
      base.OnTagListUpdated(updateArgs);
    }

    protected override void DoDisconnect() {
      // stop updating taglist
      m_pollingTimer.Change(Timeout.Infinite, Timeout.Infinite);
      if (m_reader != null) { m_reader.Disconnect(); }
    }

    protected override void Dispose(bool explicitly) {
      // This object's handlers are removed before Disconnect runs; the timer is disposed last, and
      // a poll still running then hits the ObjectDisposedException catch and schedules nothing.
      EventHelper.RemoveAllEventHandlers(this);
      // disconnect from reader
      Disconnect();
      if (m_reader != null) {
        EventHelper.RemoveAllEventHandlers(m_reader);
        m_reader.Dispose();
      }
      if (m_pollingTimer != null) { m_pollingTimer.Dispose(); }
      base.Dispose(explicitly);
    }



  }
}
