using System;
using System.Collections.Generic;
using System.Net.NetworkInformation;

namespace GALTAVEX.utility
{
    /// <summary>
    /// Static helpers that compare the IPv4 subnet of a named network adapter with a target
    /// address.
    /// </summary>
    public class IP_Controller
    {
        /// <summary>
        /// This function looks for a particular ethernet connection, gets its IP addr and its netmask
        /// Then it compares the network part of the IP addr (as defined by the netmask) with the tatgetIp ....
        /// ... because there can be only one connecion to that particular target..... actually in this  application
        /// </summary>
        /// <param name="strNetworkName"></param>
        /// <param name="targetIp"></param>
        /// <returns>1 a matching network partt of the ip addr and the subnet mask was found
        ///          0 at least that there is a match but with different host part of the IP addr. 
        ///                    the IP addr was not changed to match the host to the target.
        ///         -1 no match found
        /// </returns>
        public static int checkNetworkMaskCompatibility(string strNetworkName, string targetIp)
        {
            NetworkInterface[] adapters = NetworkInterface.GetAllNetworkInterfaces();
            foreach (NetworkInterface adapter in adapters)
            {
                // Only the adapter whose Name matches exactly is examined; every other adapter is
                // skipped.
                if (adapter.Name != strNetworkName)
                    continue;

                // An adapter that is not Up is ignored, and the method falls through to -3 as if
                // the adapter were absent.
                if (adapter.OperationalStatus == OperationalStatus.Up)
                {
                    foreach (UnicastIPAddressInformation ip in adapter.GetIPProperties().UnicastAddresses)
                    {
                        // Only IPv4 addresses are compared, so an adapter with only IPv6 addresses
                        // also ends in -3.
                        if (ip.Address.AddressFamily == System.Net.Sockets.AddressFamily.InterNetwork)
                        {
                            Console.WriteLine("IP: " + ip.Address + ", Mask: " + ip.IPv4Mask);

                            string strNetwPart;
                            string strHostPart;

                            int i = targetIp.LastIndexOf('.');
                            strNetwPart = targetIp.Substring(0, i);     //Taket hosten servern
                            i = ip.Address.ToString().LastIndexOf('.');
                            strHostPart = ip.Address.ToString().Substring(0, i);    //Finns hosten

                            // The first IPv4 address of the adapter decides the result; later
                            // addresses are never checked because both branches return.
                            if (strNetwPart != strHostPart)
                            {
                                //Om nätverket skiljer sig, överväg om IP och Mask är rätt
                                bool b1 = checkMatchingIp(targetIp, ip.Address.ToString(), ip.IPv4Mask.ToString());
                                if (b1)
                                    return 1;   //Nätverket var olika, host och mask matchade
                                else
                                    return -1;  //Nätverket var olika och host matchade ej
                            }
                            else
                            {
                                //Samma nätverk, ingen åtgärd krävs bara bekräfta att host är OK.
                                bool b1 = checkMatchingIp(targetIp, ip.Address.ToString(), ip.IPv4Mask.ToString());
                                // Equal leading three octets give 0 only if the masked octets also
                                // match, so a mask wider than /24 can still turn this into -1.
                                if (b1)
                                    return 0;   //Nätverket var samma, host och mask matchade
                                else
                                    return -1;  //Nätverket var samma, host matchade ej
                            }
                        }
                    }   //for mina IP adresser..... men det finns i praktiken bara en
                }   // if (adapter.OperationalStatus == OperationalStatus.Up)
            }   //for each (network) adapter

            // -3 means no Up adapter with that name and an IPv4 address was found; the summary
            // above lists only 1, 0 and -1.
            return -3;  //Nätverket fanns inte överhutvudtaget
        }

        /// <summary>
        /// Checks if an Ip (ip_1) is on the same sub-net as another ip (ip_2) given the sub-net-mask
        /// </summary>
        /// <param name="ip_1"></param>
        /// <param name="ip_2"></param>
        /// <param name="mask"></param>
        /// <returns></returns>
        private static bool checkMatchingIp(string ip_1, string ip_2, string mask)
        {
            if (ip_1 == null || ip_1.Length < 7)
                return false;
            if (ip_2 == null || ip_2.Length < 7)
                return false;
            if (mask == null || mask.Length < 7)
                return false;

            string[] _ip_1 = ip_1.Split('.');
            string[] _ip_2 = ip_2.Split('.');
            string[] _subnet_mask = mask.Split('.');

            // Exactly four dot-separated parts are required for both addresses and the mask.
            if (_ip_1.Length != 4 || _ip_2.Length != 4)
                return false;
            if (_subnet_mask.Length != 4)
                return false;

            return ((byte)int.Parse(_ip_1[0]) & (byte)int.Parse(_subnet_mask[0])) == ((byte)int.Parse(_ip_2[0]) & (byte)int.Parse(_subnet_mask[0])) &&
            ((byte)int.Parse(_ip_1[1]) & (byte)int.Parse(_subnet_mask[1])) == ((byte)int.Parse(_ip_2[1]) & (byte)int.Parse(_subnet_mask[1])) &&
            ((byte)int.Parse(_ip_1[2]) & (byte)int.Parse(_subnet_mask[2])) == ((byte)int.Parse(_ip_2[2]) & (byte)int.Parse(_subnet_mask[2])) &&
            ((byte)int.Parse(_ip_1[3]) & (byte)int.Parse(_subnet_mask[3])) == ((byte)int.Parse(_ip_2[3]) & (byte)int.Parse(_subnet_mask[3]));
        }

    }
}
