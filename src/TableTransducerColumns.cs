/*
 * Describes the transducer preset table and validates its cells by column name rather than
 * position. Per-cell edits run validateFormat(string, ...) to check the text's form and then
 * validateValue for the range. The DataTable overload applies the same pair to every cell of every
 * row, skips the Enabled and Skipper flags, and returns the first message. An empty string means
 * the value passed.
 */
using System;
using System.Data;

namespace GALTAVEX
{
    public class TableTransducerColumns
    {
        public const int MAX_PRESETS_COUNT = 10;

        /// <summary>
        /// Column headers, whose positions the Index constants below give.
        /// </summary>
        public static String[] columnName = { "Title", "Version", "Fmax","Fmin","Zmax","Zmin", "Start", "Stop", "Step", "Qmax", "Enabled", "Skipper" };
        public string Title { get; set; }
        public int Fmax { get; set; }
        public int Fmin { get; set; }
        public int Zmax { get; set; }
        public int Zmin { get; set; }
        public int Start { get; set; }
        public int Stop { get; set; }
        public int Step { get; set; }
        public int Qmax { get; set; }
        public bool Enabled { get; set; }
        public bool Skipper { get; set; }
        
        public const int TitleIndex = 0;
        public const int VersionIndex = 1;
        public const int FmaxIndex = 2;
        public const int FminIndex = 3;
        public const int ZmaxIndex = 4;
        public const int ZminIndex = 5;
        public const int StartIndex = 6;
        public const int StopIndex = 7;
        public const int StepIndex = 8;
        public const int QmaxIndex = 9;
        public const int EnabledIndex = 10;
        public const int SkipperIndex = 11;



        /// <summary>
        /// Factory preset titles that user presets must not reuse.
        /// </summary>
        public static string[] SKIPPER_TRANSDUCER_TEST_TYPES = { "ETN024",
                                                        "ETN038",
                                                        "ETN050",
                                                        "ETN200S",
                                                        "ETN200",
                                                        "ETN50200",
                                                        "ETSXX200",
                                                        "ETS50XXX",
                                                        "8B-200B",
                                                         };



        /// <summary>
        /// Only the user's title is trimmed, and the comparison is exact and case-sensitive:
        /// "etn024" passes while " ETN024 " is rejected.
        /// </summary>
        public static string validateUserPresetsTitle(string strTitle)
        {
            String message = "";
            for (int i = 0; i < SKIPPER_TRANSDUCER_TEST_TYPES.Length; i++)
            {
                if (SKIPPER_TRANSDUCER_TEST_TYPES[i] == strTitle.Trim())
                {
                    message = "Title must not be same as a factory presets.";
                    return message;
                }
            }
            return message;
        }



        /// <summary>
        /// Title must be 1 to 8 characters and, for user presets, must not be a factory title. Step
        /// must be a decimal and the other numeric columns integers. Version, Enabled, Skipper and
        /// unknown names pass. A non-empty result gets the quoted column name in front, e.g.
        /// "Title" max 8 characters.
        /// </summary>
        public static string validateFormat(string columnName, string strCellValue, bool skipperPresets)
        {
            String message = "";
            switch (columnName)
            {
                case "Title":
                    if (string.IsNullOrEmpty(strCellValue))
                    {
                        message = " must not be empty";
                    }
                    else if (strCellValue.Length > 8)
                    {
                        message = " max 8 characters";
                    }
                    else if (!skipperPresets)
                    {
                        message = validateUserPresetsTitle(strCellValue);
                    }
                    break;
                case "Step":
                    message = RegionalSettings.validateFloat(strCellValue);
                    break;
                case "Fmax":
                case "Fmin":
                case "Zmax":
                case "Zmin":
                case "Start":
                case "Stop":

                case "Qmax":
                    message = RegionalSettings.validateInt(strCellValue);
                    break;
                    
            }
            if (message.Length > 0) message = "\"" + columnName + "\"" + message;
            return message;
        }

        /// <summary>
        /// Range checks that expect validateFormat to have accepted the text first, since
        /// Int32.Parse throws otherwise. Start and Stop each lie in 10..9999 kHz, but nothing
        /// compares one with the other.
        /// </summary>
        public static string validateValue(string columnName, string strValue)
        {           
            float value;
            int iValue;
            switch (columnName)
            {
                case "Fmax": iValue = Int32.Parse(strValue);
                    if (iValue < 0 || iValue > 9999) return "\"" + columnName + "\" must be between 0 and 9999 kHz";
                    break;
                case "Fmin": iValue = Int32.Parse(strValue);
                    if (iValue < 0 || iValue > 9999) return "\"" + columnName + "\" must be between 0 and 9999 kHz";
                    break;
                case "Zmax": iValue = Int32.Parse(strValue);
                    if (iValue < 0 || iValue > 65534) return "\"" + columnName + "\" must be between 0 and 65534 Ohm";
                    break;
                case "Zmin": iValue = Int32.Parse(strValue);
                    if (iValue < 0 || iValue > 65534) return "\"" + columnName + "\" must be between 0 and 65534 Ohm";
                    break;
               
                case "Start": iValue = Int32.Parse(strValue);
                    if (iValue < 10 || iValue > 9999) return "\"" + columnName + "\" must be between 10 and 9999 kHz";
                    break;
                case "Stop": iValue = Int32.Parse(strValue);
                    if (iValue < 10 || iValue > 9999) return "\"" + columnName + "\" must be between 10 and 9999 kHz";

                    break;
                case "Step":
                    value = RegionalSettings.convertToFloat(strValue);
                    if (value < 0.1 || value > 10) return "\"" + columnName + "\" must be between 0.1 and 10 kHz";
                    
                    break;
                case "Qmax": iValue = Int32.Parse(strValue);
                    if (iValue < 0 || iValue > 59999) return "\"" + columnName + "\" must be between 0 and 59999 [us]";
                    
                    break;
                
                

            }
            return "";
        }



        /// <summary>
        /// Returns the first message found while walking rows left to right. An empty table returns
        /// the empty string, so it counts as valid here, unlike the echosounder table.
        /// </summary>
        public static String validateFormat(DataTable dataTableTransducer, bool skipperPresets)
        {
            if (dataTableTransducer.Rows.Count > 0)
            {
                string strValueMessage;
          
                for (int iRow = 0; iRow < dataTableTransducer.Rows.Count; iRow++)
                {
                    DataRow row = dataTableTransducer.Rows[iRow];

                    for (int iCol = 0; iCol < dataTableTransducer.Columns.Count; iCol++)
                    {
                        if (dataTableTransducer.Columns[iCol].ColumnName != "Enabled" && dataTableTransducer.Columns[iCol].ColumnName != "Skipper")
                        {
                            // An empty (DBNull) cell is checked as null, which each column's
                            // format check reports.
                            strValueMessage = validateFormat(dataTableTransducer.Columns[iCol].ColumnName, row[iCol] as string, skipperPresets);
                            if (strValueMessage.Length == 0)
                            {
                                // Runs only when the format check found nothing for this cell.
                                strValueMessage = validateValue(dataTableTransducer.Columns[iCol].ColumnName, (string)row[iCol]);
                            }

                            if (strValueMessage.Length > 0) return strValueMessage;
                        }


                    }
                }
            }
            else
            {
                return "";
            }

                   
            return "";
	    }


    }
}
