using System;
using System.IO;
using Syrofen.Calculations.Pressure.CustomerResultsCalculation;

namespace CustomerResultsExample
{
   /// <summary>
   /// Computes the customer results of the sample model, as the modeling program does after a
   /// hydraulic run.
   /// </summary>
   public static class Program
   {
      /// <summary>
      /// The engine's results file of the sample model, made by EPANET from sample.inp.
      /// </summary>
      public static readonly string SampleResultsFileName = Path.Combine(AppContext.BaseDirectory, "sample.out");

      /// <summary>
      /// Writes the customer results file of the sample model.
      /// </summary>
      /// <param name="args">The customer results file name; customers.bin if none is given.</param>
      public static void Main(string[] args)
      {
        string customerResultsFileName = args.Length > 0 ? args[0] : "customers.bin";

        ExampleDomainData domainData = CreateSampleDomainData();
        CustomerResultsCalculator calculator = new CustomerResultsCalculator(domainData, new ConsoleEngineLoadFeedback(),
                                                                             domainData, customerResultsFileName);
        calculator.CalculateCustomerResults(1, 0, new ExampleResultDataConnection(SampleResultsFileName));

        Console.WriteLine("Customer results written to {0}", Path.GetFullPath(customerResultsFileName));
      }

      /// <summary>
      /// Creates the domain data of the sample model: the pipes of sample.inp and five customers.
      /// </summary>
      /// <returns>The sample domain data.</returns>
      public static ExampleDomainData CreateSampleDomainData()
      {
        ExampleDomainData domainData = new ExampleDomainData();
        domainData.AddPipe(10, 1000);
        domainData.AddPipe(11, 800);
        domainData.AddPipe(12, 200);
        domainData.AddPipe(13, 600);
        domainData.AddPipe(14, 500);

        domainData.AddCustomer(101, 3, 0, 85);
        domainData.AddCustomer(102, 11, 0.25, 95);
        domainData.AddCustomer(103, 13, 0.5, 90);
        domainData.AddCustomer(104, 12, 0.5, 80);
        domainData.AddCustomer(105, null, 0, 100);

        // Customer 104 is served through lateral 301 from tap 401, 50 ft from the end of pipe 12.
        domainData.AddLateral(301, 104, 401);
        domainData.AddTap(401, 50);
        return domainData;
      }
   }
}
