using System;
using System.Collections.Generic;
using Syrofen.Calculations.Pressure.NumericalEngine;
using Syrofen.Domain;
using Syrofen.Support.Library;

namespace CustomerResultsExample
{
   /// <summary>
   /// The caller's domain data and engine input, from in-memory tables of customers, laterals,
   /// taps and pipes. Customers are of type CustomerNode, pipes of type Pipe and every other
   /// element of type Junction.
   /// </summary>
   public class ExampleDomainData : IDomainDataSet, INumericalEngineInput
   {
      #region Construction

      /// <summary>
      /// Initializes a new instance of the <see cref="ExampleDomainData"/> class with empty tables.
      /// </summary>
      public ExampleDomainData()
      {
        CustomerIDs = new HmIDCollection(10);
        PipeIDs = new HmIDCollection(10);
        AssociatedElements = new HmIDToObjectDictionary(10);
        DistributionStarts = new HmIDToDoubleDictionary(10);
        CustomerElevations = new HmIDToDoubleDictionary(10);
        LateralStartNodes = new HmIDToObjectDictionary(10);
        LateralStopNodes = new HmIDToObjectDictionary(10);
        PipeLengths = new HmIDToDoubleDictionary(10);
        TapDistances = new HmIDToDoubleDictionary(10);

        // Tables by data set, element type and field name
        Fields = new Dictionary<string, object>
        {
          { "Demand/CustomerNode/Demand_AssociatedElement", AssociatedElements },
          { "Demand/CustomerNode/Demand_DistributionStart", DistributionStarts },
          { "Physical/CustomerNode/Physical_NodeElevation", CustomerElevations },
          { "HMIDataSetTopology/LateralLink/HMITopologyStartNodeID", LateralStartNodes },
          { "HMIDataSetTopology/LateralLink/HMITopologyStopNodeID", LateralStopNodes },
          { "HmiDataSetGeometry/IdahoPipe/HMIGeometryScaledLength", PipeLengths },
          { "HmiDataSetGeometry/TapNode/HMIGeometryReferenceNodeDistanceFromEndPoint", TapDistances }
        };
      }

      #endregion

      #region Filling the tables

      /// <summary>
      /// Adds a customer.
      /// </summary>
      /// <param name="id">Customer ID.</param>
      /// <param name="associatedElementID">ID of the node or pipe the customer draws from, or null for none.</param>
      /// <param name="distributionStart">Share of the demand taken from the pipe's start node.</param>
      /// <param name="elevation">Customer elevation in feet.</param>
      public void AddCustomer(Int32 id, Int32? associatedElementID, double distributionStart, double elevation)
      {
        CustomerIDs.Add(id);
        AssociatedElements.Add(id, associatedElementID);
        DistributionStarts.Add(id, distributionStart);
        CustomerElevations.Add(id, elevation);
      }

      /// <summary>
      /// Adds a lateral.
      /// </summary>
      /// <param name="id">Lateral ID.</param>
      /// <param name="startNodeID">ID of the start node, the customer.</param>
      /// <param name="stopNodeID">ID of the stop node, the tap.</param>
      public void AddLateral(Int32 id, Int32 startNodeID, Int32 stopNodeID)
      {
        LateralStartNodes.Add(id, startNodeID);
        LateralStopNodes.Add(id, stopNodeID);
      }

      /// <summary>
      /// Adds a tap.
      /// </summary>
      /// <param name="id">Tap ID.</param>
      /// <param name="distanceFromEndPoint">Distance from the pipe's end point in feet.</param>
      public void AddTap(Int32 id, double distanceFromEndPoint)
      {
        TapDistances.Add(id, distanceFromEndPoint);
      }

      /// <summary>
      /// Adds a pipe.
      /// </summary>
      /// <param name="id">Pipe ID.</param>
      /// <param name="length">Length in feet.</param>
      public void AddPipe(Int32 id, double length)
      {
        PipeIDs.Add(id);
        PipeLengths.Add(id, length);
      }

      #endregion

      #region IDomainDataSet and INumericalEngineInput

      /// <summary>
      /// Gets the manager of the laterals, the only element list asked for.
      /// </summary>
      public object DomainElementManager(string domainElementTypeName)
      {
        return new ElementList(LateralStartNodes.Count);
      }

      /// <inheritdoc/>
      public Int32 DomainElementTypeID(Int32 id)
      {
        return GetDomainElementTypeID(id);
      }

      /// <inheritdoc/>
      public Int32 GetDomainElementTypeID(Int32 id)
      {
        if (CustomerIDs.Contains(id))
        {
          return (Int32)DomainElementTypes.CustomerNode;
        }
        if (PipeIDs.Contains(id))
        {
          return (Int32)DomainElementTypes.Pipe;
        }
        return (Int32)DomainElementTypes.Junction;
      }

      /// <summary>
      /// Gets the customer IDs, the only demand definitions of the example.
      /// </summary>
      public HmIDCollection GetElementIDs(ModelingElementType type, Int32 domainElementTypeID)
      {
        return CustomerIDs;
      }

      /// <inheritdoc/>
      public IAlternativeRecordDataReader GetDomainElementDataReader(string dataSetName, string elementTypeName, string[] fieldNames)
      {
        Dictionary<string, object> values = new Dictionary<string, object>();
        foreach (string fieldName in fieldNames)
        {
          values.Add(fieldName, Fields[dataSetName + "/" + elementTypeName + "/" + fieldName]);
        }
        return new RecordDataReader(values);
      }

      #endregion

      #region Private Properties

      private HmIDCollection CustomerIDs { get; set; }
      private HmIDCollection PipeIDs { get; set; }
      private HmIDToObjectDictionary AssociatedElements { get; set; }
      private HmIDToDoubleDictionary DistributionStarts { get; set; }
      private HmIDToDoubleDictionary CustomerElevations { get; set; }
      private HmIDToObjectDictionary LateralStartNodes { get; set; }
      private HmIDToObjectDictionary LateralStopNodes { get; set; }
      private HmIDToDoubleDictionary PipeLengths { get; set; }
      private HmIDToDoubleDictionary TapDistances { get; set; }
      private Dictionary<string, object> Fields { get; set; }

      #endregion

      #region Nested Types

      /// <summary>
      /// A list of elements that is only counted.
      /// </summary>
      private class ElementList : IListManager
      {
        public ElementList(Int32 count)
        {
          Count = count;
        }

        public Int32 Count { get; private set; }
      }

      /// <summary>
      /// Reads the tables of the fields asked for.
      /// </summary>
      private class RecordDataReader : IAlternativeRecordDataReader
      {
        private readonly Dictionary<string, object> values;

        public RecordDataReader(Dictionary<string, object> values)
        {
          this.values = values;
        }

        public object GetValues(string fieldName)
        {
          return values[fieldName];
        }

        // The tables stay in memory: there is nothing to close.
        public void Close()
        {
        }

        public void Dispose()
        {
        }
      }

      #endregion
   }
}
