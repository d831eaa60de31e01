/*
 * Callbacks through which received multicast messages, as text or raw bytes, reach a listener.
 */
namespace UDP
{
    public interface IUdpListener
    {
        void onReceivedUdpMulticast(string msg, int port);
        void onReceivedUdpMulticastRaw(byte[] buf, int len, int port);
    }
}
