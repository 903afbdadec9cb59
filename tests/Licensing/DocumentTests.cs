/*
 * Tests the INI-style report document of the AesCipher copy: parsing sections, entries and
 * comments in order, editing, malformed-line errors and export. They also cover the two report
 * writers, the Activation copy's document, sink, serializer and list-backed dictionary, and
 * ReportBuilder.LoadLicense reading settings from a parsed document. Parse feeds text through a
 * UTF-8 MemoryStream, and Items flattens a section into one string so a whole section is compared
 * at once. Load builds a minimal document around one optional key before calling LoadLicense. Each
 * test builds its own objects, so nothing is shared between tests.
 */
using System;
using System.Collections;
using System.IO;
using System.Text;
using App.Licensing;
using Licensing;
using Xunit;

namespace Tests.Licensing
{
    // Licence documents (INI-style) in both copies, and the licence settings read from one.
    // Section and key names used by LoadLicense are hidden texts: the tests name them through the
    // same table calls, so they hold whatever the table answers.
    public class DocumentTests
    {
        /// <summary>
        /// Covers a comment before any section, a comment line, spaces around '=', a quoted value
        /// with inner and trailing spaces plus an inline comment, an indented key, a blank line,
        /// and a section header carrying its own comment.
        /// </summary>
        const string Sample =
            "; before any section\n" +
            "[first]\n" +
            "; about a\n" +
            "a = 1\n" +
            "b = \"  two words \" ; note\n" +
            "  c=3\n" +
            "\n" +
            "[second] ; sec comment\n" +
            "x = hello world\n";

        static AesCipher.ReportDocument Parse(string text)
        {
            return new AesCipher.ReportDocument(new MemoryStream(Encoding.UTF8.GetBytes(text)));
        }

        /// <summary>
        /// Renders each item as name=value for a key and '#' otherwise, then '(comment)' when one
        /// is set, each closed by '|'. For example, the line '; about a' gives '#(about a)|', and a
        /// blank line gives a bare '#|'.
        /// </summary>
        static string Items(AesCipher.ReportSection s)
        {
            var sb = new StringBuilder();
            for (int i = 0; i < s.ItemCount; i++)
            {
                var e = s.GetItem(i);
                sb.Append(e.Kind == AesCipher.ParseState.Key ? e.Name + "=" + e.Value : "#")
                  .Append(e.Comment == null ? "" : "(" + e.Comment + ")").Append('|');
            }
            return sb.ToString();
        }

        [Fact]
        public void ParsesSectionsEntriesAndCommentsInOrder()
        {
            var sections = Parse(Sample).Sections;
            Assert.Equal(2, sections.Count);
            Assert.Equal("first", sections[0].Name);
            Assert.Same(sections[1], sections["second"]);
            // Looking up a missing section by name gives null rather than throwing, and a key
            // missing from a section likewise gives null.
            Assert.Null(sections["third"]);
            Assert.Equal("sec comment", sections[1].Comment);
            // The quotes are dropped but the spaces inside them are kept, the text after ';'
            // becomes the value's comment, and the blank line stays as a comment-less item at the
            // end.
            Assert.Equal("#(about a)|a=1|b=  two words (note)|c=3|#|", Items(sections[0]));
            Assert.Equal("hello world", sections["second"]["x"]);
            Assert.Null(sections[0]["x"]);
        }

        [Fact]
        public void EntriesAreAddedChangedAndRemoved()
        {
            var doc = Parse(Sample);
            var s = doc.Sections["first"];
            // SetValue changes b in place, AddEntry appends after the trailing blank item, and
            // removing an absent key is silently ignored.
            s.SetValue("b", "B", null);
            s.AddEntry("d", "4");
            s.RemoveEntry("a");
            s.RemoveEntry("missing");
            Assert.Equal("#(about a)|b=B|c=3|#|d=4|", Items(s));
            Assert.False(s.Contains("a"));
            // Removing a section shifts the rest down, so index 0 then holds second.
            doc.Sections.RemoveSection("first");
            Assert.Equal("second", doc.Sections[0].Name);
            // A repeated section name is refused while parsing.
            Assert.Throws<ArgumentException>(() => Parse("[s]\n[s]\n"));
        }

