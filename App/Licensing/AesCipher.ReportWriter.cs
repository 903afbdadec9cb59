using System;
using System.IO;
using System.Text;

namespace App.Licensing
{
	internal sealed partial class AesCipher
	{
		/// <summary>
		/// The helpers below follow the Activation copy's ReportWriter.
		/// </summary>
		internal partial class ReportWriter
		{
			/// <summary>
			/// Closes the wrapped writer once; later calls do nothing.
			/// </summary>
			public void Dispose()
			{
				if (!disposed)
				{
					CloseWriter(target);
					disposed = true;
				}
			}

			/// <summary>
			/// A comment line; null writes an empty line.
			/// </summary>
			public void WriteComment(string e)
			{
				EnsureNotClosed();
				WriteLine(e == null ? "" : commentMarker + " " + e);
			}

			private void EnsureNotClosed()
			{
				if (currentState == WriterState.Closed)
				{
					throw new InvalidOperationException();
				}
			}

			/// <summary>
			/// Entries need a section first: Initial and Closed throw.
			/// </summary>
			private void EnsureState()
			{
				EnsureNotClosed();
				if (currentState == WriterState.Initial)
				{
					throw new InvalidOperationException();
				}
			}

			private void WriteLine(string e)
			{
				((TextWriter)target).Write(buffer.ToString() + e + (string)lineEnding);
			}

			/// <summary>
			/// The comment part of a line, " ; text" with the default comment character; "" for null.
			/// </summary>
			private string BuildLine(string e)
			{
				return e == null ? "" : " " + commentMarker + " " + e;
			}

			/// <summary>
			/// With AutoFlush set the value is put in double quotes; line breaks are stripped.
			/// </summary>
			private string Quote(string e)
			{
				return (isBlockOpen ? "\"" + e + "\"" : e).Replace("\r", "").Replace("\n", "");
			}

			internal static void RemoveText(object e, int o, int ap) { ((StringBuilder)e).Remove(o, ap); }
			internal static int GetTextLength(object e) { return ((StringBuilder)e).Length; }
			internal static void AppendChar(object e, char o) { ((StringBuilder)e).Append(o); }
			internal static object GetBaseStream(object e) { return ((StreamWriter)e).BaseStream; }
			internal static void CloseWriter(object e) { ((TextWriter)e).Close(); }
			internal static void FlushWriter(object e) { ((TextWriter)e).Flush(); }
			internal static object Concat3(object e, object o, object ap) { return string.Concat(e, o, ap); }
			internal static object Concat4(object e, object o, object ap, object aq) { return string.Concat(e, o, ap, aq); }
			internal static object ConcatAll(object[] e) { return string.Concat(e); }
		}
	}
}
