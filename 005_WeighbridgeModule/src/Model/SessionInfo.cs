using SQLite;

namespace WeighbridgeModule.Model
{
    /// <summary>
    /// A named value kept in the local store (SessionRepository.Get/SetGenericInfo).
    /// </summary>
    public class SessionInfo
    {
        [PrimaryKey]
        public string Key { get; set; }

        public string Value { get; set; }
    }
}
