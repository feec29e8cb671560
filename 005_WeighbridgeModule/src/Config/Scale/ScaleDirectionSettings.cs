using System;
using System.Collections.Generic;

namespace WeighbridgeModule.Config.Scale
{
    /// <summary>
    /// What belongs to one direction of a scale: its cameras and the traffic lights before and after it.
    /// </summary>
    [Serializable]
    public class ScaleDirectionSettings
    {
        public ScaleDirection Direction { get; set; }

        public List<ScaleCameraLinkSettings> LinkedCameras { get; set; } = new List<ScaleCameraLinkSettings>();

        public string IdOfTrafficLightBeforeScale { get; set; }

        public string IdOfTrafficLightAfterScale { get; set; }
    }
}
