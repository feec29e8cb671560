/*
 * Describes a branch as a stored SQLite row linked to its parent through ParentId, with defaults
 * of Id "0" and ParentId "-1". Children is not a column, so a loaded branch starts with an empty
 * list.
 */
using Newtonsoft.Json;
using SQLite;
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Xml.Serialization;

namespace WeighbridgeModule.Model
{
    [Serializable]
    public class Branch
    {
        [PrimaryKey]
        public string Id { get; set; } = "0";

        public string ParentId { get; set; } = "-1";

        public string Title { get; set; }

        public string Description { get; set; }

        public string Type { get; set; }

        [Ignore]
        public List<Branch> Children { get; set; } = new List<Branch>();
    }
}
