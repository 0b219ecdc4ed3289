namespace Syrofen.Domain
{
   /// <summary>
   /// The domain element types that customer results tell apart.
   /// </summary>
   public enum DomainElementTypes
   {
      Junction = 1,
      Hydrant = 2,
      Pipe = 3,
      CustomerNode = 4
   }
}
