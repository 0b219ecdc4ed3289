using System;
using System.Collections.Generic;

namespace Syrofen.Support.Library
{
   /// <summary>
   /// An ordered collection of element IDs.
   /// </summary>
   public class HmIDCollection
   {
      #region Construction

      /// <summary>
      /// Initializes a new instance of the <see cref="HmIDCollection"/> class.
      /// </summary>
      /// <param name="capacity">Number of IDs to make room for.</param>
      public HmIDCollection(Int32 capacity)
      {
        IDs = new List<Int32>(capacity);
        Members = new HashSet<Int32>();
      }

      #endregion

      #region Public Properties and Methods

      /// <summary>
      /// Gets the number of IDs.
      /// </summary>
      public Int32 Count
      {
        get { return IDs.Count; }
      }

      /// <summary>
      /// Gets the ID at a position.
      /// </summary>
      /// <param name="index">Position in the collection.</param>
      public Int32 this[Int32 index]
      {
        get { return IDs[index]; }
      }

      /// <summary>
      /// Adds an ID at the end.
      /// </summary>
      /// <param name="id">Element ID.</param>
      public void Add(Int32 id)
      {
        IDs.Add(id);
        Members.Add(id);
      }

      /// <summary>
      /// Tells whether the collection holds an ID.
      /// </summary>
      /// <param name="id">Element ID.</param>
      /// <returns>True if the ID is in the collection, and false otherwise.</returns>
      public bool Contains(Int32 id)
      {
        return Members.Contains(id);
      }

      #endregion

      #region Private Properties

      /// <summary>
      /// Gets the IDs in the order they were added.
      /// </summary>
      private List<Int32> IDs { get; set; }

      /// <summary>
      /// Gets the same IDs as a set, so that Contains, called for every customer on a pipe at
      /// every time step, does not search the list.
      /// </summary>
      private HashSet<Int32> Members { get; set; }

      #endregion
   }
}
