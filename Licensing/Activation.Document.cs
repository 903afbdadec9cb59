using System.IO;

namespace Licensing
{
	internal sealed partial class Activation
	{
		/// <summary>
		/// Kind of a document item: Error for key/value items, Warning for comment and blank items.
		/// </summary>
		internal enum ParseState
		{
			Error,
			Warning
		}

		internal enum WriteState
		{
			Initial,
			Writing,
			Section,
			Complete,
			Closed
		}

		/// <summary>
		/// The document: its sections in order, written out through a ReportWriter.
		/// </summary>
		internal sealed class ReportDocument
		{
			private SectionCollection sections = new SectionCollection();

			public SectionCollection GetSections()
			{
				return this.sections;
			}

			/// <summary>
			/// Writes each section and its items in order and flushes; the writer stays open.
			/// </summary>
			public void SaveTo(TextWriter writer)
			{
				ReportWriter output = new ReportWriter(writer);
				for (int sectionIndex = 0; sectionIndex < this.sections.Count; sectionIndex++)
				{
					ReportSection section = this.sections[sectionIndex];
					output.WriteSection(section.GetName());
					for (int i = 0; i < section.ItemCount; i++)
					{
						ConfigEntry item = section.GetItem(i);
						if (item.Kind == ParseState.Warning)
							output.WriteComment(item.Comment);
						else if (item.Comment == null)
							output.WriteEntry(item.Name, item.Value);
						else
							output.WriteEntry(item.Name, item.Value, item.Comment);
					}
				}
				output.Flush();
			}
		}

		internal sealed partial class ReportSection
		{
			private object entries = new ListBackedDictionary();
			private object name;
			private int nextCommentNumber;

			public ReportSection(string name)
			{
				this.name = name;
			}

			public string GetName()
			{
				return (string)this.name;
			}

			public int ItemCount
			{
				get { return ((ListBackedDictionary)this.entries).Count; }
			}

			public ConfigEntry GetItem(int index)
			{
				return (ConfigEntry)((ListBackedDictionary)this.entries).ValueAt(index);
			}

			public bool ContainsEntry(string key)
			{
				return ((ListBackedDictionary)this.entries).Contains(key);
			}

			/// <summary>
			/// Adds the key, or gives the existing one the new value and comment in its place.
			/// </summary>
			public void SetValue(string key, string value, string comment)
			{
				if (!this.ContainsEntry(key))
				{
					((ListBackedDictionary)this.entries).Add(key, new ConfigEntry(key, value, ParseState.Error, comment));
					return;
				}
				ConfigEntry item = (ConfigEntry)((ListBackedDictionary)this.entries)[key];
				item.SetValue(value);
				item.SetComment(comment);
			}
		}

		/// <summary>
		/// One document item: key, value, kind and comment.
		/// </summary>
		internal sealed class ConfigEntry
		{
			public ConfigEntry(string name, string value, ParseState kind, string comment)
			{
				this.Name = name;
				this.Value = value;
				this.Kind = kind;
				this.Comment = comment;
			}

			public string Name { get; private set; }
			public string Value { get; private set; }
			public ParseState Kind { get; private set; }
			public string Comment { get; private set; }

			public void SetValue(string value)
			{
				this.Value = value;
			}

			public void SetComment(string comment)
			{
				this.Comment = comment;
			}
		}

		internal static class ReportSerializer
		{
			/// <summary>
			/// The document's text as written by SaveTo, as bytes (UTF-8).
			/// </summary>
			internal static object ToBytes(object document)
			{
				MemoryStream stream = new MemoryStream();
				((ReportDocument)document).SaveTo(new StreamWriter(stream));
				return stream.ToArray();
			}
		}
	}
}
