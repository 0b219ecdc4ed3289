/*
 * Runs CustomerResultsCalculator end to end on the sample model and the sample engine results
 * file, writing each run to a fresh temporary file. It then parses that binary file back through
 * ResultsFile to check values per customer and time step. Calculate is the shared path: it passes
 * the same domain data object for both data arguments, runs with 1 and the given start time, and
 * returns the parsed file. RecordingFeedback captures progress and step texts and can ask for a
 * cancel. Dispose removes the file after each test.
 */
using System;
using System.Collections.Generic;
using System.IO;
using CustomerResultsExample;
using Syrofen.Calculations.Pressure.CustomerResultsCalculation;
using Syrofen.Calculations.Support;
using Xunit;

namespace CustomerResults.Tests
{
   /// <summary>
   /// Runs the calculator on the sample model as the modeling program does, and reads the written
   /// customer results file back. The sample's customers are 101 to 105, in that order.
   /// </summary>
   public class CustomerResultsCalculatorTests : IDisposable
   {
      /// <summary>
      /// Expected both as the first and as the last Int32 of the file.
      /// </summary>
      private const Int32 MAGIC_NUMBER = 41893348;

      /// <summary>
      /// A new GUID-based name per instance; xUnit makes one instance per test, so tests never
      /// share a file.
      /// </summary>
      private readonly string fileName = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".bin");

      public void Dispose()
      {
        // File.Delete throws nothing when the file is absent, which matters after the test that
        // expects no file to be written.
        File.Delete(fileName);
      }

      [Fact]
      public void WritesResultsFileWithCustomerOnNode()
      {
        ResultsFile results = Calculate(Program.CreateSampleDomainData(), null, 0);

        Assert.Equal(MAGIC_NUMBER, results.Magic);
        Assert.Equal(1, results.FormatVersion);
        Assert.Equal(new Int32[] { 101, 102, 103, 104, 105 }, results.IDs);
        // Three steps, one for each report time 0, 3600 and 7200 s that the reader test finds in
        // the sample results.
        Assert.Equal(3, results.Pressures.Count);
        // Customer 101 sits 5 ft below junction 3.
        Assert.Equal(69.7136, results.Pressures[0][0], 4);
        // The pressure above agrees with the reader test's 67.546 at junction 3 at time 0 plus 5
        // ft of water in PSI as Unit converts it: 5 × 0.3048 × 9806.65 / 6894.757 ≈ 2.168, giving
        // 69.714.
        Assert.Equal(245.8874, results.Grades[0][0], 4);
        Assert.Equal(66.0046, results.Pressures[1][0], 4);
        Assert.Equal(237.3274, results.Grades[1][0], 4);
        // Reading the closing magic at the right offset shows every row held exactly one double
        // per customer.
        Assert.Equal(MAGIC_NUMBER, results.ClosingMagic);
      }

      [Fact]
      public void CustomersOnPipesShareEndNodesByDistributionStart()
      {
        ResultsFile results = Calculate(Program.CreateSampleDomainData(), null, 0);

        // 102 takes a quarter from the start of open pipe 11.
        AssertColumn(new double[] { 65.6129, 62.5945, 66.5640 }, results.Pressures, 1);
        // 103 is on pipe 13, closed from 1:00: 0.5 takes the start node for pressure and grade.
        AssertColumn(new double[] { 68.0191, 67.5376, 69.0959 }, results.Pressures, 2);
        // The step 1 grade 245.8628 agrees with the reader test's grade of node 2 at 3600 s,
        // 245.863.
        AssertColumn(new double[] { 246.9779, 245.8628, 249.4592 }, results.Grades, 2);
      }

      [Fact]
      public void LateralTapReplacesDistributionStart()
      {
        ResultsFile withLateral = Calculate(Program.CreateSampleDomainData(), null, 0);
        // Column 3 is customer 104 in the sample's order.
        AssertColumn(new double[] { 71.8711, 68.0939, 72.9347 }, withLateral.Pressures, 3);

        ExampleDomainData withoutLateral = new ExampleDomainData();
        withoutLateral.AddPipe(12, 200);
        withoutLateral.AddCustomer(104, 12, 0.5, 80);
        ResultsFile results = Calculate(withoutLateral, null, 0);
        // In the one-customer model 104 is column 0; its values differ from the sample's 104 by
        // about 0.01 to 0.08.
        AssertColumn(new double[] { 71.8608, 68.0155, 72.9240 }, results.Pressures, 0);
      }

      [Fact]
      public void StatisticsAreMaxAndMinOverStepsAndNaNWithoutElement()
      {
        ExampleDomainData domainData = Program.CreateSampleDomainData();
        // Pipe 99 is not in the engine's results, so neither of its end nodes is known.
        domainData.AddPipe(99, 100);
        // Customer 106 becomes column 5, after the sample's five customers.
        domainData.AddCustomer(106, 99, 0.5, 90);
        ResultsFile results = Calculate(domainData, null, 0);

        Assert.Equal(70.7778, results.MaxPressures[0], 4);
        // Customer 101 by step is 69.7136, 66.0046 and a third value, so the max 70.7778 comes
        // from step 2 and the min 66.0046 from step 1; grades likewise take their min 237.3274
        // from step 1.
        Assert.Equal(66.0046, results.MinPressures[0], 4);
        Assert.Equal(248.3433, results.MaxGrades[0], 4);
        Assert.Equal(237.3274, results.MinGrades[0], 4);

        // Column 4, customer 105, is NaN in every step and in all four statistics.
        Assert.All(results.Pressures, step => Assert.True(Double.IsNaN(step[4])));
        Assert.All(results.Grades, step => Assert.True(Double.IsNaN(step[4])));
        Assert.True(Double.IsNaN(results.MaxPressures[4]) && Double.IsNaN(results.MinPressures[4]));
        Assert.True(Double.IsNaN(results.MaxGrades[4]) && Double.IsNaN(results.MinGrades[4]));
        // Column 5 is the added customer 106, whose pipe has no end node in the engine results.
        Assert.All(results.Pressures, step => Assert.True(Double.IsNaN(step[5])));
      }

