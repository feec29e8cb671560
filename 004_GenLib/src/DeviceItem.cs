/*
 * One entry from the device file: an id and an optional tenant name.
 */
namespace GenLib
{
    public class DeviceItem
    {
        public string Id;
        public string TenantName;
    }
}
