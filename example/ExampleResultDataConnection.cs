using System;
using System.Globalization;
using Syrofen.Calculations.Pressure.ResultsReader;
using Syrofen.Support.Library;

namespace CustomerResultsExample
{
   /// <summary>
   /// The caller's connection to the engine's results file, for every scenario.
   /// </summary>
   public class ExampleResultDataConnection : IPressureResultDataConnection
   {
      #region Construction

      /// <summary>
      /// Initializes a new instance of the <see cref="ExampleResultDataConnection"/> class.
      /// </summary>
      /// <param name="resultsFileName">Name of the engine's results file.</param>
      public ExampleResultDataConnection(string resultsFileName)
      {
        Reader = new PressureResultsReader(resultsFileName);
        NodeIDMap = CreateCacheIndexMap(Reader.NodeIDs);
        LinkIDMap = CreateCacheIndexMap(Reader.LinkIDs);
      }

      #endregion

      #region IPressureResultDataConnection

      /// <inheritdoc/>
      public double[] TimeStepsInSeconds(Int32 scenarioID, Int32 runIndex)
      {
        return Reader.ReportTimesInSeconds;
      }

      /// <inheritdoc/>
      public PressureResultsReader OutputReader(Int32 scenarioID, Int32 runIndex)
      {
        return Reader;
      }

      /// <inheritdoc/>
      public IHmIDToObjectDictionary CachedNodeIDMap(Int32 scenarioID)
      {
        return NodeIDMap;
      }

      /// <inheritdoc/>
      public IHmIDToObjectDictionary CachedLinkIDMap(Int32 scenarioID)
      {
        return LinkIDMap;
      }

      #endregion

      #region Private Members

      /// <summary>
      /// Maps each element ID to its cache index, its position in the file, as a boxed Int32.
      /// </summary>
      private static IHmIDToObjectDictionary CreateCacheIndexMap(string[] ids)
      {
        HmIDToObjectDictionary map = new HmIDToObjectDictionary(ids.Length);
        for (Int32 cacheIndex = 0; cacheIndex < ids.Length; cacheIndex++)
        {
          map.Add(Int32.Parse(ids[cacheIndex], CultureInfo.InvariantCulture), cacheIndex);
        }
        return map;
      }

      private PressureResultsReader Reader { get; set; }
      private IHmIDToObjectDictionary NodeIDMap { get; set; }
      private IHmIDToObjectDictionary LinkIDMap { get; set; }

      #endregion
   }
}
