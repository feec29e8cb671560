// Stands in for the maker's Dalvaria web server, in process. Its data is the folder the server URL names
// (a file: URL or a plain path); a missing folder is an unreachable server. The folder holds:
//   server.json          {"maxPageSize": 4000, "nextUniqueSeqNum": 400000001}: the largest page a query that asks
//                        for a page (Count) gets, and the next unique sequence number for ticket numbers
//   users.json           [{"company", "user", "password"}]  - who may log in
//   <entity>.json        the records of one entity, e.g. system.vendor.json for "system/vendor" ('/' -> '.')
//   suburb.json, weighbridge_prices.json  - the data of the GetSuburb and GetWeighbridgePrices actions
//   files/               attachments received by actions/upload_file (see Server.Files.cs)
// Text values "today", "today-N" or "today+N" (optionally followed by "THH:mm:ss") are read as that day.
// Every call checks the credentials: the company must be "WE{dd}RAI{MM}{(dd*100+MM)%10}\<company>" for today's
// date, and company, user and password must match users.json; otherwise a WebException "(401) Unauthorized".
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Text.RegularExpressions;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace DalvariaApi
{
    internal partial class Server
    {
        private static readonly Dictionary<string, object> _locks = new Dictionary<string, object>();
        private readonly ApiCredentials _credentials;
        private readonly string _folder;

        public Server(ApiCredentials credentials)
        {
            _credentials = credentials;
            string url = credentials.ServerUrl ?? string.Empty;
            _folder = url.StartsWith("file:", StringComparison.OrdinalIgnoreCase) ? new Uri(url).LocalPath : url;
        }

        private object Lock
        {
            get
            {
                string key = Path.GetFullPath(string.IsNullOrEmpty(_folder) ? "." : _folder);
                lock (_locks)
                {
                    if (!_locks.ContainsKey(key)) _locks[key] = new object();
                    return _locks[key];
                }
            }
        }

        #region Authentication
        public void Authenticate()
        {
            if (string.IsNullOrEmpty(_folder) || !Directory.Exists(_folder))
            {
                throw new WebException("Unable to connect to the remote server", WebExceptionStatus.ConnectFailure);
            }

            string[] parts = (_credentials.Company ?? string.Empty).Split(new[] { '\\' }, 2);
            int day = DateTime.Today.Day, month = DateTime.Today.Month;
            string label = string.Format("WE{0:00}RAI{1:00}{2}", day, month, (day * 100 + month) % 10);
            bool known = parts.Length == 2 && parts[0] == label && Load("users").Any(u =>
                string.Equals((string)u["company"], parts[1], StringComparison.OrdinalIgnoreCase) &&
                string.Equals((string)u["user"], _credentials.UserName, StringComparison.OrdinalIgnoreCase) &&
                (string)u["password"] == _credentials.Password);
            if (!known)
            {
                throw new WebException("The remote server returned an error: (401) Unauthorized.", null, WebExceptionStatus.ProtocolError, null);
            }
        }
        #endregion

        #region Store
        private static string FileName(string entity)
        {
            return entity.Replace('/', '.') + ".json";
        }

        private JObject Settings
        {
            get
            {
                string path = Path.Combine(_folder, "server.json");
                return File.Exists(path) ? JObject.Parse(File.ReadAllText(path)) : new JObject();
            }
        }

        private List<JObject> Load(string entity)
        {
            string path = Path.Combine(_folder, FileName(entity));
            if (!File.Exists(path))
            {
                return new List<JObject>();
            }
            lock (Lock)
            {
                using (var reader = new JsonTextReader(new StringReader(File.ReadAllText(path))) { FloatParseHandling = FloatParseHandling.Decimal, DateParseHandling = DateParseHandling.None })
                {
                    var rows = JArray.Load(reader).Cast<JObject>().ToList();
                    foreach (JValue value in rows.SelectMany(r => r.Descendants()).OfType<JValue>().Where(v => v.Type == JTokenType.String).ToList())
                    {
                        value.Value = ResolveDate((string)value.Value);
                    }
                    return rows;
                }
            }
        }

        private void Save(string entity, List<JObject> rows)
        {
            lock (Lock)
            {
                File.WriteAllText(Path.Combine(_folder, FileName(entity)), new JArray(rows).ToString(Formatting.Indented));
            }
        }

        private static readonly Regex _relativeDate = new Regex(@"^today(?<days>[+-]\d+)?(?<time>T\d\d:\d\d(:\d\d)?)?$");

        private static string ResolveDate(string value)
        {
            Match m = _relativeDate.Match(value);
            if (!m.Success) return value;
            int days = m.Groups["days"].Success ? int.Parse(m.Groups["days"].Value, CultureInfo.InvariantCulture) : 0;
            return DateTime.Today.AddDays(days).ToString("yyyy-MM-dd") + m.Groups["time"].Value;
        }

        public void CheckEntity(string entity)
        {
            if (!File.Exists(Path.Combine(_folder, FileName(entity))))
            {
                throw new ApiException(string.Format("Entity \"{0}\" not found.", entity));
            }
        }
        #endregion

        #region Query
        public ResultSet Query(ApiQuery query)
        {
            CheckEntity(query.Entity.Name);
            QueryFilter filter = QueryFilter.Parse(query.Query);
            IEnumerable<JObject> rows = Load(query.Entity.Name).Where(filter.Matches);

            IOrderedEnumerable<JObject> ordered = null;
            foreach (QueryOrder order in query.Order)
            {
                Func<JObject, object> key = r => r[order.Field] is JValue ? ((JValue)r[order.Field]).Value : null;
                var comparer = Comparer<object>.Create(QueryFilter.Compare);
                bool desc = order.Direction == QueryOrderDirection.Desc;
                ordered = ordered == null
                    ? (desc ? rows.OrderByDescending(key, comparer) : rows.OrderBy(key, comparer))
                    : (desc ? ordered.ThenByDescending(key, comparer) : ordered.ThenBy(key, comparer));
            }
            List<JObject> all = (ordered ?? rows).ToList();

            int maxPageSize = (int?)Settings["maxPageSize"] ?? 4000;
            int count = query.Count <= 0 ? all.Count : Math.Min(query.Count, maxPageSize);
            int offset = query.Offset;
            if (!string.IsNullOrEmpty(query.Start) && !int.TryParse(query.Start, out offset))
            {
                throw new ApiException(string.Format("Invalid start \"{0}\".", query.Start));
            }

            List<JObject> page = all.Skip(offset).Take(count).Select(r => Project(r, query)).ToList();
            ResolveFileLinks(page);
            bool hasMore = offset + page.Count < all.Count;
            return new ResultSet(page, hasMore, hasMore ? (offset + page.Count).ToString(CultureInfo.InvariantCulture) : string.Empty);
        }

        /// <summary>
        /// The row's $id and plain fields (only the displayed ones when Display names fields); child objects and
        /// lists only when expanded, with only the fields "|child;f1,f2" names.
        /// </summary>
        private static JObject Project(JObject row, ApiQuery query)
        {
            var fields = new List<string>();
            var childFields = new Dictionary<string, List<string>>();
            foreach (string part in (query.Display ?? string.Empty).Split(new[] { ",|" }, StringSplitOptions.None))
            {
                int semi = part.IndexOf(';');
                if (part.StartsWith("|") || (semi > 0 && fields.Count > 0))
                {
                    childFields[part.Substring(0, semi).TrimStart('|')] = part.Substring(semi + 1).Split(',').Select(f => f.Trim()).ToList();
                }
                else
                {
                    fields.AddRange(part.Split(',').Select(f => f.Trim()).Where(f => f.Length > 0));
                }
            }

            var result = new JObject();
            foreach (JProperty p in row.Properties())
            {
                bool child = p.Value is JObject || p.Value is JArray;
                if (p.Name == "$id")
                {
                    result["$id"] = Convert.ToString(((JValue)p.Value).Value, CultureInfo.InvariantCulture);
                }
                else if (child)
                {
                    if (query.Expand.Contains(p.Name))
                    {
                        List<string> only;
                        result[p.Name] = childFields.TryGetValue(p.Name, out only) ? ProjectChild(p.Value, only) : p.Value.DeepClone();
                    }
                }
                else if (fields.Count == 0 || fields.Contains(p.Name))
                {
                    result[p.Name] = p.Value.DeepClone();
                }
            }
            return result;
        }

        private static JToken ProjectChild(JToken child, List<string> fields)
        {
            if (child is JArray)
            {
                return new JArray(child.Select(c => ProjectChild(c, fields)));
            }
            var result = new JObject();
            foreach (JProperty p in ((JObject)child).Properties().Where(p => fields.Contains(p.Name)))
            {
                result[p.Name] = p.Value.DeepClone();
            }
            return result;
        }
        #endregion

        #region Create and update
        public List<string> Write(string entity, RecordSet records, bool create)
        {
            CheckEntity(entity);
            lock (Lock)
            {
                List<JObject> rows = Load(entity);
                var ids = new List<string>();
                var error = new ApiException(create ? "Failed to create records." : "Failed to update records.");
                string now = DateTime.Now.ToString("yyyy-MM-ddTHH:mm:ss.fff");
                foreach (Record record in records)
                {
                    JObject values = JObject.FromObject(record, JsonSerializer.Create(new JsonSerializerSettings { DateFormatString = "yyyy-MM-ddTHH:mm:ss" }));
                    string id = Convert.ToString(record.ContainsKey("$id") ? record["$id"] : null, CultureInfo.InvariantCulture);
                    if (create && string.IsNullOrEmpty(id))
                    {
                        // Tickets are keyed "<prefix>|<ticket number>", trucks by their number, the rest by a counter.
                        id = entity == "landfill/booking"
                            ? string.Format("0.LDA{0}|{1}", Convert.ToString(values["scale_site_number"]).Split('.')[0], values["ticket_number"])
                            : entity == "vehicle/vehicle" ? (string)values["truck_no"] : (rows.Count + 1).ToString(CultureInfo.InvariantCulture);
                    }
                    JObject row = rows.FirstOrDefault(r => Convert.ToString(((JValue)r["$id"])?.Value, CultureInfo.InvariantCulture) == id);
                    var rowErrors = new ApiRowErrors();
                    if (create && row != null)
                    {
                        rowErrors.Errors.Add(new ApiError("$id", string.Format("Record \"{0}\" already exists.", id)));
                    }
                    else if (!create && row == null)
                    {
                        rowErrors.Errors.Add(new ApiError("$id", string.Format("Record \"{0}\" not found.", id)));
                    }
                    if (rowErrors.Errors.Count > 0)
                    {
                        error.Errors.Add(rowErrors);
                        continue;
                    }
                    if (create)
                    {
                        row = new JObject { ["$id"] = id, ["create_timestamp"] = now };
                        rows.Add(row);
                    }
                    values.Remove("$id");
                    row.Merge(values);
                    row["update_timestamp"] = now;
                    ids.Add(id);
                }
                if (error.Errors.Count > 0)
                {
                    throw error;
                }
                Save(entity, rows);
                return ids;
            }
        }
        #endregion

        #region Custom actions
        public string ExecuteAction(string action, string urlParams, string method, string body)
        {
            Dictionary<string, string> args = (urlParams ?? string.Empty).Split(new[] { '&' }, StringSplitOptions.RemoveEmptyEntries)
                .Select(p => p.Split(new[] { '=' }, 2))
                .ToDictionary(p => Uri.UnescapeDataString(p[0]), p => p.Length > 1 ? Uri.UnescapeDataString(p[1]) : string.Empty, StringComparer.OrdinalIgnoreCase);
            switch (action)
            {
                case "actions/GetSystemTables":
                    var tables = new JObject();
                    foreach (string table in Arg(args, "Tables").Split(','))
                    {
                        tables[table] = new JArray(Load(table));
                    }
                    return tables.ToString();
                case "actions/GetNextUniqueSeqNum":
                    lock (Lock)
                    {
                        JObject settings = Settings;
                        int usn = (int?)settings["nextUniqueSeqNum"] ?? 1;
                        settings["nextUniqueSeqNum"] = usn + 1;
                        File.WriteAllText(Path.Combine(_folder, "server.json"), settings.ToString());
                        return new JObject { ["UniqueSeqNum"] = usn }.ToString();
                    }
                case "actions/SaveTareWeight":
                    return SaveTareWeight(args).ToString();
                case "actions/GetSuburb":
                    return new JObject { ["Suburb"] = new JArray(Load("suburb")) }.ToString();
                case "actions/GetWeighbridgePrices":
                    decimal site = decimal.Parse(Arg(args, "SiteNo"), CultureInfo.InvariantCulture);
                    return new JObject { ["WeighBridgePrices"] = new JArray(Load("weighbridge_prices").Where(p => QueryFilter.Compare(((JValue)p["SiteNo"])?.Value, site) == 0 || QueryFilter.Compare(((JValue)p["SiteNo"])?.Value, 0m) == 0)) }.ToString();
                case "actions/GetOutstanding":
                    return GetOutstanding(Arg(args, "CustomerNum")).ToString();
                case "actions/Weighbridge":
                    return UpdateCompletedTickets(JObject.Parse(body)).ToString();
                case "actions/upload_file":
                    return UploadFile(JObject.Parse(body)).ToString();
            }
            throw new WebException("The remote server returned an error: (404) Not Found.", null, WebExceptionStatus.ProtocolError, null);
        }

        private static string Arg(Dictionary<string, string> args, string name)
        {
            string value;
            if (!args.TryGetValue(name, out value))
            {
                throw new WebException("The remote server returned an error: (400) Bad Request.", null, WebExceptionStatus.ProtocolError, null);
            }
            return value;
        }

        private static string IsoDate(string ddMMyyyy)
        {
            DateTime date;
            return DateTime.TryParseExact(ddMMyyyy, "dd/MM/yyyy", CultureInfo.InvariantCulture, DateTimeStyles.None, out date) ? date.ToString("yyyy-MM-dd") : null;
        }

        private JObject SaveTareWeight(Dictionary<string, string> args)
        {
            bool trailer = args.ContainsKey("TrailerID");
            string entity = trailer ? "vehicle/vehicle_trailer" : "vehicle/vehicle";
            lock (Lock)
            {
                List<JObject> rows = Load(entity);
                JObject row = trailer
                    ? rows.FirstOrDefault(r => string.Equals((string)r["$id"], args["TrailerID"], StringComparison.OrdinalIgnoreCase))
                    : rows.FirstOrDefault(r => string.Equals((string)r["truck_no"], Arg(args, "TruckNumber"), StringComparison.OrdinalIgnoreCase));
                if (row == null)
                {
                    return new JObject { ["error"] = trailer ? "Trailer not found." : "Truck not found." };
                }
                decimal tare;
                if (!decimal.TryParse(Arg(args, "TareWeight"), NumberStyles.Float, CultureInfo.InvariantCulture, out tare) || tare < 0)
                {
                    return new JObject { ["error"] = "Invalid tare weight." };
                }
                row[trailer ? "tare_weight" : "tare_wgt_1"] = tare;
                row[trailer ? "tare_date" : "tare_date_1"] = IsoDate(Arg(args, "TareDate"));
                row["tare_expiry"] = IsoDate(Arg(args, "TareExpiryDate"));
                row["update_timestamp"] = DateTime.Now.ToString("yyyy-MM-ddTHH:mm:ss.fff");
                Save(entity, rows);
                return new JObject { ["error"] = string.Empty };
            }
        }

        /// <summary>
        /// The customer's opening balance plus what its completed tickets charged and were not paid.
        /// </summary>
        private JObject GetOutstanding(string customerNum)
        {
            decimal number = decimal.Parse(customerNum, CultureInfo.InvariantCulture);
            JObject customer = Load("customer/customer").FirstOrDefault(c => (decimal?)c["cust_number"] == number);
            if (customer == null)
            {
                return new JObject { ["credit_limit"] = 0, ["OutStandingAmount"] = 0 };
            }
            decimal outstanding = (decimal?)customer["balance"] ?? 0;
            foreach (JObject t in Load("landfill/booking").Where(t => (decimal?)t["cust_number"] == number && (string)t["ticket_status"] == "C"))
            {
                outstanding += ((decimal?)t["total_chgs"] ?? 0) - ((decimal?)t["payment"] ?? 0);
            }
            return new JObject { ["credit_limit"] = customer["credit_limit"], ["OutStandingAmount"] = outstanding };
        }

        /// <summary>
        /// Changes the comment of completed tickets; an invoiced or unknown ticket is refused.
        /// </summary>
        private JObject UpdateCompletedTickets(JObject body)
        {
            lock (Lock)
            {
                List<JObject> rows = Load("landfill/booking");
                var errors = new JArray();
                var done = new JArray();
                foreach (JToken value in (JArray)body["Values"])
                {
                    string id = (string)value["id"];
                    JObject row = rows.FirstOrDefault(r => (string)r["$id"] == id);
                    if (row == null || (string)row["ticket_status"] == "I")
                    {
                        errors.Add(new JObject { ["EntityID"] = id, ["ErrorText"] = row == null ? "Ticket not found." : "Changes to an invoiced ticket are not allowed.", ["ErrorContext"] = string.Empty });
                        continue;
                    }
                    row["comment"] = value["comment"];
                    row["update_timestamp"] = DateTime.Now.ToString("yyyy-MM-ddTHH:mm:ss.fff");
                    done.Add(new JObject { ["id"] = id });
                }
                Save("landfill/booking", rows);
                return new JObject { ["id"] = "Weighbridge", ["name"] = "Weighbridge", ["errors"] = errors, ["rows"] = done };
            }
        }

        private JObject UploadFile(JObject body)
        {
            string fileName = Path.GetFileName((string)body["fileName"] ?? string.Empty);
            if (string.IsNullOrEmpty(fileName) || body["content"] == null)
            {
                return new JObject { ["error"] = "File name or content missing.", ["linkID"] = string.Empty };
            }
            string folder = Path.Combine(_folder, "files", (string)body["linkID"] ?? string.Empty);
            Directory.CreateDirectory(folder);
            File.WriteAllBytes(Path.Combine(folder, fileName), Convert.FromBase64String((string)body["content"]));
            AddTicketImage(body, fileName);
            return new JObject { ["error"] = string.Empty, ["linkID"] = (string)body["linkID"] + "/" + fileName };
        }
        #endregion
    }
}