      [Fact]
      public void FeedbackReachesHundredAndCancelStopsBeforeClosingMagic()
      {
        RecordingFeedback feedback = new RecordingFeedback();
        // A simulation starting at 25:00 reports its steps from that time on.
        Calculate(Program.CreateSampleDomainData(), feedback, 90000);
        Assert.Equal(100, feedback.Percents[feedback.Percents.Count - 1]);
        Assert.Contains("Calculating customer meter pressures. Time: 26:00:00", feedback.Descriptions);

        // Returning true for this text from OnEngineLoadStepStarted makes the calculator throw
        // EngineCancelException.
        RecordingFeedback cancelling = new RecordingFeedback { CancelAt = "Calculating customer meter minimum hydraulic grades." };
        EngineCancelException exception = Assert.Throws<EngineCancelException>(() => Calculate(Program.CreateSampleDomainData(), cancelling, 0));
        // The partial file stays on disk; its length, 16 + 20 + 360 = 396 bytes, is checked
        // instead of parsing it, since ResultsFile would run past the end.
        Assert.Equal("The calculation was canceled by the user.", exception.Message);
        // Header, 5 IDs, 3 steps of pressures and grades and 3 statistics: no min grades, no closing magic.
        Assert.Equal(16 + 5 * 4 + (3 * 2 + 3) * 5 * 8, new FileInfo(fileName).Length);
      }

      [Fact]
      public void ModelWithoutCustomersWritesNoFile()
      {
        new CustomerResultsCalculator(new ExampleDomainData(), null, new ExampleDomainData(), fileName)
          .CalculateCustomerResults(1, 0, new ExampleResultDataConnection(Program.SampleResultsFileName));

        // A model without customers leaves no output file.
        Assert.False(File.Exists(fileName));
      }

      #region Helpers

      private ResultsFile Calculate(ExampleDomainData domainData, IEngineLoadFeedback feedback, Int32 simulationStartTimeInSeconds)
      {
        CustomerResultsCalculator calculator = new CustomerResultsCalculator(domainData, feedback, domainData, fileName);
        calculator.CalculateCustomerResults(1, simulationStartTimeInSeconds, new ExampleResultDataConnection(Program.SampleResultsFileName));
        return new ResultsFile(fileName);
      }

      private static void AssertColumn(double[] expected, List<double[]> steps, Int32 customerIndex)
      {
        // Checks the step count first, so a missing or extra step fails here rather than on an
        // index.
        Assert.Equal(expected.Length, steps.Count);
        for (Int32 step = 0; step < expected.Length; step++)
        {
          // Compares to 4 decimal places, as xUnit's precision argument rounds both values.
          Assert.Equal(expected[step], steps[step][customerIndex], 4);
        }
      }

      /// <summary>
      /// A customer results file as written by the calculator.
      /// </summary>
      private class ResultsFile
      {
        /// <summary>
        /// Reads in file order: magic, version, customer count, step count, the IDs, then per step
        /// a pressure row and a grade row, then max and min pressures, max and min grades, and the
        /// closing magic.
        /// </summary>
        public ResultsFile(string fileName)
        {
          using (BinaryReader file = new BinaryReader(File.OpenRead(fileName)))
          {
            Magic = file.ReadInt32();
            FormatVersion = file.ReadInt32();
            // IDs must be sized before any ReadDoubles call, since each row holds IDs.Length
            // values.
            IDs = new Int32[file.ReadInt32()];
            Int32 timeStepCount = file.ReadInt32();
            for (Int32 i = 0; i < IDs.Length; i++)
            {
              IDs[i] = file.ReadInt32();
            }
            for (Int32 step = 0; step < timeStepCount; step++)
            {
              Pressures.Add(ReadDoubles(file));
              Grades.Add(ReadDoubles(file));
            }
            MaxPressures = ReadDoubles(file);
            MinPressures = ReadDoubles(file);
            MaxGrades = ReadDoubles(file);
            MinGrades = ReadDoubles(file);
            // On a truncated file this read throws EndOfStreamException, so only complete files
            // can be parsed.
            ClosingMagic = file.ReadInt32();
          }
        }

        public Int32 Magic, FormatVersion, ClosingMagic;
        public Int32[] IDs;
        public List<double[]> Pressures = new List<double[]>(), Grades = new List<double[]>();
        public double[] MaxPressures, MinPressures, MaxGrades, MinGrades;

        private double[] ReadDoubles(BinaryReader file)
        {
          // One 8-byte double per customer, in the order of IDs.
          double[] values = new double[IDs.Length];
          for (Int32 i = 0; i < values.Length; i++)
          {
            values[i] = file.ReadDouble();
          }
          return values;
        }
      }

      /// <summary>
      /// Records the progress and step texts, and cancels at the step with the given text.
      /// </summary>
      private class RecordingFeedback : IEngineLoadFeedback
      {
        public List<Int32> Percents = new List<Int32>();
        public List<string> Descriptions = new List<string>();
        public string CancelAt;

        public void OnEngineLoadProgress(Int32 percent)
        {
          Percents.Add(percent);
        }

        public bool OnEngineLoadStepStarted(string description)
        {
          Descriptions.Add(description);
          // A step text equal to CancelAt asks the calculator to cancel.
          return description == CancelAt;
        }
      }

      #endregion
   }
}