        /// <summary>
        /// Each case names the 1-based line that fails: a line without '=', a '[' header that is
        /// never closed, and an opening quote with no closing one.
        /// </summary>
        [Theory]
        [InlineData("[s]\nk = v\nno separator\n", 3)]
        [InlineData("[s]\n[open\nk=v\n", 2)]
        [InlineData("[s]\nk = \"unclosed\n", 2)]
        public void MalformedLinesThrowWithTheirLine(string text, int line)
        {
            var ex = Assert.Throws<AesCipher.RecordFormatException>(() => Parse(text));
            Assert.Equal(line, ex.LineNumber);
        }

        [Fact]
        public void KeyBeforeAnySectionIsRejected()
        {
            // A key needs an enclosing section, so a key on the first line fails.
            Assert.Throws<AesCipher.RecordFormatException>(() => Parse("k = v\n[s]\n"));
        }

        [Fact]
        public void CrLfLinesAndAFinalCommentWithoutLineFeed()
        {
            // The CR before each LF is not kept in values or comments, and a comment on the last
            // line is kept even without a trailing line feed.
            var s = Parse("[s]\r\nk = v ; c\r\n; tail").Sections["s"];
            Assert.Equal("k=v(c)|#(tail)|", Items(s));
        }

        [Fact]
        public void SaveWritesSectionsAndEntriesInOrder()
        {
            // ExportBlob returns an object that is UTF-8 bytes here; the check only asks that each
            // part appears after the previous one, so exact spacing and quoting are left free.
            var text = Encoding.UTF8.GetString((byte[])Parse(Sample).ExportBlob());
            int at = 0;
            foreach (var part in new[] { "first", "about a", "a", "1", "b", "  two words ", "note", "c", "3", "second", "sec comment", "x", "hello world" })
            {
                // Searching from just past the previous match proves the order, and a missing part
                // fails with its own text as the message.
                at = text.IndexOf(part, at, StringComparison.Ordinal);
                Assert.True(at >= 0, part);
                at += part.Length;
            }
        }

        [Fact]
        public void LogWriterNeedsASectionQuotesValuesAndRefusesAfterClose()
        {
            var sw = new StringWriter();
            var w = new AesCipher.ReportWriter(sw);
            // Writing an entry before any section throws, and so does writing a section after
            // Close.
            Assert.Throws<InvalidOperationException>(() => w.WriteEntry("k", "v"));
            w.WriteSection("s");
            w.EscapeValues = true;
            w.WriteEntry("k", "a\r\nb");
            // With EscapeValues on, the CR and LF are dropped and the value is quoted, giving
            // "ab".
            Assert.Contains("\"ab\"", sw.ToString());
            w.Close();
            Assert.Throws<InvalidOperationException>(() => w.WriteSection("t"));
        }

        [Fact]
        public void ActivationDataAndSinkKeepOrderAndLookUpByNameAndPosition()
        {
            // GetSections returns the sink that AddSection fills; sections are then found by name
            // or by position.
            var source = new Activation.ReportDocument();
            var sink = source.GetSections();
            var one = new Activation.ReportSection("one");
            one.SetValue("a", "1", null);
            one.SetValue("b", "2", "n");
            // Setting a for the second time replaces its value and comment but keeps it at
            // position 0.
            one.SetValue("a", "9", "m");
            sink.AddSection(one);
            sink.AddSection(new Activation.ReportSection("two"));
            // A second section with an existing name is refused.
            Assert.Throws<ArgumentException>(() => sink.AddSection(new Activation.ReportSection("one")));
            Assert.Same(one, sink["one"]);
            Assert.Equal("two", sink[1].GetName());
            Assert.Equal("a", one.GetItem(0).Name);
            Assert.Equal("9", one.GetItem(0).Value);
            Assert.Equal("m", one.GetItem(0).Comment);
            one.RemoveEntry("a");
            Assert.False(one.ContainsEntry("a"));
            // After the removal, the remaining entry moves up to position 0.
            Assert.Equal("b", one.GetItem(0).Name);
        }

        [Fact]
        public void ActivationSourceBytesHoldSectionsAndEntriesInOrder()
        {
            var source = new Activation.ReportDocument();
            var data = new Activation.ReportSection("sec");
            data.SetValue("key", "val", null);
            source.GetSections().AddSection(data);
            // The ToBytes output is read as UTF-8, and only the order sec, key, val is checked.
            var text = Encoding.UTF8.GetString((byte[])Activation.ReportSerializer.ToBytes(source));
            Assert.True(text.IndexOf("sec") < text.IndexOf("key") && text.IndexOf("key") < text.IndexOf("val"));
        }

