using GALTAVEX.Settings;
using System;
using System.Net.Sockets;
using System.Threading;
using System.Windows.Forms;
using Print;

namespace UDP
{
    public class UdpUnitFinder
    {
        bool bStarted = false;

    
        UdpMulticast[] multicast = new UdpMulticast[8]; 


        public UdpUnitFinder()
        {

        }
  

        public void FindAllUnits(IUdpListener listener)
        {

            for (int i = 0; i < 8; i++)
            {
                // Only empty slots are opened, so a second FindAllUnits resends the query over the
                // existing sockets.
                if (multicast[i] == null)
                {
                    multicast[i] = new UdpMulticast(listener);
                    multicast[i].Init("239.192.0." + (i + 1).ToString(), 60000 + (i + 1));
                    multicast[i].Listen();
                }
            }

            // The pause gives the new listener threads time to start before replies to the query
            // arrive.
            Thread.Sleep(500);

            for (int i = 0; i < 8; i++)
            {
                multicast[i].SendString("$PSKPGCF,*76\r\n", UdpMulticast.SKIPPER_SRC, "", UdpMulticast.getNextCounter());
            }

        }

        public void SendMsg(int nConnectionGroup, string strMsg, string origDestination)
        {
            multicast[nConnectionGroup - 1].SendString(strMsg, UdpMulticast.SKIPPER_SRC, origDestination, UdpMulticast.getNextCounter());
        }

        public void CloseConnections()
        {
            try
            {
                for (int i = 0; i < 8; i++)
                {
                    if (multicast[i] != null)
                    {
                        multicast[i].Close();
                        // Emptied, so a later FindAllUnits opens the group again.
                        multicast[i] = null;
                    }
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine("Exception closing UDP: " + ex.ToString());
            }
            

        }


    }
}
