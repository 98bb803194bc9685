// Stand-in for the Ixtarex engine's BordersTypeConverter (string "top, right, bottom, left" <-> Borders).
using System;
using System.ComponentModel;
using System.Globalization;

namespace Ixtarex.Engine.UI.Flash.Geom
{
	public class BordersTypeConverter : ExpandableObjectConverter
	{
		public override bool CanConvertFrom(ITypeDescriptorContext context, Type sourceType) { return sourceType == typeof(string) || base.CanConvertFrom(context, sourceType); }
		public override bool CanConvertTo(ITypeDescriptorContext context, Type destinationType) { return destinationType == typeof(string) || base.CanConvertTo(context, destinationType); }

		public override object ConvertFrom(ITypeDescriptorContext context, CultureInfo culture, object value)
		{
			if (!(value is string s)) return base.ConvertFrom(context, culture, value);
			var parts = s.Trim().Trim('(', ')').Split(',');
			var v = new float[4];
			for (int i = 0; i < parts.Length && i < 4; i++) v[i] = float.Parse(parts[i], NumberStyles.Float, CultureInfo.InvariantCulture);
			return parts.Length == 1 ? new Borders(v[0]) : new Borders(v[0], v[1], v[2], v[3]);
		}

		public override object ConvertTo(ITypeDescriptorContext context, CultureInfo culture, object value, Type destinationType)
		{
			if (destinationType == typeof(string) && value is Borders b)
				return string.Format(CultureInfo.InvariantCulture, "{0}, {1}, {2}, {3}", b.Top, b.Right, b.Bottom, b.Left);
			return base.ConvertTo(context, culture, value, destinationType);
		}
	}
}
