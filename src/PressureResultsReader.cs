using System;
using System.Globalization;
using System.IO;
using System.Text;

namespace Syrofen.Calculations.Pressure.ResultsReader
{
   /// <summary>
   /// Reads the engine's binary results file: the EPANET output file of a run in US units, so that
   /// pressures are in psi and heads and elevations in feet. Node and link results are arrays by
   /// cache index, the position of the element in the file.
   /// </summary>
   public class PressureResultsReader
   {
      /// <summary>
      /// Length of an element ID in the file.
      /// </summary>
      private const Int32 ID_LENGTH = 32;

      /// <summary>
      /// Bytes of title lines (3 x 80), file names (2 x 260) and chemical name and units (2 x 32)
      /// that follow the 15 prolog integers.
      /// </summary>
      private const Int32 PROLOG_TEXT_LENGTH = 3 * 80 + 2 * 260 + 2 * ID_LENGTH;

      #region Construction

      /// <summary>
      /// Initializes a new instance of the <see cref="PressureResultsReader"/> class, reading the
      /// prolog and the number of report periods of the file.
      /// </summary>
      /// <param name="fileName">Name of the engine's results file.</param>
      public PressureResultsReader(string fileName)
      {
        FileName = fileName;
        using (BinaryReader file = new BinaryReader(File.OpenRead(fileName)))
        {
          // Magic number, version, nodes, tanks and reservoirs, links, pumps, valves, quality
          // option, trace node, flow units, pressure units, statistics flag, report start, report
          // step, duration
          Int32[] prolog = ReadInt32s(file, 15);
          Int32 nodeCount = prolog[2];
          Int32 tankCount = prolog[3];
          Int32 linkCount = prolog[4];
          Int32 pumpCount = prolog[5];
          ReportStartInSeconds = prolog[12];
          ReportStepInSeconds = prolog[13];

          file.BaseStream.Seek(PROLOG_TEXT_LENGTH, SeekOrigin.Current);
          NodeIDs = ReadIDs(file, nodeCount);
          LinkIDs = ReadIDs(file, linkCount);
          // Start and end nodes are written as 1-based node indices.
          HeadNodeLabels = Array.ConvertAll(ReadInt32s(file, linkCount), index => NodeIDs[index - 1]);
          TailNodeLabels = Array.ConvertAll(ReadInt32s(file, linkCount), index => NodeIDs[index - 1]);
          HeadNodesForAllLinks = Array.ConvertAll(HeadNodeLabels, ParseID);
          TailNodesForAllLinks = Array.ConvertAll(TailNodeLabels, ParseID);

          // Link types, tank node indices and tank areas
          file.BaseStream.Seek(4 * (linkCount + 2 * tankCount), SeekOrigin.Current);
          ElevationsForAllNodes = ReadSingles(file, nodeCount);

          // Link lengths and diameters, 28 bytes of energy use per pump and the peak energy use
          ResultsOffset = file.BaseStream.Position + 4 * 2 * linkCount + 28 * pumpCount + 4;

          // The epilog ends with the number of periods, the warning flag and the magic number.
          file.BaseStream.Seek(-12, SeekOrigin.End);
          ReportTimesInSeconds = new double[file.ReadInt32()];
          for (Int32 period = 0; period < ReportTimesInSeconds.Length; period++)
          {
            ReportTimesInSeconds[period] = ReportStartInSeconds + period * ReportStepInSeconds;
          }
        }
      }

      #endregion

      #region Public Properties

      /// <summary>
      /// Gets the node IDs by cache index.
      /// </summary>
      public string[] NodeIDs { get; private set; }

      /// <summary>
      /// Gets the link IDs by cache index.
      /// </summary>
      public string[] LinkIDs { get; private set; }

      /// <summary>
      /// Gets the ID of each link's start node, by link cache index.
      /// </summary>
      public Int32[] HeadNodesForAllLinks { get; private set; }

      /// <summary>
      /// Gets the ID of each link's end node, by link cache index.
      /// </summary>
      public Int32[] TailNodesForAllLinks { get; private set; }

      /// <summary>
      /// Gets the node elevations by cache index.
      /// </summary>
      public double[] ElevationsForAllNodes { get; private set; }

      /// <summary>
      /// Gets the times of the report periods in seconds.
      /// </summary>
      public double[] ReportTimesInSeconds { get; private set; }

      #endregion

      #region Public Methods

      /// <summary>
      /// Gets the node pressures at a report time.
      /// </summary>
      /// <param name="timeInSeconds">Report time in seconds.</param>
      /// <returns>Pressures by node cache index.</returns>
      public double[] GetPressuresForAllNodes(Int32 timeInSeconds)
      {
        return ReadPeriodValues(timeInSeconds, 2 * NodeIDs.Length, NodeIDs.Length);
      }

