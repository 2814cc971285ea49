using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;

using Microsoft.Win32;

namespace Launcher.Utils
{
	/// <summary>
	/// Marks public fields that RegistrySerializer writes and reads. DefaultValue stands in for a
	/// missing value when reading.
	/// </summary>
	[AttributeUsage(AttributeTargets.Field)]
	public class RegistryValueAttribute : Attribute
	{
		public readonly object DefaultValue;

		public RegistryValueAttribute(object defaultValue)
		{
			this.DefaultValue = defaultValue;
		}
	}

	public static class RegistrySerializer
	{
		/// <summary>
		/// Writes each marked public field as a value named after the field. bool becomes 1 or 0,
		/// null becomes an empty string.
		/// </summary>
		public static void Serialize<T>(RegistryKey targetKey, T data)
		{
			IEnumerable<FieldInfo> fields = typeof(T).GetFields().Where(fieldInfo => fieldInfo.GetCustomAttribute<RegistryValueAttribute>() != null);
			foreach (FieldInfo field in fields)
			{
				object? value = field.GetValue(data);

				value = value switch
				{
					true => 1,
					false => 0,
					DateTime dateTime => $"{dateTime.Year:0000}{dateTime.Month:00}{dateTime.Day:00}",
					null => string.Empty,
					_ => value
				};

				targetKey.SetValue(field.Name, value);
			}
		}

		/// <summary>
		/// Reads each marked public field from the value named after it, the reverse of Serialize:
		/// a missing value takes DefaultValue, an int becomes a bool for a bool field and a
		/// yyyyMMdd string becomes a DateTime.
		/// </summary>
		public static T Deserialize<T>(RegistryKey sourceKey) where T : new()
		{
			object data = new T();
			foreach (FieldInfo field in typeof(T).GetFields())
			{
				RegistryValueAttribute? attribute = field.GetCustomAttribute<RegistryValueAttribute>();
				if (attribute == null)
					continue;

				object value = sourceKey.GetValue(field.Name) ?? attribute.DefaultValue;

				field.SetValue(data, value switch
				{
					int number when field.FieldType == typeof(bool) => number != 0,
					string text when field.FieldType == typeof(DateTime) => ConvertDateTime(text),
					_ => value
				});
			}

			return (T)data;
		}

		private static readonly Regex RegistryDateTime = new("([0-9][0-9][0-9][0-9])([0-1][0-9])([0-3][0-9])");
		/// <summary>
		/// Reads the first eight-digit year-month-day run. An empty string yields the current time.
		/// </summary>
		private static DateTime ConvertDateTime(string dateTime)
		{
			if (string.IsNullOrEmpty(dateTime))
				return DateTime.Now;

			var match = RegistryDateTime.Match(dateTime);
			var year = int.Parse(match.Groups[1].Value);
			var month = int.Parse(match.Groups[2].Value);
			var day = int.Parse(match.Groups[3].Value);

			return new DateTime(year, month, day);
		}
	}
}
