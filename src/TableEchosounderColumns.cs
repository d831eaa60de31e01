/*
 * Describes the echosounder test preset table: column names with matching index fields, a typed
 * property per column, and checks that turn cell text into user-facing error messages. Per-cell
 * editing calls validateFormat(int, ...) first, which only checks that the text parses, and then
 * validateValue, whose Int32.Parse relies on that earlier check. The DataTable overload re-checks
 * a whole table row by row and returns the first problem it finds. Every check returns an empty
 * string when the value passes.
 */
using System;
using System.Data;

namespace GALTAVEX
{
    public class TableEchosounderColumns
    {
        /// <summary>
        /// Column headers of the preset table, in the order given by the Index fields below;
        /// messages look up display names here by index.
        /// </summary>
        public static String[] columnName = { "Title", "Freq.", "Vpp", "Bottom Width", "Bottom Depth",
                                                 "SetFreq", "SetRange", "SetGain", "SetTvg", "SetPower", 
                                                 "MinFreq", "MaxFreq", "MinWidth", "MaxWidth", "MinPeriod",
                                                 "MaxPeriod", "MinVpp", "MaxVpp", "Comment", "Image",
                                                 "Fish", "Fish Width", "Fish Depth", "Fish On", "Fish Off" };

        /// <summary>
        /// Factory preset titles; user presets may not reuse them. Both sides are compared trimmed,
        /// so the trailing space in one entry does not count.
        /// </summary>
        public static string[] SKIPPER_ECHOSOUNDER_TEST_TYPES = { "GDS101 200kHz TVG test", 
                                                             "GDS101 50kHz TVG test",
                                                             "GDS101 38kHz TVG test",
                                                             "GDS101 200kHz Noise test",
                                                             "GDS101 38 kHz Noise test",

                                                             "GDS102 200kHz Channel 1 TVG Test",
                                                             "GDS102 50kHz Channel 2 TVG Test",
                                                             "GDS102 200kHz Channel 1 Noise test SW",
                                                             "GDS102 50kHz Channel 2 Noise test SW ",
                                                             "GDS102 200kHz Channel 1 TVG Test SW >1.12.5"
                                                                                                             };

        /// <summary>
        /// Positions in columnName; for example columnName[FishWidthIndex] is "Fish Width". The
        /// switches in validateFormat and validateValue use the same positions as literal numbers,
        /// so a change here must be repeated there.
        /// </summary>
        public static int TitleIndex = 0;
        public static int FreqIndex = 1;
        public static int VppIndex = 2;
        public static int BottomWidthIndex = 3;
        public static int BottomDepthIndex = 4;

        public static int SetFreqIndex = 5;
        public static int SetRangeIndex = 6;
        public static int SetGainIndex = 7;
        public static int SetTvgIndex = 8;
        public static int SetPowerIndex = 9;
        public static int MinFreqIndex = 10;
        public static int MaxFreqIndex = 11;
        public static int MinWidthIndex = 12;
        public static int MaxWidthIndex = 13;
        public static int MinPeriodIndex = 14;
        public static int MaxPeriodIndex = 15;
        public static int MinVppIndex = 16;
        public static int MaxVppIndex = 17;

        public static int CommentIndex = 18;
        public static int ExpectedImageFileNameIndex = 19;
        public static int FishIndex = 20;
        public static int FishWidthIndex = 21;
        public static int FishDepthIndex = 22;
        public static int FishOnCountIndex = 23;
        public static int FishOffCountIndex = 24;

        /// <summary>
        /// Typed view of one preset row, one property per column, with ExpectedImageFileName
        /// standing for the "Image" column.
        /// </summary>
        public string Title { get; set; }
        public float Freq { get; set; }
        public float Vpp { get; set; }
        public int BottomWidth { get; set; }
        public float BottomDepth { get; set; }

        public int SetFreq { get; set; }
        public int SetRange { get; set; }
        public int SetGain { get; set; }
        public int SetTvg { get; set; }
        public int SetPower { get; set; }
        public int MinFreq { get; set; }
        public int MaxFreq { get; set; }
        public int MinWidth { get; set; }
        public int MaxWidth { get; set; }
        public int MinPeriod { get; set; }
        public int MaxPeriod { get; set; }
        public float MinVpp { get; set; }
        public float MaxVpp { get; set; }
        public String Comment { get; set; }
        public String ExpectedImageFileName { get; set; }

