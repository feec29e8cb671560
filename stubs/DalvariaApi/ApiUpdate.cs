// Stands in for the maker's DalvariaApi record writing: Record, RecordSet, ApiUpdate (create or update records of
// an entity) and the StringCollection of ids a create returns.
using System.Collections.Generic;

namespace DalvariaApi
{
    public class Record : Dictionary<string, object>
    {
    }

    public class RecordSet : List<Record>
    {
    }

    public class StringCollection : System.Collections.Specialized.StringCollection
    {
    }

    public class ApiUpdate
    {
        private readonly Api _api;
        private readonly EntitySchema _schema;
        private readonly RecordSet _records;
        private readonly bool _create;

        internal ApiUpdate(Api api, EntitySchema schema, RecordSet records, bool create)
        {
            _api = api;
            _schema = schema;
            _records = records;
            _create = create;
        }

        /// <summary>
        /// Writes the records; returns the id of each record, in order.
        /// </summary>
        public StringCollection Execute()
        {
            _api.Server.Authenticate();
            var ids = new StringCollection();
            foreach (string id in _api.Server.Write(_schema.Name, _records, _create))
            {
                ids.Add(id);
            }
            return ids;
        }
    }
}
