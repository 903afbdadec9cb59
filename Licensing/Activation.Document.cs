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
			public void SaveTo(TextWriter e)
			{
				ReportWriter o = new ReportWriter(e);
				for (int t = 0; t < this.sections.Count; t++)
				{
					ReportSection data = this.sections[t];
					o.WriteSection(data.GetName());
					for (int i = 0; i < data.ItemCount; i++)
					{
						ConfigEntry item = data.GetItem(i);
						if (item.Kind == ParseState.Warning)
							o.WriteValue(item.Comment);
						else if (item.Comment == null)
							o.WriteEntry(item.Name, item.Value);
						else
							o.WriteEntry(item.Name, item.Value, item.Comment);
					}
				}
				o.Flush();
			}
		}

		internal sealed partial class ReportSection
		{
			private object entries = new ListBackedDictionary();
			private object name;
			private int counter;

			public ReportSection(string e)
			{
				this.name = e;
			}

			public string GetName()
			{
				return (string)this.name;
			}

			public int ItemCount
			{
				get { return ((ListBackedDictionary)this.entries).Count; }
			}

			public ConfigEntry GetItem(int e)
			{
				return (ConfigEntry)((ListBackedDictionary)this.entries).ValueAt(e);
			}

			public bool ContainsEntry(string e)
			{
				return ((ListBackedDictionary)this.entries).Contains(e);
			}

			/// <summary>
			/// Adds the key, or gives the existing one the new value and comment in its place.
			/// </summary>
			public void SetValue(string e, string o, string t)
			{
				if (!this.ContainsEntry(e))
				{
					((ListBackedDictionary)this.entries).Add(e, new ConfigEntry(e, o, ParseState.Error, t));
					return;
				}
				ConfigEntry item = (ConfigEntry)((ListBackedDictionary)this.entries)[e];
				item.SetTarget(o);
				item.SetDetail(t);
			}
		}

		/// <summary>
		/// One document item: key, value, kind and comment.
		/// </summary>
		internal sealed class ConfigEntry
		{
			public ConfigEntry(string e, string o, ParseState t, string a)
			{
				this.Name = e;
				this.Value = o;
				this.Kind = t;
				this.Comment = a;
			}

			public string Name { get; private set; }
			public string Value { get; private set; }
			public ParseState Kind { get; private set; }
			public string Comment { get; private set; }

			public void SetTarget(string e)
			{
				this.Value = e;
			}

			public void SetDetail(string e)
			{
				this.Comment = e;
			}
		}

		internal static class ReportSerializer
		{
			/// <summary>
			/// The document's text as written by SaveTo, as bytes (UTF-8).
			/// </summary>
			internal static object ToBytes(object e)
			{
				MemoryStream o = new MemoryStream();
				((ReportDocument)e).SaveTo(new StreamWriter(o));
				return o.ToArray();
			}
		}
	}
}
