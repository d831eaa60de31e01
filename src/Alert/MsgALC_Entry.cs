/*
 * Holds one alert entry from an ALC sentence.
 */
namespace GALTAVEX.Alert
{
    public class MsgALC_Entry
    {
        public string strManufMnemonicCode;
        public string alertIdentifier;
        public ushort alertInstance;
        public string revisionCounter;

        /// <summary>
        /// Placeholder values used when the ALC fields cannot be grouped in fours.
        /// </summary>
        public MsgALC_Entry()
        {
            strManufMnemonicCode = "?";
            alertIdentifier = "?";
            alertInstance = 0;
            revisionCounter = "?";
        }

        public MsgALC_Entry(string strManufMnemonicCode, string alertIdentifier,
                string alInst, string revisionCounter)
        {
            this.strManufMnemonicCode = strManufMnemonicCode;
            this.alertIdentifier = alertIdentifier;
            // A non-numeric or empty instance leaves alertInstance at 0.
            try
            {
                this.alertInstance = ushort.Parse(alInst);
            }
            catch
            {

            }
            this.revisionCounter = revisionCounter;

        }
    }
}
