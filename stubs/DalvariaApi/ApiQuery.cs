// Stands in for the maker's DalvariaApi queries: ApiQuery (entity, filter text, display, expand, order, paging),
// QueryOrder, OutputFormat and the ResultSet read back. The filter text is evaluated by QueryFilter.cs.
using System.Collections.Generic;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace DalvariaApi
{
    public enum OutputFormat
    {
        Json,
        Bravobex,
    }

    public enum QueryOrderDirection
    {
        Asc,
        Desc,
    }

    public class QueryOrder
    {
        public QueryOrder(string field) : this(field, QueryOrderDirection.Asc)
        {
        }

        public QueryOrder(string field, QueryOrderDirection direction)
        {
            Field = field;
            Direction = direction;
        }

        public string Field { get; private set; }
        public QueryOrderDirection Direction { get; private set; }
    }

    public class ApiQuery
    {
        private readonly Api _api;

        internal ApiQuery(Api api, EntitySchema entity)
        {
            _api = api;
            Entity = entity;
        }

        public EntitySchema Entity { get; private set; }

        /// <summary>
        /// Cursor of the page to read, from the NextResult of the page before; empty for the first page.
        /// </summary>
        public string Start { get; set; }

        public int Offset { get; set; }

        /// <summary>
        /// Page size, up to the server's largest page; 0 means all rows.
        /// </summary>
        public int Count { get; set; }

        /// <summary>
        /// Json or the server's compact Bravobex form; the rows read back are the same.
        /// </summary>
        public OutputFormat Output { get; set; }

        /// <summary>
        /// Filter: comparisons (= != &gt; &gt;= &lt; &lt;=), LIKE, IN (...), AND, OR, parentheses; literals 'text',
        /// numbers, true/false, null.
        /// </summary>
        public string Query { get; set; }

        /// <summary>
        /// Fields to return, comma separated; "|child;f1,f2" names the fields of an expanded child.
        /// </summary>
        public string Display { get; set; }

        /// <summary>
        /// Child fields (JSON objects or lists) to return, as JSON text.
        /// </summary>
        public List<string> Expand { get; } = new List<string>();

        public List<QueryOrder> Order { get; } = new List<QueryOrder>();

        public ResultSet ExecuteReader()
        {
            _api.Server.Authenticate();
            return _api.Server.Query(this);
        }
    }

    public class ResultSet
    {
        private readonly List<JObject> _rows;
        private int _index = -1;

        internal ResultSet(List<JObject> rows, bool hasMore, string nextResult)
        {
            _rows = rows;
            HasMore = hasMore;
            NextResult = nextResult;
        }

        public bool HasMore { get; private set; }

        /// <summary>
        /// Cursor of the next page; empty at the end.
        /// </summary>
        public string NextResult { get; private set; }

        public int RowCount
        {
            get { return _rows.Count; }
        }

        public bool Next()
        {
            _index++;
            return _index < _rows.Count;
        }

        /// <summary>
        /// The field of the current row: null when absent, JSON text for a child object or list.
        /// </summary>
        public object this[string field]
        {
            get
            {
                JToken token = _rows[_index][field];
                if (token == null || token.Type == JTokenType.Null)
                {
                    return null;
                }
                if (token is JValue)
                {
                    return ((JValue)token).Value;
                }
                return token.ToString(Formatting.None);
            }
        }
    }
}
