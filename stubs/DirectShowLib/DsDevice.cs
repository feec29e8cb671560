/*
 * Stand-in for DirectShowLib (the .NET wrapper of Windows DirectShow), which no package registry
 * serves and which Linux cannot have: DirectShow lists no capture devices here.
 */
using System;

namespace DirectShowLib
{
    public static class FilterCategory
    {
        public static readonly Guid VideoInputDevice = new Guid("860BB310-5D01-11d0-BD3B-00A0C911CE86");
    }

    public class DsDevice
    {
        public string Name { get; private set; }
        public string DevicePath { get; private set; }
        public Guid ClassID { get; private set; }

        /// <summary>The devices of a filter category: none, as there is no DirectShow.</summary>
        public static DsDevice[] GetDevicesOfCat(Guid filterCategory)
        {
            return new DsDevice[0];
        }
    }
}
