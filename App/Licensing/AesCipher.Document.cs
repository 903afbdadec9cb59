using System;
using System.Drawing;
using System.IO;

namespace App.Licensing
{
	internal sealed partial class AesCipher
	{
		/// <summary>
		/// Start, Section and KeyValue are what the reader last read (Start: a blank or comment
		/// line); Key and Empty are the kinds of section items (key/value, comment or blank).
		/// </summary>
		internal enum ParseState
		{
			Start,
			Section,
			KeyValue,
			Key,
			Empty
		}

		internal enum ReadState
		{
			Initial,
			Reading,
			EndOfFile,
			Closed
		}

		internal enum WriterState
		{
			Initial,
			Section,
			Closed
		}

		/// <summary>
		/// STORAGE_BUS_TYPE slot of StorageBuffer.
		/// </summary>
		internal enum StorageBusType
		{
		}

		/// <summary>
		/// One section item: Text is the key, Title the value, Detail the comment.
		/// </summary>
		internal sealed class ConfigEntry
		{
			public ConfigEntry(string e, string o, ParseState ap, string aq)
			{
				Text = e;
				Title = o;
				Level = ap;
				Detail = aq;
			}

			public string Text { get; private set; }
			public string Title { get; set; }
			public ParseState Level { get; private set; }
			public string Detail { get; set; }
		}

		internal sealed partial class ReportSection
		{
			private object entries = new global::Licensing.Activation.ListBackedDictionary();
			private string defaultValue;
			private int index;

			public ReportSection(string e, string o)
			{
				Name = e;
				defaultValue = o;
			}

			public string Name { get; private set; }

			/// <summary>
			/// The comment on the section's header line.
			/// </summary>
			public string Comment
			{
				get { return defaultValue; }
			}

			public int ItemCount
			{
				get { return GetEntryCount(entries); }
			}

			public string this[string e]
			{
				get { return GetValue(e); }
			}

			public ConfigEntry GetItem(int e)
			{
				return (ConfigEntry)GetItemAt(entries, e);
			}

			public bool Contains(string e)
			{
				return GetEntry(entries, e) != null;
			}

			/// <summary>
			/// The value of the key, or null when the section has no such key.
			/// </summary>
			public string GetValue(string e)
			{
				return Contains(e) ? (string)GetEntryText(GetEntry(entries, e)) : null;
			}

			public void SetValue(string e, string o, string ap)
			{
				if (Contains(e))
				{
					ConfigEntry entry = (ConfigEntry)GetEntry(entries, e);
					SetEntryName(entry, o);
					SetEntryDetail(entry, ap);
					return;
				}
				AddToTable(entries, e, new ConfigEntry(e, o, ParseState.Key, ap));
			}
		}

		/// <summary>
		/// The document: its sections in order, read by a TextRecordReader and written by an
		/// ReportWriter.
		/// </summary>
		internal sealed class ReportDocument
		{
			private SectionCollection sections = new SectionCollection();

			public ReportDocument(Stream e)
			{
				Load(new TextRecordReader(new StreamReader(e)));
			}

			public SectionCollection Sections
			{
				get { return sections; }
			}

			/// <summary>
			/// Adds the sections of the file at this path.
			/// </summary>
			public void Load(string e)
			{
				Load(new TextRecordReader(e));
			}

			/// <summary>
			/// A key line before the first section throws; comment and blank lines before it are
			/// dropped; a repeated section name throws ArgumentException from AddSection.
			/// </summary>
			private void Load(TextRecordReader e)
			{
				ReportSection o = null;
				while (e.ReadNextField())
				{
					if (e.Type == ParseState.Section)
					{
						o = new ReportSection(e.Name, e.Comment);
						sections.AddSection(o);
					}
					else if (e.Type == ParseState.KeyValue)
					{
						if (o == null)
						{
							throw new RecordFormatException(e, null);
						}
						o.SetValue(e.Name, e.Value, e.Comment);
					}
					else if (o != null)
					{
						o.ParseEntry(e.Comment);
					}
				}
				e.Close2();
			}

			/// <summary>
			/// Writes each section and its items in order and flushes; the writer stays open.
			/// </summary>
			public void SaveTo(TextWriter e)
			{
				ReportWriter o = new ReportWriter(e);
				for (int ap = 0; ap < sections.Count; ap++)
				{
					ReportSection section = sections[ap];
					if (section.Comment == null)
						o.WriteSection(section.Name);
					else
						o.WriteKeyValue(section.Name, section.Comment);
					for (int aq = 0; aq < section.ItemCount; aq++)
					{
						ConfigEntry entry = section.GetItem(aq);
						if (entry.Level == ParseState.Empty)
							o.WriteComment(entry.Detail);
						else if (entry.Detail == null)
							o.WriteEntry(entry.Text, entry.Title);
						else
							o.WriteEntryWithComment(entry.Text, entry.Title, entry.Detail);
					}
				}
				o.Flush2();
			}

			/// <summary>
			/// The document's text as written by SaveTo, as bytes (UTF-8).
			/// </summary>
			public object ExportBlob()
			{
				MemoryStream e = new MemoryStream();
				SaveTo(new StreamWriter(e));
				return e.ToArray();
			}
		}

		/// <summary>
		/// A malformed line; carries the reader's line and column at the point of failure.
		/// </summary>
		internal sealed class RecordFormatException : Exception
		{
			public RecordFormatException(TextRecordReader e, string o) : base(o)
			{
				LineNumber = e.LineNumber;
				LinePosition = e.LinePosition;
			}

			public int LineNumber { get; private set; }
			public int LinePosition { get; private set; }
		}

		/// <summary>
		/// Colours as "#RRGGBB" text.
		/// </summary>
		internal static class StringDecoder
		{
			internal static string ColorToHexString(Color e)
			{
				return "#" + e.R.ToString("X2") + e.G.ToString("X2") + e.B.ToString("X2");
			}

			/// <summary>
			/// Reads six hex digits, with or without the leading '#'; the colour is opaque.
			/// </summary>
			internal static Color HexStringToColor(object e)
			{
				int o = Convert.ToInt32(((string)e).TrimStart('#'), 16);
				return Color.FromArgb(o >> 16 & 255, o >> 8 & 255, o & 255);
			}
		}
	}
}
