using System;

namespace Syrofen.Domain
{
   /// <summary>
   /// Reads fields of a domain data set's records, handed in by the caller.
   /// </summary>
   public interface IAlternativeRecordDataReader : IDisposable
   {
      /// <summary>
      /// Gets the values of a field, keyed by element ID.
      /// </summary>
      /// <param name="fieldName">Name of the field.</param>
      /// <returns>An IHmIDToDoubleDictionary for numeric fields, an IHmIDToObjectDictionary for others.</returns>
      object GetValues(string fieldName);

      /// <summary>
      /// Closes the reader.
      /// </summary>
      void Close();
   }
}
