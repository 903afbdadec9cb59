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
		/// The document: its sections in order, written out through a DelimitedWriter.
		/// </summary>
		internal sealed class ActivationSource
		{
			private ManagementSink sections = new ManagementSink();

			public ManagementSink eskuhvkO8()
			{
				return this.sections;
			}

			/// <summary>
			/// Writes each section and its items in order and flushes; the writer stays open.
			/// </summary>
			public void eMmRGo5NK(TextWriter e)
			{
				DelimitedWriter o = new DelimitedWriter(e);
				for (int t = 0; t < this.sections.Count; t++)
				{
					ActivationData data = this.sections[t];
					o.WriteSection(data.GetName());
					for (int i = 0; i < data.ItemCount; i++)
					{
						ColumnDefinition item = data.GetItem(i);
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

		internal sealed partial class ActivationData
		{
			private object entries = new ListBackedDictionary();
			private object name;
			private int counter;

			public ActivationData(string e)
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

			public ColumnDefinition GetItem(int e)
			{
				return (ColumnDefinition)((ListBackedDictionary)this.entries).ValueAt(e);
			}

			public bool ContainsEntry(string e)
			{
				return ((ListBackedDictionary)this.entries).Contains(e);
			}

			/// <summary>
			/// Adds the key, or gives the existing one the new value and comment in its place.
			/// </summary>
			public void eskuhvkO8(string e, string o, string t)
			{
				if (!this.ContainsEntry(e))
				{
					((ListBackedDictionary)this.entries).Add(e, new ColumnDefinition(e, o, ParseState.Error, t));
					return;
				}
				ColumnDefinition item = (ColumnDefinition)((ListBackedDictionary)this.entries)[e];
				item.SetTarget(o);
				item.SetDetail(t);
			}
		}

		/// <summary>
		/// One document item: key, value, kind and comment.
		/// </summary>
		internal sealed class ColumnDefinition
		{
			public ColumnDefinition(string e, string o, ParseState t, string a)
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

		internal static class ActivationChecker
		{
			/// <summary>
			/// The document's text as written by eMmRGo5NK, as bytes (UTF-8).
			/// </summary>
			internal static object e4Mnu44FO(object e)
			{
				MemoryStream o = new MemoryStream();
				((ActivationSource)e).eMmRGo5NK(new StreamWriter(o));
				return o.ToArray();
			}
		}
	}
}
