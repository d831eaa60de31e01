/*
 * Holds one NMEA entry as a title and message and checks tables of them; readNMEAFromFile fills
 * the properties for each record, while writeNMEAToFile reads rows by TitleIndex and NmeaMsgIndex.
 */
using System.Data;

namespace GALTAVEX
{
   public class TableNmeaColumns
    {
        public const int MAX_USER_DEFINED_NMEA_COUNT = 3;

        public string Title { get; set; }
        public string NmeaMsg { get; set; }

        public static string[] columnName = new string[] { "Title", "NMEA Message" };
        public static int TitleIndex = 0;
        public static int NmeaMsgIndex = 1;


        public static string validateFormat(DataTable dataTableNmeaUserDefined)
        {
            DataRow dataRow;
            for (int i = 0; i < dataTableNmeaUserDefined.Rows.Count; i++)
            {
                dataRow = dataTableNmeaUserDefined.Rows[i];
                // DBNull is tested first because casting it to string would throw.
                if (dataRow[TitleIndex] == System.DBNull.Value || dataRow[NmeaMsgIndex] == System.DBNull.Value)
                {
                    return "Not allowed empty values in User defined NMEA messages. Row: " + i;
                }
                string strTitle = (string)dataRow[TitleIndex];
                string strNmeaMsg = (string)dataRow[NmeaMsgIndex];
                if (strTitle == null || strNmeaMsg == null || strTitle.Length == 0 || strNmeaMsg.Length == 0)
                    return "Not allowed empty values in User defined NMEA messages. Row: " + i;

                // The scan stops at the first bad row, so only one message is returned.
                if (strTitle.Length > 14)
                    return "Title length is max 14 chars";
                if (strNmeaMsg.Length > 80)
                    return "NMEA message length is max 80 chars" ;
            }
            // An empty string means every row passed, including an empty table.
            return "";
        }
    }
}
