/*
 * One waste stream of the truck: its waste type and which arm-lift sensor, RFID antenna and scale
 * feed it. Kept in ConfigBundleV2.WasteStreams and written to JSON.
 */
namespace GenLib.Configuration
{
    public class WasteStream
    {
        public int Index { get; set; }
        public string WasteType { get; set; }
        public bool WasteTypeConfiguredOnServer { get; set; }
        public bool HasArmLiftSensor { get; set; }
        public int ArmLiftSensorIndex { get; set; }
        public bool HasRfidReader { get; set; }
        public int RfidReaderIndex { get; set; }
        public bool HasScale { get; set; }
    }
}
