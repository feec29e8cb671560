/*
 * SQLite-mapped note type row keyed by a unique string Id, holding a code, sub-type, description
 * and a question flag.
 */
using SQLite;

namespace WeighbridgeModule.Model
{
    [System.Serializable]
    internal class NoteType
    {
        [PrimaryKey]
        [Unique]
        public string Id { get; set; }
        public string NoteTypeCode { get; set; }
        public string SubNoteType { get; set; }
        public string Description { get; set; }
        public bool IsQuestion { get; set; }
    }
}
