using System;

namespace Syrofen.Support.Library
{
   /// <summary>
   /// A dictionary from element IDs to double values.
   /// </summary>
   public interface IHmIDToDoubleDictionary
   {
      /// <summary>
      /// Gets the number of entries.
      /// </summary>
      Int32 Count { get; }

      /// <summary>
      /// Adds a value for an element ID.
      /// </summary>
      /// <param name="id">Element ID.</param>
      /// <param name="value">Value for the element.</param>
      void Add(Int32 id, double value);

      /// <summary>
      /// Gets or sets the value for an element ID.
      /// </summary>
      /// <param name="id">Element ID.</param>
      double this[Int32 id] { get; set; }
   }
}
