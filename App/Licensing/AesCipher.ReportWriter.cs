using System;
using System.IO;
using System.Text;

namespace App.Licensing
{
	internal sealed partial class AesCipher
	{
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
			public void WriteComment(string comment)
			{
				EnsureNotClosed();
				WriteLine(comment == null ? "" : commentMarker + " " + comment);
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

			private void WriteLine(string text)
			{
				((TextWriter)target).Write(indentBuffer.ToString() + text + (string)lineEnding);
			}

			/// <summary>
			/// The comment part of a line, " ; text" with the default comment character; "" for null.
			/// </summary>
			private string FormatComment(string comment)
			{
				return comment == null ? "" : " " + commentMarker + " " + comment;
			}

			/// <summary>
			/// With EscapeValues set the value is put in double quotes; line breaks are stripped.
			/// </summary>
			private string FormatValue(string value)
			{
				return (escapeValues ? "\"" + value + "\"" : value).Replace("\r", "").Replace("\n", "");
			}

			internal static void RemoveText(object builder, int start, int length) { ((StringBuilder)builder).Remove(start, length); }
			internal static int GetTextLength(object builder) { return ((StringBuilder)builder).Length; }
			internal static void AppendChar(object builder, char ch) { ((StringBuilder)builder).Append(ch); }
			internal static object GetBaseStream(object writer) { return ((StreamWriter)writer).BaseStream; }
			internal static void CloseWriter(object writer) { ((TextWriter)writer).Close(); }
			internal static void FlushWriter(object writer) { ((TextWriter)writer).Flush(); }
			internal static object Concat(object first, object second, object third) { return string.Concat(first, second, third); }
			internal static object Concat(object first, object second, object third, object fourth) { return string.Concat(first, second, third, fourth); }
			internal static object ConcatAll(object[] parts) { return string.Concat(parts); }
		}
	}
}
