// Stand-in for the Ixtarex engine's ColorTypeConverter (string <-> Color; native engine library absent).
using System;
using System.ComponentModel;
using System.Globalization;

namespace Ixtarex.Engine
{
    public class ColorTypeConverter : TypeConverter
    {
        public override bool CanConvertFrom(ITypeDescriptorContext context, Type sourceType) => sourceType == typeof(string) || base.CanConvertFrom(context, sourceType);
        public override bool CanConvertTo(ITypeDescriptorContext context, Type destinationType) => destinationType == typeof(string) || base.CanConvertTo(context, destinationType);

        public override object ConvertFrom(ITypeDescriptorContext context, CultureInfo culture, object value)
        {
            if (!(value is string s))
                return base.ConvertFrom(context, culture, value);
            var parts = s.Trim().Trim('(', ')').Split(',');
            var c = new float[] { 0f, 0f, 0f, 1f };
            for (int i = 0; i < parts.Length && i < 4; i++)
                c[i] = float.Parse(parts[i], NumberStyles.Float, CultureInfo.InvariantCulture);
            return new Color(c[0], c[1], c[2], c[3]);
        }

        public override object ConvertTo(ITypeDescriptorContext context, CultureInfo culture, object value, Type destinationType)
        {
            if (destinationType == typeof(string) && value is Color c)
                return string.Format(CultureInfo.InvariantCulture, "({0}, {1}, {2}, {3})", c.R, c.G, c.B, c.A);
            return base.ConvertTo(context, culture, value, destinationType);
        }
    }
}
