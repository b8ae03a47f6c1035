using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;

namespace TranslateTool
{
    /// <summary>
    /// One text of the agent translations: its context and key (the English text the clients look
    /// up), the English text (EN) and one text per language; the indexer takes a language or "EN",
    /// in any case.
    /// </summary>
    public class TranslateRecord
    {
        private readonly Dictionary<string, string> m_Values = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

        public TranslateRecord(string context, string key)
        {
            EntryContext = context;
            EntryKey = key;
        }

        public string EntryContext { get; private set; }

        public string EntryKey { get; private set; }

        public string this[string language]
        {
            get { string value; return m_Values.TryGetValue(language, out value) ? value : null; }
            set { m_Values[language] = value; }
        }

        internal void Remove(string language)
        {
            m_Values.Remove(language);
        }

        /// <summary>
        /// True when the context, the key or a text holds the text searched, in any case.
        /// </summary>
        public bool Find(string text)
        {
            return Contains(EntryContext, text) || Contains(EntryKey, text) || m_Values.Values.Any(v => Contains(v, text));
        }

        private static bool Contains(string value, string text)
        {
            return value != null && value.IndexOf(text, StringComparison.CurrentCultureIgnoreCase) >= 0;
        }
    }

    /// <summary>
    /// The agent translations of a script: the AgentTranslations table that the admin database
    /// migration creates (EntryContext, EntryKey, EN), a column a language, its rows as INSERT
    /// statements. Load reads such a script (the languages from the INSERT column lists and ALTER
    /// TABLE ... ADD statements), Save writes one that creates the table and its language columns
    /// when missing and replaces the rows.
    /// </summary>
    public class TranslateData : ObservableCollection<TranslateRecord>
    {
        public const string Table = "AgentTranslations";
        private static readonly string[] FixedColumns = { "EntryContext", "EntryKey", "EN" };
        private static readonly Regex InsertExpression = new Regex(@"INSERT\s+(?:INTO\s+)?(?:\[?dbo\]?\.)?\[?" + Table + @"\]?\s*\(([^)]*)\)\s*VALUES\s*\(", RegexOptions.IgnoreCase);
        private static readonly Regex AddColumnExpression = new Regex(@"ALTER\s+TABLE\s+(?:\[?dbo\]?\.)?\[?" + Table + @"\]?\s+ADD\s+\[?([^\]\s]+)\]?\s+nvarchar", RegexOptions.IgnoreCase);

        private readonly List<string> m_Languages = new List<string>();

        public IList<string> Languages { get { return m_Languages.AsReadOnly(); } }

        public int IndexOfLanguage(string language)
        {
            return m_Languages.IndexOf(language);
        }

        public int AddLanguage(string language)
        {
            m_Languages.Add(language);
            return m_Languages.Count - 1;
        }

        public void RemoveLanguage(string language)
        {
            m_Languages.Remove(language);
            foreach (TranslateRecord record in this)
                record.Remove(language);
        }

        protected override void ClearItems()
        {
            base.ClearItems();
            m_Languages.Clear();
        }

        /// <summary>
        /// Reads the script's rows; each language column found goes through addLanguage (which adds
        /// it here). Answers the languages of the script, in their order.
        /// </summary>
        public List<string> Load(string fileName, Func<string, int> addLanguage)
        {
            string script = File.ReadAllText(fileName);
            List<string> languages = new List<string>();
            Action<string> language = name =>
            {
                if (!FixedColumns.Contains(name, StringComparer.OrdinalIgnoreCase) && !languages.Contains(name))
                {
                    languages.Add(name);
                    addLanguage(name);
                }
            };

            foreach (Match match in AddColumnExpression.Matches(script))
                language(match.Groups[1].Value);

            int position = 0;
            Match insert;
            while ((insert = InsertExpression.Match(script, position)).Success)
            {
                string[] columns = insert.Groups[1].Value.Split(',').Select(c => c.Trim().Trim('[', ']')).ToArray();
                foreach (string column in columns)
                    language(column);
                position = insert.Index + insert.Length;
                List<string> values = ReadValues(script, ref position);
                string context = Value(columns, values, "EntryContext"), key = Value(columns, values, "EntryKey");
                TranslateRecord record = Find(context, key);
                if (record == null)
                    Add(record = new TranslateRecord(context, key));
                for (int i = 0; i < columns.Length && i < values.Count; i++)
                    if (!columns[i].Equals("EntryContext", StringComparison.OrdinalIgnoreCase) && !columns[i].Equals("EntryKey", StringComparison.OrdinalIgnoreCase))
                        record[columns[i]] = values[i];
            }
            return languages;
        }

