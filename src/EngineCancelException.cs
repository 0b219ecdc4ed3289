using System;

namespace Syrofen.Calculations.Support
{
   /// <summary>
   /// Thrown when the user cancels a calculation.
   /// </summary>
   public class EngineCancelException : Exception
   {
      /// <summary>
      /// Initializes a new instance of the <see cref="EngineCancelException"/> class.
      /// </summary>
      /// <param name="message">Message for the user.</param>
      public EngineCancelException(string message)
        : base(message)
      {
      }
   }
}
