/*
 * Builds calibration commands through getMsgBufferSkipper under TYPE_CALIBRATE: a query, an erase
 * with empty parameters, and a write of ten measured@reference pairs. setParams rejects every
 * reply.
 */
using System;

namespace GALTAVEX //  Query $PSKPVMPCL,0,10<CR><LF>  Erase calibration data $PSKPVMPCL<CR><LF>
{
    public class MsgCalibrate : Msg
    {
        public MsgCalibrate()
        {
            TypeOfMsg = TYPE_CALIBRATE;
        }

        public override bool setParams(string[] paramsArray)
        {
            return false;
        }
       
        public static string getMsgBufferCalibQuery()
        {
            return getMsgBufferSkipper(TYPE_CALIBRATE, "0,10"); // get current calibration
        }
        public static string getMsgBufferEraseCalib()
        {
            return getMsgBufferSkipper(TYPE_CALIBRATE, "");
        }

        public static string getMsgBuffer(float[] measured, float[] referance)
        {
            string strParams = "0,10";
            // Both arrays need at least ten entries; shorter ones throw.
            for (int i = 0; i < 10; i++)
            {
                strParams += ",";
                string strPair = "";
                // NaN is the only value unequal to itself; a NaN side stays empty, giving for
                // example "@5.00".
                if (measured[i] != measured[i])//NAN
                    strPair = strPair ?? "";
                else
                    strPair += measured[i].ToString("#0.00");

                strPair += "@";

                if (referance[i] != referance[i])//NAN
                    strPair = strPair ?? "";
                else
                    strPair += referance[i].ToString("#0.00");

                strPair = strPair.Replace(',', '.');

                strParams += strPair;
            }


            return getMsgBufferSkipper(TYPE_CALIBRATE, strParams);
        }
    }
}
