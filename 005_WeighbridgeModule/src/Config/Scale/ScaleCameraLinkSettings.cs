using System;

namespace WeighbridgeModule.Config.Scale
{
    /// <summary>
    /// A camera linked to one direction of a scale, named by its device path (CameraSettings.DevicePath).
    /// </summary>
    [Serializable]
    public class ScaleCameraLinkSettings
    {
        public string CameraDevicePath { get; set; }

        public bool ForANPR { get; set; }

        public bool ShowInSidePanel { get; set; }
    }
}
