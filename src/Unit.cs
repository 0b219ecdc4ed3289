using System;

namespace Syrofen.Support.Units
{
   /// <summary>
   /// A pressure unit, by its size in pascals.
   /// </summary>
   public class Unit
   {
      #region Units

      /// <summary>
      /// Pounds per square inch.
      /// </summary>
      public static readonly Unit PSI = new Unit(6894.757);

      /// <summary>
      /// Feet of water: 0.3048 m of water at 9806.65 Pa per metre.
      /// </summary>
      public static readonly Unit FeetOfH2O = new Unit(0.3048 * 9806.65);

      #endregion

      #region Construction

      /// <summary>
      /// Initializes a new instance of the <see cref="Unit"/> class.
      /// </summary>
      /// <param name="sizeInPascals">One of this unit in pascals.</param>
      private Unit(double sizeInPascals)
      {
        SizeInPascals = sizeInPascals;
      }

      #endregion

      #region Public Methods

      /// <summary>
      /// Converts a value to this unit.
      /// </summary>
      /// <param name="value">Value in the other unit.</param>
      /// <param name="fromUnit">Unit of the value.</param>
      /// <returns>The value in this unit.</returns>
      public double ConvertFrom(double value, Unit fromUnit)
      {
        return value * fromUnit.SizeInPascals / SizeInPascals;
      }

      #endregion

      #region Private Properties

      /// <summary>
      /// Gets the size of one of this unit in pascals.
      /// </summary>
      private double SizeInPascals { get; set; }

      #endregion
   }
}
