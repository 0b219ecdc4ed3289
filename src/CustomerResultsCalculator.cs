using System;
using System.Collections.Generic;
using System.IO;
using System.Globalization;
using Syrofen.Domain;
using Syrofen.Support.Library;
using Syrofen.Support.Support;
using Syrofen.Support.Units;
using Syrofen.Calculations.Support;
using Syrofen.Calculations.Pressure.NumericalEngine;
using Syrofen.Calculations.Pressure.ResultsReader;

namespace Syrofen.Calculations.Pressure.CustomerResultsCalculation
{
   public  class CustomerResultsCalculator
   {
      private const Int32 MAGIC_NUMBER = 41893348;

      #region Construction

      /// <summary>
      /// Initializes a new instance of the <see cref="CustomerResultsCalculator"/> class.
      /// </summary>
      /// <param name="domainDataSet">The domain data set.</param>
      /// <param name="engineLoadFeedback">The engine load feedback.</param>
      /// <param name="engineInput">The numerical engine input.</param>
      /// <param name="customerResultsFileName">Name of the results file.</param>
      public CustomerResultsCalculator(IDomainDataSet domainDataSet, IEngineLoadFeedback engineLoadFeedback, INumericalEngineInput engineInput, string customerResultsFileName)
      {
        DomainDataSet = domainDataSet;
        EngineLoadFeedback = engineLoadFeedback;
        NumericalEngineInput = engineInput;
        ResultsFileName = customerResultsFileName;
        CustomerIds = NumericalEngineInput.GetElementIDs(ModelingElementType.DemandDefinition,
                                                        (Int32)DomainElementTypes.CustomerNode);
      }

      #endregion

      #region Public Methods

      public void CalculateCustomerResults(Int32 scenarioID, Int32 simulationStartTimeInSeconds, IPressureResultDataConnection pressureResultDataConnection)
      {
        ResultDataConnection = pressureResultDataConnection;

        double[] timeSteps = pressureResultDataConnection.TimeStepsInSeconds(scenarioID, 0);
        PressureResultsReader reader = ResultDataConnection.OutputReader(scenarioID, 0);

        // No customers in hydraulic model, so don't generate customer results
        if (CustomerIds.Count == 0)
        {
          // Returns before the results file is created, so no file is written when there are no
          // customers.
          return;
        }

        HmCodeTimer timer = new HmCodeTimer(@"C:\Users\Public\WriteCustomerResults_performance.txt");

        // Needed for calculation of progress
        int lateralCount = ((IListManager)DomainDataSet.DomainElementManager("LateralLink")).Count;
        InitializeResultsCalculation(timeSteps.Length, lateralCount);

        try
        {
          FileStream customerResultsFileStream = new FileStream(ResultsFileName, FileMode.Create);
          Writer = new BinaryWriter(customerResultsFileStream);

          // Write file header
          Int32 formatVersion = 1;
          // File layout: magic number, format version, customer count, time step count, then the
          // customer IDs. After that come per-step blocks of pressures followed by grades, one
          // value per customer in CustomerIds order. Then the max pressure, min pressure, max
          // grade and min grade blocks, and a closing magic number. Readers depend on this exact
          // order.
          Writer.Write(MAGIC_NUMBER);
          Writer.Write(formatVersion);
          Writer.Write(CustomerIds.Count);
          Writer.Write(timeSteps.Length);

          // Write customer ids first
          string loadingMessageString = TextManager.Current["WritingCustomerMeterIds"];
          UpdateEngineLoadFeedback(loadingMessageString, false);
          for (Int32 i = 0; i < CustomerIds.Count; i++)
          {
            Writer.Write(CustomerIds[i]);
          }
          timer.Log("Writing CustomerIds To Result File");

          // Create dictionaries that map element ids to result indices and other data
          CreateCustomerDictionaries(scenarioID, reader);
          timer.Log("Created Customer Dictionaries");
          // Lateral adjustment must run after CreateCustomerDictionaries, because it overwrites
          // entries in StartDistributionsDict and reads AssociatedElementDict.
          if (WithLaterals)
          {
            CreateDictionariesForLateralConnection(scenarioID, lateralCount); 
          }
          timer.Log("Created further Dictionaries for Lateral Connections");

          // Create dictionaries that store max. and min. results
          MaxPressureResultDict = CreateMaxStatisticDictionary();
          MinPressureResultDict = CreateMinStatisticDictionary();
          MaxGradeResultDict = CreateMaxStatisticDictionary();
          MinGradeResultDict = CreateMinStatisticDictionary();

          // Loop over time steps and write out results for each time step
          for (int timeStepIndex = 0; timeStepIndex < timeSteps.Length; timeStepIndex++)
          {
            // Time steps are stored as doubles, and the reader is queried with whole seconds.
            Int32 timeStepInSeconds = Convert.ToInt32(timeSteps[timeStepIndex]);

            // Update load feedback
            UpdateEngineTimeStepFeedback("CalculatingCustomerMeterPressureResults", timeStepInSeconds,
                                              simulationStartTimeInSeconds);

            double[] linkStatuses = reader.GetStatusesForAllLinks(timeStepInSeconds);
            // The closed pipe set is rebuilt each time step because pipe statuses change over
            // time. The pressure and grade calls below both depend on it.
            CreateClosedPipesCollection(scenarioID, linkStatuses);

            // Calculate pressure results for this time step, write to file, update statistics
            CalculateCustomerPressureResults(scenarioID, timeStepInSeconds, reader);
            timer.Log("Wrote pressure results for a single time step.");

            // Update load feedback
            UpdateEngineTimeStepFeedback("CalculatingCustomerMeterHeadResults", timeStepInSeconds,
                                              simulationStartTimeInSeconds);

            // Calculate hydgraulic grade results for this time step, write to file, update statistics
            CalculateCustomerHydraulicGradeResults(scenarioID, timeStepInSeconds, reader);
            timer.Log("Wrote hydraulic grade results for a single time step.");
          }
          
          // Max pressure results
          UpdateEngineFeedback("CalculatingCustomerMeterMaxPressureResults", false);
          CalculateCustomerPressureResults(ResultType.MaxPressure, scenarioID, reader);
          timer.Log("Wrote max. pressure results.");

          // Min pressure results
          UpdateEngineFeedback("CalculatingCustomerMeterMinPressureResults", false);
          CalculateCustomerPressureResults(ResultType.MinPressure, scenarioID, reader);
          timer.Log("Wrote min. pressure results.");

          // Max HGL results
          UpdateEngineFeedback("CalculatingCustomerMeterMaxHeadResults", false);
          CalculateCustomerHydraulicGradeResults(ResultType.MaxHydraulicGrade, scenarioID, reader);
          timer.Log("Wrote max. hydraulic grade results.");

          // Min HGL results
          UpdateEngineFeedback("CalculatingCustomerMeterMinHeadResults", true);
          CalculateCustomerHydraulicGradeResults(ResultType.MinHydraulicGrade, scenarioID, reader);
          timer.Log("Wrote min. hydraulic grade results.");

          // The trailing magic number marks a complete file. An exception before this line leaves
          // a file without it.
          Writer.Write(MAGIC_NUMBER);
        }
        finally
        {
          // Writer stays null if the file could not be opened. Closing it also closes the
          // underlying stream.
          if (null != Writer)
          {
            Writer.Close();
          }
          Writer = null;

          timer.Flush();
          timer.Dispose();
          timer = null;
        }
      }

