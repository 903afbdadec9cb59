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
			#region e: Variables.
			private int indentation = 0;
			private bool escapeValues = false;
			private Activation.WriteState state;
			/// <summary>
			/// Defaults are ';' between records and '=' between key and value; both can be changed
			/// between writes.
			/// </summary>
			private char separator = ';';
			private char assignmentChar = '=';
			private TextWriter writer = null;
			private string terminator = Resources2.StringTable.GetString(8840);
			private StringBuilder prefix = new StringBuilder();
			private Stream stream = null;
			private bool disposed = false;
			#endregion

			#region e: Properties.
			/// <summary>
			/// The setter rebuilds the prefix as that many spaces, e.g. 4 gives four spaces. A
			/// negative value throws before anything changes, so the old prefix stays.
			/// </summary>
			public int Indentation
			{
				get
				{
					return this.indentation;
				}
				set
				{
					if (value < 0)
					{
						throw new ArgumentException(Resources2.StringTable.GetString(8782));
					}
					this.indentation = value;
					this.prefix.Remove(0, this.prefix.Length);
					for (int o = 0; o < value; o++)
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
			public char Separator
			{
				get
				{
					return this.separator;
				}
				set
				{
					this.separator = value;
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
					return (Stream)this.stream;
				}
			}
			#endregion

			#region e: Construstors.
			/// <summary>
			/// BaseStream is set only when the writer is a StreamWriter; for any other TextWriter
			/// it stays null.
			/// </summary>
			public ReportWriter(TextWriter e)
			{
				StreamWriter o;
				this.writer = e;
				o = e as StreamWriter;
				if (o == null)
				{
					return;
				}
				this.stream = o.BaseStream;
			}
			#endregion

			#region e: Methods.
			/// <summary>
			/// Disposes the wrapped writer and marks the state Closed.
			/// </summary>
			public void Close()
			{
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
			public void WriteSection(string e)
			{
				this.ThrowIfDisposed();
				// State is set to Section before the header line is written.
				this.state = Activation.WriteState.Section;
				this.WriteLine(Resources2.StringTable.GetString(8848) + e + Resources2.StringTable.GetString(8854));
			}
			public void WriteSection(string e, string o)
			{
				this.ThrowIfDisposed();
				this.state = Activation.WriteState.Section;
				this.WriteLine(Resources2.StringTable.GetString(8860) + e + Resources2.StringTable.GetString(8866) + this.FormatRecord(o));
			}
			public void WriteEntry(string e, string o)
			{
				this.ValidateState();
				// The key, the current assignment character and the value are joined with fixed
				// strings; the value passes through FormatValue.
				this.WriteLine(e + Resources2.StringTable.GetString(8872) + this.assignmentChar + Resources2.StringTable.GetString(8878) + this.FormatValue(o));
			}
			public void WriteEntry(string e, string o, string t)
			{
				this.ValidateState();
				// The third argument follows the value, formatted by FormatRecord.
				this.WriteLine(e + Resources2.StringTable.GetString(8884) + this.assignmentChar + Resources2.StringTable.GetString(8890) + this.FormatValue(o) + this.FormatRecord(t));
			}
			#endregion
		}
	}
}
