namespace Syrofen.Calculations.Pressure.ResultsReader
{
   /// <summary>
   /// Link status codes as the engine writes them.
   /// </summary>
   public enum PipeStatus
   {
      Closed = 2
   }
}
