/*
 * Base for tables read from embedded pipe-separated resources into a key-to-value dictionary. A
 * derived class passes its resource stream to the constructor and supplies ReadLine, and
 * optionally ReadHeader. The constructor calls ReadHeader for the first line and ReadLine for
 * every later row. Instance creates one object per table type on first use, through its
 * parameterless constructor.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;

namespace Launcher.Tables
{
    public abstract class TableBase<TTable, TKey, TValue> : IEnumerable<KeyValuePair<TKey, TValue>>
        where TKey : notnull
    {
        private static readonly string[] Separators = { "\r\n", "\n" };
        private static TTable? _instance;

        public static TTable Instance
        {
            get
            {
                // The static field is separate for each closed TableBase type, so every table
                // class gets its own instance.
                _instance ??= Activator.CreateInstance<TTable>();

                return _instance;
            }
        }

        protected static Stream GetManifestStream(string name)
        {
            // Resources are looked up under the Launcher.Resources.Tables. prefix in the running
            // assembly.
            return Assembly.GetExecutingAssembly().GetManifestResourceStream("Launcher.Resources.Tables." + name)!;
        }

        private readonly Dictionary<TKey, TValue> _tableData = new Dictionary<TKey, TValue>();

        protected TableBase(Stream stream)
        {
            string RawData;
            using (var sr = new StreamReader(stream, Encoding.UTF8, true))
            {
                RawData = sr.ReadToEnd();
            }

            var Lines = SplitLines(RawData).ToArray();

            if (Lines.Length >= 1)
            {
                // The first line is always treated as the header, and data rows start at the
                // second line.
                ReadHeader(SplitWords(Lines[0], '|'));
            }

            for (int Index = 1; Index < Lines.Length; Index++)
            {
                var Line = Lines[Index];
                // Blank lines, such as one left by a trailing newline, are skipped.
                if (string.IsNullOrEmpty(Line))
                {
                    continue;
                }

                string[] Words = SplitWords(Line, '|');
                (TKey Key, TValue Value) = ReadLine(Words);
                // Add throws on a duplicate key, which stops the table from loading.
                _tableData.Add(Key, Value);
            }


            stream.Dispose();
        }

        public static IEnumerable<string> SplitLines(string str)
        {
            return str.Split(Separators, StringSplitOptions.None);
        }

        /// <summary>
        /// Escapes are replaced after splitting, so %bar% can put a bar inside a field. For
        /// example, "a%bar%b|c" gives "a|b" and "c".
        /// </summary>
        public static string[] SplitWords(string line, char separator = '|')
        {
            string[] Words = line.Split(separator);

            for (int index = 0; index < Words.Length; index++)
            {
                Words[index] = Words[index].Replace("%bar%", "|");
                Words[index] = Words[index].Replace("%nl%", "\n");
            }

            return Words;
        }

        protected abstract (TKey, TValue) ReadLine(string[] line);

        protected virtual void ReadHeader(string[] line)
        {
        }

        /// <summary>
        /// For a null or missing key this returns the default value, null for reference types,
        /// instead of throwing.
        /// </summary>
        public virtual TValue Get(TKey key)
        {
            if (key is null)
            {
                return default!;
            }

            if (_tableData.TryGetValue(key, out TValue? value))
            {
                return value;
            }

            return default!;
        }

        public virtual bool TryGet(TKey key, out TValue value)
        {
            return _tableData.TryGetValue(key, out value!);
        }

        public IEnumerable<TKey> Keys => _tableData.Keys;

        public IEnumerable<TValue> Values => _tableData.Values;

        public IEnumerator<KeyValuePair<TKey, TValue>> GetEnumerator()
        {
            return _tableData.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
}
