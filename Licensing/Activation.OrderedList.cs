/*
 * Holds the helpers of ListBackedDictionary, which pairs a Hashtable for lookup by key with an
 * ArrayList of DictionaryEntry items kept in order. It also holds an enumerator that walks such a
 * list by position. Each static helper casts its object argument and forwards one call, and
 * callers have to keep the two stores in step themselves.
 */
using System;
using System.Collections;

namespace Licensing
{
  internal sealed partial class Activation
  {
    internal sealed partial class ListBackedDictionary
    {
      public ListBackedDictionary()
      {
        // Both stores start empty, and IndexOfKey expects every list item to be a DictionaryEntry.
        hashTable = new Hashtable();
        listStore = new ArrayList();
      }

      /// <summary>
      /// Position of the key in the list, or -1 when absent.
      /// </summary>
      private int IndexOfKey(object key)
      {
        // A linear scan, so cost grows with the number of entries, and the first entry whose
        // Key.Equals(key) holds wins; with keys a, b, c, looking up b gives 1.
        for (int i = 0; i < GetListCount(listStore); i++)
        {
          if (((DictionaryEntry)GetListEntry(listStore, i)).Key.Equals(key))
          {
            return i;
          }
        }
        return -1;
      }

      internal static object GetListEntry(object list, int index) { return ((ArrayList)list)[index]; }
      internal static void SetListEntry(object list, int index, object entry) { ((ArrayList)list)[index] = entry; }
      internal static object GetHashEntry(object hash, object key) { return ((Hashtable)hash)[key]; }
      internal static void SetHashEntry(object hash, object key, object value) { ((Hashtable)hash)[key] = value; }
      internal static bool HashContains(object hash, object key) { return ((Hashtable)hash).ContainsKey(key); }
      internal static int GetListCount(object list) { return ((ArrayList)list).Count; }
      /// <summary>
      /// Hashtable.Add throws ArgumentException for a key already present, whereas SetHashEntry
      /// overwrites it.
      /// </summary>
      internal static void AddToHash(object hash, object key, object value) { ((Hashtable)hash).Add(key, value); }
      internal static void AddToList(object list, object entry) { ((ArrayList)list).Add(entry); }
      internal static void ClearHash(object hash) { ((Hashtable)hash).Clear(); }
      internal static void ClearList(object list) { ((ArrayList)list).Clear(); }
      internal static void CopyHashTo(object hash, Array array, int index) { ((Hashtable)hash).CopyTo(array, index); }
      /// <summary>
      /// Insert shifts every later entry up one place, so an index obtained from IndexOfKey before
      /// the insert is one too low from the insert point on.
      /// </summary>
      internal static void InsertIntoList(object list, int index, object entry) { ((ArrayList)list).Insert(index, entry); }
      internal static void RemoveFromHash(object hash, object key) { ((Hashtable)hash).Remove(key); }
      internal static void RemoveFromList(object list, int index) { ((ArrayList)list).RemoveAt(index); }
    }

    /// <summary>
    /// Walks a list of DictionaryEntry in order.
    /// </summary>
    internal sealed class ArrayListDictionaryEnumerator : IDictionaryEnumerator
    {
      private readonly ArrayList list;
      /// <summary>
      /// Starts before the first entry, so Entry, Key, Value and Current throw
      /// ArgumentOutOfRangeException until MoveNext has returned true.
      /// </summary>
      private int index = -1;

      public ArrayListDictionaryEnumerator(ArrayList list)
      {
        this.list = list;
      }

      public DictionaryEntry Entry { get { return (DictionaryEntry)list[index]; } }
      public object Key { get { return Entry.Key; } }
      public object Value { get { return Entry.Value; } }
      public object Current { get { return Entry; } }

      public bool MoveNext()
      {
        // Increments before comparing, so a two-entry list gives true, true, then false; further
        // calls keep raising index and keep returning false until Reset.
        return ++index < list.Count;
      }

      public void Reset()
      {
        index = -1;
      }
    }
  }
}
