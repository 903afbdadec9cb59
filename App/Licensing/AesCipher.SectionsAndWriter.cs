using System;
using System.Collections;
using System.IO;
using System.Runtime.CompilerServices;
using System.Text;

namespace App.Licensing
{
	internal sealed partial class AesCipher
	{
		internal sealed partial class ReportSection
		{
			[MethodImpl(MethodImplOptions.NoInlining)]
			public void AddEntry(string e, string o)
			{
				AesCipher.ConfigEntry entry;
				if (Contains(e))
				{
					// An existing key is not rejected. Its title is overwritten with the new value
					// and its detail is reset to defaultValue, so a comment attached earlier is
					// dropped.
					entry = (AesCipher.ConfigEntry)GetEntry(entries, e);
					SetEntryName(entry, o);
					SetEntryDetail(entry, defaultValue);
				}
				else
				{
					// A new key starts as ParseState.Key with a null detail. Only this branch adds
					// to the table, so a key is never stored twice.
					entry = new AesCipher.ConfigEntry(e, o, AesCipher.ParseState.Key, null);
					AddToTable(entries, e, entry);
				}
			}

			[MethodImpl(MethodImplOptions.NoInlining)]
			public void ParseEntry(string e)
			{
				// Comment entries get a generated key made of a fixed prefix plus the running
				// index. No caller-supplied name can be used to look a comment up afterwards.
				string o = (string)ConcatText(Literals.LiteralTable.GetString(9648), (object)index);
				AesCipher.ConfigEntry ap = new AesCipher.ConfigEntry(o, null, AesCipher.ParseState.Empty, e);
				AddToTable(entries, o, ap);
				// The index is bumped only after the add succeeds, so every comment gets the next
				// number. Removing a comment does not free its number for reuse.
				index++;
			}

			[MethodImpl(MethodImplOptions.NoInlining)]
			public void ParseDefault()
			{
				// This adds a comment entry with null text. It still consumes one index number.
				ParseEntry(null);
			}

			[MethodImpl(MethodImplOptions.NoInlining)]
			public void RemoveEntry(string e)
			{
				// Removing a key that is absent does nothing.
				if (Contains(e))
				{
					RemoveFromTable(entries, e);
				}
			}

			[MethodImpl(MethodImplOptions.NoInlining)]
			internal static int GetEntryCount(object e)
			{
				return ((global::Licensing.Activation.ListBackedDictionary)e).Count;
			}

			[MethodImpl(MethodImplOptions.NoInlining)]
			internal static object GetEntry(object e, object o)
			{
				return ((global::Licensing.Activation.ListBackedDictionary)e)[o];
			}

			[MethodImpl(MethodImplOptions.NoInlining)]
			internal static object GetEntryText(object e)
			{
				return ((AesCipher.ConfigEntry)e).Title;
			}

			[MethodImpl(MethodImplOptions.NoInlining)]
			internal static object GetItemAt(object e, int o)
			{
				return ((global::Licensing.Activation.ListBackedDictionary)e).ValueAt(o);
			}

			[MethodImpl(MethodImplOptions.NoInlining)]
			internal static AesCipher.ParseState GetEntryKind(object e)
			{
				return ((AesCipher.ConfigEntry)e).Level;
			}

			[MethodImpl(MethodImplOptions.NoInlining)]
			internal static object ReadRawValue(object e)
			{
				return ((AesCipher.ConfigEntry)e).Text;
			}

			[MethodImpl(MethodImplOptions.NoInlining)]
			internal static int AppendItem(object e, object o)
			{
				return ((ArrayList)e).Add(o);
			}

			[MethodImpl(MethodImplOptions.NoInlining)]
			internal static int CountItems(object e)
			{
				return ((ArrayList)e).Count;
			}

			[MethodImpl(MethodImplOptions.NoInlining)]
			internal static void CopyItemsTo(object e, object o, int ap)
			{
				((ArrayList)e).CopyTo((Array)o, ap);
			}

			[MethodImpl(MethodImplOptions.NoInlining)]
			internal static void SetEntryName(object e, object o)
			{
				((AesCipher.ConfigEntry)e).Title = (string)o;
			}

			[MethodImpl(MethodImplOptions.NoInlining)]
			internal static void SetEntryDetail(object e, object o)
			{
				((AesCipher.ConfigEntry)e).Detail = (string)o;
			}

			[MethodImpl(MethodImplOptions.NoInlining)]
			internal static void AddToTable(object e, object o, object ap)
			{
				((global::Licensing.Activation.ListBackedDictionary)e).Add(o, ap);
			}

			[MethodImpl(MethodImplOptions.NoInlining)]
			internal static object ConcatText(object e, object o)
			{
				return string.Concat(e, o);
			}

			[MethodImpl(MethodImplOptions.NoInlining)]
			internal static void RemoveFromTable(object e, object o)
			{
				((global::Licensing.Activation.ListBackedDictionary)e).Remove(o);
			}
		}

		internal class SectionCollection : ICollection, IEnumerable
		{
			private object table;

