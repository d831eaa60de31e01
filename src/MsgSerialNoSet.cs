using System.Linq;

namespace GALTAVEX //$PSKPVMPSE,0000009070000,[0+9(started from 2014),4]
{               // <Serial 20 char>,<variable/abandoned>
    public class MsgSerialNoSet:Msg
    {
        public MsgSerialNoSet()
        {
            TypeOfMsg = TYPE_SERIAL_NUMB_SET_GET;
        }

        public override bool setParams(string[] paramsArray)
        {
            return false;
        }

        public static string getMsgBuffer(int year,int week,int serNo, string layout, string boardRev)
        {
            // The layout must be one character and the revision two characters. Anything else
            // becomes question marks.
            if (layout.Length != 1)
                layout = "?";
            if (boardRev.Length != 2)
                boardRev = "??";

            // Each value becomes at least two uppercase hex digits: 14, 9 and 255 give "0E09FF".
            // Values above 255 produce more digits. The layout and the revision follow, as in
            // the revision reply: "0E09FFA07".
            string strParam = year.ToString("X2") + week.ToString("X2") + serNo.ToString("X2") + layout + boardRev;

            return getMsgBufferSkipper(TYPE_SERIAL_NUMB_SET_GET, strParam);
        }
    }

}
