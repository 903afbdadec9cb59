using System;
using System.IO;
using System.Text;


namespace App.Licensing
{
    internal sealed partial class AesCipher
    {
        internal partial class TextRecordReader
        {
            private bool endOfInput;
            // Line and column of the next character, both from 1.
            private int lineNumber;
            private int linePosition;
            // Comment characters.
            private char[] commentChars;
            // Characters between key and value.
            private char[] assignmentChars;
            private TextReader reader;
            private ParseState parseState;
            private ReadState readState;
            private StringBuilder keyBuilder;
            private StringBuilder valueBuilder;
            private StringBuilder commentBuilder;
            private bool disposed;
            // True when the last line read had a comment.
            private bool hasComment;

            /// <summary>
            /// The key or section name of the last line read.
            /// </summary>
            public string Name { get { return keyBuilder.ToString(); } }
            public string Value { get { return valueBuilder.ToString(); } }
            /// <summary>
            /// The comment of the last line read, or null when it had none.
            /// </summary>
            public string Comment { get { return hasComment ? commentBuilder.ToString() : null; } }
            public ParseState Type { get { return parseState; } }
            internal int LineNumber { get { return lineNumber; } }
            internal int LinePosition { get { return linePosition; } }

            private int Peek()
            {
                return reader.Peek();
            }

            private int ReadChar()
            {
                int ch = reader.Read();
                if (ch == '\n')
                {
                    lineNumber++;
                    linePosition = 1;
                }
                else
                {
                    linePosition++;
                }
                return ch;
            }

            private bool IsCommentChar(int ch)
            {
                return Array.IndexOf(commentChars, (char)ch) >= 0;
            }

            private bool IsEndOfLine(int ch)
            {
                return ch == '\n' || ch == -1;
            }

            private bool IsAssignmentChar(int ch)
            {
                return Array.IndexOf(assignmentChars, (char)ch) >= 0;
            }

            /// <summary>
            /// Skips whitespace up to the end of the line; the line feed itself stays.
            /// </summary>
            private void SkipWhitespace()
            {
                while (Peek() != '\n' && char.IsWhiteSpace((char)Peek()))
                {
                    ReadChar();
                }
            }

            /// <summary>
            /// "[name]": the name goes to keyBuilder, trimmed. A line without ']' throws.
            /// </summary>
            private void ReadSectionHeader()
            {
                ReadChar();
                parseState = ParseState.Section;
                while (Peek() != ']')
                {
                    if (IsEndOfLine(Peek()))
                    {
                        throw new RecordFormatException(this, null);
                    }
                    keyBuilder.Append((char)ReadChar());
                }
                ReadChar();
                TrimBuilder(keyBuilder);
                ReadRestOfLine();
            }

            /// <summary>
            /// A value in double quotes is taken as written, up to the closing quote (a line
            /// without one throws); any other value runs to a comment character or the end of
            /// the line and is trimmed.
            /// </summary>
            private void ReadValue()
            {
                SkipWhitespace();
                if (Peek() == '"')
                {
                    ReadChar();
                    while (Peek() != '"')
                    {
                        if (IsEndOfLine(Peek()))
                        {
                            throw new RecordFormatException(this, null);
                        }
                        valueBuilder.Append((char)ReadChar());
                    }
                    ReadChar();
                    return;
                }
                while (!IsEndOfLine(Peek()) && !IsCommentChar(Peek()))
                {
                    valueBuilder.Append((char)ReadChar());
                }
                TrimBuilder(valueBuilder);
            }

            /// <summary>
            /// Reads a comment after a section header or value, then the rest of the line
            /// including its line feed. Other text after a closing ']' or '"' is dropped.
            /// </summary>
            private void ReadRestOfLine()
            {
                SkipWhitespace();
                if (IsCommentChar(Peek()))
                {
                    ReadChar();
                    ReadComment();
                    return;
                }
                while (!IsEndOfLine(ReadChar()))
                {
                }
            }
        }
    }
}
