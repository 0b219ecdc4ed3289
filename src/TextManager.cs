using System;
using System.Globalization;
using System.Resources;

namespace Syrofen.Support.Support
{
   /// <summary>
   /// Gives the user-facing strings by key, from the TextManager.restext resource.
   /// </summary>
   public class TextManager
   {
      #region Construction

      /// <summary>
      /// Initializes a new instance of the <see cref="TextManager"/> class.
      /// </summary>
      private TextManager()
      {
        Resources = new ResourceManager("Syrofen.Support.Support.TextManager", typeof(TextManager).Assembly);
      }

      #endregion

      #region Public Properties

      /// <summary>
      /// Gets the text manager of this process.
      /// </summary>
      public static TextManager Current { get; } = new TextManager();

      /// <summary>
      /// Gets the string for a key.
      /// </summary>
      /// <param name="key">Resource key.</param>
      public string this[string key]
      {
        get { return Resources.GetString(key, CultureInfo.CurrentUICulture); }
      }

      /// <summary>
      /// Gets the string for a key, formatted with the arguments.
      /// </summary>
      /// <param name="key">Resource key of a format string.</param>
      /// <param name="args">Values for the format's placeholders.</param>
      public string this[string key, string[] args]
      {
        get { return String.Format(CultureInfo.CurrentCulture, this[key], args); }
      }

      #endregion

      #region Private Properties

      /// <summary>
      /// Gets the resource manager over the strings.
      /// </summary>
      private ResourceManager Resources { get; set; }

      #endregion
   }
}
