/*
 * Carries search terms for external driver lookups as public fields.
 */
namespace WeighbridgeModule.Model
{
    internal class ExtDriverSearchParams
    {
        public string FirstName;
        public string LastName;
        public string PhoneNum;
        public string TruckNum;
    }
}
