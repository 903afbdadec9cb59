/*
 * Builds sections of key/value entries and writes them out as text lines. ReportSection keeps its
 * entries, comments and blank lines as ConfigEntry objects in a ListBackedDictionary keyed by
 * entry name. SectionCollection keeps sections in another such table keyed by each section's Name
 * and refuses a second section with the same name. ReportWriter sends formatted lines to a wrapped
 * TextWriter and tracks a WriterState. WriteSection and WriteSectionWithComment run
 * EnsureNotClosed and set the state to Section, while the entry writers run EnsureState before
 * writing. Most members delegate to small static helpers that cast an object argument back to its
 * real type.
 */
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
			public void AddEntry(string key, string value)
			{
				AesCipher.ConfigEntry entry;
				if (Contains(key))
				{
					// An existing key is not rejected. Its value is overwritten and its comment is
					// set to the section's header comment, so a comment attached earlier is
					// dropped.
					entry = (AesCipher.ConfigEntry)GetEntry(entries, key);
					SetEntryValue(entry, value);
					SetEntryComment(entry, headerComment);
				}
				else
				{
					// A new key starts as ParseState.Key with a null comment. Only this branch adds
					// to the table, so a key is never stored twice.
					entry = new AesCipher.ConfigEntry(key, value, AesCipher.ParseState.Key, null);
					AddToTable(entries, key, entry);
				}
			}

			[MethodImpl(MethodImplOptions.NoInlining)]
			public void AddComment(string comment)
			{
				// Comment entries get a generated key made of a fixed prefix plus the running
				// number. No caller-supplied name can be used to look a comment up afterwards.
				string key = (string)ConcatText(Literals.LiteralTable.GetString(9648), nextCommentNumber);
				AesCipher.ConfigEntry entry = new AesCipher.ConfigEntry(key, null, AesCipher.ParseState.Empty, comment);
				AddToTable(entries, key, entry);
				// The number is bumped only after the add succeeds, so every comment gets the next
				// number. Removing a comment does not free its number for reuse.
				nextCommentNumber++;
			}

			[MethodImpl(MethodImplOptions.NoInlining)]
			public void AddBlankLine()
			{
				// This adds a comment entry with null text, written as an empty line. It still
				// consumes one comment number.
				AddComment(null);
			}

			[MethodImpl(MethodImplOptions.NoInlining)]
			public void RemoveEntry(string key)
			{
				// A key that Contains does not find leaves the table untouched, so removing an
				// absent entry is a silent no-op here.
				if (Contains(key))
				{
					RemoveFromTable(entries, key);
				}
			}

			/// <summary>
			/// These static helpers take tables, lists and entries as object and cast them to
			/// ListBackedDictionary, ConfigEntry or ArrayList, so a non-null argument of another
			/// type fails with InvalidCastException at the cast.
			/// </summary>
			[MethodImpl(MethodImplOptions.NoInlining)]
			internal static int GetEntryCount(object table)
			{
				return ((global::Licensing.Activation.ListBackedDictionary)table).Count;
			}

			[MethodImpl(MethodImplOptions.NoInlining)]
			internal static object GetEntry(object table, object key)
			{
				// This is a lookup by key. AddEntry only calls it after Contains has found the
				// key, so the cast on its result there applies to an existing entry.
				return ((global::Licensing.Activation.ListBackedDictionary)table)[key];
			}

			[MethodImpl(MethodImplOptions.NoInlining)]
			internal static object GetEntryValue(object entry)
			{
				return ((AesCipher.ConfigEntry)entry).Value;
			}

			[MethodImpl(MethodImplOptions.NoInlining)]
			internal static object GetItemAt(object table, int index)
			{
				// This is a lookup by position in the table, not by key.
				return ((global::Licensing.Activation.ListBackedDictionary)table).ValueAt(index);
			}

			[MethodImpl(MethodImplOptions.NoInlining)]
			internal static AesCipher.ParseState GetEntryKind(object entry)
			{
				return ((AesCipher.ConfigEntry)entry).Kind;
			}

			[MethodImpl(MethodImplOptions.NoInlining)]
			internal static object GetEntryName(object entry)
			{
				return ((AesCipher.ConfigEntry)entry).Name;
			}

			[MethodImpl(MethodImplOptions.NoInlining)]
			internal static int AppendItem(object list, object item)
			{
				// ArrayList.Add returns the index the item was stored at, which for a list of
				// three items is 3.
				return ((ArrayList)list).Add(item);
			}

			[MethodImpl(MethodImplOptions.NoInlining)]
			internal static int CountItems(object list)
			{
				return ((ArrayList)list).Count;
			}

			[MethodImpl(MethodImplOptions.NoInlining)]
			internal static void CopyItemsTo(object list, object array, int index)
			{
				((ArrayList)list).CopyTo((Array)array, index);
			}

			[MethodImpl(MethodImplOptions.NoInlining)]
			internal static void SetEntryValue(object entry, object value)
			{
				((AesCipher.ConfigEntry)entry).Value = (string)value;
			}

			[MethodImpl(MethodImplOptions.NoInlining)]
			internal static void SetEntryComment(object entry, object comment)
			{
				((AesCipher.ConfigEntry)entry).Comment = (string)comment;
			}

			[MethodImpl(MethodImplOptions.NoInlining)]
			internal static void AddToTable(object table, object key, object entry)
			{
				((global::Licensing.Activation.ListBackedDictionary)table).Add(key, entry);
			}

			[MethodImpl(MethodImplOptions.NoInlining)]
			internal static object ConcatText(object first, object second)
			{
				// string.Concat(object, object) treats a null argument as empty and calls ToString
				// on the rest, so an int counter such as 7 becomes the text 7 after the prefix.
				return string.Concat(first, second);
			}

			[MethodImpl(MethodImplOptions.NoInlining)]
			internal static void RemoveFromTable(object table, object key)
			{
				((global::Licensing.Activation.ListBackedDictionary)table).Remove(key);
			}
		}

		/// <summary>
		/// Sections are reachable both by name and by position, through one ListBackedDictionary
		/// that the constructor creates.
		/// </summary>
		internal class SectionCollection : ICollection, IEnumerable
		{
			private object table;

			public ReportSection this[int index]
			{
				[MethodImpl(MethodImplOptions.NoInlining)]
				get
				{
					return (ReportSection)GetSectionAt(table, index);
				}
			}

			public ReportSection this[string name]
			{
				[MethodImpl(MethodImplOptions.NoInlining)]
				get
				{
					return (ReportSection)GetItemByKey(table, name);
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
			public void AddSection(ReportSection section)
			{
				// The duplicate check runs before AddKeyed, so a rejected section leaves the table
				// unchanged. The name is read from the section twice, once for the check and once
				// for the add.
				if (ContainsSection(table, GetSectionName(section)))
				{
					throw new ArgumentException(Literals.LiteralTable.GetString(9668));
				}
				AddKeyed(table, GetSectionName(section), section);
			}

			[MethodImpl(MethodImplOptions.NoInlining)]
			public void RemoveSection(string name)
			{
				// Unlike AddSection, this does not check for the name first. What happens for an
				// absent name depends on ListBackedDictionary.Remove.
				RemoveKeyed(table, name);
			}

			[MethodImpl(MethodImplOptions.NoInlining)]
			public void CopyTo(Array array, int index)
			{
				CopyKeyedTo(table, array, index);
			}

			[MethodImpl(MethodImplOptions.NoInlining)]
			public void CopyToArray(ReportSection[] array, int index)
			{
				// Unlike CopyTo, this casts the table to ICollection, so an explicit
				// ICollection.CopyTo implementation on the table would be the one that runs. It
				// takes a typed ReportSection array.
				CopyCollectionTo(table, array, index);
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
			internal static object GetSectionAt(object table, int index)
			{
				return ((global::Licensing.Activation.ListBackedDictionary)table).ValueAt(index);
			}

			[MethodImpl(MethodImplOptions.NoInlining)]
			internal static object GetItemByKey(object table, object key)
			{
				return ((global::Licensing.Activation.ListBackedDictionary)table)[key];
			}

			[MethodImpl(MethodImplOptions.NoInlining)]
			internal static int GetCount(object table)
			{
				return ((global::Licensing.Activation.ListBackedDictionary)table).Count;
			}

			[MethodImpl(MethodImplOptions.NoInlining)]
			internal static object GetSyncRoot(object table)
			{
				return ((global::Licensing.Activation.ListBackedDictionary)table).SyncRoot;
			}

			[MethodImpl(MethodImplOptions.NoInlining)]
			internal static bool GetIsSynchronized(object table)
			{
				return ((global::Licensing.Activation.ListBackedDictionary)table).IsSynchronized;
			}

			[MethodImpl(MethodImplOptions.NoInlining)]
			internal static bool ContainsSection(object table, object name)
			{
				return ((global::Licensing.Activation.ListBackedDictionary)table).Contains(name);
			}

			[MethodImpl(MethodImplOptions.NoInlining)]
			internal static object GetSectionName(object section)
			{
				return ((AesCipher.ReportSection)section).Name;
			}

			[MethodImpl(MethodImplOptions.NoInlining)]
			internal static void AddKeyed(object table, object key, object value)
			{
				((global::Licensing.Activation.ListBackedDictionary)table).Add(key, value);
			}

			[MethodImpl(MethodImplOptions.NoInlining)]
			internal static void RemoveKeyed(object table, object key)
			{
				((global::Licensing.Activation.ListBackedDictionary)table).Remove(key);
			}

			[MethodImpl(MethodImplOptions.NoInlining)]
			internal static void CopyKeyedTo(object table, object array, int index)
			{
				((global::Licensing.Activation.ListBackedDictionary)table).CopyTo((Array)array, index);
			}

			[MethodImpl(MethodImplOptions.NoInlining)]
			internal static void CopyCollectionTo(object collection, object array, int index)
			{
				((ICollection)collection).CopyTo((Array)array, index);
			}

			[MethodImpl(MethodImplOptions.NoInlining)]
			internal static object GetSectionEnumerator(object table)
			{
				return ((global::Licensing.Activation.ListBackedDictionary)table).GetEnumerator();
			}
		}

		internal partial class ReportWriter : IDisposable
		{
			/// <summary>
			/// indentLevel and indentBuffer are kept in step by the Indent setter. The buffer
			/// always holds exactly indentLevel spaces.
			/// </summary>
			private int indentLevel;

			private bool escapeValues;

			/// <summary>
			/// In the code shown, only Close and the two section writers change this.
			/// </summary>
			private WriterState currentState;

			/// <summary>
			/// The comment marker defaults to a semicolon and the separator to an equals sign, as
			/// set in the constructor. Both can be changed through their properties between writes.
			/// </summary>
			private char commentMarker;

			private char separatorMarker;

			/// <summary>
			/// target is the TextWriter that receives every line. stream is set only when that
			/// writer is a StreamWriter.
			/// </summary>
			private object target;

			private object lineEnding;

			private object indentBuffer;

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
					// A negative value is rejected before any field changes, so the old indent
					// survives a failed set.
					if (value < 0)
					{
						throw new ArgumentException(Literals.LiteralTable.GetString(9722));
					}
					indentLevel = value;
					// The buffer is cleared and then rebuilt with one space per level, so setting
					// Indent to 4 after 2 leaves four spaces, not six.
					RemoveText(indentBuffer, 0, GetTextLength(indentBuffer));
					for (int i = 0; i < value; i++)
					{
						AppendChar(indentBuffer, ' ');
					}
				}
			}

			public bool EscapeValues
			{
				[MethodImpl(MethodImplOptions.NoInlining)]
				get
				{
					return escapeValues;
				}
				[MethodImpl(MethodImplOptions.NoInlining)]
				set
				{
					escapeValues = value;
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
					// When the wrapped writer is not a StreamWriter, stream was never assigned,
					// and this returns null.
					return (Stream)stream;
				}
			}

			[MethodImpl(MethodImplOptions.NoInlining)]
			public ReportWriter(TextWriter writer)
			{
				commentMarker = ';';
				separatorMarker = '=';
				lineEnding = Literals.LiteralTable.GetString(9780);
				indentBuffer = new StringBuilder();
				target = writer;
				// The as cast yields null for any other TextWriter, so stream stays null and
				// BaseStream reports no stream.
				StreamWriter streamWriter = writer as StreamWriter;
				if (streamWriter != null)
				{
					stream = GetBaseStream(streamWriter);
				}
			}

			[MethodImpl(MethodImplOptions.NoInlining)]
			public void Close()
			{
				// The state becomes Closed only after CloseWriter returns. If closing throws, the
				// state keeps its earlier value.
				CloseWriter(target);
				currentState = WriterState.Closed;
			}

			[MethodImpl(MethodImplOptions.NoInlining)]
			public void Flush()
			{
				FlushWriter(target);
			}

			[MethodImpl(MethodImplOptions.NoInlining)]
			public override string ToString()
			{
				// The text comes from the wrapped writer. For a StringWriter, for example, that is
				// everything written so far.
				return target.ToString();
			}

			[MethodImpl(MethodImplOptions.NoInlining)]
			public void WriteSection(string name)
			{
				// The closed check comes before currentState is overwritten with Section.
				EnsureNotClosed();
				currentState = WriterState.Section;
				// The header is a fixed prefix, the raw section name and a fixed suffix. The name
				// is not passed through FormatValue or FormatComment.
				WriteLine((string)Concat(Literals.LiteralTable.GetString(9788), name, Literals.LiteralTable.GetString(9794)));
			}

			[MethodImpl(MethodImplOptions.NoInlining)]
			public void WriteSectionWithComment(string name, string comment)
			{
				EnsureNotClosed();
				currentState = WriterState.Section;
				// This builds the same header as WriteSection, with the comment, after
				// FormatComment, appended on the same line.
				WriteLine((string)Concat(Literals.LiteralTable.GetString(9800), name, Literals.LiteralTable.GetString(9806), FormatComment(comment)));
			}

			[MethodImpl(MethodImplOptions.NoInlining)]
			public void WriteEntry(string key, string value)
			{
				// Entry writers call EnsureState rather than EnsureNotClosed, and they leave
				// currentState unchanged.
				EnsureState();
				// The line has five parts: the key as given, a fixed text, the current
				// separatorMarker, another fixed text and the value after FormatValue. Changing
				// SeparatorChar therefore changes only the third part of later lines.
				WriteLine((string)ConcatAll(new object[5]
				{
					key,
					Literals.LiteralTable.GetString(9812),
					separatorMarker,
					Literals.LiteralTable.GetString(9818),
					FormatValue(value)
				}));
			}

			[MethodImpl(MethodImplOptions.NoInlining)]
			public void WriteEntryWithComment(string key, string value, string comment)
			{
				EnsureState();
				// The comment text is passed through FormatComment and placed after the value
				// on the same line.
				WriteLine((string)ConcatAll(new object[6]
				{
					key,
					Literals.LiteralTable.GetString(9824),
					separatorMarker,
					Literals.LiteralTable.GetString(9830),
					FormatValue(value),
					FormatComment(comment)
				}));
			}
		}
	}
}
