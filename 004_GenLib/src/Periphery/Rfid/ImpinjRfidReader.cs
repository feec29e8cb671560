/*
 * Connects to an Impinj reader through the Octane SDK, addressing it by host name, usually derived
 * from the configured MAC address. DoConnect creates the SDK reader once, wires connection-lost,
 * keepalive and tag-report events, connects to the host passed as the worker argument, applies
 * settings and starts inventory if it is not already running. Tag reports become RfidTag objects
 * passed to OnTagDetected. A lost connection marks the status Disconnected and calls Reconnect.
 * TryReboot disconnects and sends "reboot" through RShell.
 */
using System;
using System.ComponentModel;
using System.Linq;

using Impinj.OctaneSdk;

using static GenLib.Config;
using GenLib.Utils;

namespace GenLib.Periphery.Rfid {
  /// <summary>
  /// Reads tag IDs using Impinj RFID reader.
  /// </summary>
  public class ImpinjRfidReader : RfidReader {
    static private readonly string LogSource = "ImpinjRfidReader";
    private ImpinjReader m_reader;

    // ctor -------------------------------------------------------
    internal ImpinjRfidReader() { ; }

    /// <summary>
    /// Returns null when the MAC is missing or has fewer than three parts, so callers must check;
    /// only beep and RSSI threshold are copied from config here.
    /// </summary>
    static public RfidReader FromConfig() {
      RfidReader reader = FromMacAddress(Vars.RfidReaderMacAddress);
      if (reader != null) {
        reader.BeepOnTagReport = Vars.RfidBeepOnRead;
        reader.RssiThresholdInDbm = Vars.RfidRssiThreshold;
      }
      return reader;
    }

    static public RfidReader FromMacAddress(string macAddr) {
      if (string.IsNullOrEmpty(macAddr)) { return null; }
      // 00:16:25:12:34:56 -> speedwayr-12-34-56.local
      string[] a = macAddr.Split(new char[] { ':' }, StringSplitOptions.RemoveEmptyEntries);
      if (a.Length < 3) { return null; }
      // After reversing, a[0] is the last octet, so formatting a[2], a[1], a[0] restores the
      // original order of the last three octets, e.g. "12-34-56".
      Array.Reverse(a); // 56:34:12:25:16:00
      return new ImpinjRfidReader(string.Format("speedwayr-{0}-{1}-{2}.local", a[2], a[1], a[0]));
    }

    public ImpinjRfidReader(string address) {
      // Throws ArgumentNullException for an empty string as well as for null.
      if (string.IsNullOrEmpty(address)) { throw new ArgumentNullException("address"); }
      ReaderAddress = address;
    }

    // protected ----------------------------------------------

    private void PrintStatus(Status status) {
      // Writes one log line per antenna, GPI and antenna hub from a single QueryStatus result,
      // then temperature, singulation and connection flags.
      Log.Add("Reader status ----------- ", LogSource);
      foreach (AntennaStatus ant in status.Antennas) {
        Log.Add(string.Format("Antenna : {0} IsConnected : {1}",
          ant.PortNumber, ant.IsConnected), LogSource);
      }

      foreach (GpiStatus gpi in status.Gpis) {
        Log.Add(string.Format("GPI : {0} State : {1}",
          gpi.PortNumber, gpi.State), LogSource);
      }

      foreach (AntennaHubStatus hub in status.AntennaHubs) {
        Log.Add(string.Format("Antenna Hub : {0} Connected : {1} Fault : {2}",
          hub.HubId, hub.Connected, hub.Fault), LogSource);
      }

      Log.Add(string.Format("Reader temperature : {0}¡ã C",
          status.TemperatureInCelsius), LogSource);
      Log.Add(string.Format("Is singulating : {0}",
          status.IsSingulating), LogSource);
      Log.Add(string.Format("Is connected : {0}",
          status.IsConnected), LogSource);
      Log.Add(" ----------- ", LogSource);
    }

    /// <summary>
    /// Starts from the reader's default settings so only the fields set here change. Reports
    /// include antenna port, first-seen time and peak RSSI; GetRfidTag reads the port and RSSI.
    /// </summary>
    private void ConfigReader(ImpinjReader reader) {
      // Get the default settings
      // We'll use these as a starting point
      // and then modify the settings we're
      // interested in.
      Settings settings = reader.QueryDefaultSettings();

      // Tell the reader to send keepalive messages every three seconds.
      // The ApplyConfigurationPlan method will enable keepalives
      // after the changes to the Reader settings are applied.
      settings.Keepalives.Enabled = true;
      settings.Keepalives.PeriodInMs = 3000;
      settings.Keepalives.EnableLinkMonitorMode = true;
      // With link monitoring on, the threshold counts missed keepalives, so at 3000 ms five misses
      // come to about 15 seconds of silence.
      settings.Keepalives.LinkDownThreshold = 5;

      settings.AutoStart.Mode = AutoStartMode.Immediate;
      settings.HoldReportsOnDisconnect = true;

      settings.Report.IncludeAntennaPortNumber = true;
      settings.Report.IncludeFirstSeenTime = true;
      settings.Report.IncludePeakRssi = true;

      // Apply the new settings.
      reader.ApplySettings(settings);

    }

