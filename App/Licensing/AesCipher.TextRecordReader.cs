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
            public TextRecordReader(string e)
            {
                stepIndex=1;
                // Starts as true and is only changed through the property in the shown code.
                endOfInput=true;
                fieldSeparators=new char[]{';'};
                this.reader=new StreamReader(e);
                this.parseState=ParseState.Start;
                this.bufferStep=1;
                this.keyBuilder=new StringBuilder();
                this.valueBuilder=new StringBuilder();
                this.recordBuilder=new StringBuilder();
                this.e3pRRafkO9=new char[]{'='};
                this.readState=ReadState.Initial;
            }
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            public TextRecordReader(TextReader e)
            {
                this.stepIndex=1;
                this.endOfInput=true;
                this.reader=e;
                this.parseState=ParseState.Start;
                this.bufferStep=1;
                this.keyBuilder=new StringBuilder();
                this.valueBuilder=new StringBuilder();
                this.recordBuilder=new StringBuilder();
                this.e3pRRafkO9=new char[]{'='};
                this.fieldSeparators=new char[]{';'};
                this.readState=ReadState.Initial;
            }
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            public bool ReadNextField()
            {
                this.readState=ReadState.Reading;
                return this.ReadField();
            }
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            public bool MoveToNextRecord()
            {
                // Keeps reading until a section header is reached or input ends; returns false
                // only when input runs out first.
                bool e84v=false;
                do
                {
                    e84v=this.ReadNextField();
                }
                while(this.parseState!=ParseState.Section&&e84v);
                return e84v;
            }
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            public bool ContainsRecord()
            {
                bool e84v=false;
                do
                {
                    e84v=this.ReadNextField();
                    // A section header ends the search, so keys are looked for only within the
                    // current section.
                    if(this.parseState==ParseState.Section)
                    {
                        return false;
                    }
                    // Returns on the first key-value pair found; comment lines and blank lines are
                    // skipped by looping.
                    if(this.parseState==ParseState.KeyValue)
                    {
                        return e84v;
                    }
                }
                while(e84v);
                return e84v;
            }
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            public void Close2()
            {
                // Builders and parse state are reset before closing, so nothing from the last
                // field survives a close.
                this.FlushBuilders();
                this.readState=ReadState.Closed;
                // The reader may be null here; closing is skipped rather than throwing.
                if(this.reader==null)
                {
                    return;
                }
                this.reader.Close();
            }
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
            public void ResetBuffer(char[] e){}
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            public char[] GetDelimiters()
            {
                // A copy is returned so callers cannot change the delimiters in use by editing the
                // result.
                char[] e=new char[this.e3pRRafkO9.Length];
                Array.Copy(this.e3pRRafkO9,0,e,0,this.e3pRRafkO9.Length);
                return e;
            }
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            public void SetDelimiters(char[] e)
            {
                // An empty array is rejected because the key reader's error message reads the
                // first delimiter.
                if(e.Length<1)
                {
                    throw new ArgumentException(Literals.LiteralTable.GetString(9396));
                }
                // The caller's array is stored as given, so later edits to it change the
                // delimiters this reader uses.
                this.e3pRRafkO9=e;
            }
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            protected virtual void Dispose(bool e)
            {
                // The flag makes repeated Dispose calls close the reader only once.
                if(!this.disposed)
                {
                    this.reader.Close();
                    this.disposed=true;
                    // Finalization is suppressed only on an explicit Dispose call, not when
                    // running from a finalizer.
                    if(e)
                    {
                        GC.SuppressFinalize(this);
                    }
                }
            }
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            private void FlushBuilders()
            {
                this.keyBuilder.Remove(0,this.keyBuilder.Length);
                this.valueBuilder.Remove(0,this.valueBuilder.Length);
                this.recordBuilder.Remove(0,this.recordBuilder.Length);
                this.parseState=ParseState.Start;
                this.pendingFlush=false;
            }
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            private bool ReadField()
            {
                bool result=true;
                int e=this.eyfoEZwu0();
                // Builders are cleared before every field, so a caller sees only the text of the
                // most recent field.
                this.FlushBuilders();
                if(this.eccZPpE0H(e))
                {
                    this.parseState=ParseState.Start;
                    this.ec4eXn0Ar();
                    this.ReadToDelimiter();
                    return result;
                }
                // Codes above 13 are split into space (32), '[' (91) and everything else, which
                // starts a key-value pair.
                if(e>13)
                {
                    if(e==32)
                    {
                        this.eOnl1Cw7e();
                        // The whole leading whitespace run is skipped, then the field is read by
                        // one nested call.
                        this.ReadField();
                    }
                    else if(e==91)
                    {
                        this.eJSAWZWUx();
                    }
                    else
                    {
                        this.ReadKeyValue();
                    }
                    return result;
                }
                // -1 is end of input; only this branch returns false, and it marks the read state
                // as end of file.
                if(e==-1)
                {
                    this.readState=ReadState.EndOfFile;
                    return false;
                }
                switch(e)
                {
                    case 9:
                    case 13:
                        this.eOnl1Cw7e();
                        this.ReadField();
                        break;
                    // A line feed (10) is consumed and the call still returns true, so an empty
                    // line counts as a read step without producing a key.
                    case 10:
                        this.ec4eXn0Ar();
                        break;
                    default:
                        this.ReadKeyValue();
                        break;
                }
                return result;
            }
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            private void ReadToDelimiter()
            {
                int num=-1;
                this.eOnl1Cw7e();
                // Marks a flush as pending while the rest of the line is collected.
                this.pendingFlush=true;
                do
                {
                    num=this.ec4eXn0Ar();
                    // The line feed that ends the loop is appended too and dropped by the trim
                    // in CommitField; the end of input (-1) is not appended.
                    if(num!=-1)
                    {
                        this.recordBuilder.Append((char)num);
                    }
                }
                while(!this.etowlLY5b(num));
                this.CommitField(this.recordBuilder);
            }
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            private void CommitField(StringBuilder e)
            {
                // Trims the builder in place, e.g. "  key " becomes "key", so callers read the
                // trimmed text from the same builder.
                string text=e.ToString();
                e.Remove(0,e.Length);
                e.Append(text.Trim());
            }
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            private void ReadKeyValue()
            {
                int num=-1;
                // Set before reading so ContainsRecord sees KeyValue even when this method throws.
                this.parseState=ParseState.KeyValue;
                while(true)
                {
                    num=this.eyfoEZwu0();
                    if(this.eNfieGfit(num))
                    {
                        break;
                    }
                    if(this.etowlLY5b(num))
                    {
                        // A delimiter hit before the loop's end condition means the line has no
                        // valid key, and parsing stops with an exception naming the first
                        // delimiter.
                        throw new RecordFormatException(this,string.Format(Literals.LiteralTable.GetString(9468),this.e3pRRafkO9[0]));
                    }
                    this.keyBuilder.Append((char)this.ec4eXn0Ar());
                }
                // Consumes the character that ended the key loop before the value is read.
                this.ec4eXn0Ar();
                this.e14mayJSm();
                this.ecxQ9SjmY();
                this.CommitField(this.keyBuilder);
            }
        }
    }
}
