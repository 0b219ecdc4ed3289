/*
 * Opens the sample engine results file with PressureResultsReader and checks node, link and time
 * values read from it against known figures.
 */
using System;
using CustomerResultsExample;
using Syrofen.Calculations.Pressure.ResultsReader;
using Xunit;

namespace CustomerResults.Tests
{
   /// <summary>
   /// Checks the results reader against EPANET's own figures for the sample run.
   /// </summary>
   public class PressureResultsReaderTests
   {
      [Fact]
      public void ReadsSampleResultsAsEpanetReportsThem()
      {
        PressureResultsReader reader = new PressureResultsReader(Program.SampleResultsFileName);
        // IDs are strings; their positions in NodeIDs and LinkIDs index every per-node and
        // per-link array below.
        Int32 node2 = Array.IndexOf(reader.NodeIDs, "2");
        Int32 node3 = Array.IndexOf(reader.NodeIDs, "3");
        Int32 node4 = Array.IndexOf(reader.NodeIDs, "4");
        Int32 link11 = Array.IndexOf(reader.LinkIDs, "11");
        Int32 link13 = Array.IndexOf(reader.LinkIDs, "13");

        Assert.Equal(67.546, reader.GetPressuresForAllNodes(0)[node3], 3);
        Assert.Equal(245.863, reader.GetHydraulicGradesForAllNodes(3600)[node2], 3);
        // Link 13 reports one status at time 0 and another from 3600 s on.
        Assert.Equal(3, reader.GetStatusesForAllLinks(0)[link13]);
        Assert.Equal(2, reader.GetStatusesForAllLinks(3600)[link13]);
        Assert.Equal(80, reader.ElevationsForAllNodes[node4]);
        Assert.Equal(2, reader.HeadNodesForAllLinks[link11]);
        Assert.Equal(3, reader.TailNodesForAllLinks[link11]);
        Assert.Equal("3", reader.GetHeadNodeID("12"));
        Assert.Equal("4", reader.GetTailNodeID("12"));
        // An ID not among the links gives null rather than throwing.
        Assert.Null(reader.GetHeadNodeID("99"));
        // Three report times, which give the three steps of the calculator tests.
        Assert.Equal(new double[] { 0, 3600, 7200 }, reader.ReportTimesInSeconds);
      }
   }
}
