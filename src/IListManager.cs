using System;

namespace Syrofen.Domain
{
   /// <summary>
   /// Manages a list of domain elements.
   /// </summary>
   public interface IListManager
   {
      /// <summary>
      /// Gets the number of elements.
      /// </summary>
      Int32 Count { get; }
   }
}
