using System;
using System.Collections.Generic;

namespace Syrofen.Support.Library
{
   /// <summary>
   /// A dictionary from element IDs to object values.
   /// </summary>
   public class HmIDToObjectDictionary : IHmIDToObjectDictionary
   {
      #region Construction

      /// <summary>
      /// Initializes a new instance of the <see cref="HmIDToObjectDictionary"/> class.
      /// </summary>
      /// <param name="capacity">Number of entries to make room for.</param>
      public HmIDToObjectDictionary(Int32 capacity)
      {
        Values = new Dictionary<Int32, object>(capacity);
      }

      #endregion

      #region Public Properties and Methods

      /// <inheritdoc/>
      public Int32 Count
      {
        get { return Values.Count; }
      }

      /// <summary>
      /// Adds a value for an element ID.
      /// </summary>
      /// <param name="id">Element ID.</param>
      /// <param name="value">Value for the element; null for none.</param>
      public void Add(Int32 id, object value)
      {
        Values.Add(id, value);
      }

      /// <inheritdoc/>
      public bool Contains(Int32 id)
      {
        return Values.ContainsKey(id);
      }

      /// <inheritdoc/>
      public object this[Int32 id]
      {
        get { return Values[id]; }
      }

      /// <inheritdoc/>
      public IHmIDToObjectDictionaryEnumerator GetEnumerator()
      {
        return new Enumerator(Values.GetEnumerator());
      }

      #endregion

      #region Private Properties

      /// <summary>
      /// Gets the values by element ID.
      /// </summary>
      private Dictionary<Int32, object> Values { get; set; }

      #endregion

      #region Enumerator

      /// <summary>
      /// Enumerates the entries of the dictionary.
      /// </summary>
      private class Enumerator : IHmIDToObjectDictionaryEnumerator
      {
        private Dictionary<Int32, object>.Enumerator entries;

        public Enumerator(Dictionary<Int32, object>.Enumerator entries)
        {
          this.entries = entries;
        }

        public bool MoveNext()
        {
          return entries.MoveNext();
        }

        public Int32 Int32Key
        {
          get { return entries.Current.Key; }
        }

        public object Value
        {
          get { return entries.Current.Value; }
        }
      }

      #endregion
   }
}