      #endregion

      #region Private Methods - companion methods for calculation

      #region Creation of auxiliary dictionaries

      /// <summary>
      /// Creates a dictionary for storing maximum values.
      /// </summary>
      /// <returns>Newly created dictionary </returns>
      private IHmIDToDoubleDictionary CreateMaxStatisticDictionary()
      {
        IHmIDToDoubleDictionary newDictionary = DictionaryLibrary.NewHmIDToDoubleDictionary(CustomerElevationsDict.Count);

        IHmIDToObjectDictionaryEnumerator iter = AssociatedElementDict.GetEnumerator();
        while (iter.MoveNext())
        {
          Int32 customerID = iter.Int32Key;

          if (null != iter.Value)
          {
            // MinValue and MaxValue seed the running max and min, so the first real value always
            // replaces them. A customer that never gets a non-NaN result has its seeds written out
            // as NaN.
            newDictionary.Add(customerID, Double.MinValue);
          }
          else
          {
            // A customer with no associated element never gets a value, so its statistic is
            // written as NaN.
            newDictionary.Add(customerID, Double.NaN);
          }
        }

        return newDictionary;
      }

      /// <summary>
      /// Creates a dictionary for storing minimum values.
      /// </summary>
      /// <returns>Newly created dictionary</returns>
      private IHmIDToDoubleDictionary CreateMinStatisticDictionary()
      {
        IHmIDToDoubleDictionary newDictionary = DictionaryLibrary.NewHmIDToDoubleDictionary(CustomerElevationsDict.Count);

        IHmIDToObjectDictionaryEnumerator iter = AssociatedElementDict.GetEnumerator();
        while (iter.MoveNext())
        {
          Int32 customerID = iter.Int32Key;

          if (null != iter.Value)
          {
            newDictionary.Add(customerID, Double.MaxValue);
          }
          else
          {
            newDictionary.Add(customerID, Double.NaN);
          }
        }

        return newDictionary;
      } 
      #endregion

      #region Updates to engine feedback

      /// <summary>
      /// Updates the engine time step feedback by sending a string incorporating the specified resource string and a
      /// formatted string corresponding to the time step in seconds.
      /// </summary>
      /// <param name="resourceString">A string that describes what is currently being calculated.</param>
      /// <param name="timeStepInSeconds">Time step in seconds corresponding to the time step currently being calculated.</param>
      private void UpdateEngineTimeStepFeedback(string resourceString, Int32 timeStepInSeconds,
                                                  Int32 simulationStartTimeInSeconds)
      {
        string loadingMessageString = TextManager.Current["idaho.format.SimulationProgressFormat",
                                                                new string[]
            {
              TextManager.Current[resourceString],
              StringLibrary.ConvertSecondsToHourMinuteSecondString(timeStepInSeconds + 
                                                                   simulationStartTimeInSeconds)
            }];

        UpdateEngineLoadFeedback(loadingMessageString, false);
      }

      /// <summary>
      /// Updates the engine feedback by sending a string based on the specified resource string.
      /// </summary>
      /// <param name="resourceString">A string that descibes what is currently being calculated.</param>
      /// <param name="lastStep">If true, indicates that the maximum amount of progress has been reached. 
      /// Otherwise, indicates that maximum progress has not been reached.</param>
      private void UpdateEngineFeedback(string resourceString, bool lastStep)
      {
        string loadingMessageString = TextManager.Current[resourceString];
        UpdateEngineLoadFeedback(loadingMessageString, lastStep);
      } 
      #endregion

      #region Getting data from maps

      /// <summary>
      /// Gets the elevation value for the specified node.
      /// </summary>
      /// <param name="nodeID">Node ID for the input node.</param>
      /// <returns>Returns the elevation value for the specified node.</returns>
      private Double GetNodeElevation(Int32 nodeID)
      {
        Double elevation;
        // An unknown node gets NaN elevation. That makes the derived pressure NaN instead of a
        // wrong number.
        if (!NodeElevationDict.TryGetValue(nodeID, out elevation))
        {
          return Double.NaN;
        }
        return elevation;
      }

      /// <summary>
      /// Creates a map of nodeID -> CacheIndex that contains the results for the specified node at the current time
      /// step. The results for hydraulic grade and pressure have different associated link IDs.
      /// </summary>
      /// <param name="scenarioID">Scenario ID for the input scenario.</param>
      /// <param name="resultValues">Array of result values that are associated with nodes. The indices of the array
      /// correspond to each node's cache index.</param>
      private void CreateNodeResultsDict(Int32 scenarioID, double[] resultValues)
      {
        IHmIDToObjectDictionary nodeIDMap = ResultDataConnection.CachedNodeIDMap(scenarioID);
        NodeResultDict = DictionaryLibrary.NewHmIDToDoubleDictionary(nodeIDMap.Count);

        IHmIDToObjectDictionaryEnumerator iter = nodeIDMap.GetEnumerator();
        while (iter.MoveNext())
        {
          if (null != iter.Value)
          {
            // The cache index is the position of this node in the engine's result arrays.
            Int32 cacheIndex = (Int32)iter.Value;
            NodeResultDict.Add(iter.Int32Key, resultValues[cacheIndex]);
          }
        }
      }

