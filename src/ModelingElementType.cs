namespace Syrofen.Domain
{
   /// <summary>
   /// The kinds of modeling element that engine input lists.
   /// </summary>
   public enum ModelingElementType
   {
      DemandDefinition = 1
   }
}
