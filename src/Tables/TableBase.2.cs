using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;

namespace Launcher.Tables
{
	/// <summary>
	/// T1 is the concrete table type, used only to create Instance. Row keys must be unique.
	/// </summary>
	public abstract class TableBase<T1, TKey, TValue> : IEnumerable<KeyValuePair<TKey, TValue>>
	{
		private static readonly string[] Separators = new string[] { "\r\n", "\n" };
		private readonly Dictionary<TKey, TValue> _tableData = new();
		private static T1? _instance;

		protected abstract (TKey key, TValue val) ReadLine(string[] line);
		/// <summary>
		/// Created on first access through T1's public parameterless constructor.
		/// </summary>
		public static T1 Instance
		{
			get
			{
				if (_instance == null)
					_instance = Activator.CreateInstance<T1>();

				return _instance;
			}
		}

		protected static Stream GetManifestStream(string name)
		{
			// Table names are prefixed with the Launcher.Resources.Tables. resource namespace.
			return Assembly.GetExecutingAssembly().GetManifestResourceStream(@"Launcher.Resources.Tables." + name)!;
		}

		/// <summary>
		/// Reads the whole stream as UTF-8, honoring a BOM. The first row is treated as headers,
		/// and blank lines are skipped.
		/// </summary>
		protected TableBase(Stream stream)
		{
			string str;
			using (StreamReader streamReader = new(stream, Encoding.UTF8, true))
			{
				str = streamReader.ReadToEnd();
			}

			string[] lines = SplitLines(str).ToArray();

			// skip first line (headers)
			for (int i = 1; i < lines.Length; ++i)
			{
				string line = lines[i];

				if (string.IsNullOrEmpty(line))
					continue;

				string[] words = SplitWords(line);

				(TKey key, TValue val) = this.ReadLine(words);

				// Dictionary.Add throws on a duplicate key, which aborts construction.
				this._tableData.Add(key, val);
			}

			stream.Dispose();
		}

		public static IEnumerable<string> SplitLines(string str)
		{
			return str.Split(Separators, StringSplitOptions.None);
		}

		/// <summary>
		/// The escapes are restored after splitting, so an escaped bar never splits a cell.
		/// Example: a%bar%b|c gives [a|b, c].
		/// </summary>
		public static string[] SplitWords(string line, char separator = '|')
		{
			string[] words = line.Split(separator);
			for (int i = 0; i < words.Length; ++i)
			{
				words[i] = words[i].Replace("%bar%", "|");
				words[i] = words[i].Replace("%nl%", "\n");
			}
			return words;
		}

		/// <summary>
		/// A null or missing key returns default, which is null for reference types.
		/// </summary>
		public virtual TValue? Get(TKey key)
		{
			if (key == null)
				return default(TValue);

			if (this._tableData.TryGetValue(key, out var value))
				return value;

			return default(TValue);
		}

		public virtual bool TryGet(TKey key, out TValue value)
		{
			return this._tableData.TryGetValue(key, out value);
		}

		public IEnumerable<TKey> Keys
		{
			get { return this._tableData.Keys; }
		}

		public IEnumerable<TValue> Values
		{
			get { return this._tableData.Values; }
		}

		public IEnumerator<KeyValuePair<TKey, TValue>> GetEnumerator()
		{
			return this._tableData.GetEnumerator();
		}

		System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
		{
			return this.GetEnumerator();
		}
	}
}
