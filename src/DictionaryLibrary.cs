using System;
using System.Collections.Generic;

namespace Syrofen.Support.Library
{
   /// <summary>
   /// Creates dictionaries.
   /// </summary>
   public static class DictionaryLibrary
   {
      /// <summary>
      /// Creates an empty dictionary from element IDs to double values.
      /// </summary>
      /// <param name="capacity">Number of entries to make room for.</param>
      /// <returns>Newly created dictionary.</returns>
      public static IHmIDToDoubleDictionary NewHmIDToDoubleDictionary(Int32 capacity)
      {
        return new HmIDToDoubleDictionary(capacity);
      }

      /// <summary>
      /// Creates an empty dictionary.
      /// </summary>
      /// <param name="capacity">Number of entries to make room for.</param>
      /// <returns>Newly created dictionary.</returns>
      public static IDictionary<TKey, TValue> NewDictionary<TKey, TValue>(Int32 capacity)
      {
        return new Dictionary<TKey, TValue>(capacity);
      }
   }
}
