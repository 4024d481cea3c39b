using System;
using System.Globalization;

namespace ZALLAFEN.Core.Engine.Utilities
{
    public class UI
    {
        /// <summary>
        /// The short date pattern of the current culture, used when a date does not parse by itself
        /// </summary>
        public static String GetDatePattern()
        {
            return CultureInfo.CurrentCulture.DateTimeFormat.ShortDatePattern;
        }

        /// <summary>
        /// Builds the message shown to the user: the given text, then the error and its inner errors
        /// </summary>
        public static String GetError(String preString, Exception e)
        {
            String message = preString;

            for (Exception error = e; error != null; error = error.InnerException)
            {
                message += " - " + error.Message;
            }

            return message;
        }
    }
}