        public bool Fish { get; set; }

        public int FishWidth { get; set; }
        public int FishDepth { get; set; }
        public int FishOnCount { get; set; }
        public int FishOffCount { get; set; }


        /// <summary>
        /// Compares trimmed titles case-sensitively and returns the error text at the first match,
        /// otherwise the empty string. A null title would throw on Trim, so callers check for empty
        /// first.
        /// </summary>
        public static string validateUserPresetsTitle(string strTitle)
        {
            String message = "";
            for (int i = 0; i < SKIPPER_ECHOSOUNDER_TEST_TYPES.Length; i++)
            {
                if (SKIPPER_ECHOSOUNDER_TEST_TYPES[i].Trim() == strTitle.Trim())
                {
                    message = "Title must not be the same as a factory presets.";
                    return message;
                }
            }
            return message;
        }
        public static string validateFreq(string strValue)
        {
            // Empty input gets its own message before conversion. A NaN from convertToFloat fails
            // the range test together with out-of-range values, so "5" and "1000" both get the kHz
            // range message.
            if (String.IsNullOrEmpty(strValue))
            {
                return "must not be empty";
            }
            float value = RegionalSettings.convertToFloat(strValue);
            if (float.IsNaN(value) || value < 10 || value > 999.9) return "must be between 10 and 999.9 kHz";
            return "";
        }

        /// <summary>
        /// Checks a fish width against the bottom width of the same row. Both texts must be
        /// integers, and a bad bottom width gets its own message naming both columns. Example: "30"
        /// against "20" returns "Fish Width" must be between 0 and 20 (Bottom Width).
        /// </summary>
        public static string validateFishWidth(string strValue, String strMaxWidht)
        {
            String res = RegionalSettings.validateInt(strValue);
            if (res.Length > 0) return res;

            res = RegionalSettings.validateInt(strMaxWidht);
            if (res.Length > 0) return "Cannot validate \"" + columnName[FishWidthIndex] + "\". \"" + columnName[BottomWidthIndex] + "\" value is not a number";

            int value = Int32.Parse(strValue);

            int max = Int32.Parse(strMaxWidht);

            if (value < 0 || value > max) return  "\"" + columnName[FishWidthIndex] + "\" must be between 0 and " + max.ToString() + " (" + columnName[BottomWidthIndex] + ")";


            return "";
        }

        /// <summary>
        /// The bottom depth is a decimal that is truncated to int to form the upper bound. A bottom
        /// depth of "12.7" therefore allows fish depths 2 to 12. The fish depth itself must be an
        /// integer.
        /// </summary>
        public static string validateFishDepth(string strValue, String strMaxDepth)
        {
            String res = RegionalSettings.validateInt(strValue);
            if (res.Length > 0) return res;

            res = RegionalSettings.validateFloat(strMaxDepth);
            if (res.Length > 0) return "Cannot validate \"" + columnName[FishDepthIndex] + "\". \"" + columnName[BottomDepthIndex] + "\" value is not a decimal number";

            int value = Int32.Parse(strValue);

            int max = (int)RegionalSettings.convertToFloat(strMaxDepth);

            if (value < 2 || value > max) return "\"" + columnName[FishDepthIndex] + "\" must be between 2 and " + max.ToString() + " (" + columnName[BottomDepthIndex] + ")";


            return "";
        }


