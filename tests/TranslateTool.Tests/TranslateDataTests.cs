using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using TranslateTool;
using Xunit;

namespace TranslateTool.Tests
{
    /// <summary>
    /// TranslateData as the main window uses it: Load with a callback that adds each language,
    /// Save with the languages shown, AutoFill, and Merge of a second script.
    /// </summary>
    public class TranslateDataTests : IDisposable
    {
        private readonly string m_Dir = Path.Combine(Path.GetTempPath(), "translate-" + Guid.NewGuid().ToString("N"));

        public TranslateDataTests()
        {
            Directory.CreateDirectory(m_Dir);
        }

        private string Script(string name, string text)
        {
            string path = Path.Combine(m_Dir, name);
            File.WriteAllText(path, text);
            return path;
        }

        private static TranslateData Load(string path, out List<string> languages)
        {
            TranslateData data = new TranslateData();
            languages = data.Load(path, l => data.IndexOfLanguage(l) < 0 ? data.AddLanguage(l) : -1);
            return data;
        }

        [Fact]
        public void ScriptReadsAndWritesBack()
        {
            string path = Script("in.sql",
                "CREATE TABLE AgentTranslations (EntryContext nvarchar(100), EntryKey nvarchar(max), EN nvarchar(max));\n" +
                "ALTER TABLE AgentTranslations ADD [de] nvarchar(max);\n" +
                "INSERT INTO AgentTranslations (EntryContext, EntryKey, EN, [fr]) VALUES (N'TaltaNo', N'Not registered', N'Not registered', N'Non enregistré');\n" +
                "insert into [dbo].[AgentTranslations] ([EntryContext], [EntryKey], [EN], [fr], [de]) values ('DlgSelectColumns', 'It''s done, (really)', 'It''s done,\n(really)', NULL, N'Fertig');\n");
            List<string> languages;
            TranslateData data = Load(path, out languages);

            Assert.Equal(new[] { "de", "fr" }, languages);
            Assert.Equal(2, data.Count);
            TranslateRecord second = data[1];
            Assert.Equal("DlgSelectColumns", second.EntryContext);
            Assert.Equal("It's done, (really)", second.EntryKey);
            Assert.Equal("It's done,\n(really)", second["EN"]);
            Assert.Null(second["fr"]);
            Assert.Equal("Fertig", second["DE"]);
            Assert.True(second.Find("FERTIG"));
            Assert.False(data[0].Find("fertig"));

            data.Update("TaltaNo", "Not registered", "de", "Nicht registriert");
            string saved = Path.Combine(m_Dir, "out.sql");
            data.Save(saved, new List<string> { "fr", "de" });
            string script = File.ReadAllText(saved);
            Assert.Contains("IF COL_LENGTH('AgentTranslations', N'fr') IS NULL ALTER TABLE AgentTranslations ADD [fr] nvarchar(max);", script);
            Assert.Contains("INSERT INTO AgentTranslations (EntryContext, EntryKey, EN, [fr], [de]) VALUES (N'DlgSelectColumns', N'It''s done, (really)', N'It''s done,\n(really)', NULL, N'Fertig');", script);

            TranslateData again = Load(saved, out languages);
            Assert.Equal(new[] { "fr", "de" }, languages);
            Assert.Equal("Nicht registriert", again[0]["de"]);
            Assert.Equal("Non enregistré", again[0]["fr"]);
            Assert.Equal(second["EN"], again[1]["EN"]);

            // A language left out of the save is left out of the script.
            data.Save(saved, new List<string> { "de" });
            Load(saved, out languages);
            Assert.Equal(new[] { "de" }, languages);
        }

        [Fact]
        public void AutoFillAndMergeTakeTextsOfTheSameEnglish()
        {
            List<string> languages;
            TranslateData data = Load(Script("a.sql",
                "INSERT INTO AgentTranslations (EntryContext, EntryKey, EN, fr) VALUES (N'A', N'Cancel', N'Cancel', N'Annuler');\n" +
                "INSERT INTO AgentTranslations (EntryContext, EntryKey, EN, fr) VALUES (N'B', N'Cancel', N'Cancel', N'');\n" +
                "INSERT INTO AgentTranslations (EntryContext, EntryKey, EN, fr) VALUES (N'B', N'Close', N'Close', NULL);\n"), out languages);
            Assert.Equal(1, data.AutoFill());
            Assert.Equal("Annuler", data[1]["fr"]);
            Assert.Null(data[2]["fr"]);

            TranslateData other = Load(Script("b.sql",
                "INSERT INTO AgentTranslations (EntryContext, EntryKey, EN, nl) VALUES (N'B', N'Close', N'Close', N'Sluiten');\n" +
                "INSERT INTO AgentTranslations (EntryContext, EntryKey, EN, nl) VALUES (N'C', N'Open', N'Open', N'Openen');\n"), out languages);
            data.AddLanguage("nl");
            data.Merge(other, languages);
            Assert.Equal(4, data.Count);
            Assert.Equal("Sluiten", data[2]["nl"]);
            Assert.Equal("Open", data[3]["EN"]);
            Assert.Equal("Openen", data[3]["nl"]);

            data.RemoveLanguage("fr");
            Assert.Equal(new[] { "nl" }, data.Languages);
            Assert.Null(data[0]["fr"]);
        }

        public void Dispose()
        {
            try { Directory.Delete(m_Dir, true); } catch { }
        }
    }
}
