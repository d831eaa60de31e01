/*
 * Reads one value from each of four settings groups and deletes the configuration file behind any
 * group whose read throws a ConfigurationErrorsException. clearIfWrong runs the four checks in a
 * fixed order. Each read only feeds a console line; its real purpose is to make that group load
 * its stored values.
 */
using GALTAVEX.Settings;
using System;
using System.Configuration;
using System.IO;

namespace GALTAVEX
{
    internal class ClearOldSettings
    {
        /// <summary>
        /// Each check catches only ConfigurationErrorsException, so any other exception, including
        /// one from File.Delete, reaches the caller and skips the checks after it.
        /// </summary>
        public void clearIfWrong()
        {
            clearEttSettings();
            clearESN100Settings();
            clearNmeaUdpFrmSettings();
            clearNetworkSettings();
        }

        private void clearEttSettings()
        {
            Console.WriteLine("***** STARTING CLEAR OF WINDOWS SETTINGS ***********");

            try
            {
                // Accessing ComPort forces the settings to load; the comparison only decides
                // whether to log.
                if (Galtavex.Default.ComPort != "")
                {
                    Console.WriteLine("*************2: " + Galtavex.Default.ComPort);
                };
            }
            catch (ConfigurationErrorsException e)
            {
                // The file name comes from the inner exception, which is cast to
                // ConfigurationErrorsException to reach its Filename.
                string fileName = ((ConfigurationErrorsException)e.InnerException).Filename;
                Console.WriteLine("*************3 deleting: " + fileName);

                File.Delete(fileName);
            };
            Console.WriteLine("***** END CLEAR OF WINDOWS SETTINGS ***********");
        }

        private void clearESN100Settings()
        {
            try
            {
                // Same pattern as clearEttSettings: the access, not its result, is what matters.
                if (ESN100.Default.SerNo != "")
                {
                    Console.WriteLine("*************2: " + ESN100.Default.SerNo);

                };
            }
            catch (ConfigurationErrorsException e)
            {
                string fileName = ((ConfigurationErrorsException)e.InnerException).Filename;
                Console.WriteLine("*************3 deleting: " + fileName);

                File.Delete(fileName);
            };
        }

        private void clearNmeaUdpFrmSettings()
        {
            try
            {
                // Only loggingFilepath is read to trigger loading for this group.
                if (NmeaUdpFrmSettings.Default.loggingFilepath != "")
                {
                    Console.WriteLine("*************2: " + ESN100.Default.SerNo);

                };
            }
            catch (ConfigurationErrorsException e)
            {
                string fileName = ((ConfigurationErrorsException)e.InnerException).Filename;
                Console.WriteLine("*************3 deleting: " + fileName);

                File.Delete(fileName);
            }
            ;
        }

        private void clearNetworkSettings()
        {
            try
            {
                // NetworkName is read to make the Network group load its stored values.
                if (Network.Default.NetworkName != "")
                {
                    Console.WriteLine("*************2: " + ESN100.Default.SerNo);

                };
            }
            catch (ConfigurationErrorsException e)
            {
                string fileName = ((ConfigurationErrorsException)e.InnerException).Filename;
                Console.WriteLine("*************3 deleting: " + fileName);

                File.Delete(fileName);
            }
            ;
        }
    }
}