        /// <summary>
        /// Checks only that a cell's text has the right form for its column position and leaves
        /// ranges to validateValue. A non-empty result gets the quoted column name in front, so an
        /// empty title gives "Title" must not be empty. Comment (18), Fish (20) and any position
        /// outside the switch pass without a check.
        /// </summary>
        public static string validateFormat(int columnIndex, string strCellValue, bool skipperPresets)
        {
            String message = "";

            switch (columnIndex)
            {

                // The clash with factory titles is checked only when skipperPresets is false.
                case 0:
                    if (string.IsNullOrEmpty(strCellValue))
                    {
                        message = " must not be empty";
                    }
                    else if (!skipperPresets)
                    {
                        message = validateUserPresetsTitle(strCellValue);
                    }
                    break;

                case 19:
                    if (string.IsNullOrEmpty(strCellValue))
                    {
                        message = " must not be empty";
                    }

                    break;

                // Freq, Vpp, Bottom Depth, MinVpp and MaxVpp are decimals read through the
                // regional settings.
                case 1:
                case 2:
                case 4:
                case 16:
                case 17:
                    message = RegionalSettings.validateFloat(strCellValue);
                    break;

                // All other numeric columns must be whole numbers.
                case 3:
                case 5:
                case 6:
                case 7:
                case 8:
                case 9:
                case 10:
                case 11:
                case 12:
                case 13:
                case 14:
                case 15:
                case 21:
                case 22:
                case 23:
                case 24:

                    message = RegionalSettings.validateInt(strCellValue);
                    break;
                case 18:
                    break;


            }
            if (message.Length > 0) message = "\"" + columnName[columnIndex] + "\"" + message;

            return message;
        }

        /// <summary>
        /// Range checks for the columns that have one, run after validateFormat has accepted the
        /// text; Int32.Parse would throw on unchecked text. Columns not listed here pass without a
        /// range check.
        /// </summary>
        public static string validateValue(int columnIndex, string strValue)
        {
            float value;
            int iValue;

            switch (columnIndex)
            {
                case 1: return validateFreq(strValue);
                case 2: value = RegionalSettings.convertToFloat(strValue);
                    if (value < 0 || value > 5999.9) return "\"" + columnName[columnIndex] + "\" must be between 0 and 5999.9 mV";

                    break;
                case 3: iValue = Int32.Parse(strValue);
                    if (iValue < 0 || iValue > 59999) return "\"" + columnName[columnIndex] + "\" must be between 0 and 59999 [us]";
                    break;
                // Bottom depth may go up to 9999 here, while the whole-table check stops at 999.9.
                case 4:
                    value = RegionalSettings.convertToFloat(strValue);
                    if (value < 2 || value > 9999) return "\"" + columnName[columnIndex] + "\" must be between 2 and 9999 [m]";
                    break;

                case 23: iValue = Int32.Parse(strValue);
                    if (iValue < 0 || iValue > 99) return "\"" + columnName[columnIndex] + "\" must be between 0 and 99";
                    break;
                case 24: iValue = Int32.Parse(strValue);
                    if (iValue < 0 || iValue > 99) return "\"" + columnName[columnIndex] + "\" must be between 0 and 99";
                    break;
                
            }

            return "";
        }


        /// <summary>
        /// Generic integer range check. additionalText is placed in front of the bracketed maximum,
        /// so min 0, max 20 and text "Bottom Width " give "must be between 0 and Bottom Width
        /// (20)".
        /// </summary>
        public static String validateValue(String strValue, int minValue, int maxValue, String additionalText)
        {
            int value = Int32.Parse(strValue);
            if (value < minValue || value > maxValue) return "must be between " + minValue.ToString() + " and " + additionalText + "(" + maxValue.ToString() + ")";
            return "";
        }