      /// <summary>
      /// Creates a collection of closed pipe ids for the current scenario and time step.
      /// </summary>
      /// <param name="scenarioID">Scenario ID for the given scenario.</param>
      /// <param name="pipeStatuses">Array containing the pipe status for every pipe
      /// in the pipe set. Pipe status is indexed by cache index.</param>
      private void CreateClosedPipesCollection(Int32 scenarioID, double[] pipeStatuses)
      {
        const int DEFAULT_COLLECTION_SIZE = 20;  // Default HmIDCollection size
        ClosedPipes = new HmIDCollection(DEFAULT_COLLECTION_SIZE);

        IHmIDToObjectDictionary linkIDMap = ResultDataConnection.CachedLinkIDMap(scenarioID);
        IHmIDToObjectDictionaryEnumerator iter = linkIDMap.GetEnumerator();
        while (iter.MoveNext())
        {
          if (null != iter.Value)
          {
            Int32 linkCacheIndex = (Int32)iter.Value;
            // Statuses come as doubles indexed by link cache index. The comparison is done after
            // converting to an integer.
            if (Convert.ToInt32(pipeStatuses[linkCacheIndex]) == (Int32)PipeStatus.Closed)
            {
              ClosedPipes.Add(iter.Int32Key);
            }
          }
        }
      }

      #endregion

      #region Calculation of results

      #region General methods

      /// <summary>
      /// Calculates a set of customer pressure results for a single pressure result time step.
      /// </summary>
      /// <param name="scenarioID">Scenario id.</param>
      /// <param name="timeStepInSeconds">Time step.</param>
      /// <param name="reader">PressureResultsReader used to get pressure data.</param>
      private void CalculateCustomerPressureResults(Int32 scenarioID, Int32 timeStepInSeconds,
                                                    PressureResultsReader reader)
      {
        double[] pressures = reader.GetPressuresForAllNodes(timeStepInSeconds);
        // NodeResultDict is replaced here with pressures. It must be rebuilt before each use
        // because the grade pass stores grades in it.
        CreateNodeResultsDict(scenarioID, pressures);

        for (Int32 i = 0; i < CustomerIds.Count; i++)
        {
          double pressure = GetPressureResult(CustomerIds[i], reader);

          // Write result to file
          Writer.Write(pressure);

          // keep track of statistics
          if (!double.IsNaN(pressure))
          {
            // max
            if (pressure > MaxPressureResultDict[CustomerIds[i]])
              MaxPressureResultDict[CustomerIds[i]] = pressure;

            // min
            if (pressure < MinPressureResultDict[CustomerIds[i]])
              MinPressureResultDict[CustomerIds[i]] = pressure;
          }
        }
      }

      /// <summary>
      /// Calculates a set of customer hydraulic grade results for a single pressure result time step.
      /// </summary>
      /// <param name="scenarioID">Scenario id.</param>
      /// <param name="timeStepInSeconds">Time step.</param>
      /// <param name="reader">PressureResultsReader used to get hydraulic grade data.</param>
      private void CalculateCustomerHydraulicGradeResults(Int32 scenarioID, Int32 timeStepInSeconds,
                                              PressureResultsReader reader)
      {
        double[] hydraulicGrades = reader.GetHydraulicGradesForAllNodes(timeStepInSeconds);
        CreateNodeResultsDict(scenarioID, hydraulicGrades);

        for (Int32 i = 0; i < CustomerIds.Count; i++)
        {
          double hydraulicGrade = GetHydraulicGradeResult(CustomerIds[i], reader);

          // Write result to file
          Writer.Write(hydraulicGrade);

          // keep track of statistics
          if (!double.IsNaN(hydraulicGrade))
          {
            // max
            if (hydraulicGrade > MaxGradeResultDict[CustomerIds[i]])
              MaxGradeResultDict[CustomerIds[i]] = hydraulicGrade;

            // min
            if (hydraulicGrade < MinGradeResultDict[CustomerIds[i]])
              MinGradeResultDict[CustomerIds[i]] = hydraulicGrade;
          }
        }
      }

      #endregion

      #region Calculation in case of already computed statistics

      /// <summary>
      /// Calculates a set of customer pressure results.
      /// </summary>
      /// <param name="resultType">Result type.</param>
      /// <param name="scenarioID">Scenario id.</param>
      /// <param name="reader">PressureResultsReader used to get hydraulic grade data.</param>
      private void CalculateCustomerPressureResults(ResultType resultType, 
                                                    Int32 scenarioID,
                                                    PressureResultsReader reader)
      {
        IHmIDToDoubleDictionary dict;
        switch (resultType)
        {
          case ResultType.MaxPressure:
            dict = MaxPressureResultDict;
            break;
          case ResultType.MinPressure:
            dict = MinPressureResultDict;
            break;
          default:
            // Only max and min pressure are valid here. Any other type is a programming error.
            throw new Exception();
        }

        for (Int32 i = 0; i < CustomerIds.Count; i++)
        {
          // Write result to file. A seed that no value replaced is written as NaN.
          double value = dict[CustomerIds[i]];
          Writer.Write((Double.MinValue == value || Double.MaxValue == value) ? Double.NaN : value);
        }
      }

