using System;
using System.Globalization;

namespace GALTAVEX
{
    /// <summary>
    /// Number parsing that accepts both '.' and ',' as the decimal separator, whatever the culture.
    /// </summary>
    public static class RegionalSettings
    {
        public static string strCR = "\r";
        public static string strLF = "\n";

        /// <summary>
        /// Returns NaN when the text is not a number.
        /// </summary>
        public static float convertToFloat(string strValue)
        {
            float value;
            if (strValue != null && float.TryParse(strValue.Trim().Replace(',', '.'), NumberStyles.Float, CultureInfo.InvariantCulture, out value))
                return value;
            return float.NaN;
        }

        public static int convertToInt(string strValue)
        {
            return int.Parse(strValue.Trim(), NumberStyles.Integer, CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// "" when the text is a decimal number, else the message that follows the column name.
        /// </summary>
        public static string validateFloat(string strValue)
        {
            if (float.IsNaN(convertToFloat(strValue))) return " must be a decimal number";
            return "";
        }

        public static string validateInt(string strValue)
        {
            int value;
            if (strValue == null || !int.TryParse(strValue.Trim(), NumberStyles.Integer, CultureInfo.InvariantCulture, out value))
                return " must be an integer number";
            return "";
        }
    }
}
