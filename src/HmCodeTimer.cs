using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;

namespace Syrofen.Support.Support
{
   /// <summary>
   /// Times the steps of a piece of code and writes the times to a log file.
   /// </summary>
   public class HmCodeTimer : IDisposable
   {
      #region Construction

      /// <summary>
      /// Initializes a new instance of the <see cref="HmCodeTimer"/> class and starts timing.
      /// </summary>
      /// <param name="fileName">Name of the log file that Flush writes to.</param>
      public HmCodeTimer(string fileName)
      {
        FileName = fileName;
        Lines = new List<string>();
        Stopwatch = Stopwatch.StartNew();
      }

      #endregion

      #region Public Methods

      /// <summary>
      /// Notes a label with the time since the previous Log, or since the timer started.
      /// </summary>
      /// <param name="label">What was done in that time.</param>
      public void Log(string label)
      {
        Lines.Add(String.Format(CultureInfo.InvariantCulture, "{0}: {1} ms", label, Stopwatch.ElapsedMilliseconds));
        Stopwatch.Restart();
      }

      /// <summary>
      /// Appends the noted lines to the log file.
      /// </summary>
      public void Flush()
      {
        File.AppendAllLines(FileName, Lines);
        Lines.Clear();
      }

      /// <summary>
      /// Stops timing.
      /// </summary>
      public void Dispose()
      {
        Stopwatch.Stop();
      }

      #endregion

      #region Private Properties

      /// <summary>
      /// Gets the name of the log file.
      /// </summary>
      private string FileName { get; set; }

      /// <summary>
      /// Gets the lines not yet written.
      /// </summary>
      private List<string> Lines { get; set; }

      /// <summary>
      /// Gets the stopwatch timing the current step.
      /// </summary>
      private Stopwatch Stopwatch { get; set; }

      #endregion
   }
}