      /// <summary>
      /// Calculates a set of customer hydraulic grade results.
      /// </summary>
      /// <param name="resultType">Result type.</param>
      /// <param name="scenarioID">Scenario id.</param>
      /// <param name="reader">PressureResultsReader used to get hydraulic grade data.</param>
      private void CalculateCustomerHydraulicGradeResults(ResultType resultType,
                                                          Int32 scenarioID,
                                                          PressureResultsReader reader)
      {
        IHmIDToDoubleDictionary dict;
        switch (resultType)
        {
          case ResultType.MaxHydraulicGrade:
            dict = MaxGradeResultDict;
            break;
          case ResultType.MinHydraulicGrade:
            dict = MinGradeResultDict;
            break;
          default:
            // Only max and min grade are valid here. Any other type is a programming error.
            throw new Exception();
        }

        for (Int32 i = 0; i < CustomerIds.Count; i++)
        {
          // Write result to file. A seed that no value replaced is written as NaN.
          double value = dict[CustomerIds[i]];
          Writer.Write((Double.MinValue == value || Double.MaxValue == value) ? Double.NaN : value);
        }
      }

      #endregion

      #region Auxiliary calculation methods

      /// <summary>
      /// Get the result for the specified node at the current time step.
      /// </summary>
      /// <param name="nodeID">The unique node id.</param>
      /// <returns>Result for the specified node.</returns>
      private double GetNodeResult(int nodeID)
      {
        return NodeResultDict[nodeID];
      }

      /// <summary>
      /// Gets the relevant pressure value for the input customer (consumer) node. There are two datasets entailed: the Physical
      /// dataset, which identified the elevation at the consumer node, and the PressureResults dataset, which defines the
      /// results for pressure at the input customer node. If the entire demand at the customer node is
      /// located at a single node (i.e. in a single pipe or junction), then the pressure results of the associated
      /// pipe and the elevation at the start node, stop node or junction is used to compute the pressure value. If the
      /// demand is spatially distributed, e.g. along a lateral link, then the pressure results for the start and stop node
      /// are used to calculate results. If there is a closed isolation valve along the lateral, the distribution factor
      /// ensures that the proper results are written to the results file.
      /// </summary>
      /// <param name="customerID">Customer (consumer) node unique Id.</param>
      /// <returns>The pressure value for the customer node.</returns>
      private double GetPressureResult(int customerID, PressureResultsReader reader)
      {
        int associatedElementID;
        bool isPipe;

        if (GetAssociatedElementID(customerID, out associatedElementID, out isPipe))
        {
          double customerElevation = CustomerElevationsDict[customerID];

          if (!isPipe)
          { 
            double nodeElevation = GetNodeElevation(associatedElementID);

            // Convert from hydraulic grade to pressure
            double elevationHeadFactor = ConvertHydraulicGradeToPressure(nodeElevation - customerElevation);
            return GetNodeResult(associatedElementID) + elevationHeadFactor;
          }
          else
          {
            double distrFactor = StartDistributionsDict[customerID];
            if (ClosedPipes.Contains(associatedElementID))
            {
               // On a closed pipe the customer takes its value from one end only. A factor below
               // 0.5 snaps to the stop node and 0.5 or more snaps to the start node.
               if (distrFactor < 0.5)
                 distrFactor = 0;
               else
                 distrFactor = 1;
            }

            if (distrFactor > 0)
            {
              int startNodeID = GetStartNodeID(associatedElementID);
              double startNodeElevation = 0;
              double startNodeResult = 0;
              // A start node ID of 0 means the pipe has no entry in StartNodeDict. The factor is
              // then forced to 0 so that only the stop node is used.
              if (startNodeID > 0)
              {
                startNodeElevation = GetNodeElevation(startNodeID);
                startNodeResult = GetNodeResult(startNodeID);
              }
              else
                distrFactor = 0;

              if (distrFactor < 1)
              {
                double stopNodeElevation = 0;
                double stopNodeResult = 0;
                int stopNodeID = GetStopNodeID(associatedElementID);
                if (stopNodeID > 0)
                {
                  stopNodeElevation = GetNodeElevation(stopNodeID);
                  stopNodeResult = GetNodeResult(stopNodeID);
                }
                else
                {
                  // Neither end node is known, so no value can be derived and NaN is written.
                  if (startNodeID == 0)
                    return Double.NaN;
                  else
                    distrFactor = 1;
                }

                // The distribution factor is the share taken from the start node: 0.25 gives 25%
                // start and 75% stop, so start 60 psi and stop 40 psi give 45 psi before the
                // elevation term.
                double equivalentElevation = distrFactor * startNodeElevation + (1 - distrFactor) * stopNodeElevation;
                double elevationHeadFactor = ConvertHydraulicGradeToPressure(equivalentElevation - customerElevation);

                return distrFactor * startNodeResult + (1 - distrFactor) * stopNodeResult + elevationHeadFactor;
              }
              else if (startNodeID > 0)
                return startNodeResult + ConvertHydraulicGradeToPressure(startNodeElevation - customerElevation);
              else
                return Double.NaN;
            }
            else
            {
              int stopNodeID = GetStopNodeID(associatedElementID);
              if (stopNodeID > 0)
              {
                double stopNodeElevation = GetNodeElevation(stopNodeID);
                return GetNodeResult(stopNodeID) + ConvertHydraulicGradeToPressure(stopNodeElevation - customerElevation);
              }
            }
          }
        }

        return Double.NaN;
      }

