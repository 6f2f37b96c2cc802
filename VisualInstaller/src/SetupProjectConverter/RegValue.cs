/*
 * Holds one registry value's name, type and data; ToString shows it as 'name' = 'value' and leaves
 * out the type.
 */
using System;

namespace SetupProjectConverter
{
    public class RegValue 
    {
        public string Name;
        public RegValueType Type;
        public string Value;

        public RegValue(string name, RegValueType type, string value)
        {
            Name = name;
            Type = type;
            Value = value;
        }

        public override string ToString()
        {
            return string.Format("'{0}' = '{1}'", Name, Value);
        }
    }
}
