/*
 * Sends and receives framed text on one multicast group and port per instance. Init creates a UDP
 * socket with address reuse and, when the configured adapter name matches an active
 * multicast-capable interface, binds it, joins the group there and routes sends through it. The
 * static GetByteBuffer overloads build each datagram as a six-byte prefix, an optional checksummed
 * tag block with source, destination, cluster fields and a three-digit counter, then the message,
 * and SendString sends it to the group. Listen runs a background loop that checks each incoming
 * prefix and passes the frame to the IUdpListener until Close stops it.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using GALTAVEX.Settings;
using System.Diagnostics;
using Utility;
using System.Windows.Forms;
using System.Net.NetworkInformation;
using System.Linq;
using System.Collections.Generic;


namespace UDP
{
    public class UdpMulticast
    {
     
        private IPAddress mcastAddress;
        private int mcastPort;
        private Socket mcastSocket;
        private MulticastOption mcastOption;
        /// <summary>
        /// Loop flag for runListener. Close clears it, but only closing the socket wakes a receive
        /// that is already blocked.
        /// </summary>
        private bool runThread = false;
        /// <summary>
        /// Built by Init from mcastAddress and mcastPort. Every send goes to this endpoint, so Init
        /// must run before any send.
        /// </summary>
        private IPEndPoint multicastEp;
        static byte[] headerRaw = new byte[] { 0x52, 0x61, 0x55, 0x64, 0x70, 0x0 }; //  RaUdp\0
        /// <summary>
        /// Prefix placed at the start of every frame built by GetByteBuffer. runListener requires a
        /// zero byte at index 5 of each received frame.
        /// </summary>
        static byte[] headerAsci = new byte[] { 0x55, 0x64, 0x50, 0x62, 0x43, 0x0 }; // UdPbC\0

        // port 60001 = cluster number 1, port 60008 = cluster 8
        public const string SKIPPER_SRC = "SK1111";

        /// <summary>
        /// Gets every accepted frame from the listening thread, so its callbacks run on that
        /// background thread and not on the UI thread.
        /// </summary>
        IUdpListener listener;

        /// <summary>
        /// Shared by all instances through getNextCounter, so messages on different groups draw
        /// from one sequence.
        /// </summary>
        static int counter = 0;


        /// <summary>
        /// The stopwatch is static and is started only by the first instance, so it times the
        /// message box in Init across all instances.
        /// </summary>
        public UdpMulticast(IUdpListener listener) 
        {
            this.listener = listener;

            if (watch == null)
                watch = Stopwatch.StartNew();
        }


        /// <summary>
        /// Errors such as an unparsable address are only logged, and the remaining setup steps are
        /// skipped.
        /// </summary>
        public void Init(string ipAddress, int nPort)
        {
            try
            {
                mcastAddress = IPAddress.Parse(ipAddress);
                mcastPort = nPort;
                multicastEp = new IPEndPoint(mcastAddress, mcastPort);
                mcastSocket = new Socket(AddressFamily.InterNetwork, SocketType.Dgram,
                                                        ProtocolType.Udp);


                // These two settings let other sockets bind the same port alongside this one.
                mcastSocket.ExclusiveAddressUse = false;

                mcastSocket.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, true);

                // With an empty network name, or with no matching interface below, the socket is
                // neither bound nor joined to the group.
                if (Network.Default.NetworkName.Length > 0)
                {
                    EndPoint nonMulticastEndPoint;

                    var ni = GetInterface(Network.Default.NetworkName);
                    if (ni != null)
                    {
                        // Binds to all local addresses on the group port, so datagrams sent to the
                        // group on that port reach this socket once it has joined.
                        nonMulticastEndPoint = new IPEndPoint(IPAddress.Any, mcastPort);
                        mcastSocket.Bind(nonMulticastEndPoint);

                      string ipAddr = GetIpAddressFromInterface(Network.Default.NetworkName);
                        IPAddress localIpAddr;
                        // An empty string means the adapter has no IPv4 unicast address. The join
                        // then uses IPAddress.Any and lets the system pick the interface.
                        if (ipAddr != "")
                            localIpAddr = IPAddress.Parse(ipAddr);
                        else
                            localIpAddr = IPAddress.Any;

                        mcastOption = new MulticastOption(mcastAddress, localIpAddr);
                        mcastSocket.SetSocketOption(SocketOptionLevel.IP, SocketOptionName.AddMembership, mcastOption);

                        // A time-to-live of 4 limits how many router hops outgoing multicast
                        // datagrams can take.
                        mcastSocket.SetSocketOption(SocketOptionLevel.IP, SocketOptionName.MulticastTimeToLive, 4);

                        // Selects the outgoing interface by its index. The index is passed in
                        // network byte order, which is the form this option takes for an index
                        // instead of an address.
                        mcastSocket.SetSocketOption(SocketOptionLevel.IP, SocketOptionName.MulticastInterface,
                                                    IPAddress.HostToNetworkOrder(ni.Index));


                        Console.WriteLine("!!! NOTE: Selected network: " + Network.Default.NetworkName);
                    }
                    else
                    {
                        Console.WriteLine("!!! NOTE: Not found default network: " + Network.Default.NetworkName);
                        // Elapsed time counts from the first constructor call or from the last
                        // restart. The box therefore appears at most once per second, and never
                        // during the first second.
                        if (watch.ElapsedMilliseconds > 1000)
                        {
                            MessageBox.Show("Selected Network for SKIPPER Multi System (" + Network.Default.NetworkName + ") not found. Please select correct network. The system will try to find the correct settings. To permanently change, press icon in top right corner.");
                            watch.Restart();
                        }
                    }
                }

            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.ToString());
            }
            
        }



        // timer for verison popup
        static Stopwatch watch;

        /// <summary>
        /// nCounter is a copy: it is raised by one here and wraps from 1000 to 1, so a caller
        /// passing 41 gets n:042 and one passing 999 gets n:001. An empty destination or cluster
        /// string leaves its field out. The checksum covers the header text after the leading
        /// backslash. Example: source SK1111, no destination or clusters, counter 41 gives
        /// \s:SK1111,n:042*, then the checksum, then a backslash.
        /// </summary>
        public static byte[] GetByteBuffer(string source, string destination, string msgBuffer, int nCounter, string clusterSource, string clusterDest)
        {
                        nCounter++;
                        if (nCounter > 999)
                            nCounter = 1;

                        string headerSource = "s:" + source;
                        string headerCount = ",n:" + nCounter.ToString("D3");

                        if(destination.Length > 0)
                            destination = ",d:" + destination;

                    string clusterSourceString = "", clusterDestString = "";
                    if(clusterSource.Length > 0)
                            clusterSourceString = ",z:" + clusterSource;
                    if(clusterDest.Length>0)
                            clusterDestString = ",x:" + clusterDest;

                        // \s:xxxxxx,d:WXYZ,n:001*0D \
                        string strHeader = "\\" + headerSource + destination + clusterSourceString + clusterDestString + headerCount;

                        string checkSum = CheckSum.calculateCheckSum_8_NMEA(strHeader.Substring(1));

                        // add checksum to header part
                        strHeader = strHeader + "*" + checkSum + "\\";



                        // asci 
                        // total buf = headerAsci + multicast header + message
                        int nSizeMcastHeader = headerAsci.Length;
                        byte[] byBuffer = Encoding.ASCII.GetBytes(msgBuffer);
                        byte[] byMcastHeaderBuf = Encoding.ASCII.GetBytes(strHeader); ;
                        // For ASCII text the header's character count equals its byte count, so
                        // strHeader.Length serves as the byte size. The total length is prefix
                        // plus header plus message bytes.
                        byte[] byTotalBuffer = new byte[byBuffer.Length + nSizeMcastHeader + strHeader.Length];

                        Array.Copy(headerAsci, 0, byTotalBuffer, 0, nSizeMcastHeader);
                        Array.Copy(byMcastHeaderBuf, 0, byTotalBuffer, nSizeMcastHeader, strHeader.Length);
                        Array.Copy(byBuffer, 0, byTotalBuffer, nSizeMcastHeader + strHeader.Length, byBuffer.Length);

                        return byTotalBuffer;
   }

        /// <summary>
        /// Same framing as the cluster overload, minus the z: and x: fields, with switches to omit
        /// the tag or to compute its checksum over different text.
        /// </summary>
        public static byte[] GetByteBuffer(string source, string destination, string msgBuffer, int nCounter, bool simulateTagCRCerror, bool appendUdpTag)
        {

            byte[] byTotalBuffer;
            // Without the tag, the frame is just prefix plus message. Source, destination, counter
            // and the error flag are then ignored.
            if (!appendUdpTag)
            {
                byTotalBuffer = new byte[msgBuffer.Length + headerAsci.Length];
                Array.Copy(headerAsci, 0, byTotalBuffer, 0, headerAsci.Length);                
                // Copies msgBuffer.Length bytes, which equals the ASCII byte count because ASCII
                // encoding yields one byte per character.
                Array.Copy(Encoding.ASCII.GetBytes(msgBuffer), 0, byTotalBuffer, headerAsci.Length, msgBuffer.Length);
                return byTotalBuffer;
            
            }


                // Same counter rule as the cluster overload: 999 becomes 1, and any other value
                // goes up by one.
                nCounter++;
                if (nCounter > 999)
                    nCounter = 1;

                string headerSource = "s:" + source;
                string headerCount = ",n:" + nCounter.ToString("D3");

                if (destination.Length > 0)
                    destination = ",d:" + destination;

                // \s:xxxxxx,d:WXYZ,n:001*0D \
                string strHeader = "\\" + headerSource + destination  + headerCount;

                string checkSum;

                // In error mode the leading backslash is included in the checksummed text. The
                // checksum therefore covers different text than in normal mode.
                if (simulateTagCRCerror)
                    checkSum = CheckSum.calculateCheckSum_8_NMEA(strHeader);
                else
                    checkSum = CheckSum.calculateCheckSum_8_NMEA(strHeader.Substring(1));

                // add checksum to header part
                strHeader = strHeader + "*" + checkSum + "\\";



                // asci 
                // total buf = headerAsci + multicast header + message
                int nSizeMcastHeader = headerAsci.Length;
                byte[] byBuffer = Encoding.ASCII.GetBytes(msgBuffer);
                byte[] byMcastHeaderBuf = Encoding.ASCII.GetBytes(strHeader); ;
                byTotalBuffer = new byte[byBuffer.Length + nSizeMcastHeader + strHeader.Length];

                Array.Copy(headerAsci, 0, byTotalBuffer, 0, nSizeMcastHeader);
                Array.Copy(byMcastHeaderBuf, 0, byTotalBuffer, nSizeMcastHeader, strHeader.Length);
                Array.Copy(byBuffer, 0, byTotalBuffer, nSizeMcastHeader + strHeader.Length, byBuffer.Length);

                return byTotalBuffer;
     
        }


        /// <summary>
        /// Default form: tag appended and the checksum computed the normal way.
        /// </summary>
        public static byte[] GetByteBuffer(string source, string destination, string msgBuffer, int nCounter)
        {

            return GetByteBuffer(source, destination, msgBuffer, nCounter, false, true);
 
        }


        /// <summary>
        /// send frame
        /// </summary>
        /// <param name="byTotalBuffer"></param>
        /// <returns></returns>
        public int Send(byte[] byTotalBuffer)
        {
            // The buffer is sent unchanged, so it must already carry the prefix and tag. Unlike
            // SendString, socket errors are not caught here.
            return mcastSocket.SendTo(byTotalBuffer, multicastEp);
        }

        /// <summary>
        /// Returns the number of bytes sent, or -1 after logging when SendTo throws. The buffer is
        /// built outside the try, so exceptions from GetByteBuffer reach the caller.
        /// </summary>
        public int SendString(string strBuff, string strSource, string strDestination, int nCounter, string clusterSource, string clusterDes)
        {
           byte[] byTotalBuffer = GetByteBuffer(strSource, strDestination, strBuff, nCounter, clusterSource, clusterDes);

            try
            {
                int nSentBytes = mcastSocket.SendTo(byTotalBuffer, multicastEp);
                return nSentBytes;
            }
            catch (Exception ex)
            {
                Console.WriteLine(" Exception {0}", ex.Message);
            }

            return -1;
        }

        public int SendString(string strBuff, string strSource, string strDestination, int nCounter, bool simulateTagCRCerror, bool appendUdpTag)
        {
            // Same send and -1 rule; the two flags choose the framing exactly as in the matching
            // GetByteBuffer.
            byte[] byTotalBuffer = GetByteBuffer(strSource, strDestination, strBuff, nCounter, simulateTagCRCerror, appendUdpTag);

            try
            {
                int nSentBytes = mcastSocket.SendTo(byTotalBuffer, multicastEp);
                return nSentBytes;
            }
            catch (Exception ex)
            {
                Console.WriteLine(" Exception {0}", ex.Message);
            }

            return -1;
        }




        /// <summary>
        /// Send message wit message counter
        /// </summary>
        /// <param name="strBuff"></param>
        /// <param name="strSource"></param>
        /// <param name="strDestination"></param>
        /// <param name="nCounter"></param>
        /// <returns></returns>
        public int SendString(string strBuff, string strSource, string strDestination, int nCounter)
        {
            byte[] byTotalBuffer = GetByteBuffer(strSource, strDestination, strBuff, nCounter);

            try 
            {
                int nSentBytes = mcastSocket.SendTo(byTotalBuffer, multicastEp);
                return nSentBytes;
            }
            catch (Exception ex)
            {
                Console.WriteLine(" Exception {0}", ex.Message);
            }

            return -1;
        }

        /// <summary>
        /// Send messaeg will internal counter
        /// </summary>
        /// <param name="strBuff"></param>
        /// <param name="strSource"></param>
        /// <param name="strDestination"></param>
        /// <returns></returns>
        public int SendString(string strBuff, string strSource, string strDestination)
        {
            // getNextCounter raises the shared counter, and GetByteBuffer raises the value once
            // more. So when the shared counter goes from 0 to 1, the tag shows n:002.
            return SendString(strBuff, strSource, strDestination, getNextCounter());
        }



        /// <summary>
        ///  Start thread 
        /// </summary>
        public void Listen()
        {
            // Each call starts another reading thread on the same socket. Background threads do
            // not keep the process alive after the foreground threads end.
            ThreadStart job = new ThreadStart(runListener);
            Thread thread = new Thread(job);
            thread.IsBackground = true;
            thread.Start();
        }

        /// <summary>
        /// Receive Udp Header (multicast header) and pass the message to the listener
        /// 
        /// </summary>
        private void runListener() {
            // Set to true here, so a Close that ran before the thread started does not stop it. In
            // that case the closed socket makes the receive throw, which ends the loop.
            runThread = true;
            // Buffer for the data.
            byte[] packet = new byte[2000];

            // Receive all data on this multicast group.
            EndPoint nonMulticastEndPoint = new IPEndPoint(IPAddress.Any, mcastPort);
            try
            {
                while (runThread)
                {
                    // Blocks until a datagram arrives. When Close closes the socket this call
                    // throws, and the empty catch turns that into the end of the thread.
                    int NumberOfBytesReceived = mcastSocket.ReceiveFrom(packet, ref nonMulticastEndPoint);

                    // These branches only log. A body that contains CFGR after its first character
                    // is printed, and frames of six bytes or fewer are printed whole.
                    if (NumberOfBytesReceived > 6)
                    {
                        string sSourceId = Encoding.ASCII.GetString(packet, 0, 5);
                        string sBodyCfgResp = Encoding.ASCII.GetString(packet, 6, NumberOfBytesReceived - 6);
                        if(sBodyCfgResp.IndexOf("CFGR") > 0)
                            Console.WriteLine("Rec: " + sSourceId + ", body: " + sBodyCfgResp);
                    }
                    else
                    {
                        Console.WriteLine("Rec. only: " + Encoding.ASCII.GetString(packet, 0, NumberOfBytesReceived));
                    }

                    // Frames of ten bytes or fewer are only logged above and are never passed on.
                    if (NumberOfBytesReceived > 10)
                    {// all multicast header messages contain 10 chars or more
                        // A frame without a zero at index 5 is dropped; the loop goes on with the
                        // next one.
                        if (packet[5] != 0x00)
                        {
                            Console.WriteLine("Warn, received UDP with not correct multicast header");
                            continue;
                        }

                        // Replacing the zero separator with a dot keeps NUL out of the text form.
                        // The raw listener also receives this changed byte.
                        packet[5] = 0x2e;  // '.'


                        // The first five bytes choose the handler. Frames whose id matches neither
                        // string below are dropped without a message.
                        string msgId = Encoding.ASCII.GetString(packet, 0, 5);


                        if (msgId == "UdPbC")
                        {
                            // Decodes the whole frame, prefix included, so the listener sees the
                            // five-character id, a dot, then the tag and the message.
                            string strMsg = Encoding.ASCII.GetString(packet, 0, NumberOfBytesReceived);

                            listener.onReceivedUdpMulticast(strMsg, mcastPort);

                        }
                        else if (msgId == "RaUdP")
                        {
                            // The same packet array is overwritten by the next receive, so the
                            // listener must copy the first NumberOfBytesReceived bytes if it keeps
                            // them.
                            listener.onReceivedUdpMulticastRaw(packet, NumberOfBytesReceived, mcastPort);
                        }

                    }

                }
            }
            catch
            {
            }
            
            
        }

        public void Close()
        {
            // Clearing the flag alone cannot wake a blocked receive; closing the socket does. A
            // null socket means Init never got far enough to create one.
            runThread = false;
            if(mcastSocket != null)
                mcastSocket.Close();
        }



        /// <summary>
        /// Wraps from 1000 to 0, unlike GetByteBuffer, which wraps to 1. GetByteBuffer also raises
        /// the returned value by one before writing it.
        /// </summary>
        public static int getNextCounter()
        {
            counter++;
            if (counter > 999)
                counter = 0;

            return counter;
        }



        /// <summary>
        /// Finds the first adapter that is up, supports multicast, has at least one multicast
        /// address and whose name matches exactly, and returns its IPv4 properties. Returns null
        /// when none matches. Init tests the result only for null and uses its Index.
        /// </summary>
        public static IPv4InterfaceProperties GetInterface(string networkName)
        {
            IPv4InterfaceProperties ipv4Properties = null;

            NetworkInterface[] nics = NetworkInterface.GetAllNetworkInterfaces();
            foreach (NetworkInterface adapter in nics)
            {
                if (adapter.GetIPProperties().MulticastAddresses.Any() == false)
                    continue;

                if (adapter.SupportsMulticast == false)
                    continue;

                if (OperationalStatus.Up != adapter.OperationalStatus)
                    continue;

                if (networkName == adapter.Name)
                {
                    ipv4Properties = adapter.GetIPProperties().GetIPv4Properties();

                    // An adapter with the right name but no IPv4 properties is skipped and the
                    // search continues. If no later adapter matches, null is returned.
                    if (ipv4Properties == null)
                        continue;

                    foreach (UnicastIPAddressInformation unicastIPAddressInformation in adapter.GetIPProperties().UnicastAddresses)
                    {
                        if (unicastIPAddressInformation.Address.AddressFamily == System.Net.Sockets.AddressFamily.InterNetwork)
                        {
                            // Only logs the adapter's IPv4 addresses; the return value does not
                            // depend on them.
                            Console.WriteLine("IP: " + unicastIPAddressInformation.Address.ToString());
                        }
                    }

                    return ipv4Properties;
                }
            }

            return ipv4Properties;
        }


        /// <summary>
        /// Uses the same adapter filter as GetInterface but returns the text of the first IPv4
        /// unicast address. Returns an empty string when no adapter or address matches, and Init
        /// turns that into IPAddress.Any.
        /// </summary>
        public static string GetIpAddressFromInterface(string networkName)
        {
            IPv4InterfaceProperties ipv4Properties = null;

            NetworkInterface[] nics = NetworkInterface.GetAllNetworkInterfaces();
            foreach (NetworkInterface adapter in nics)
            {
                if (adapter.GetIPProperties().MulticastAddresses.Any() == false)
                    continue;

                if (adapter.SupportsMulticast == false)
                    continue;

                if (OperationalStatus.Up != adapter.OperationalStatus)
                    continue;

                if (networkName == adapter.Name)
                {
                    ipv4Properties = adapter.GetIPProperties().GetIPv4Properties();

                    if (ipv4Properties == null)
                        continue;

                    foreach (UnicastIPAddressInformation unicastIPAddressInformation in adapter.GetIPProperties().UnicastAddresses)
                    {
                        if (unicastIPAddressInformation.Address.AddressFamily == System.Net.Sockets.AddressFamily.InterNetwork)
                        {
                            Console.WriteLine("IP: " + unicastIPAddressInformation.Address.ToString());

                            return unicastIPAddressInformation.Address.ToString();
                        }
                    }
                }
            }

            return "";
        }


        /// <summary>
        /// Lists the names of adapters that pass the same three checks, which are the names
        /// GetInterface and GetIpAddressFromInterface compare against. An empty list means no
        /// adapter qualifies.
        /// </summary>
        public static List<String> SelectNetwork()
        {
            List<String> Nics = new List<String>();
  

            NetworkInterface[] nics = NetworkInterface.GetAllNetworkInterfaces();
            foreach (NetworkInterface adapter in nics)
            {

                if (adapter.GetIPProperties().MulticastAddresses.Any() == false)
                    continue;

                if (adapter.SupportsMulticast == false)
                    continue;

                if (OperationalStatus.Up != adapter.OperationalStatus)
                    continue;


                Nics.Add(adapter.Name);
                
            }

            return Nics;
        }

   
        
    }
}
