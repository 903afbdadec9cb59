using System;
using System.Collections;
using System.IO;

namespace Licensing
{
  internal sealed partial class Activation
  {
    internal partial class ReportWriter : IDisposable
    {
      /// <summary>
      /// Moves Initial to Writing, a state in which ValidateState still throws, and writes a line
      /// holding only the prefix and terminator.
      /// </summary>
      public void WriteBlankLine()
      {
        EnsureNotClosed();
        if (state == WriteState.Initial)
        {
          state = WriteState.Writing;
        }
        WriteLine("");
      }

      /// <summary>
      /// A null comment writes just the prefix and terminator; otherwise, with comment character
      /// "," and comment "a", the line is prefix + ", a" + terminator.
      /// </summary>
      public void WriteComment(string comment)
      {
        EnsureNotClosed();
        if (state == WriteState.Initial)
        {
          state = WriteState.Writing;
        }
        if (comment == null)
        {
          WriteLine("");
          return;
        }
        WriteLine(commentChar + " " + comment);
      }

      /// <summary>
      /// The public Dispose passes true, so the Dispose(bool) overload also calls
      /// GC.SuppressFinalize.
      /// </summary>
      public void Dispose()
      {
        Dispose(true);
      }

      /// <summary>
      /// The disposed flag makes repeat calls return at once; it is set only after both
      /// writer.Close and stream.Close return, so an exception from either leaves it false.
      /// </summary>
      protected virtual void Dispose(bool disposing)
      {
        if (disposed)
        {
          return;
        }
        writer.Close();
        stream.Close();
        disposed = true;
        if (disposing)
        {
          GC.SuppressFinalize(this);
        }
      }

      /// <summary>
      /// With escapeValues the quotes are added before line breaks are stripped, so "a\r\nb"
      /// becomes the quoted text "ab"; quotes already inside the value are left as they are.
      /// </summary>
      private string FormatValue(string value)
      {
        string result = null;
        if (escapeValues)
        {
          result = RemoveLineBreaks('"' + value + '"');
        }
        else
        {
          result = RemoveLineBreaks(value);
        }
        return result;
      }

      /// <summary>
      /// Initial, Writing and Closed throw; Section and Complete pass.
      /// </summary>
      private void ValidateState()
      {
        // A Closed state is rejected here by EnsureNotClosed, so the switch's own Closed case is
        // never reached.
        EnsureNotClosed();
        switch (state)
        {
          case WriteState.Initial:
          case WriteState.Writing:
            {
              throw new System.InvalidOperationException();
            }
          case WriteState.Closed:
            {
              throw new System.InvalidOperationException();
            }
          case WriteState.Complete:
            {
              return;
            }
        }
      }

      private void EnsureNotClosed()
      {
        if (state == WriteState.Closed)
        {
          throw new System.InvalidOperationException();
        }
      }

      /// <summary>
      /// Unlike WriteComment, the non-null result starts with a space: with commentChar "," and
      /// comment "a" it is " , a"; Concat calls ToString on each object.
      /// </summary>
      private string FormatComment(string comment)
      {
        if (comment == null)
        {
          return "";
        }
        return string.Concat(new object[] { " ", commentChar, " ", comment });
      }

      /// <summary>
      /// Every line written goes through here, so each one starts with prefix, which must not be
      /// null.
      /// </summary>
      private void WritePrefixed(string value)
      {
        writer.Write(prefix.ToString() + value);
      }

      private void WriteLine(string value)
      {
        WritePrefixed(value + terminator);
      }

      /// <summary>
      /// Strips line breaks, so a value always stays on one line.
      /// </summary>
      private string RemoveLineBreaks(string value)
      {
        // Carriage returns and line feeds are removed separately, so "\r\n", a lone "\r" and a
        // lone "\n" all vanish; value must not be null.
        return value.Replace("\r", "").Replace("\n", "");
      }
    }

    internal sealed partial class ListBackedDictionary : IDictionary, ICollection, IEnumerable
    {
      /// <summary>
      /// Keys are looked up through hashTable, while listStore holds DictionaryEntry items in
      /// order; each mutating member updates both so they hold the same keys.
      /// </summary>
      private object hashTable;
      private object listStore;

      /// <summary>
      /// Reads the list by position and does no range check of its own.
      /// </summary>
      public object ValueAt(int index)
      {
        return ((DictionaryEntry)GetListEntry(listStore, index)).Value;
      }

