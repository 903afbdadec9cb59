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
            private int stepIndex;
            private int bufferStep;
            // Comment characters.
            private char[] fieldSeparators;
            // Characters between key and value.
            private char[] e3pRRafkO9;
            private TextReader reader;
            private ParseState parseState;
            private ReadState readState;
            private StringBuilder keyBuilder;
            private StringBuilder valueBuilder;
            private StringBuilder recordBuilder;
            private bool disposed;
            // True when the last line read had a comment.
            private bool pendingFlush;

            /// <summary>
            /// The key or section name of the last line read.
            /// </summary>
            public string Name { get { return keyBuilder.ToString(); } }
            public string Value { get { return valueBuilder.ToString(); } }
            /// <summary>
            /// The comment of the last line read, or null when it had none.
            /// </summary>
            public string Comment { get { return pendingFlush ? recordBuilder.ToString() : null; } }
            public ParseState Type { get { return parseState; } }
            internal int LineNumber { get { return stepIndex; } }
            internal int LinePosition { get { return bufferStep; } }

            private int eyfoEZwu0()
            {
                return reader.Peek();
            }

            private int ec4eXn0Ar()
            {
                int e = reader.Read();
                if (e == '\n')
                {
                    stepIndex++;
                    bufferStep = 1;
                }
                else
                {
                    bufferStep++;
                }
                return e;
            }

            private bool eccZPpE0H(int e)
            {
                return Array.IndexOf(fieldSeparators, (char)e) >= 0;
            }

            private bool etowlLY5b(int e)
            {
                return e == '\n' || e == -1;
            }

            private bool eNfieGfit(int e)
            {
                return Array.IndexOf(e3pRRafkO9, (char)e) >= 0;
            }

            /// <summary>
            /// Skips whitespace up to the end of the line; the line feed itself stays.
            /// </summary>
            private void eOnl1Cw7e()
            {
                while (eyfoEZwu0() != '\n' && char.IsWhiteSpace((char)eyfoEZwu0()))
                {
                    ec4eXn0Ar();
                }
            }

            /// <summary>
            /// "[name]": the name goes to keyBuilder, trimmed. A line without ']' throws.
            /// </summary>
            private void eJSAWZWUx()
            {
                ec4eXn0Ar();
                parseState = ParseState.Section;
                while (eyfoEZwu0() != ']')
                {
                    if (etowlLY5b(eyfoEZwu0()))
                    {
                        throw new RecordFormatException(this, null);
                    }
                    keyBuilder.Append((char)ec4eXn0Ar());
                }
                ec4eXn0Ar();
                CommitField(keyBuilder);
                ecxQ9SjmY();
            }

            /// <summary>
            /// A value in double quotes is taken as written, up to the closing quote (a line
            /// without one throws); any other value runs to a comment character or the end of
            /// the line and is trimmed.
            /// </summary>
            private void e14mayJSm()
            {
                eOnl1Cw7e();
                if (eyfoEZwu0() == '"')
                {
                    ec4eXn0Ar();
                    while (eyfoEZwu0() != '"')
                    {
                        if (etowlLY5b(eyfoEZwu0()))
                        {
                            throw new RecordFormatException(this, null);
                        }
                        valueBuilder.Append((char)ec4eXn0Ar());
                    }
                    ec4eXn0Ar();
                    return;
                }
                while (!etowlLY5b(eyfoEZwu0()) && !eccZPpE0H(eyfoEZwu0()))
                {
                    valueBuilder.Append((char)ec4eXn0Ar());
                }
                CommitField(valueBuilder);
            }

            /// <summary>
            /// Reads a comment after a section header or value, then the rest of the line
            /// including its line feed. Other text after a closing ']' or '"' is dropped.
            /// </summary>
            private void ecxQ9SjmY()
            {
                eOnl1Cw7e();
                if (eccZPpE0H(eyfoEZwu0()))
                {
                    ec4eXn0Ar();
                    ReadToDelimiter();
                    return;
                }
                while (!etowlLY5b(ec4eXn0Ar()))
                {
                }
            }
        }
    }
}
