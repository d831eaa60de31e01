/*
 * Holds shared string constants for system names and part numbers, plus a process-wide production
 * flag that starts false and is read and set through static accessors.
 */
namespace GALTAVEX
{
    class Global
    {
        /// <summary>
        /// SKIPPER_SYSTEM and SERVICE_SOFTWARE_PART_NO hold the same text, so a string comparison
        /// cannot tell them apart.
        /// </summary>
        public const string SKIPPER_SYSTEM = "ServiceSoftware";
        public const string ETT_SYSTEM = "ETT";
        public const string NMEA_EMUL_SYSTEM = "NmeaEmulator";
        public const string EML224_SYSTEM = "EML224";
        // "TransducerMeasurment","PresetsTransducer","PresetsEchosounder","Software"
        public const string SERVICE_SOFTWARE_PART_NO = "ServiceSoftware";
        public const string SOFTWARE_PART_NO = "Software";
        public const string TRANSDUCER_PRESET_PART_NO = "PresetsTransducer";
        public const string ECHO_PRESET_PART_NO = "PresetsEchosounder";
        public const string TRANS_MEASUR_PART_NO = "TransducerMeasurment";
        public const string ETT_FIRMWARE_PART_NO = "EttFirmware";

        /// <summary>
        /// Static, so one setProductionEnabled call changes what every later isProductionEnabled
        /// caller sees.
        /// </summary>
        private static bool bProductionEnabled = false;
        public static bool isProductionEnabled()
        {
            return bProductionEnabled;
        }
        public static void setProductionEnabled(bool bEnabled)
        {
            bProductionEnabled = bEnabled;
        }
    }
}
