/*
 * SQLite-net row for a suburb, keyed by a string Id.
 */
using SQLite;

namespace WeighbridgeModule.Model
{
    public class Suburb
    {
        [PrimaryKey, Unique]
        public string Id { get; set; }
        public string Name { get; set; }
        public string PostCode { get; set; }
        public string State { get; set; }

        public override string ToString()
        {
            // Produces "#Id: Name State PostCode", for example "#7: Northside QLD 4000".
            return string.Format("#{0}: {1} {2} {3}", this.Id, this.Name, this.State, this.PostCode);
        }
    }
}
