/*
 * Names the RFID reader models a setting can select, plus a Test value.
 */
namespace GenLib.Configuration
{
    public enum RfidReaderModels
    {
        ImpinjSpeedway,
        Alien9900,
        Test,
        Synolio
    }
}
