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
		/// One section item: key, value, kind and comment.
		/// </summary>
		internal sealed class ConfigEntry
		{
			public ConfigEntry(string name, string value, ParseState kind, string comment)
			{
				Name = name;
				Value = value;
				Kind = kind;
				Comment = comment;
			}

			public string Name { get; private set; }
			public string Value { get; set; }
			public ParseState Kind { get; private set; }
			public string Comment { get; set; }
		}

		internal sealed partial class ReportSection
		{
			private object entries = new global::Licensing.Activation.ListBackedDictionary();
			private string headerComment;
			private int nextCommentNumber;

			public ReportSection(string name, string comment)
			{
				Name = name;
				headerComment = comment;
			}

			public string Name { get; private set; }

			/// <summary>
			/// The comment on the section's header line.
			/// </summary>
			public string Comment
			{
				get { return headerComment; }
			}

			public int ItemCount
			{
				get { return GetEntryCount(entries); }
			}

			public string this[string key]
			{
				get { return GetValue(key); }
			}

			public ConfigEntry GetItem(int index)
			{
				return (ConfigEntry)GetItemAt(entries, index);
			}

			public bool Contains(string key)
			{
				return GetEntry(entries, key) != null;
			}

			/// <summary>
			/// The value of the key, or null when the section has no such key.
			/// </summary>
			public string GetValue(string key)
			{
				return Contains(key) ? (string)GetEntryValue(GetEntry(entries, key)) : null;
			}

			public void SetValue(string key, string value, string comment)
			{
				if (Contains(key))
				{
					ConfigEntry entry = (ConfigEntry)GetEntry(entries, key);
					SetEntryValue(entry, value);
					SetEntryComment(entry, comment);
					return;
				}
				AddToTable(entries, key, new ConfigEntry(key, value, ParseState.Key, comment));
			}
		}

		/// <summary>
		/// The document: its sections in order, read by a TextRecordReader and written by a
		/// ReportWriter.
		/// </summary>
		internal sealed class ReportDocument
		{
			private SectionCollection sections = new SectionCollection();

			public ReportDocument(Stream stream)
			{
				Load(new TextRecordReader(new StreamReader(stream)));
			}

			public SectionCollection Sections
			{
				get { return sections; }
			}

			/// <summary>
			/// Adds the sections of the file at this path.
			/// </summary>
			public void Load(string path)
			{
				Load(new TextRecordReader(path));
			}

			/// <summary>
			/// A key line before the first section throws; comment and blank lines before it are
			/// dropped; a repeated section name throws ArgumentException from AddSection.
			/// </summary>
			private void Load(TextRecordReader reader)
			{
				ReportSection section = null;
				while (reader.ReadNextField())
				{
					if (reader.Type == ParseState.Section)
					{
						section = new ReportSection(reader.Name, reader.Comment);
						sections.AddSection(section);
					}
					else if (reader.Type == ParseState.KeyValue)
					{
						if (section == null)
						{
							throw new RecordFormatException(reader, null);
						}
						section.SetValue(reader.Name, reader.Value, reader.Comment);
					}
					else if (section != null)
					{
						section.AddComment(reader.Comment);
					}
				}
				reader.Close();
			}

			/// <summary>
			/// Writes each section and its items in order and flushes; the writer stays open.
			/// </summary>
			public void SaveTo(TextWriter writer)
			{
				ReportWriter output = new ReportWriter(writer);
				for (int i = 0; i < sections.Count; i++)
				{
					ReportSection section = sections[i];
					if (section.Comment == null)
						output.WriteSection(section.Name);
					else
						output.WriteSectionWithComment(section.Name, section.Comment);
					for (int j = 0; j < section.ItemCount; j++)
					{
						ConfigEntry entry = section.GetItem(j);
						if (entry.Kind == ParseState.Empty)
							output.WriteComment(entry.Comment);
						else if (entry.Comment == null)
							output.WriteEntry(entry.Name, entry.Value);
						else
							output.WriteEntryWithComment(entry.Name, entry.Value, entry.Comment);
					}
				}
				output.Flush();
			}

			/// <summary>
			/// The document's text as written by SaveTo, as bytes (UTF-8).
			/// </summary>
			public object ExportBlob()
			{
				MemoryStream stream = new MemoryStream();
				SaveTo(new StreamWriter(stream));
				return stream.ToArray();
			}
		}

		/// <summary>
		/// A malformed line; carries the reader's line and column at the point of failure.
		/// </summary>
		internal sealed class RecordFormatException : Exception
		{
			public RecordFormatException(TextRecordReader reader, string message) : base(message)
			{
				LineNumber = reader.LineNumber;
				LinePosition = reader.LinePosition;
			}

			public int LineNumber { get; private set; }
			public int LinePosition { get; private set; }
		}

		/// <summary>
		/// Colours as "#RRGGBB" text.
		/// </summary>
		internal static class StringDecoder
		{
			internal static string ColorToHexString(Color color)
			{
				return "#" + color.R.ToString("X2") + color.G.ToString("X2") + color.B.ToString("X2");
			}

			/// <summary>
			/// Reads six hex digits, with or without the leading '#'; the colour is opaque.
			/// </summary>
			internal static Color HexStringToColor(object text)
			{
				int rgb = Convert.ToInt32(((string)text).TrimStart('#'), 16);
				return Color.FromArgb(rgb >> 16 & 255, rgb >> 8 & 255, rgb & 255);
			}
		}
	}
}
