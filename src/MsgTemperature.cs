/*
 * Reads a temperature from field 1 of a reply; later fields are ignored.
 */
namespace GALTAVEX //$PSKPTMP,26.35,C,00  | Acknowledge
{
    public class MsgTemperature : Msg
    {
        public float fTemperature;

        public MsgTemperature()
        {
            TypeOfMsg = TYPE_TEMPERATURE;
        }

        public override bool setParams(string[] paramsArray)
        {
            // A missing field 1 throws inside the try and returns false, as does any exception
            // from convertToFloat.
            try
            {
                if (paramsArray.Length < 1)
                    return false;

                fTemperature = RegionalSettings.convertToFloat(paramsArray[1]);

                return true;
            }
            catch
            {
                return false;
            }
        }
    }
}
