/*
 * Names the legacy key under which a setting was stored in the key/value configuration table.
 */
using System;

namespace GenLib.Configuration
{
    [AttributeUsage(AttributeTargets.Property, AllowMultiple = false)]
    public class ConfigItemNameAttribute : Attribute
    {
        public ConfigItemNameAttribute(string name)
        {
            Name = name;
        }

        public string Name { get; private set; }
    }
}
