using System;
using System.Globalization;

namespace Syrofen.Support.Library
{
   /// <summary>
   /// Formats strings.
   /// </summary>
   public static class StringLibrary
   {
      /// <summary>
      /// Converts a number of seconds to hh:mm:ss; hours go past 24.
      /// </summary>
      /// <param name="seconds">Number of seconds.</param>
      /// <returns>The time as hours, minutes and seconds, e.g. 3725 gives 01:02:05.</returns>
      public static string ConvertSecondsToHourMinuteSecondString(Int32 seconds)
      {
        return String.Format(CultureInfo.InvariantCulture, "{0:00}:{1:00}:{2:00}",
                             seconds / 3600, seconds / 60 % 60, seconds % 60);
      }
   }
}
