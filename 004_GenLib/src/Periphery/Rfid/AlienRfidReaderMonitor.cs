/*
 * Watches for Alien readers on the network through the library's reader monitor, with serial-port
 * discovery off. InitReaderMonitor creates the monitor once and attaches its added, renewed and
 * removed handlers. The added handler builds a library reader from the reported settings; the
 * other two handlers have empty bodies.
 */
using nsAlien = nsAlienRFID2;

namespace GenLib.Periphery.Rfid {
  public class AlienRfidReaderMonitor {
    nsAlien.clsReaderMonitor mMonitor;
    private void InitReaderMonitor() {
      if (mMonitor != null) { return; }
      mMonitor = new nsAlien.clsReaderMonitor();
      mMonitor.ComPortsMonitoring = false;  // シリアルポートのリーダーを検出するかどうか
      mMonitor.NetworkMonitoring = true;    // ネットワークのリーダーを検出するかどうか
      mMonitor.ReaderAdded += new nsAlien.clsReaderMonitor.ReaderAddedEventHandler(mMonitor_ReaderAdded);
      mMonitor.ReaderRenewed += new nsAlien.clsReaderMonitor.ReaderRenewedEventHandler(mMonitor_ReaderRenewed);
      mMonitor.ReaderRemoved += new nsAlien.clsReaderMonitor.ReaderRemovedEventHandler(mMonitor_ReaderRemoved);
    }

    void mMonitor_ReaderAdded(nsAlien.IReaderInfo data) {
      nsAlien.clsReader reader = new nsAlien.clsReader();
      reader.ReaderSettings = (nsAlien.ReaderInfo)data;
    }

    void mMonitor_ReaderRenewed(nsAlien.IReaderInfo data) {
    }

    void mMonitor_ReaderRemoved(nsAlien.IReaderInfo data) {
    }

  }
}
