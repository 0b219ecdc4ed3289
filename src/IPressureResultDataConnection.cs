using System;
using Syrofen.Support.Library;

namespace Syrofen.Calculations.Pressure.ResultsReader
{
   /// <summary>
   /// Connects to the engine's results of a scenario, handed in by the caller.
   /// </summary>
   public interface IPressureResultDataConnection
   {
      /// <summary>
      /// Gets the result time steps.
      /// </summary>
      /// <param name="scenarioID">Scenario ID.</param>
      /// <param name="runIndex">Index of the engine run; the calculator asks for 0.</param>
      /// <returns>The time steps in seconds.</returns>
      double[] TimeStepsInSeconds(Int32 scenarioID, Int32 runIndex);

      /// <summary>
      /// Gets the reader of the engine's results file.
      /// </summary>
      /// <param name="scenarioID">Scenario ID.</param>
      /// <param name="runIndex">Index of the engine run; the calculator asks for 0.</param>
      /// <returns>The results reader.</returns>
      PressureResultsReader OutputReader(Int32 scenarioID, Int32 runIndex);

      /// <summary>
      /// Gets the map of node IDs to cache indices, the positions in the engine's node result arrays.
      /// </summary>
      /// <param name="scenarioID">Scenario ID.</param>
      /// <returns>Node ID to cache index as a boxed Int32.</returns>
      IHmIDToObjectDictionary CachedNodeIDMap(Int32 scenarioID);

      /// <summary>
      /// Gets the map of link IDs to cache indices, the positions in the engine's link result arrays.
      /// </summary>
      /// <param name="scenarioID">Scenario ID.</param>
      /// <returns>Link ID to cache index as a boxed Int32.</returns>
      IHmIDToObjectDictionary CachedLinkIDMap(Int32 scenarioID);
   }
}