      /// <summary>
      /// Gets the relevant hydraulic grade value for the input customer (consumer) node. There are two datasets entailed: the Physical
      /// dataset, which identified the customer elevation at the consumer node, and the HydraulicResults dataset, which defines the
      /// results for hydraulic grade at the input customer node. If the entire demand at the customer node is
      /// located at a single node (i.e. in a single pipe or junction), then the hydraulic grade results of the associated
      /// pipe or junction is used. If the demand is spatially distributed, e.g. along a lateral link, then the
      /// hydraulic grade results for the start and stop node are used to calculate results. If there is a closed
      /// isolation valve along the lateral, the distribution factor ensures that the proper results are selected.
      /// </summary>
      /// <param name="customerID">Customer (consumer) node unique id.</param>
      /// <param name="reader">PressureResultsReader used to get hydraulic grade data.</param>
      /// <returns>The hydraulic grade value for the customer node.</returns>
      private double GetHydraulicGradeResult(int customerID, PressureResultsReader reader)
      {
        int associatedElementID;
        bool isPipe;

        if (GetAssociatedElementID(customerID, out associatedElementID, out isPipe))
        {
          if (!isPipe)
          {
            return GetNodeResult(associatedElementID);
          }
          else
          {
            double distrFactor = StartDistributionsDict[customerID];
            if (ClosedPipes.Contains(associatedElementID))
            {
               // As in the pressure version, below 0.5 snaps to the stop node and 0.5 or more
               // snaps to the start node.
               if (distrFactor < 0.5)
                 distrFactor = 0;
               else
                 distrFactor = 1;
            }


            if (distrFactor > 0)
            {
              double startNodeResult = 0;
              int startNodeID = GetStartNodeID(associatedElementID);
              if (startNodeID > 0)
                startNodeResult = GetNodeResult(startNodeID);
              else 
                distrFactor = 0;

              if (distrFactor < 1)
              {
                double stopNodeResult = 0;
                int stopNodeID = GetStopNodeID(associatedElementID);
                if (stopNodeID > 0)
                {
                  stopNodeResult = GetNodeResult(stopNodeID);
                }
                else
                {
                  if (startNodeID == 0)
                    return Double.NaN;
                  else
                    distrFactor = 1;
                }

                return distrFactor * startNodeResult + (1 - distrFactor) * stopNodeResult;
              }
              else
                return distrFactor * startNodeResult;
            }
            else
            {
              // A factor of 0 or below uses the stop node alone. If the stop node is unknown,
              // control falls through to NaN.
              int stopNodeID = GetStopNodeID(associatedElementID);
              if (stopNodeID > 0)
                return GetNodeResult(stopNodeID);
            }
          }
        }

        return Double.NaN;
      }

      /// <summary>
      /// Gets the associated element ID and pipe indicator for the input node.
      /// </summary>
      /// <param name="nodeID">Unique Id of node to identified associated element Id and 'isPipe' indicator.</param>
      /// <param name="associatedElementID">Output value represents the ID of the node or pipe that is associated with
      /// the node with the Id 'nodeID'.</param>
      /// <param name="isPipe">Output value represents whether element associated with the node with id 'nodeID' is
      /// a pipe in which case isPipe is true, or whether the element is a node in which case isPipe is
      /// false.</param>
      /// <returns>True if associated element Id for the input node is available and output parameters are correctly set,
      /// and false otherwise. If the associated element id is null, then the node does not have a demand on it.</returns>
      private bool GetAssociatedElementID(int nodeID, out int associatedElementID, out bool isPipe)
      {
        // Throws or returns null depending on the dictionary, for a customer missing from it. A
        // null value means the customer has no associated element, and that gives NaN results.
        Object associatedElemIDObject = AssociatedElementDict[nodeID];

        if (null == associatedElemIDObject)
        {
          associatedElementID = 0;
          isPipe = false;
          return false;
        }

        associatedElementID = Convert.ToInt32(associatedElemIDObject);

        int typeID = NumericalEngineInput.GetDomainElementTypeID(associatedElementID);

        // Any associated element that is not a pipe is treated as a node, and its own result is
        // used directly.
        if ((Int32)DomainElementTypes.Pipe == typeID)
        {
          isPipe = true;
        }
        else
        {
          isPipe = false;
        }

        return true;
      }

      /// <summary>
      /// Gets the start node id for a pipe.
      /// </summary>
      /// <param name="linkID">Unique id of the pipe.</param>
      /// <param name="reader">PressureResultsReader used to get the start node id.</param>
      /// <param name="nodeID">Node id that identifies the output start node.</param>
      /// <returns>True if the start node id is available and is successfully set, and false otherwise.</returns>
      private bool GetLinkStartNode(int linkID, PressureResultsReader reader, out int nodeID)
      {
        string nodeIDString = reader.GetHeadNodeID(linkID.ToString(CultureInfo.InvariantCulture));
        if (null == nodeIDString)
        {
          nodeID = 0;
          return false;
        }

        nodeID = Convert.ToInt32(nodeIDString, CultureInfo.InvariantCulture);

        return true;
      }

      /// <summary>
      /// Gets the stop node id for a pipe.
      /// </summary>
      /// <param name="linkID">Unique id of the pipe.</param>
      /// <param name="reader">PressureResultsReader used to get the stop node id.</param>
      /// <param name="nodeID">Node id that identifies the output stop node.</param>
      /// <returns>True if the stop node id is available and is successfully set, and false otherwise.</returns>
      private bool GetLinkStopNode(int linkID, PressureResultsReader reader, out int nodeID)
      {
        string nodeIDString = reader.GetTailNodeID(linkID.ToString(CultureInfo.InvariantCulture));
        if (null == nodeIDString)
        {
          nodeID = 0;
          return false;
        }

        nodeID = Convert.ToInt32(nodeIDString, CultureInfo.InvariantCulture);

        return true;
      }

      /// <summary>
      /// Gets the start node ID for a pipe.
      /// </summary>
      /// <param name="pipeID">Pipe ID.</param>
      /// <returns>ID of the node that is on the start of the input pipe.</returns>
      private int GetStartNodeID(int pipeID)
      {
        Int32 nodeID;
        // 0 stands for "no start node". Callers test for an ID greater than 0.
        if (StartNodeDict.TryGetValue(pipeID, out nodeID))
        {
          return nodeID;
        }
        return 0;
      }

      /// <summary>
      /// Gets the stop node ID for a pipe.
      /// </summary>
      /// <param name="pipeID">Pipe ID.</param>
      /// <returns>ID of the node that is on the stop of the input pipe.</returns>
      private int GetStopNodeID(int pipeID)
      {
        Int32 nodeID;
        if (StopNodeDict.TryGetValue(pipeID, out nodeID))
        {
          return nodeID;
        }
        return 0;
      }

