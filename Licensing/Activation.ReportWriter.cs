/*
 * Writes a report of sections and key-value lines through a wrapped TextWriter, one line per
 * write. WriteSection first calls EnsureNotClosed, then sets the state to Section before writing
 * the header. WriteEntry calls ValidateState, then builds the key, the assignment character and
 * the value from FormatValue, with FormatComment output added when a comment is given. Close
 * disposes the wrapped writer and marks the state Closed.
 */
using System;
using System.IO;
using System.Text;
using System.Management;
using System.Xml;

namespace Licensing
{
	internal sealed partial class Activation
	{
		internal partial class ReportWriter : IDisposable
		{
			#region Variables.
			private int indentation = 0;
			private bool escapeValues = false;
			/// <summary>
			/// Holds the enum's default value until WriteSection or Close sets it.
			/// </summary>
			private Activation.WriteState state;
			/// <summary>
			/// Defaults are ';' to start a comment and '=' between key and value; both can be changed
			/// between writes.
			/// </summary>
			private char commentChar = ';';
			private char assignmentChar = '=';
			private TextWriter writer = null;
			private string terminator = Resources2.StringTable.GetString(8840);
			/// <summary>
			/// Rebuilt by the Indentation setter to match the indentation count.
			/// </summary>
			private StringBuilder prefix = new StringBuilder();
			private Stream stream = null;
			private bool disposed = false;
			#endregion

			#region Properties.
			public int Indentation
			{
				get
				{
					return this.indentation;
				}
				set
				{
					// A negative value throws before any field changes, so the old indentation and
					// prefix stay as they were.
					if (value < 0)
					{
						throw new ArgumentException(Resources2.StringTable.GetString(8782));
					}
					this.indentation = value;
					// The prefix is cleared and refilled with one space per level, so setting 3
					// gives three spaces, and setting 0 gives an empty prefix.
					this.prefix.Remove(0, this.prefix.Length);
					for (int i = 0; i < value; i++)
					{
						this.prefix.Append(' ');
					}
				}
			}
			public bool EscapeValues
			{
				get
				{
					return this.escapeValues;
				}
				set
				{
					this.escapeValues = value;
				}
			}
			public Activation.WriteState State
			{
				get
				{
					return this.state;
				}
			}
			public char CommentChar
			{
				get
				{
					return this.commentChar;
				}
				set
				{
					this.commentChar = value;
				}
			}
			public char AssignmentChar
			{
				get
				{
					return this.assignmentChar;
				}
				set
				{
					this.assignmentChar = value;
				}
			}
			public Stream BaseStream
			{
				get
				{
					return this.stream;
				}
			}
			#endregion

			#region Constructors.
			public ReportWriter(TextWriter writer)
			{
				StreamWriter streamWriter;
				this.writer = writer;
				streamWriter = writer as StreamWriter;
				// BaseStream is set only for a StreamWriter; any other TextWriter leaves it null.
				if (streamWriter == null)
				{
					return;
				}
				this.stream = streamWriter.BaseStream;
			}
			#endregion

			#region Methods.
			public void Close()
			{
				// The state changes only after Dispose returns, so if Dispose throws, the state
				// stays as it was.
				this.writer.Dispose();
				this.state = Activation.WriteState.Closed;
			}
			public void Flush()
			{
				this.writer.Flush();
			}
			public override string ToString()
			{
				return this.writer.ToString();
			}
			public void WriteSection(string name)
			{
				this.EnsureNotClosed();
				this.state = Activation.WriteState.Section;
				this.WriteLine(Resources2.StringTable.GetString(8848) + name + Resources2.StringTable.GetString(8854));
			}
			public void WriteSection(string name, string comment)
			{
				this.EnsureNotClosed();
				this.state = Activation.WriteState.Section;
				this.WriteLine(Resources2.StringTable.GetString(8860) + name + Resources2.StringTable.GetString(8866) + this.FormatComment(comment));
			}
			public void WriteEntry(string key, string value)
			{
				this.ValidateState();
				this.WriteLine(key + Resources2.StringTable.GetString(8872) + this.assignmentChar + Resources2.StringTable.GetString(8878) + this.FormatValue(value));
			}
			public void WriteEntry(string key, string value, string comment)
			{
				this.ValidateState();
				// The comment follows the value, formatted by FormatComment.
				this.WriteLine(key + Resources2.StringTable.GetString(8884) + this.assignmentChar + Resources2.StringTable.GetString(8890) + this.FormatValue(value) + this.FormatComment(comment));
			}
			#endregion
		}
	}
}
