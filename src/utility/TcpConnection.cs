using System;
using System.Text;
using System.Net.Sockets;
using System.Threading;

namespace GALTAVEX.utility
{
    /// <summary>
    /// Wraps a single TcpClient and its stream. Sends are ASCII text or raw bytes, and receive
    /// polls briefly for one batch of data.
    /// </summary>
    public class TcpConnection
    {
        private string serverIP;
        private int port;
        private TcpClient client = null;
        private NetworkStream stream = null;

        public TcpConnection()
        {
        }

        /// <summary>
        /// Connact to TCP/IP server over specified ip and port
        /// </summary>
        /// <param name="serverIP">ip number</param>
        /// <param name="port">port number</param>
        public bool Connect(string serverIP, int port)
        {
            // A new Connect closes the previous client first, then waits 400 ms before opening the
            // new one.
            if (client != null)
            {
                client.Close(); //Close prev. connection
                Thread.Sleep(400);
            }


            this.serverIP = serverIP;
            this.port = port;

            try
            {
                // This constructor connects at once, so any connection failure shows up here as an
                // exception and gives false.
                client = new TcpClient(serverIP, port);
                stream = client.GetStream();
                return true;
            }
            catch (Exception ex)
            {
                Console.WriteLine("Exception 457: " + ex.ToString());
                return false;
            }
        }


        /// <summary>
        /// Transfer message via TCP/IP network stream
        /// </summary>
        /// <param name="message">message to be sent</param>
        /// <returns></returns>
        public bool send(string message)
        {
            try
            {
                // Connected shows the state as of the last socket operation, so a peer that has
                // gone away may only be noticed when Write fails.
                if (client == null || !client.Connected)
                {
                    Console.WriteLine("Cannot send message");
                    return false;
                }

                // Translate the passed message into ASCII and store it as a Byte array.
                Byte[] buff = System.Text.Encoding.ASCII.GetBytes(message);
                return send(buff);
            }
            catch (Exception ex)
            {
                Console.WriteLine("Exception 566: " + ex.ToString());
                return false;
            }
        }


        /// <summary>
        /// Transfer message via TCP/IP network stream
        /// </summary>
        /// <param name="data">message to be sent</param>
        /// <returns></returns>
        public bool send(byte[] data)
        {
            try
            {
                if (client == null || !client.Connected)
                {
                    Console.WriteLine("Cannot send message");
                    return false;
                }

                // Send the message to the connected TcpServer.
                stream.Write(data, 0, data.Length);

                // Only the byte count is logged, not the content.
                Console.WriteLine("Sent: {0}", data.Length);
                return true;
            }
            catch (Exception ex)
            {
                Console.WriteLine("Exception 567: " + ex.ToString());
                return false;
            }
        }


        /// <summary>
        /// Polls 40 times, 10 ms apart (about 400 ms), and returns the bytes of one Read, at most
        /// 1500. Null means nothing arrived in time.
        /// </summary>
        public byte[] receive()
        {
            byte[] responseBuffer = new byte[1500];
            try
            {
                if (stream.CanRead)
                {
                    // One Read can return part of a reply or several replies together; the caller
                    // has to handle the framing.
                    for(int i = 0; i < 40; i++)
                    {
                        if (stream.DataAvailable)
                        {
                            // Read the first batch of the TcpServer response bytes.
                            int bytes = stream.Read(responseBuffer, 0, responseBuffer.Length);
                            // The buffer is trimmed to the number of bytes actually read.
                            Array.Resize(ref responseBuffer, bytes);
                            return responseBuffer;
                        }
                        Thread.Sleep(10);
                    }
                    return null;

                }
                else
                {
                    Console.WriteLine("Error, stream.CanRead = false");
                    // A stream that cannot be read, or any error including a null stream before
                    // Connect, ends in a new plain Exception without the original cause.
                    throw new Exception();
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine("Exception 8495: " + ex.ToString());
                throw new Exception();
            }
        }


        /// <summary>
        /// Drops whatever has arrived and not been read yet, without waiting.
        /// </summary>
        public void discardReceived()
        {
            try
            {
                byte[] buff = new byte[1500];
                while (stream != null && stream.DataAvailable)
                    stream.Read(buff, 0, buff.Length);
            }
            catch (Exception ex)
            {
                Console.WriteLine("Exception discarding: " + ex.ToString());
            }
        }


        /// <summary>
        /// Stream and client are closed separately so that a failure on one does not stop the
        /// other.
        /// </summary>
        public void close()
        {
            try { if (stream != null) stream.Close(); }
            catch
            {
                Console.WriteLine("Exception 66776 closing");
            }

            try { if (client != null) client.Close(); }
            catch
            {
                Console.WriteLine("Exception 667677 closing");
            }


        }

    }

}
