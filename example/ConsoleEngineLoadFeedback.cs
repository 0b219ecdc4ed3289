using System;
using Syrofen.Calculations.Support;

namespace CustomerResultsExample
{
   /// <summary>
   /// Prints each step and its progress to the console, and never cancels.
   /// </summary>
   public class ConsoleEngineLoadFeedback : IEngineLoadFeedback
   {
      private Int32 percent;

      /// <inheritdoc/>
      public void OnEngineLoadProgress(Int32 percent)
      {
        this.percent = percent;
      }

      /// <inheritdoc/>
      public bool OnEngineLoadStepStarted(string description)
      {
        Console.WriteLine("{0,3}% {1}", percent, description);
        return false;
      }
   }
}
