// Stand-in for the Ixtarex engine's table loader types (native engine library absent).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;

namespace Ixtarex.Engine.TableLoader
{
	public interface GenericElement<T>
	{
		T Id { get; }
	}

	public class TableBase
	{
		public TableBase() : this(false) { }

		public TableBase(bool typed) { }

		public virtual int GetElementTypeColumnIndex(Database.Table table) => -1;

		public virtual Type GetElementType(string typeName) => null;

		public virtual void AddElement(object element) { }

		public virtual void Clear() { }

		internal void Load(Database.Table table)
		{
			Clear();
			var typeColumn = GetElementTypeColumnIndex(table);
			foreach (var row in table.Rows)
			{
				var typeName = typeColumn >= 0 && typeColumn < row.Length ? row[typeColumn]?.ToString() : null;
				var type = GetElementType(string.IsNullOrEmpty(typeName) ? null : typeName);
				if (type == null)
					continue;
				var element = Activator.CreateInstance(type, true);
				for (int i = 0; i < table.Columns.Count && i < row.Length; i++)
					SetMember(element, table.Columns[i], row[i]);
				AddElement(element);
			}
		}

		// A blank cell or a column without header leaves the member at its initializer; a list member without one gets an
		// empty list (the callers enumerate it, e.g. PoiData.UnlockBy).
		private static void SetMember(object element, string name, object value)
		{
			if (string.IsNullOrEmpty(name))
				return;
			var blank = value == null || value is string text && text.Length == 0;
			const BindingFlags flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.IgnoreCase;
			var type = element.GetType();
			var property = type.GetProperty(name, flags);
			if (property != null && property.CanWrite)
			{
				if (!blank)
					property.SetValue(element, ConvertValue(value, property.PropertyType));
				else if (property.PropertyType == typeof(List<string>) && property.CanRead && property.GetValue(element) == null)
					property.SetValue(element, new List<string>());
				return;
			}
			var field = type.GetField(name, flags);
			if (field != null && !blank)
				field.SetValue(element, ConvertValue(value, field.FieldType));
		}

		// List cells are comma-separated with entries trimmed; date cells become Unix seconds for number members;
		// TimeSpan cells are "d.hh:mm:ss" text or Excel's time (a fraction of a day).
		private static object ConvertValue(object value, Type type)
		{
			var target = Nullable.GetUnderlyingType(type) ?? type;
			if (target.IsInstanceOfType(value))
				return value;
			var text = Convert.ToString(value, CultureInfo.InvariantCulture);
			if (target == typeof(List<string>))
				return text.Split(',').Select(entry => entry.Trim()).ToList();
			if (target.IsEnum)
				return Enum.Parse(target, text, true);
			if (target == typeof(bool) && value is string)
				return text == "1" || text.Equals("true", StringComparison.OrdinalIgnoreCase);
			if (target == typeof(TimeSpan))
				return value is DateTime time ? TimeSpan.FromDays(time.ToOADate()) : value is double days ? TimeSpan.FromDays(days) : TimeSpan.Parse(text, CultureInfo.InvariantCulture);
			if (value is DateTime date)
				value = new DateTimeOffset(DateTime.SpecifyKind(date, DateTimeKind.Utc)).ToUnixTimeSeconds();
			return Convert.ChangeType(value, target, CultureInfo.InvariantCulture);
		}
	}

	public class GenericListTable<T> : TableBase, IEnumerable<T>
	{
		public List<T> Table { get; } = new List<T>();

		public IEnumerator<T> GetEnumerator() => Table.GetEnumerator();

		System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() => GetEnumerator();

		public override Type GetElementType(string typeName) => typeof(T);

		public override void AddElement(object element) => Table.Add((T)element);

		public override void Clear() => Table.Clear();
	}

	public class GenericTable<K, V> : TableBase
	{
		public Dictionary<K, V> Table { get; } = new Dictionary<K, V>();

		public V this[K key] => Table[key];

		public override Type GetElementType(string typeName) => typeof(V);

		public override void AddElement(object element)
		{
			var value = (V)element;
			var id = value is GenericElement<K> keyed ? keyed.Id : (K)element.GetType().GetProperty("Id")?.GetValue(element);
			if (id != null)
				Table[id] = value;
		}

		public override void Clear() => Table.Clear();
	}
}