        /// <summary>
        /// Writes the rows with EN and the languages given.
        /// </summary>
        public void Save(string fileName, List<string> languages)
        {
            StringBuilder script = new StringBuilder();
            script.AppendLine("-- " + Table + ": the texts of the clients by context and English text (EN), a column a language.");
            script.AppendLine("IF OBJECT_ID('" + Table + "', 'U') IS NULL CREATE TABLE " + Table + " (EntryContext nvarchar(100), EntryKey nvarchar(max), EN nvarchar(max));");
            foreach (string language in languages)
                script.AppendLine("IF COL_LENGTH('" + Table + "', " + Quote(language) + ") IS NULL ALTER TABLE " + Table + " ADD " + Bracket(language) + " nvarchar(max);");
            script.AppendLine("GO");
            script.AppendLine("DELETE FROM " + Table + ";");
            string columns = string.Join(", ", FixedColumns.Concat(languages.Select(Bracket)));
            foreach (TranslateRecord record in this)
            {
                IEnumerable<string> values = new[] { record.EntryContext, record.EntryKey, record["EN"] }.Concat(languages.Select(l => record[l]));
                script.AppendLine("INSERT INTO " + Table + " (" + columns + ") VALUES (" + string.Join(", ", values.Select(Quote)) + ");");
            }
            script.AppendLine("GO");
            File.WriteAllText(fileName, script.ToString(), Encoding.UTF8);
        }

        /// <summary>
        /// Sets the text of a language (or EN) of the record of that context and key.
        /// </summary>
        public void Update(string context, string key, string language, string value)
        {
            TranslateRecord record = Find(context, key);
            if (record != null && language != null)
                record[language] = value;
        }

        /// <summary>
        /// Fills each empty text from another record of the same English text that has one in that
        /// language. Answers how many texts were filled.
        /// </summary>
        public int AutoFill()
        {
            int filled = 0;
            foreach (TranslateRecord record in this)
                foreach (string language in m_Languages)
                    if (string.IsNullOrEmpty(record[language]) && !string.IsNullOrEmpty(record["EN"]))
                    {
                        TranslateRecord source = this.FirstOrDefault(r => r != record && r["EN"] == record["EN"] && !string.IsNullOrEmpty(r[language]));
                        if (source != null)
                        {
                            record[language] = source[language];
                            filled++;
                        }
                    }
            return filled;
        }

        /// <summary>
        /// Tells the views that the texts changed.
        /// </summary>
        public void FireReload()
        {
            OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
        }

        /// <summary>
        /// Takes the texts of the languages given from another script's data: into the records of
        /// the same context and key, and as new records (with their English text) for the others.
        /// </summary>
        public void Merge(TranslateData other, List<string> languages)
        {
            foreach (TranslateRecord source in other)
            {
                TranslateRecord record = Find(source.EntryContext, source.EntryKey);
                if (record == null)
                {
                    Add(record = new TranslateRecord(source.EntryContext, source.EntryKey));
                    record["EN"] = source["EN"];
                }
                foreach (string language in languages)
                    if (!string.IsNullOrEmpty(source[language]))
                        record[language] = source[language];
            }
        }

        private TranslateRecord Find(string context, string key)
        {
            return this.FirstOrDefault(r => r.EntryContext == context && r.EntryKey == key);
        }

        private static string Value(string[] columns, List<string> values, string column)
        {
            int index = Array.FindIndex(columns, c => c.Equals(column, StringComparison.OrdinalIgnoreCase));
            return index >= 0 && index < values.Count ? values[index] : null;
        }

        private static string Bracket(string name)
        {
            return "[" + name.Replace("]", "]]") + "]";
        }

        private static string Quote(string value)
        {
            return value == null ? "NULL" : "N'" + value.Replace("'", "''") + "'";
        }

        /// <summary>
        /// The values of a VALUES list up to its closing parenthesis: N'...' or '...' strings ('' is a
        /// quote), NULL, or bare words and numbers.
        /// </summary>
        private static List<string> ReadValues(string script, ref int position)
        {
            List<string> values = new List<string>();
            while (position < script.Length)
            {
                char c = script[position];
                if (char.IsWhiteSpace(c) || c == ',') { position++; continue; }
                if (c == ')') { position++; break; }
                if (c == '\'' || ((c == 'N' || c == 'n') && position + 1 < script.Length && script[position + 1] == '\''))
                {
                    position += c == '\'' ? 1 : 2;
                    StringBuilder text = new StringBuilder();
                    while (position < script.Length)
                    {
                        if (script[position] == '\'')
                        {
                            if (position + 1 < script.Length && script[position + 1] == '\'') { text.Append('\''); position += 2; continue; }
                            position++;
                            break;
                        }
                        text.Append(script[position++]);
                    }
                    values.Add(text.ToString());
                    continue;
                }
                int start = position;
                while (position < script.Length && script[position] != ',' && script[position] != ')' && !char.IsWhiteSpace(script[position]))
                    position++;
                string word = script.Substring(start, position - start);
                values.Add(word.Equals("NULL", StringComparison.OrdinalIgnoreCase) ? null : word);
            }
            return values;
        }
    }
}
