namespace Syrofen.Calculations.Pressure.ResultsReader
{
   /// <summary>
   /// The statistic result types of customer results.
   /// </summary>
   public enum ResultType
   {
      MaxPressure,
      MinPressure,
      MaxHydraulicGrade,
      MinHydraulicGrade
   }
}
