using System;

namespace Syrofen.Support.Library
{
   /// <summary>
   /// A dictionary from element IDs to object values.
   /// </summary>
   public interface IHmIDToObjectDictionary
   {
      /// <summary>
      /// Gets the number of entries.
      /// </summary>
      Int32 Count { get; }

      /// <summary>
      /// Tells whether the dictionary has an entry for an element ID.
      /// </summary>
      /// <param name="id">Element ID.</param>
      /// <returns>True if the element ID has an entry, and false otherwise.</returns>
      bool Contains(Int32 id);

      /// <summary>
      /// Gets the value for an element ID.
      /// </summary>
      /// <param name="id">Element ID.</param>
      object this[Int32 id] { get; }

      /// <summary>
      /// Gets an enumerator over the entries.
      /// </summary>
      /// <returns>Enumerator positioned before the first entry.</returns>
      IHmIDToObjectDictionaryEnumerator GetEnumerator();
   }
}
