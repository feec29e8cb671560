/*
 * Serializable code-list entry. A standard entry has an Id and a description. A custom entry has
 * an empty Id, free text and IsCustom set, so ToString shows it as " - text".
 */
using System;

namespace RMSLib.AppData
{
    [Serializable]
    public class Code
    {
        public bool IsCustom;
        public string Id;
        public string Description;
        public DateTime Time;

        public Code() { }
        public Code(string id, string desc) : this()
        {
            this.Id = id;
            this.Description = desc;
        }

        public Code(string custDesc) : this()
        {
            this.Id = string.Empty;
            this.Description = custDesc;
            this.IsCustom = true;
        }
        public override string ToString()
        {
            return string.Format("{0} - {1}", this.Id, this.Description);
        }
    }
}
