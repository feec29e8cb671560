/*
 * Serializable value object for one camera's configuration. Enabled starts true, and DevicePath
 * holds either a local device path or, when IsIpCamera is set, the network camera's address.
 */
namespace WeighbridgeModule.Config
{
    using System;

    [Serializable]
    public class CameraSettings
    {
        public CameraSettings()
        {
            this.Enabled = true;
        }

        public string DeviceName { get; set; }

        public string DevicePath { get; set; }

        public bool IsIpCamera { get; set; }

        public string Username { get; set; }

        public string Password { get; set; }

        public string DisplayName { get; set; }

        public int Index { get; set; }

        public System.Drawing.Size Resolution { get; set; }

        public bool Enabled { get; set; }
    }
}
