/*
 * Reads line-based text made of bracketed section headers, key and value lines split by an
 * assignment character, and comment lines starting with a semicolon, one field per call.
 * ReadNextField marks the reader as reading and calls ReadField. ReadField peeks at the next
 * character, clears the key, value and comment builders left from the previous field, then picks a
 * branch that sets parseState. MoveToNextSection and MoveToNextKey call ReadNextField in a loop
 * and stop on the parseState it leaves. Close and Dispose both close the underlying reader.
 */
using System;
using System.IO;
using System.Text;


namespace App.Licensing
{
    internal sealed partial class AesCipher
    {
        internal partial class TextRecordReader : IDisposable
        {
            public bool EndOfInput
            {
                [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
                get{return endOfInput;}
                [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
                set{endOfInput=value;}
            }
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            public TextRecordReader(string path)
            {
                // The line counter and the position counter both start at 1.
                lineNumber=1;
                // Starts as true and is only changed through the EndOfInput property.
                endOfInput=true;
                // The semicolon is the only comment character. It is fixed here, unlike the
                // assignment characters, which SetAssignmentChars can replace.
                commentChars=new char[]{';'};
                // This reader opens its own StreamReader on the path, and Close and Dispose close
                // it.
                this.reader=new StreamReader(path);
                this.parseState=ParseState.Start;
                this.linePosition=1;
                this.keyBuilder=new StringBuilder();
                this.valueBuilder=new StringBuilder();
                this.commentBuilder=new StringBuilder();
                this.assignmentChars=new char[]{'='};
                this.readState=ReadState.Initial;
            }
            /// <summary>
            /// The given TextReader is stored, not copied, so Close or Dispose on this object also
            /// closes the caller's reader.
            /// </summary>
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            public TextRecordReader(TextReader reader)
            {
                this.lineNumber=1;
                this.endOfInput=true;
                this.reader=reader;
                this.parseState=ParseState.Start;
                this.linePosition=1;
                this.keyBuilder=new StringBuilder();
                this.valueBuilder=new StringBuilder();
                this.commentBuilder=new StringBuilder();
                this.assignmentChars=new char[]{'='};
                this.commentChars=new char[]{';'};
                this.readState=ReadState.Initial;
            }
            /// <summary>
            /// Returns what ReadField returns: false when the first peek finds the end of input,
            /// and true for any other field, including comments and blank lines.
            /// </summary>
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            public bool ReadNextField()
            {
                this.readState=ReadState.Reading;
                return this.ReadField();
            }
            /// <summary>
            /// Reads fields until the last one leaves parseState at Section, or input runs out. For
            /// lines "a=1" then "[s]", the first pass reads the key line and the second reads the
            /// header and returns true.
            /// </summary>
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            public bool MoveToNextSection()
            {
                bool more=false;
                do
                {
                    more=this.ReadNextField();
                }
                while(this.parseState!=ParseState.Section&&more);
                return more;
            }
            /// <summary>
            /// Comment and blank-line fields leave parseState at Start and are skipped. A key line
            /// returns true. A section header returns false, so a key-by-key loop stops at the next
            /// section instead of crossing into it.
            /// </summary>
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            public bool MoveToNextKey()
            {
                bool more=false;
                do
                {
                    more=this.ReadNextField();
                    if(this.parseState==ParseState.Section)
                    {
                        return false;
                    }
                    if(this.parseState==ParseState.KeyValue)
                    {
                        return more;
                    }
                }
                while(more);
                return more;
            }
            /// <summary>
            /// The last field's key, value and comment are cleared first, so nothing read earlier
            /// stays visible after closing.
            /// </summary>
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            public void Close()
            {
                this.ClearLastField();
                this.readState=ReadState.Closed;
                if(this.reader==null)
                {
                    return;
                }
                this.reader.Close();
            }
            /// <summary>
            /// Passes true so that Dispose(bool) also suppresses finalization.
            /// </summary>
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            public void Dispose()
            {
                this.Dispose(true);
            }
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            public char[] GetEmptyChars()
            {
                return new char[0];
            }
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            public void IgnoreChars(char[] chars){}
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            public char[] GetAssignmentChars()
            {
                // A copy is returned so callers cannot change the assignment characters in use by
                // editing the result.
                char[] copy=new char[this.assignmentChars.Length];
                Array.Copy(this.assignmentChars,0,copy,0,this.assignmentChars.Length);
                return copy;
            }
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            public void SetAssignmentChars(char[] chars)
            {
                // An empty array is rejected because the key reader's error message reads the
                // first assignment character.
                if(chars.Length<1)
                {
                    throw new ArgumentException(Literals.LiteralTable.GetString(9396));
                }
                // The caller's array is stored as given, so later edits to it change the
                // assignment characters this reader uses.
                this.assignmentChars=chars;
            }
            /// <summary>
            /// The disposed flag makes later calls do nothing. Close does not set this flag, so
            /// Dispose after Close calls Close on the reader a second time.
            /// </summary>
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            protected virtual void Dispose(bool disposing)
            {
                if(!this.disposed)
                {
                    this.reader.Close();
                    this.disposed=true;
                    if(disposing)
                    {
                        GC.SuppressFinalize(this);
                    }
                }
            }
            /// <summary>
            /// Resets every per-field result, so a field that sets only some of them cannot show
            /// another field's key, value or comment.
            /// </summary>
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            private void ClearLastField()
            {
                this.keyBuilder.Remove(0,this.keyBuilder.Length);
                this.valueBuilder.Remove(0,this.valueBuilder.Length);
                this.commentBuilder.Remove(0,this.commentBuilder.Length);
                this.parseState=ParseState.Start;
                this.hasComment=false;
            }
            /// <summary>
            /// Picks how to read one field from a single peeked character. Nothing is consumed
            /// before the choice is made.
            /// </summary>
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            private bool ReadField()
            {
                bool result=true;
                int next=this.Peek();
                this.ClearLastField();
                // Only the marker is consumed here. parseState stays Start, so the key and section
                // loops read past comment lines.
                if(this.IsCommentChar(next))
                {
                    this.parseState=ParseState.Start;
                    this.ReadChar();
                    this.ReadComment();
                    return result;
                }
                // Codes above 13 include the space (32) and '[' (91). Tab (9), line feed (10),
                // carriage return (13) and end of input (-1) fall through to the checks below. For
                // example, 'k' (107) goes to ReadKeyValue.
                if(next>13)
                {
                    if(next==32)
                    {
                        this.SkipWhitespace();
                        // The whole leading whitespace run is skipped, then the field is read by
                        // one nested call.
                        this.ReadField();
                    }
                    else if(next==91)
                    {
                        this.ReadSectionHeader();
                    }
                    else
                    {
                        this.ReadKeyValue();
                    }
                    return result;
                }
                // Sets readState to EndOfFile, and this is the only path that returns false.
                if(next==-1)
                {
                    this.readState=ReadState.EndOfFile;
                    return false;
                }
                switch(next)
                {
                    // Tab and carriage return are skipped as whitespace, and the field is then
                    // read by one nested call, as in the space branch.
                    case 9:
                    case 13:
                        this.SkipWhitespace();
                        this.ReadField();
                        break;
                    // A lone line feed is consumed as an empty field with parseState Start. A
                    // blank line therefore counts as one field.
                    case 10:
                        this.ReadChar();
                        break;
                    // Any other control character below 14 is treated as the start of a key.
                    default:
                        this.ReadKeyValue();
                        break;
                }
                return result;
            }
            /// <summary>
            /// Skips whitespace after the consumed marker, then reads through the end of the line
            /// into commentBuilder. For example, ";  note  " gives "note".
            /// </summary>
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            private void ReadComment()
            {
                int ch=-1;
                this.SkipWhitespace();
                // Marks the line as having a comment; the rest of the line is its text.
                this.hasComment=true;
                do
                {
                    ch=this.ReadChar();
                    // The line feed that ends the loop is appended too and dropped by the trim
                    // in TrimBuilder; the end of input (-1) is not appended.
                    if(ch!=-1)
                    {
                        this.commentBuilder.Append((char)ch);
                    }
                }
                while(!this.IsEndOfLine(ch));
                this.TrimBuilder(this.commentBuilder);
            }
            /// <summary>
            /// Replaces the builder's contents with their trimmed form. For example, "  name "
            /// becomes "name".
            /// </summary>
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            private void TrimBuilder(StringBuilder builder)
            {
                string text=builder.ToString();
                builder.Remove(0,builder.Length);
                builder.Append(text.Trim());
            }
            /// <summary>
            /// Reads one key line. Characters go into keyBuilder up to the first assignment
            /// character, then the value and the rest of the line are read.
            /// </summary>
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            private void ReadKeyValue()
            {
                int ch=-1;
                // Set before reading so MoveToNextKey sees KeyValue even when this method throws.
                this.parseState=ParseState.KeyValue;
                while(true)
                {
                    // The character is only peeked, so the assignment character or line end that
                    // stops the loop stays unread.
                    ch=this.Peek();
                    if(this.IsAssignmentChar(ch))
                    {
                        break;
                    }
                    if(this.IsEndOfLine(ch))
                    {
                        // The end of the line before any assignment character means the line has
                        // no valid key, and parsing stops with an exception naming the first
                        // assignment character.
                        throw new RecordFormatException(this,string.Format(Literals.LiteralTable.GetString(9468),this.assignmentChars[0]));
                    }
                    // Only characters that are neither assignment characters nor line ends reach
                    // this append.
                    this.keyBuilder.Append((char)this.ReadChar());
                }
                // Consumes the assignment character that ended the key loop before the value is
                // read.
                this.ReadChar();
                // The value is read only after the assignment character has been consumed, so the
                // value does not start with that character.
                this.ReadValue();
                this.ReadRestOfLine();
                // The key is trimmed last, after the value and line are read. For example, "name =
                // x" leaves keyBuilder as "name".
                this.TrimBuilder(this.keyBuilder);
            }
        }
    }
}
