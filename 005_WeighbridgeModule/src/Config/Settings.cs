using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using WeighbridgeModule.Config.PaymentTerminal;
using WeighbridgeModule.Config.Scale;
using WeighbridgeModule.Config.TrafficLight;

namespace WeighbridgeModule.Config
{
    /// <summary>
    /// Settings of this weighbridge PC, kept in Settings.xml. Lists are never null: a list missing from the file
    /// stays empty.
    /// </summary>
    [Serializable]
    [XmlInclude(typeof(PcEftPOSSettings))]
    [XmlInclude(typeof(SmartPayPosSettings))]
    public class Settings
    {
        public bool VerboseLog { get; set; }

        public List<ScaleSettings> Scales { get; set; } = new List<ScaleSettings>();

        public List<CameraSettings> Cameras { get; set; } = new List<CameraSettings>();

        public List<PosSettingsBase> PosTerminals { get; set; } = new List<PosSettingsBase>();

        public List<TrafficLightSettings> TrafficLights { get; set; } = new List<TrafficLightSettings>();

        public string DefaultPrinter { get; set; }

        /// <summary>
        /// Jasper file names in the data folder's JasperFiles; by default the ones the program ships.
        /// </summary>
        public string DocketTemplaetForFirstTicket { get; set; } = "FirstWeight.jasper";
        public string DocketTemplaetForTaxInvoice { get; set; } = "TaxInvoice.jasper";
        public string DocketTemplaetForBillByQuantity { get; set; } = "BillByQuantity.jasper";
        public string DocketTemplaetForBillByVolume { get; set; } = "BillByVolume.jasper";
        public string DocketTemplaetForOverweightNotice { get; set; } = "OverweightNotice.jasper";

        public bool AutoFillSuburbUsingCustomerAddress { get; set; }

        /// <summary>
        /// Tickets dated within this many days are downloaded and kept.
        /// </summary>
        public int DisplayTicketsUpdatedInDays { get; set; } = 7;

        public bool FilterCustomersBySiteBranch { get; set; }

        /// <summary>
        /// Bookings dated within this many days (up to today) are downloaded and searched.
        /// </summary>
        public int SearchBookingsInLastDays { get; set; } = 7;

        public bool SuburbMandatory { get; set; }

        public bool TruckListAutoDownload { get; set; } = true;

        public int TruckListAutoDownloadIntervalMin { get; set; } = 60;

        public int TruckTareWeightExpiryDays { get; set; } = 365;

        public bool UploadImageToAzure { get; set; }

        public int WasteInventoryAutoDownloadIntervalMin { get; set; } = 10;

        public ScaleSettings FindScale(string id)
        {
            return Scales.Find(e => string.Equals(e.Id, id, StringComparison.OrdinalIgnoreCase));
        }

        public TrafficLightSettings FindTrafficLight(string id)
        {
            return TrafficLights.Find(e => string.Equals(e.Id, id, StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>
        /// Name of a swing-rate band, in the order Session.CalculateSwing charges them: below the swing density
        /// (by weight), from the swing density to 1 t/m3 (by volume), and 1 t/m3 or more (volume plus excess weight).
        /// </summary>
        public string GetSwingRateName(int band)
        {
            switch (band)
            {
                case 0: return "Weight rate";
                case 1: return "Volume rate";
                default: return "Volume and excess weight rate";
            }
        }
    }
}