      /// <summary>
      /// Verifies whether node with Id 'nodeID' is a demand node.
      /// </summary>
      /// <param name="nodeID">Node Id to verify whether it is a demand node.</param>
      /// <returns>True if node with id 'nodeID' is a demand node, and false otherwise. Demand nodes include junctions and
      /// hydrants.</returns>
      private bool IsDemandNode(int nodeID)
      {
        int typeID = NumericalEngineInput.GetDomainElementTypeID(nodeID);

        if ((Int32)DomainElementTypes.Junction == typeID ||
            (Int32)DomainElementTypes.Hydrant == typeID)
        {
          return true;
        }

        return false;
      }

      /// <summary>
      /// Converts hydraulic grade to pressure. Due to the linear relationship between the two, the conversion is one factor.
      /// </summary>
      /// <param name="hydraulicGrade">Hydraulic grade in feet.</param>
      /// <returns>Pressure in psi.</returns>
      private double ConvertHydraulicGradeToPressure(double hydraulicGrade)
      {
        // Head is treated as feet of water and converted to psi. About 2.31 ft of water equals 1
        // psi.
        return Unit.PSI.ConvertFrom(hydraulicGrade, Unit.FeetOfH2O);
      } 
      #endregion

      #endregion

      #endregion

      #region Private Methods - load feedback

      /// <summary>
      /// Initialize the results calculation steps.
      /// </summary>
      /// <param name="timeStepCount">Number of time steps that are present in the input Idaho results file.</param>
      /// <param name="lateralCount">Number of lateral links that are present in hydraulic model.</param>
      private void InitializeResultsCalculation(int timeStepCount, int lateralCount)
      {
        // We have to calculate each value twice (pressure and hydraulic grade) for each time step
        // We have 10 initialization and finishing steps total
        CustomerResultsFeedBackStepCount = 2 * timeStepCount + 10;

        // In case of laterals we have additional 5 steps
        if (lateralCount > 0)
          CustomerResultsFeedBackStepCount += 5;

        ProgressStepIncrement = 100.0 / CustomerResultsFeedBackStepCount;
        ProgressStep = 0;

        if (lateralCount == 0)
        {
          WithLaterals = false;
        }
        else
        {
          WithLaterals = true;
        }
      }

      /// <summary>
      /// Creates the required dictionaries (i.e. maps) that ultimately will be used to associate nodes with elements in the Idaho
      /// results file.
      /// </summary>
      /// <param name="scenarioID">Scenario Id for which the results will be computed.</param>
      /// <param name="reader">The reader.</param>
      private void CreateCustomerDictionaries(int scenarioID, PressureResultsReader reader)
      {
        // Step 1: Get associated element for a customer
        string[] customerAssociatedElemFields = new string[] { "Demand_AssociatedElement", 
                                                               "Demand_DistributionStart" };

        // Load element info
        string loadingMessageString = TextManager.Current["ReadingCustomerAssociatedElement"];
        UpdateEngineLoadFeedback(loadingMessageString, false);

        IAlternativeRecordDataReader customerAssociatedElemDomainDataReader =
                NumericalEngineInput.GetDomainElementDataReader("Demand", "CustomerNode", customerAssociatedElemFields);

        try
        {
          AssociatedElementDict = (IHmIDToObjectDictionary)customerAssociatedElemDomainDataReader.GetValues("Demand_AssociatedElement");

          // Step 2: Get the distribution starts for each element
          loadingMessageString = TextManager.Current["ReadingCustomerStartDistribution"];
          UpdateEngineLoadFeedback(loadingMessageString, false);

          StartDistributionsDict = (IHmIDToDoubleDictionary)customerAssociatedElemDomainDataReader.GetValues("Demand_DistributionStart");
        }
        finally
        {
          customerAssociatedElemDomainDataReader.Close();
          customerAssociatedElemDomainDataReader.Dispose();
        }

        //Step 3: Get the elevation for the customer nodes
        string[] customerElevationNodeFields = new string[] { "Physical_NodeElevation" };

        loadingMessageString = TextManager.Current["ReadingCustomerElevation"];
        UpdateEngineLoadFeedback(loadingMessageString, false);

        IAlternativeRecordDataReader customerElevationNodeDomainDataReader =
                NumericalEngineInput.GetDomainElementDataReader("Physical", "CustomerNode", customerElevationNodeFields);

        CustomerElevationsDict = (IHmIDToDoubleDictionary)customerElevationNodeDomainDataReader.GetValues("Physical_NodeElevation");

        customerElevationNodeDomainDataReader.Close();
        customerElevationNodeDomainDataReader.Dispose();

        //Step 4: Get the start and stop nodes for each element
        loadingMessageString = TextManager.Current["ReadingStartAndStopNodeDict"];
        UpdateEngineLoadFeedback(loadingMessageString, false);

        IHmIDToObjectDictionary linkIDMap = ResultDataConnection.CachedLinkIDMap(scenarioID);

        // Start and stop nodes are the head and tail nodes from the engine, keyed by link ID
        // through each link's cache index.
        StartNodeDict = DictionaryLibrary.NewDictionary<Int32, Int32>(reader.LinkIDs.Length);
        StopNodeDict = DictionaryLibrary.NewDictionary<Int32, Int32>(reader.LinkIDs.Length);

        int[] headNodes = reader.HeadNodesForAllLinks;
        int[] tailNodes = reader.TailNodesForAllLinks;

        IHmIDToObjectDictionaryEnumerator iter = linkIDMap.GetEnumerator();
        while (iter.MoveNext())
        {
          if (null != iter.Value)
          {
            int linkCacheIndex = (Int32)iter.Value;
            int headNodeID = headNodes[linkCacheIndex];
            int tailNodeID = tailNodes[linkCacheIndex];

            StartNodeDict.Add(iter.Int32Key, headNodeID);
            StopNodeDict.Add(iter.Int32Key, tailNodeID);
          }
        }

        //Step 5: Get element elevation for each element
        loadingMessageString = TextManager.Current["ReadingNodeElevationDict"];
        UpdateEngineLoadFeedback(loadingMessageString, false);

        IHmIDToObjectDictionary nodeIDMap = ResultDataConnection.CachedNodeIDMap(scenarioID);

        NodeElevationDict = DictionaryLibrary.NewDictionary<Int32, Double>(reader.NodeIDs.Length);

        double[] elevations = reader.ElevationsForAllNodes;

        iter = nodeIDMap.GetEnumerator();
        while (iter.MoveNext())
        {
          if (null != iter.Value)
          {
            int nodeCacheIndex = (Int32)iter.Value;
            NodeElevationDict.Add(iter.Int32Key, elevations[nodeCacheIndex]);
          }
        }
      }