      /// <summary>
      /// The key keeps its position; only its value changes, in both the list and the hash.
      /// </summary>
      public void SetEntryAt(int index, object value)
      {
        if (index < 0 || index >= Count)
        {
          throw new System.ArgumentOutOfRangeException();
        }
        DictionaryEntry entry = (DictionaryEntry)GetListEntry(listStore, index);
        object key = entry.Key;
        SetListEntry(listStore, index, new DictionaryEntry(key, value));
        SetHashEntry(hashTable, key, value);
      }

      public object this[object key]
      {
        get
        {
          return GetHashEntry(hashTable, key);
        }
        set
        {
          // A new key goes through Add and lands at the end of the list; an existing key keeps its
          // position.
          if (!HashContains(hashTable, key))
          {
            Add(key, value);
            return;
          }
          SetHashEntry(hashTable, key, value);
          SetListEntry(listStore, IndexOfKey(key), new DictionaryEntry(key, value));
        }
      }

      public ICollection Keys
      {
        get
        {
          // Keys and Values build a fresh ArrayList in list order, so changing the result does not
          // change the dictionary.
          ArrayList keys = new ArrayList();
          for (int i = 0; i < GetListCount(listStore); i++)
          {
            keys.Add(((DictionaryEntry)GetListEntry(listStore, i)).Key);
          }
          return keys;
        }
      }

      public ICollection Values
      {
        get
        {
          ArrayList values = new ArrayList();
          for (int i = 0; i < GetListCount(listStore); i++)
          {
            values.Add(((DictionaryEntry)GetListEntry(listStore, i)).Value);
          }
          return values;
        }
      }

      /// <summary>
      /// SyncRoot is the instance itself, although IsSynchronized reports false.
      /// </summary>
      public object SyncRoot
      {
        get
        {
          return this;
        }
      }

      /// <summary>
      /// Hash first, then the entry is appended to the end of the list, so insertion order is kept
      /// in listStore.
      /// </summary>
      public void Add(object key, object value)
      {
        AddToHash(hashTable, key, value);
        AddToList(listStore, new DictionaryEntry(key, value));
      }

      public void Clear()
      {
        ClearHash(hashTable);
        ClearList(listStore);
      }

      public bool Contains(object key)
      {
        return HashContains(hashTable, key);
      }

      public void CopyTo(Array array, int index)
      {
        // Copies from the hash store, whereas the enumerators walk the list.
        CopyHashTo(hashTable, array, index);
      }

      public void Insert(int index, object key, object value)
      {
        // An index equal to Count is allowed and appends: with Count 3, index 3 puts the entry
        // last.
        if (index > Count)
        {
          throw new System.ArgumentOutOfRangeException();
        }
        AddToHash(hashTable, key, value);
        InsertIntoList(listStore, index, new DictionaryEntry(key, value));
      }

      public void Remove(object key)
      {
        // The hash entry goes first; the list position is then found with IndexOfKey.
        RemoveFromHash(hashTable, key);
        RemoveFromList(listStore, IndexOfKey(key));
      }

      public void RemoveAt(int index)
      {
        if (index >= Count)
        {
          throw new System.ArgumentOutOfRangeException();
        }
        // The key is read from the list entry before that entry is removed, because it is needed
        // to remove the hash entry.
        RemoveFromHash(hashTable, ((DictionaryEntry)GetListEntry(listStore, index)).Key);
        RemoveFromList(listStore, index);
      }

      public IEnumerator GetEnumerator()
      {
        // All three enumerators cast listStore to ArrayList, so it must hold one, and enumeration
        // follows list order.
        return new ArrayListDictionaryEnumerator((ArrayList)listStore);
      }

      IDictionaryEnumerator IDictionary.GetEnumerator()
      {
        return new ArrayListDictionaryEnumerator((ArrayList)listStore);
      }

      System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
      {
        return new ArrayListDictionaryEnumerator((ArrayList)listStore);
      }

      public int Count
      {
        get
        {
          // Count is taken from the list, and the range checks in SetEntryAt, Insert and RemoveAt
          // depend on it.
          return GetListCount(listStore);
        }
      }

      public bool IsFixedSize
      {
        get
        {
          return false;
        }
      }

      public bool IsReadOnly
      {
        get
        {
          return false;
        }
      }

      public bool IsSynchronized
      {
        get
        {
          return false;
        }
      }

      public void CopyTo(DictionaryEntry[] array, int index)
      {
        // Like the Array overload, this copies from the hash store rather than the list.
        CopyHashTo(hashTable, array, index);
      }
    }
  }
}