			/// <summary>
			/// This is positional access through ValueAt, separate from lookup by name.
			/// </summary>
			public ReportSection this[int e]
			{
				[MethodImpl(MethodImplOptions.NoInlining)]
				get
				{
					return (ReportSection)GetSectionAt(table, e);
				}
			}

			public ReportSection this[string e]
			{
				[MethodImpl(MethodImplOptions.NoInlining)]
				get
				{
					return (ReportSection)GetItemByKey(table, e);
				}
			}

			public int Count
			{
				[MethodImpl(MethodImplOptions.NoInlining)]
				get
				{
					return GetCount(table);
				}
			}

			public object SyncRoot
			{
				[MethodImpl(MethodImplOptions.NoInlining)]
				get
				{
					return GetSyncRoot(table);
				}
			}

			public bool IsSynchronized
			{
				[MethodImpl(MethodImplOptions.NoInlining)]
				get
				{
					return GetIsSynchronized(table);
				}
			}

			[MethodImpl(MethodImplOptions.NoInlining)]
			public void AddSection(ReportSection e)
			{
				// ArgumentException is raised before anything is added, so a rejected section
				// leaves the table unchanged.
				if (ContainsSection(table, GetSectionName(e)))
				{
					throw new ArgumentException(Literals.LiteralTable.GetString(9668));
				}
				// The table is keyed by the section's Name, which the string indexer uses for
				// lookup.
				AddKeyed(table, GetSectionName(e), e);
			}

			[MethodImpl(MethodImplOptions.NoInlining)]
			public void RemoveSection(string e)
			{
				RemoveKeyed(table, e);
			}

			[MethodImpl(MethodImplOptions.NoInlining)]
			public void CopyTo(Array e, int o)
			{
				CopyKeyedTo(table, e, o);
			}

			[MethodImpl(MethodImplOptions.NoInlining)]
			public void CopyToArray(ReportSection[] e, int o)
			{
				CopyCollectionTo(table, e, o);
			}

			[MethodImpl(MethodImplOptions.NoInlining)]
			public IEnumerator GetEnumerator()
			{
				return (IEnumerator)GetSectionEnumerator(table);
			}

			[MethodImpl(MethodImplOptions.NoInlining)]
			public SectionCollection()
			{
				table = new global::Licensing.Activation.ListBackedDictionary();
			}

			[MethodImpl(MethodImplOptions.NoInlining)]
			internal static object GetSectionAt(object e, int o)
			{
				return ((global::Licensing.Activation.ListBackedDictionary)e).ValueAt(o);
			}

			[MethodImpl(MethodImplOptions.NoInlining)]
			internal static object GetItemByKey(object e, object o)
			{
				return ((global::Licensing.Activation.ListBackedDictionary)e)[o];
			}

			[MethodImpl(MethodImplOptions.NoInlining)]
			internal static int GetCount(object e)
			{
				return ((global::Licensing.Activation.ListBackedDictionary)e).Count;
			}

			[MethodImpl(MethodImplOptions.NoInlining)]
			internal static object GetSyncRoot(object e)
			{
				return ((global::Licensing.Activation.ListBackedDictionary)e).SyncRoot;
			}

			[MethodImpl(MethodImplOptions.NoInlining)]
			internal static bool GetIsSynchronized(object e)
			{
				return ((global::Licensing.Activation.ListBackedDictionary)e).IsSynchronized;
			}

			[MethodImpl(MethodImplOptions.NoInlining)]
			internal static bool ContainsSection(object e, object o)
			{
				return ((global::Licensing.Activation.ListBackedDictionary)e).Contains(o);
			}

			[MethodImpl(MethodImplOptions.NoInlining)]
			internal static object GetSectionName(object e)
			{
				return ((AesCipher.ReportSection)e).Name;
			}

			[MethodImpl(MethodImplOptions.NoInlining)]
			internal static void AddKeyed(object e, object o, object ap)
			{
				((global::Licensing.Activation.ListBackedDictionary)e).Add(o, ap);
			}

			[MethodImpl(MethodImplOptions.NoInlining)]
			internal static void RemoveKeyed(object e, object o)
			{
				((global::Licensing.Activation.ListBackedDictionary)e).Remove(o);
			}

			[MethodImpl(MethodImplOptions.NoInlining)]
			internal static void CopyKeyedTo(object e, object o, int ap)
			{
				((global::Licensing.Activation.ListBackedDictionary)e).CopyTo((Array)o, ap);
			}

			[MethodImpl(MethodImplOptions.NoInlining)]
			internal static void CopyCollectionTo(object e, object o, int ap)
			{
				((ICollection)e).CopyTo((Array)o, ap);
			}

			[MethodImpl(MethodImplOptions.NoInlining)]
			internal static object GetSectionEnumerator(object e)
			{
				return ((global::Licensing.Activation.ListBackedDictionary)e).GetEnumerator2();
			}
		}

		internal partial class ReportWriter : IDisposable
		{
			private int indentLevel;

