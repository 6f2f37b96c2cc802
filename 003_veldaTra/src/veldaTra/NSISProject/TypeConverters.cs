using System.ComponentModel;

namespace veldaTra.NSISProject
{
    /// <summary>
    /// Shows a YesNoType property on the property page by its names (Yes, No).
    /// </summary>
    public class YesNoTypeConverter : EnumConverter
    {
        public YesNoTypeConverter() : base(typeof(YesNoType)) { }
    }

    /// <summary>
    /// Shows the compiler priority on the property page by its names (P0 to P5).
    /// </summary>
    public class Values0To5TypeConverter : EnumConverter
    {
        public Values0To5TypeConverter() : base(typeof(CompilerPriorityType)) { }
    }
}