    /// <summary>
    /// Keepalives are received but not acted on; a dropped link is handled through ConnectionLost
    /// instead.
    /// </summary>
    private void OnKeepaliveReceived(ImpinjReader reader) {
    }

    protected override void DoConnect(DoWorkEventArgs e) {
      // The SDK reader and its handlers are created only once and reused on reconnects.
      if (m_reader == null) {
        m_reader = new ImpinjReader();
        // This event is signaled when the Reader connection
        // goes down.  You can restore the connection by calling
        // Reader.Connect().
        m_reader.ConnectionLost += new ImpinjReader.ConnectionLostHandler(OnConnectionLost);
        m_reader.KeepaliveReceived += new ImpinjReader.KeepaliveHandler(OnKeepaliveReceived);
        // This event is signaled when the Reader has new
        // TagsReported to be sent.  Your application must
        // supply the event handler using Reader.TagsReported +=.
        m_reader.TagsReported += new ImpinjReader.TagsReportedHandler(OnTagsReported);
      }

      // The host name comes from the worker argument, not ReaderAddress; a null argument throws
      // here.
      string hostname = e.Argument.ToString();

      // Connect to the reader. 
      m_reader.Connect(hostname);
      Log.Add("Connected.", LogSource);

      // Configure the reader according to the options.
      ConfigReader(m_reader);

      // Status is read after settings are applied, and Start is called only when the reader is not
      // already singulating.
      Status status = m_reader.QueryStatus();
      PrintStatus(status);
      if (!status.IsSingulating) {
        Log.Add("Starting...", LogSource);
        // Start the reader.
        m_reader.Start();
      }
    }

    private void OnConnectionLost(ImpinjReader reader) {
      Log.Add("Connection lost.", LogSource);
      // Marks the status Disconnected first, then calls Reconnect.
      Status = ConnectionStatus.Disconnected;
      Reconnect();
    }

    /// <summary>
    /// Closes the SDK session, opens RShell with the configured credentials and a 5000 ms timeout,
    /// sends "reboot" and closes. SDK errors return false; success needs a non-empty reply shorter
    /// than 200 characters that contains "Success".
    /// </summary>
    protected override bool TryReboot() {
      ImpinjReader reader = m_reader;
      Log.Add("Trying to reboot the reader...", LogSource);
      string res;
      try {
        reader.Disconnect();
        Log.Add("Disconnected from reader. Opening RShell.", LogSource);
        reader.RShell.Open(this.ReaderAddress, Vars.RfidReaderShellUser, Vars.RfidReaderShellPassword, 5000);
        reader.RShell.Send("reboot", out res);
        reader.RShell.Close();
      } catch (OctaneSdkException ex) {
        Log.Add(string.Format(@"Error occured while trying to reboot ""{0}"": {1}", ReaderAddress, ex.Message), LogSource);
        return false;
      }
      if (!string.IsNullOrEmpty(res) && res.Length < 200 && res.Contains("Success")) {
        Log.Add("Reader is rebooting...", LogSource);
        return true;
      } else {
        Log.Add(string.Format("RShell command failed to execute. Reply: {0}", res), LogSource);
        return false;
      }
    }

    protected override void DoDisconnect() {
      if (m_reader != null) {
        // Inventory is stopped before the session is closed.
        m_reader.Stop();
        m_reader.Disconnect();
      }
    }

    private void OnTagsReported(ImpinjReader sender, TagReport report) {
      // Each tag in the report becomes one RfidTag, and OnTagDetected is called even when the
      // report holds no tags.
      RfidTagEventArgs evtArgs = new RfidTagEventArgs();
      foreach (Tag tag in report) {
        evtArgs.Tags.Add(GetRfidTag(tag));
      }
      OnTagDetected(evtArgs);
    }

    private RfidTag GetRfidTag(Tag tag) {
      // The EPC's text form is the tag ID; unlike the Alien reader, all-zero IDs are not filtered
      // here.
      return new RfidTag() {
        AntennaPortNumber = tag.AntennaPortNumber,
        TagID = tag.Epc.ToString(),
        PeakRssiInDbm = tag.PeakRssiInDbm
      };
    }


  }
}