			private bool isBlockOpen;

			private WriterState currentState;

			private char commentMarker;

			private char separatorMarker;

			private object target;

			private object lineEnding;

			private object buffer;

			private object stream;

			private bool disposed;

			public int Indent
			{
				[MethodImpl(MethodImplOptions.NoInlining)]
				get
				{
					return indentLevel;
				}
				[MethodImpl(MethodImplOptions.NoInlining)]
				set
				{
					// A negative indent throws before any field changes, so the old level and
					// buffer stay intact.
					if (value < 0)
					{
						throw new ArgumentException(Literals.LiteralTable.GetString(9722));
					}
					indentLevel = value;
					// The buffer is cleared before refilling, so lowering the indent leaves no
					// stale spaces. For example, setting 4 and then 2 leaves exactly two spaces.
					RemoveText(buffer, 0, GetTextLength(buffer));
					for (int o = 0; o < value; o++)
					{
						AppendChar(buffer, ' ');
					}
				}
			}

			public bool AutoFlush
			{
				[MethodImpl(MethodImplOptions.NoInlining)]
				get
				{
					return isBlockOpen;
				}
				[MethodImpl(MethodImplOptions.NoInlining)]
				set
				{
					isBlockOpen = value;
				}
			}

			public WriterState State
			{
				[MethodImpl(MethodImplOptions.NoInlining)]
				get
				{
					return currentState;
				}
			}

			public char CommentChar
			{
				[MethodImpl(MethodImplOptions.NoInlining)]
				get
				{
					return commentMarker;
				}
				[MethodImpl(MethodImplOptions.NoInlining)]
				set
				{
					commentMarker = value;
				}
			}

			public char SeparatorChar
			{
				[MethodImpl(MethodImplOptions.NoInlining)]
				get
				{
					return separatorMarker;
				}
				[MethodImpl(MethodImplOptions.NoInlining)]
				set
				{
					separatorMarker = value;
				}
			}

			public Stream BaseStream
			{
				[MethodImpl(MethodImplOptions.NoInlining)]
				get
				{
					return (Stream)stream;
				}
			}

			[MethodImpl(MethodImplOptions.NoInlining)]
			public ReportWriter(TextWriter e)
			{
				// The defaults are ';' for comments and '=' between key and value. Both can be
				// changed later through CommentChar and SeparatorChar.
				commentMarker = ';';
				separatorMarker = '=';
				lineEnding = Literals.LiteralTable.GetString(9780);
				buffer = new StringBuilder();
				target = e;
				// BaseStream is filled only when the target is a StreamWriter. For any other
				// TextWriter it stays null.
				StreamWriter streamWriter = e as StreamWriter;
				if (streamWriter != null)
				{
					stream = GetBaseStream(streamWriter);
				}
			}

			[MethodImpl(MethodImplOptions.NoInlining)]
			public void Dispose2()
			{
				CloseWriter(target);
				// The state becomes Closed only after CloseWriter returns. If closing throws, the
				// previous state is kept.
				currentState = WriterState.Closed;
			}

			[MethodImpl(MethodImplOptions.NoInlining)]
			public void Flush2()
			{
				FlushWriter(target);
			}

			[MethodImpl(MethodImplOptions.NoInlining)]
			public override string ToString()
			{
				// The text comes from the wrapped TextWriter. For a StringWriter that is the
				// output written so far.
				return target.ToString();
			}

			[MethodImpl(MethodImplOptions.NoInlining)]
			public void WriteSection(string e)
			{
				EnsureNotClosed();
				currentState = WriterState.Section;
				WriteLine((string)Concat3(Literals.LiteralTable.GetString(9788), e, Literals.LiteralTable.GetString(9794)));
			}

			[MethodImpl(MethodImplOptions.NoInlining)]
			public void WriteKeyValue(string e, string o)
			{
				EnsureNotClosed();
				currentState = WriterState.Section;
				WriteLine((string)Concat4(Literals.LiteralTable.GetString(9800), e, Literals.LiteralTable.GetString(9806), BuildLine(o)));
			}

			[MethodImpl(MethodImplOptions.NoInlining)]
			public void WriteEntry(string e, string o)
			{
				EnsureState();
				// The separator is read at write time, so changing SeparatorChar affects only
				// lines written afterwards.
				WriteLine((string)ConcatAll(new object[5]
				{
					e,
					Literals.LiteralTable.GetString(9812),
					separatorMarker,
					Literals.LiteralTable.GetString(9818),
					Quote(o)
				}));
			}

			[MethodImpl(MethodImplOptions.NoInlining)]
			public void WriteEntryWithComment(string e, string o, string ap)
			{
				EnsureState();
				// The comment text is passed through BuildLine and placed after the quoted value
				// on the same line.
				WriteLine((string)ConcatAll(new object[6]
				{
					e,
					Literals.LiteralTable.GetString(9824),
					separatorMarker,
					Literals.LiteralTable.GetString(9830),
					Quote(o),
					BuildLine(ap)
				}));
			}
		}
	}
}
