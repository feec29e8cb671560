using GenLib.Periphery.Scale;

namespace WeighbridgeModule.ViewModel
{
    /// <summary>
    /// Limit check result for one trailer, or for the combination when IsCombined is set; weights
    /// start at WeightData.Zero.
    /// </summary>
    public class GrossWeightLimitInfo
    {
        public WeightData MaxWeight = WeightData.Zero;
        public WeightData GrossWeight = WeightData.Zero;

        public int TrailerIndex;
        public bool ShouldCheck = true; // true when GrossWeight is not ZERO and can be compared with MaxWeight
        public bool Exceeded = false;
        public bool IsCombined = false;

        public string Detail;
    }
}
