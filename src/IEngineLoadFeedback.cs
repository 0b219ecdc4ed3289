using System;

namespace Syrofen.Calculations.Support
{
   /// <summary>
   /// Receives the progress of a calculation, handed in by the caller.
   /// </summary>
   public interface IEngineLoadFeedback
   {
      /// <summary>
      /// Called with the progress so far.
      /// </summary>
      /// <param name="percent">Progress from 0 to 100.</param>
      void OnEngineLoadProgress(Int32 percent);

      /// <summary>
      /// Called when a step starts.
      /// </summary>
      /// <param name="description">What the step does.</param>
      /// <returns>True if the user cancels the calculation, and false otherwise.</returns>
      bool OnEngineLoadStepStarted(string description);
   }
}
