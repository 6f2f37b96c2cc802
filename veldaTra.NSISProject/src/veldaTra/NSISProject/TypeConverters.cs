using System;
using System.ComponentModel;
using System.Globalization;

namespace veldaTra.NSISProject
{
    /// <summary>
    /// Shows an enum's values on the property page by their EnumTextDescription text (their
    /// name when they have none) and takes that text, or the name, back.
    /// </summary>
    public class EnumTextDescriptionConverter : EnumConverter
    {
        public EnumTextDescriptionConverter(Type type) : base(type) { }

        public override object ConvertTo(ITypeDescriptorContext context, CultureInfo culture, object value, Type destinationType)
        {
            if (destinationType == typeof(string) && value is Enum)
                return EnumTextDescriptionAttribute.GetDescription((Enum)value).Trim();
            return base.ConvertTo(context, culture, value, destinationType);
        }

        public override object ConvertFrom(ITypeDescriptorContext context, CultureInfo culture, object value)
        {
            string text = value as string;
            if (text != null)
            {
                foreach (Enum item in Enum.GetValues(EnumType))
                    if (string.Equals(EnumTextDescriptionAttribute.GetDescription(item).Trim(), text.Trim(), StringComparison.OrdinalIgnoreCase))
                        return item;
            }
            return base.ConvertFrom(context, culture, value);
        }
    }

    /// <summary>
    /// Shows a YesNoType property on the property page by its names (Yes, No).
    /// </summary>
    public class YesNoTypeConverter : EnumTextDescriptionConverter
    {
        public YesNoTypeConverter() : base(typeof(YesNoType)) { }
    }

    /// <summary>
    /// Shows the compiler priority on the property page by its switches (/P0 to /P5).
    /// </summary>
    public class Values0To5TypeConverter : EnumTextDescriptionConverter
    {
        public Values0To5TypeConverter() : base(typeof(CompilerPriorityType)) { }
    }
}