        [Fact]
        public void DelimitedWriterNeedsASectionQuotesValuesAndWritesComments()
        {
            var sw = new StringWriter();
            var w = new Activation.ReportWriter(sw);
            Assert.Throws<InvalidOperationException>(() => w.WriteEntry("k", "v"));
            w.WriteSection("s");
            w.EscapeValues = true;
            w.WriteEntry("k", "a\r\nb", "note");
            w.WriteComment("remark");
            Assert.Contains("\"ab\" ; note", sw.ToString());
            // The output must end with the comment text followed by the table text with id 8840.
            Assert.EndsWith("; remark" + Resources2.StringTable.GetString(8840), sw.ToString());
        }

        [Fact]
        public void OrderedDictionaryKeepsPositionsThroughInsertSetAndRemove()
        {
            // Insert at 1 puts b between a and c, and the key indexer and SetEntryAt by position
            // change values in place. RemoveAt(1) then drops b, so enumeration gives a10 and then
            // c30.
            var d = new Activation.ListBackedDictionary();
            d.Add("a", 1);
            d.Add("c", 3);
            d.Insert(1, "b", 2);
            d["a"] = 10;
            d.SetEntryAt(2, 30);
            d.RemoveAt(1);
            var keys = new StringBuilder();
            IDictionaryEnumerator en = ((IDictionary)d).GetEnumerator();
            while (en.MoveNext())
                keys.Append(en.Key).Append(en.Value);
            Assert.Equal("a10c30", keys.ToString());
            Assert.Equal(30, d["c"]);
        }

        static AesCipher.ReportBuilder Load(string key, string value)
        {
            // The section header and the licence key line both take their names from the string
            // table; the key's value AAAA decodes to three zero bytes.
            string section = Literals.LiteralTable.GetString(29202);
            // The licence key text must be Base64: LoadLicense hands it to the key outside any try.
            string text = "[" + section + "]\n" + Literals.LiteralTable.GetString(29604) + " = AAAA\n";
            // With a null key the document holds only the licence key, so every other setting
            // takes its default.
            if (key != null)
                text += key + " = " + value + "\n";
            var b = new AesCipher.ReportBuilder();
            b.LoadLicense(Parse(text));
            return b;
        }

        [Fact]
        public void LoadLicenseFallsBackToDefaults()
        {
            // Only the licence key is present, so each flag, count, date, destination and lookup
            // below shows the default LoadLicense falls back to.
            var b = Load(null, null);
            Assert.False(b.IsActive || b.AllowApi || b.AllowExport || b.AllowTeams || b.AllowReports || b.AllowPlugins);
            Assert.True(b.AllowImport && b.eIkROostk8 && b.AllowBackup && b.IsFlagged);
            Assert.Equal(TrialLicensing.TrialLimit.Trial_Days, b.Alignment);
            // Revision and MaxUsers default to 1 and BottomMargin to 5.
            Assert.Equal(new[] { 1, 1, 5 }, new[] { b.Revision, b.MaxUsers, b.BottomMargin });
            Assert.Equal(default(DateTime), b.ExpiresOn);
            Assert.Null(b.Destination);
            Assert.Empty(b.Lookup);
            // Handle keeps the three zero bytes decoded from AAAA as its key bytes.
            Assert.Equal(new byte[3], b.Handle.GetKeyBytes());
        }

        // Values that are also valid Base64, so the load completes even where all keys share one name.
        [Theory]
        [InlineData(30822, "1234", "MaxUsers", 1234)]
        [InlineData(29626, "true", "AllowApi", true)]
        public void LoadLicenseReadsAStoredValue(int keyId, string value, string property, object expected)
        {
            var b = Load(Literals.LiteralTable.GetString(keyId), value);
            // The property is read by reflection by name, so one theory covers both an int and a
            // bool setting; boxed values compare equal only when their types match too.
            Assert.Equal(expected, typeof(AesCipher.ReportBuilder).GetProperty(property).GetValue(b));
        }

        [Fact]
        public void LoadLicenseReadsTheExpiryDate()
        {
            // The expiry is stored as eight digits (year, month, day) and loads as midnight of
            // that day.
            var b = Load(Literals.LiteralTable.GetString(29364), "20251231");
            Assert.Equal(new DateTime(2025, 12, 31), b.ExpiresOn);
        }
    }
}
