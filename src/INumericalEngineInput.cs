using System;
using Syrofen.Domain;
using Syrofen.Support.Library;

namespace Syrofen.Calculations.Pressure.NumericalEngine
{
   /// <summary>
   /// The numerical engine's input, handed in by the caller.
   /// </summary>
   public interface INumericalEngineInput
   {
      /// <summary>
      /// Gets the IDs of the elements of a modeling element type and domain element type.
      /// </summary>
      /// <param name="type">Modeling element type.</param>
      /// <param name="domainElementTypeID">Domain element type as an Int32 value of <see cref="DomainElementTypes"/>.</param>
      /// <returns>The element IDs.</returns>
      HmIDCollection GetElementIDs(ModelingElementType type, Int32 domainElementTypeID);

      /// <summary>
      /// Gets a reader over fields of a domain element type in a data set.
      /// </summary>
      /// <param name="dataSetName">Name of the data set.</param>
      /// <param name="elementTypeName">Name of the element type.</param>
      /// <param name="fieldNames">Names of the fields to read.</param>
      /// <returns>The reader; the caller closes and disposes it.</returns>
      IAlternativeRecordDataReader GetDomainElementDataReader(string dataSetName, string elementTypeName, string[] fieldNames);

      /// <summary>
      /// Gets the domain element type of an element.
      /// </summary>
      /// <param name="id">Element ID.</param>
      /// <returns>The type as an Int32 value of <see cref="DomainElementTypes"/>.</returns>
      Int32 GetDomainElementTypeID(Int32 id);
   }
}
