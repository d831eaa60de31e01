/*
 * Measures serial throughput over windows of at least two seconds. Callers add byte counts as data
 * moves, and each updateTransferRate call checks the stopwatch. Once the window is reached, it
 * turns the counts into bytes-per-second strings, raises updateTransferRateEvent so listeners can
 * read them through the getters, then zeroes the counts and restarts the window. startNewStopwatch
 * must run before the first updateTransferRate, because the stopwatch is created only there. The
 * baud rate is static, so SetBaudRate changes the ceiling used by every instance.
 */
using System.Windows;
using System.Diagnostics;
using System.Windows.Forms;

namespace GALTAVEX.NmeaEmulator
{
    public class DataTransferRate
    {

        public delegate void updateTransferRateEventHandler();
        public event updateTransferRateEventHandler updateTransferRateEvent;

        private long bytesReceived = 0;
        private long bytesSent     = 0;
        private string transferRateReceived;
        private string transferRateSent;
        /// <summary>
        /// Static, so one value is shared by all instances; it stays 4800 until SetBaudRate is
        /// called.
        /// </summary>
        private static uint baudRate = 4800;
        private Stopwatch watch;

        private const int AVG_TIME_ms = 2000;

        public DataTransferRate()
        {
            // Empty body
        }

        public void SetBaudRate(uint newBaudRate)
        {
            DataTransferRate.baudRate = newBaudRate;
        }

        public string getTransferRateReceived()
        {
            return transferRateReceived;
        }

        public string getTransferRateSent()
        {
            return transferRateSent;
        }

        public void startNewStopwatch()
        {
            // Creates the stopwatch only once; later calls leave a running window untouched.
            if (watch == null)
                watch = Stopwatch.StartNew();
        }

        public void addToBytesReceived(long bytes)
        {
            bytesReceived += bytes;
        }

        public void addToBytesSent(long bytes)
        {
            bytesSent += bytes;
        }

        /// <summary>
        /// Only zeroes the counts; the stopwatch window and the last formatted strings stay as they
        /// are.
        /// </summary>
        public void resetTransferRateLabels()
        {
            bytesReceived = 0;
            bytesSent = 0;
        }

        public void updateTransferRate()
        {
            long currTime = watch.ElapsedMilliseconds;
            // Below two seconds nothing happens, which also keeps the later division by whole
            // seconds at 2 or more.
            if (currTime >= AVG_TIME_ms)
            {
                // The rates are computed before the event fires so that handlers read fresh
                // strings, and the counts are cleared only after both steps.
                calcTransferRates();
                updateTransferRateEvent();
                resetAfterUpdating();
            }
        }

        private void resetAfterUpdating()
        {
            bytesReceived = 0;
            bytesSent = 0;
            watch.Reset();
            watch.Start();
        }

        private void calcTransferRates()
        {
            // Integer division truncates: at 2500 ms this gives 2, so 1000 counted bytes read as
            // 500 bytes/s.
            long elapsedSeconds = watch.ElapsedMilliseconds / 1000;

            uint receivedSecond = (uint)getBytesPerSecond(bytesReceived, elapsedSeconds);
            uint sentSecond = (uint)getBytesPerSecond(bytesSent,     elapsedSeconds);

            transferRateReceived = formatRecTransferRateString(receivedSecond);
            transferRateSent = formatSentTransferRateString(sentSecond);
        }

        private static string formatRecTransferRateString(uint bytes)
        {
            // Make sure the byte mesaurement can never exceed the max transfer rate
            if (bytes > DataTransferRate.baudRate / 10)
                bytes = DataTransferRate.baudRate / 10;
            // Baud divided by ten is the ceiling in bytes per second. Example at 4800 baud: the
            // ceiling is 480 bytes/s, and 240 bytes/s is shown as 240*1000/4800 = 50%.
            return string.Format("{0} bytes/s ({1}%)", bytes, bytes * 10 * 100 / DataTransferRate.baudRate);
        }

        private static string formatSentTransferRateString(uint bytes)
        {
            // Make sure the byte mesaurement can never exceed the max transfer rate
            if (bytes > DataTransferRate.baudRate / 10)
                bytes = DataTransferRate.baudRate / 10;
            // Same capping and percentage as the received string, applied to the sent count.
            return string.Format("{0} bytes/s ({1}%)", bytes, bytes * 10 * 100 / DataTransferRate.baudRate);
        }

        private int getBytesPerSecond(long bytes, long elapsedSeconds)
        {
            // Because we are using integer calculation we must have elaspsed time
            // above or equal to 1 second. Shorter times, such as half sec. will 
            // not show any values.
            return (int)(bytes / elapsedSeconds);
        }
    }
}
