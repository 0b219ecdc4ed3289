using System;
using System.Collections.Generic;

namespace Syrofen.Support.Library
{
   /// <summary>
   /// A dictionary from element IDs to double values.
   /// </summary>
   public class HmIDToDoubleDictionary : IHmIDToDoubleDictionary
   {
      #region Construction

      /// <summary>
      /// Initializes a new instance of the <see cref="HmIDToDoubleDictionary"/> class.
      /// </summary>
      /// <param name="capacity">Number of entries to make room for.</param>
      public HmIDToDoubleDictionary(Int32 capacity)
      {
        Values = new Dictionary<Int32, double>(capacity);
      }

      #endregion

      #region Public Properties and Methods

      /// <inheritdoc/>
      public Int32 Count
      {
        get { return Values.Count; }
      }

      /// <inheritdoc/>
      public void Add(Int32 id, double value)
      {
        Values.Add(id, value);
      }

      /// <inheritdoc/>
      public double this[Int32 id]
      {
        get { return Values[id]; }
        set { Values[id] = value; }
      }

      #endregion

      #region Private Properties

      /// <summary>
      /// Gets the values by element ID.
      /// </summary>
      private Dictionary<Int32, double> Values { get; set; }

      #endregion
   }
}
