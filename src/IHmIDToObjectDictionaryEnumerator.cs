using System;

namespace Syrofen.Support.Library
{
   /// <summary>
   /// Enumerates the entries of an <see cref="IHmIDToObjectDictionary"/>.
   /// </summary>
   public interface IHmIDToObjectDictionaryEnumerator
   {
      /// <summary>
      /// Moves to the next entry.
      /// </summary>
      /// <returns>True if there is an entry, and false at the end.</returns>
      bool MoveNext();

      /// <summary>
      /// Gets the element ID of the current entry.
      /// </summary>
      Int32 Int32Key { get; }

      /// <summary>
      /// Gets the value of the current entry.
      /// </summary>
      object Value { get; }
   }
}
