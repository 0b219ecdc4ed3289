using System;

namespace Syrofen.Domain
{
   /// <summary>
   /// The model's domain data, handed in by the caller.
   /// </summary>
   public interface IDomainDataSet
   {
      /// <summary>
      /// Gets the manager of the elements of a domain element type.
      /// </summary>
      /// <param name="domainElementTypeName">Name of the domain element type, e.g. LateralLink.</param>
      /// <returns>The element manager; an <see cref="IListManager"/> where the elements are listed.</returns>
      object DomainElementManager(string domainElementTypeName);

      /// <summary>
      /// Gets the domain element type of an element.
      /// </summary>
      /// <param name="id">Element ID.</param>
      /// <returns>The type as an Int32 value of <see cref="DomainElementTypes"/>.</returns>
      Int32 DomainElementTypeID(Int32 id);
   }
}