      /// <summary>
      /// Gets the node hydraulic grades at a report time.
      /// </summary>
      /// <param name="timeInSeconds">Report time in seconds.</param>
      /// <returns>Hydraulic grades by node cache index.</returns>
      public double[] GetHydraulicGradesForAllNodes(Int32 timeInSeconds)
      {
        return ReadPeriodValues(timeInSeconds, NodeIDs.Length, NodeIDs.Length);
      }

      /// <summary>
      /// Gets the link status codes at a report time.
      /// </summary>
      /// <param name="timeInSeconds">Report time in seconds.</param>
      /// <returns>Status codes by link cache index, see <see cref="PipeStatus"/>.</returns>
      public double[] GetStatusesForAllLinks(Int32 timeInSeconds)
      {
        return ReadPeriodValues(timeInSeconds, 4 * NodeIDs.Length + 4 * LinkIDs.Length, LinkIDs.Length);
      }

      /// <summary>
      /// Gets the ID of a link's start node.
      /// </summary>
      /// <param name="linkID">Link ID.</param>
      /// <returns>The start node ID, or null for an unknown link.</returns>
      public string GetHeadNodeID(string linkID)
      {
        Int32 index = Array.IndexOf(LinkIDs, linkID);
        return index < 0 ? null : HeadNodeLabels[index];
      }

      /// <summary>
      /// Gets the ID of a link's end node.
      /// </summary>
      /// <param name="linkID">Link ID.</param>
      /// <returns>The end node ID, or null for an unknown link.</returns>
      public string GetTailNodeID(string linkID)
      {
        Int32 index = Array.IndexOf(LinkIDs, linkID);
        return index < 0 ? null : TailNodeLabels[index];
      }

      #endregion

      #region Private Methods

      /// <summary>
      /// Reads values of one report period: demand, head, pressure and quality per node, then
      /// flow, velocity, headloss, quality, status, setting, reaction rate and friction factor per link.
      /// </summary>
      /// <param name="timeInSeconds">Report time in seconds.</param>
      /// <param name="firstValue">Position of the first value to read within the period.</param>
      /// <param name="count">Number of values to read.</param>
      /// <returns>The values.</returns>
      private double[] ReadPeriodValues(Int32 timeInSeconds, Int32 firstValue, Int32 count)
      {
        Int32 period = (timeInSeconds - ReportStartInSeconds) / ReportStepInSeconds;
        Int32 periodLength = 4 * NodeIDs.Length + 8 * LinkIDs.Length;
        using (BinaryReader file = new BinaryReader(File.OpenRead(FileName)))
        {
          file.BaseStream.Seek(ResultsOffset + 4L * ((long)period * periodLength + firstValue), SeekOrigin.Begin);
          return ReadSingles(file, count);
        }
      }

      /// <summary>
      /// Reads 4-byte integers.
      /// </summary>
      private static Int32[] ReadInt32s(BinaryReader file, Int32 count)
      {
        Int32[] values = new Int32[count];
        for (Int32 i = 0; i < count; i++)
        {
          values[i] = file.ReadInt32();
        }
        return values;
      }

      /// <summary>
      /// Reads 4-byte floats.
      /// </summary>
      private static double[] ReadSingles(BinaryReader file, Int32 count)
      {
        double[] values = new double[count];
        for (Int32 i = 0; i < count; i++)
        {
          values[i] = file.ReadSingle();
        }
        return values;
      }

      /// <summary>
      /// Reads NUL padded IDs.
      /// </summary>
      private static string[] ReadIDs(BinaryReader file, Int32 count)
      {
        string[] ids = new string[count];
        for (Int32 i = 0; i < count; i++)
        {
          ids[i] = Encoding.ASCII.GetString(file.ReadBytes(ID_LENGTH)).Split('\0')[0];
        }
        return ids;
      }

      /// <summary>
      /// Parses an ID label to the Int32 ID.
      /// </summary>
      private static Int32 ParseID(string label)
      {
        return Int32.Parse(label, CultureInfo.InvariantCulture);
      }

      #endregion

      #region Private Properties

      /// <summary>
      /// Gets the name of the results file.
      /// </summary>
      private string FileName { get; set; }

      /// <summary>
      /// Gets the label of each link's start node, by link cache index.
      /// </summary>
      private string[] HeadNodeLabels { get; set; }

      /// <summary>
      /// Gets the label of each link's end node, by link cache index.
      /// </summary>
      private string[] TailNodeLabels { get; set; }

      /// <summary>
      /// Gets the time of the first report period in seconds.
      /// </summary>
      private Int32 ReportStartInSeconds { get; set; }

      /// <summary>
      /// Gets the time between report periods in seconds.
      /// </summary>
      private Int32 ReportStepInSeconds { get; set; }

      /// <summary>
      /// Gets the position of the first report period in the file.
      /// </summary>
      private long ResultsOffset { get; set; }

      #endregion
   }
}