      /// <summary>
      /// Creates the additional dictionaries necessary to connect customers to their associated pipe through laterals.
      /// </summary>
      /// <param name="scenarioID">Scenario ID for current scenario.</param>
      /// <param name="lateralCount">Number of laterals in hydraulic model.</param>
      private void CreateDictionariesForLateralConnection(int scenarioID, int lateralCount)
      {
        // Get lateral end nodes
        string[] lateralEndNodeFields = new string[] { "HMITopologyStartNodeID",
                                                        "HMITopologyStopNodeID",};

        string loadingMessageString = TextManager.Current["ReadingLateralStartNodeIds"];
        UpdateEngineLoadFeedback(loadingMessageString, false);

        IAlternativeRecordDataReader domainDataReader =
                NumericalEngineInput.GetDomainElementDataReader("HMIDataSetTopology", "LateralLink", lateralEndNodeFields);

        IHmIDToObjectDictionary lateralStartNodes;
        IHmIDToObjectDictionary lateralStopNodes;
        try
        {
          lateralStartNodes = (IHmIDToObjectDictionary)domainDataReader.GetValues("HMITopologyStartNodeID");

          loadingMessageString = TextManager.Current["ReadingLateralStopNodeIds"];
          UpdateEngineLoadFeedback(loadingMessageString, false);

          lateralStopNodes = (IHmIDToObjectDictionary)domainDataReader.GetValues("HMITopologyStopNodeID");
        }
        finally
        {
          domainDataReader.Close();
          domainDataReader.Dispose();
        }

        // Get length of pipes connected to laterals
        loadingMessageString = TextManager.Current["ReadingPipeLengthDict"];
        UpdateEngineLoadFeedback(loadingMessageString, false);

        string[] pipeLengthFields = new string[] { "HMIGeometryScaledLength" };

        domainDataReader =
                NumericalEngineInput.GetDomainElementDataReader("HmiDataSetGeometry", "IdahoPipe", pipeLengthFields);

        IHmIDToDoubleDictionary pipeLengths = (IHmIDToDoubleDictionary)domainDataReader.GetValues("HMIGeometryScaledLength");

        domainDataReader.Close();
        domainDataReader.Dispose();

        // Get the distance of each tap from the end point
        loadingMessageString = TextManager.Current["ReadingTapDistanceFromEndPoint"];
        UpdateEngineLoadFeedback(loadingMessageString, false);

        string[] tapDistanceFields = new string[] { "HMIGeometryReferenceNodeDistanceFromEndPoint" };

        domainDataReader =
                NumericalEngineInput.GetDomainElementDataReader("HmiDataSetGeometry", "TapNode", tapDistanceFields);

        IHmIDToDoubleDictionary tapDistances = (IHmIDToDoubleDictionary)domainDataReader.GetValues("HMIGeometryReferenceNodeDistanceFromEndPoint");

        domainDataReader.Close();
        domainDataReader.Dispose();
        domainDataReader = null;

        // Update the distribution factor using a simple linear approach, assuming there is no
        // elevation difference between the tap and the nodes at the end of the lateral
        loadingMessageString = TextManager.Current["UpdatingCustomerDistributionFactor"];
        UpdateEngineLoadFeedback(loadingMessageString, false);

        IHmIDToObjectDictionaryEnumerator lateralIter = lateralStartNodes.GetEnumerator();
        while (lateralIter.MoveNext())
        {
          if (null != lateralIter.Value)
          {
            Int32 lateralID = lateralIter.Int32Key;
            Int32 customerNodeID = (Int32)lateralIter.Value;
            int typeID = DomainDataSet.DomainElementTypeID(customerNodeID);

            int pipeId;
            bool isPipe;
            // Only lateral start nodes that are customer nodes tied to a pipe, and that also have
            // a stop node entry, update a distribution factor.
            if ((Int32)DomainElementTypes.CustomerNode == typeID &&
                GetAssociatedElementID(customerNodeID, out pipeId, out isPipe) && isPipe &&
                lateralStopNodes.Contains(lateralID))
            {
              // Get corresponding stop node of the lateral
              Int32 lateralStopNodeId = 0;
              object val = lateralStopNodes[lateralID];
              if (null != val)
              {
                lateralStopNodeId = (int)val;

                // The pipe ID and the lateral stop node are used as indexers without a presence
                // check. A pipe or tap missing from these dictionaries is not guarded here.
                double pipeLength = pipeLengths[pipeId];
                double tapDistance = tapDistances[lateralStopNodeId];

                // Computes the share of the demand taken from the pipe start, linear in the tap's
                // distance from the end point. A 200 ft pipe with a tap 50 ft from the end gives 1
                // - 50/200 = 0.75. A distance at or beyond the pipe length gives 0, and a 0 result
                // leaves the existing factor unchanged.
                double newDistributionFactor = (tapDistance < pipeLength) ?
                                               1 - (tapDistance / pipeLength) : 0;

                if (newDistributionFactor > 0)
                  StartDistributionsDict[customerNodeID] = newDistributionFactor;
              }
            }
          }
        }
      }

      /// <summary>
      /// Updates the engine load feedback by sending a string to the engine load progress sink.
      /// </summary>
      /// <param name="description">Loading message string.</param>
      private void UpdateEngineLoadFeedback(string description)
      {
        UpdateEngineLoadFeedback(description, false);
      }