        /// <summary>
        /// Walks every row and returns the first error it meets, with zero-based row numbers; an
        /// empty table is itself an error. Title is read by column name and the other columns by
        /// position. Inside the try blocks, an explicit string cast of a DBNull cell throws and is
        /// reported as a wrong-format-or-empty message.
        /// </summary>
        public static String validateFormat(DataTable dataTableEchosounder, bool skipperPresets)
        {
            if (dataTableEchosounder.Rows.Count > 0)
            {
                for (int iRow = 0; iRow < dataTableEchosounder.Rows.Count; iRow++)
                {
                    DataRow row = dataTableEchosounder.Rows[iRow];

                    try
                    {
                        // A DBNull title makes this cast throw, and the catch below reports it the
                        // same way as an empty title.
                        string strName = (string)row[columnName[TitleIndex]];
                        if (strName.Length == 0)
                        {
                            return "Empty \"Title\", Row: " + iRow.ToString() + ". Please delete row or set a title";
                        }
                        else if (!skipperPresets)
                        {
                            String message = TableEchosounderColumns.validateUserPresetsTitle(strName);
                            if (message.Length > 0) return message;
                        }

                    }


                    catch (Exception)
                    {
                        return "Empty \"Title\", Row: " + iRow.ToString() + ". Please delete row or set a title";
                    }


                    // Frequency may be 0 to 999.9 here, a lower bound below validateFreq's 10.
                    float dval = RegionalSettings.convertToFloat(row[columnName[FreqIndex]] as string);
                    if (float.IsNaN(dval))
                    {
                        return "Wrong format or empty Frequency parameter, Row: " + iRow.ToString();
                    }

                    if (dval < 0) return "Wrong Frequency parameter, Row: " + iRow.ToString();
                    if (dval > 999.9) return "Wrong Frequency parameter, max: 999.9";


                    dval = RegionalSettings.convertToFloat(row[VppIndex] as string);
                    if (float.IsNaN(dval))
                    {
                        return "Wrong format or empty Vpp parameter, Row: " + iRow.ToString();
                    }
                    if (dval < 0) return "Wrong Vpp parameter, Row: " + iRow.ToString();
                    if (dval > 5999.9) return "Wrong Vpp parameter, max: 5999.9";

                    // The parsed value is kept as the Fish Width bound later in this row. Every
                    // path that fails to parse returns, so the bound is always the parsed value.
                    int iBottomWidth = 10;

                    try
                    {
                        iBottomWidth = Convert.ToInt32((string)row[BottomWidthIndex]);
                        if (iBottomWidth < 0) return "Wrong BottomWidth parameter, Row: " + iRow.ToString();
                        if (iBottomWidth > 59999) return "Wrong BottomWidth parameter, max: 59999";

                    }
                    catch (Exception)
                    {
                        return "Wrong format or empty Bottom Width parameter, Row: " + iRow.ToString();
                    }

                    // Kept as the Fish Depth bound, which is compared against its integer part: a
                    // depth of 12.7 allows fish depths up to 12.
                    float fBottomDepth = RegionalSettings.convertToFloat(row[BottomDepthIndex] as string);
                    if (float.IsNaN(fBottomDepth))
                    {
                        return "Wrong format or empty BottomDepth parameter, Row: " + iRow.ToString();
                    }

                    if (fBottomDepth < 2) return "Wrong BottomDepth parameter, min = 2, Row: " + iRow.ToString();
                    if (fBottomDepth > 999.9) return "Wrong BottomDepth parameter, max: 999.9";

                    // The Set columns and the Min/Max Freq, Width and Period columns are only
                    // checked to parse as integers; their ranges are not tested here.
                    try
                    {
                        int val = Convert.ToInt32((string)row[SetFreqIndex]);

                    }
                    catch (Exception)
                    {
                        return "Wrong format or empty SetFreq parameter, Row: " + iRow.ToString();
                    }

                    try
                    {
                        int val = Convert.ToInt32((string)row[SetRangeIndex]);

                    }
                    catch (Exception)
                    {
                        return "Wrong format or empty SetRange parameter, Row: " + iRow.ToString();
                    }

                    try
                    {
                        int val = Convert.ToInt32((string)row[SetGainIndex]);

                    }

                    catch (Exception)
                    {
                        return "Wrong format or empty SetGain parameter, Row: " + iRow.ToString();
                    }


                    try
                    {
                        int val = Convert.ToInt32((string)row[SetTvgIndex]);

                    }
                    catch (Exception)
                    {
                        return "Wrong format or empty SetTvg parameter, Row: " + iRow.ToString();
                    }


                    try
                    {
                        int val = Convert.ToInt32((string)row[SetPowerIndex]);

                    }
                    catch (Exception)
                    {
                        return "Wrong format or empty SetPower parameter, Row: " + iRow.ToString();
                    }

                    try
                    {
                        int val = Convert.ToInt32((string)row[MinFreqIndex]);

                    }
                    catch (Exception)
                    {
                        return "Wrong format or empty MinFreq parameter, Row: " + iRow.ToString();
                    }

                    try
                    {
                        int val = Convert.ToInt32((string)row[MaxFreqIndex]);
                    }

                    catch (Exception)
                    {
                        return "Wrong format or empty MaxFreq parameter, Row: " + iRow.ToString();
                    }

                    try
                    {
                        int val = Convert.ToInt32((string)row[MinWidthIndex]);
                    }
                    catch (Exception)
                    {
                        return "Wrong format or empty MinWidth parameter, Row: " + iRow.ToString();
                    }

                    try
                    {
                        int val = Convert.ToInt32((string)row[MaxWidthIndex]);
                    }
                    catch (Exception)
                    {
                        return "Wrong format or empty MaxWidth parameter, Row: " + iRow.ToString();
                    }

                    try
                    {
                        int val = Convert.ToInt32((string)row[MinPeriodIndex]);
                    }
                    catch (Exception)
                    {
                        return "Wrong format or empty MinPeriod parameter, Row: " + iRow.ToString();
                    }

                    try
                    {
                        int val = Convert.ToInt32((string)row[MaxPeriodIndex]);
                    }
                    catch (Exception)
                    {
                        return "Wrong format or empty MaxPeriod parameter, Row: " + iRow.ToString();
                    }


                    // MinVpp and MaxVpp use the same 0 to 5999.9 range as Vpp; no check relates
                    // one to the other.
                    dval = RegionalSettings.convertToFloat(row[MinVppIndex] as string);
                    if (float.IsNaN(dval))
                    {
                        return "Wrong format or empty MinVpp parameter, Row: " + iRow.ToString();
                    }
                    if (dval < 0) return "Wrong MinVpp parameter, Row: " + iRow.ToString();
                    if (dval > 5999.9) return "Wrong MinVpp parameter, max: 5999.9";


                    dval = RegionalSettings.convertToFloat(row[MaxVppIndex] as string);
                    if (float.IsNaN(dval))
                    {
                        return "Wrong format or empty MaxVpp parameter, Row: " + iRow.ToString();
                    }
                    if (dval < 0) return "Wrong MaxVpp parameter, Row: " + iRow.ToString();
                    if (dval > 5999.9) return "Wrong MaxVpp parameter, max: 5999.9";


                    // Fish width must lie between 0 and this row's bottom width. A negative value
                    // gets the format message rather than a range message.
                    try
                    {
                        int iVal = Convert.ToInt32((string)row[FishWidthIndex]);
                        if (iVal < 0) return "Wrong format or empty FishWidth parameter, Row: " + iRow.ToString();
                        if (iVal > iBottomWidth) return "FishWidth must be less then BottomWidth parameter, Row: " + iRow.ToString();

                    }
                    catch (Exception)
                    {
                        return "Wrong format or empty FishWidth parameter, Row: " + iRow.ToString();
                    }

                    try
                    {
                        int iVal = Convert.ToInt32((string)row[FishDepthIndex]);
                        if (iVal < 0) return "Wrong format or empty FishDepth parameter, Row: " + iRow.ToString();
                        if (iVal > (int)fBottomDepth) return "FishDepth must be less then BottomDepth parameter, Row: " + iRow.ToString();

                    }
                    catch (Exception)
                    {
                        return "Wrong format or empty FishDepth parameter, Row: " + iRow.ToString();
                    }



                    // On and off counts are limited to 0..99, the same limits validateValue
                    // applies.
                    try
                    {
                        int iVal = Convert.ToInt32((string)row[FishOnCountIndex]);
                        if (iVal < 0) return "Wrong FishOnCount parameter, Row: " + iRow.ToString();
                        if (iVal > 99) return "Wrong FishOnCount parameter, max: 99";

                    }
                    catch (Exception)
                    {
                        return "Wrong format or empty FishOnCount parameter, Row: " + iRow.ToString();
                    }


                    try
                    {
                        int iVal = Convert.ToInt32((string)row[FishOffCountIndex]);
                        if (iVal < 0) return "Wrong FishOffCount parameter, Row: " + iRow.ToString();
                        if (iVal > 99) return "Wrong FishOffCount parameter, max: 99";

                    }
                    catch (Exception)
                    {
                        return "Wrong format or empty FishOffCount parameter, Row: " + iRow.ToString();
                    }
                }
            }
            else
            {
                return "Transducer table is empty";
            }

            return "";
        }
    }
}