      /// <summary>
      /// Updates the engine load feedback by sending a string to the engine load progress sink.
      /// </summary>
      /// <param name="description">Loading message string.</param>
      /// <param name="isLastUpdate">If true indicates whether maximum progress amount has been reached.</param>
      private void UpdateEngineLoadFeedback(string description, bool isLastUpdate)
      {
        IncrementLoadingProgress(isLastUpdate);

        if (null != EngineLoadFeedback)
        {
          EngineLoadFeedback.OnEngineLoadProgress(LoadingProgress);

          // A true return from the step callback means the user cancelled. Throwing stops the
          // calculation, and the finally block closes the file.
          if (EngineLoadFeedback.OnEngineLoadStepStarted(description))
          {
            throw new EngineCancelException(TextManager.Current["hcp.info.CalculationCanceledByUser"]);
          }
        }
      }

      /// <summary>
      /// Increments the loading progress.
      /// </summary>
      /// <param name="isLastIncrement">If true indicates that the loading feedback process is finished.</param>
      private void IncrementLoadingProgress(bool isLastIncrement)
      {
        // Assure we do not exceed the progress bar range
        if (ProgressStep < CustomerResultsFeedBackStepCount)
        {
          ProgressStep++;
        }
        else
        {
          throw new Exception("IncrementLoadingProgress called too many times. Check numbers in CustomerResultsFeedBackStepCount.");
        }

        // Fail if we did not call this method enough times
        if (isLastIncrement)
        {
          if (ProgressStep < CustomerResultsFeedBackStepCount)
          {
            throw new Exception("IncrementLoadingProgress not called enough times. " +
                                "Check numbers in CustomerResultsFeedBackStepCount().");
          }
        }
      }

      #endregion

      #region Private Properties

      /// <summary>
      /// Gets a value indicating whether this model has laterals.
      /// </summary>
      private bool WithLaterals {get; set;}

      /// <summary>
      /// Gets the load progress expressed as a percent.
      /// </summary>
      /// <value>The load progress.</value>
      private int LoadingProgress 
      {
        // Progress is the percent of steps done, rounded. For example, 7 of 30 steps at 3.33 each
        // gives 23.
        get { return Convert.ToInt32(Math.Round(ProgressStep * ProgressStepIncrement, 0)); }
      }     

      /// <summary>
      /// Gets the number of steps used for loading feedback. This number is constant during one calculation, but can
      /// differ from calculation to calculation because of variability in time based data.
      /// </summary>
      private int CustomerResultsFeedBackStepCount { get; set; }

      /// <summary>
      /// Gets the number of feedback steps done.
      /// </summary>
      private int ProgressStep {get; set;}

      /// <summary>
      /// Gets the progress in percent that each feedback step adds.
      /// </summary>
      private double ProgressStepIncrement { get; set; }

      #endregion

      #region Private Properties - auxiliary objects

      /// <summary>
      /// Gets the IDomainDataSet instance used during the calculation.
      /// </summary>
      private IDomainDataSet DomainDataSet { get; set; }

      /// <summary>
      /// Gets the instance of INumericalEngineInput being worked with during this calculation.
      /// </summary>
      private INumericalEngineInput NumericalEngineInput { get; set; }

      /// <summary>
      /// Gets the IEngineLoadFeedback instance that sends engine load feedback messages.
      /// </summary>
      private IEngineLoadFeedback EngineLoadFeedback { get; set; }

      /// <summary>
      /// Gets the binary writer used to write the customer results file.
      /// </summary>
      private BinaryWriter Writer { get; set; }

      #endregion

      #region Private Properties - for calculation

      /// <summary>
      /// Gets the collection that stores all customer ids.
      /// </summary>
      private HmIDCollection CustomerIds { get; set; }

      /// <summary>
      /// Gets the dictionary mapping customer ids to element ids.
      /// </summary>
      private IHmIDToObjectDictionary AssociatedElementDict { get; set; }

      /// <summary>
      /// Gets the dictionary mapping customer ids to distribution start values.
      /// </summary>
      private IHmIDToDoubleDictionary StartDistributionsDict { get; set; }

      /// <summary>
      /// Gets the dictionary mapping node ids to result values.
      /// </summary>
      private IHmIDToDoubleDictionary NodeResultDict { get; set; }

      /// <summary>
      /// Gets the dictionary mapping customer ids to maximum pressure values.
      /// </summary>
      private IHmIDToDoubleDictionary MaxPressureResultDict { get; set; }

      /// <summary>
      /// Gets the dictionary mapping customer ids to minimum pressure values.
      /// </summary>
      private IHmIDToDoubleDictionary MinPressureResultDict { get; set; }

      /// <summary>
      /// Gets the dictionary mapping customer ids to maximum hydraulic grade values.
      /// </summary>
      private IHmIDToDoubleDictionary MaxGradeResultDict { get; set; }

      /// <summary>
      /// Gets the dictionary mapping customer ids to minimum hydraulic grade values.
      /// </summary>
      private IHmIDToDoubleDictionary MinGradeResultDict { get; set; }

      /// <summary>
      /// Gets the dictionary mapping customer ids to customer elevations.
      /// </summary>
      private IHmIDToDoubleDictionary CustomerElevationsDict { get; set; }

      /// <summary>
      /// Gets the dictionary mapping node ids to elevations.
      /// </summary>
      private IHmIDToDoubleDictionary NodeToElevationsDict { get; set; }

      /// <summary>
      /// Gets the dictionary for storing IDs of closed pipes.
      /// </summary>
      private HmIDCollection ClosedPipes { get; set; }

      /// <summary>
      /// Gets the dictionary mapping pipe ids to their start nodes.
      /// </summary>
      private IDictionary<int, int> StartNodeDict { get; set; }

      /// <summary>
      /// Gets the dictionary mapping pipe ids to their stop nodes.
      /// </summary>
      private IDictionary<int, int> StopNodeDict { get; set; }

      /// <summary>
      /// Gets the dictionary mapping node ids to their elevation values.
      /// </summary>
      private IDictionary<int, double> NodeElevationDict { get; set; }

      /// <summary>
      /// Gets the name of the customer results file.
      /// </summary>
      private string ResultsFileName { get; set; } 

      /// <summary>
      /// Gets the results data connection for accessing results
      /// </summary>
      private IPressureResultDataConnection ResultDataConnection { get; set; }
      #endregion
   }

}
