using System;
using System.IO.Ports;
using System.Linq;
using GALTAVEX.DL1simulator;
using GALTAVEX.msg;
using GALTAVEX.ZENDEVEL.DL1;

namespace GALTAVEX.DL1simulator
{
    /// <summary>
    /// Talks to a real sensor over the shared serial module at 4800 baud, 8 data bits, no parity,
    /// one stop bit.
    /// </summary>
    public class DL1SensorHandler
    {
        private LiveDL1data_UserControl form;
        private RS232ModuleDL1 rs232Module;
        private string strRec = "";

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="form">GUI handling the sensor</param>
        public DL1SensorHandler(LiveDL1data_UserControl form, string strCommNo)
        {
            this.form = form;
            this.rs232Module = RS232ModuleDL1.getInstance();
            // The module is a single shared instance; an already open port is reconfigured in
            // place rather than reopened.
            if ( !rs232Module.IsOpen() )
                rs232Module.Open(strCommNo, 4800, Parity.None, 8, StopBits.One);
            else
                rs232Module.ChangeCom(4800, Parity.None, 8, StopBits.One);

            // When the port did not open, no listener is added and nothing is sent.
            if (!rs232Module.IsOpen())
                return;

            // configure communicattion
            this.rs232Module.addListening(new Action<object, SerialDataReceivedEventArgs>(callbackAsciiDataReceived));

            // configure the port to communicate with the DL1 correctly.
            CfgParams cfgPara = form.getChoosedMode();
            // The mode sentence goes first and 200 ms pass before the serial number request,
            // giving the sensor time to handle the configuration.
            this.rs232Module.SendCommand(MsgMode.getMsgMode(false, cfgPara.nPulseLength, cfgPara.bUseDAT, cfgPara.bUseVBWF, cfgPara.bUseMTWF, cfgPara.bUseALMA));
            System.Threading.Thread.Sleep(200);

            this.rs232Module.SendCommand(MsgSNF.getMsgReadSNF());
            System.Threading.Thread.Sleep(100);
        }

        /// <summary>
        /// Close comunication
        /// </summary>
        public void close()
        {
            if (this.rs232Module.IsOpen())
                rs232Module.Close();
        }

        /// <summary>
        /// Send a message to the sensor
        /// </summary>
        /// <param name="strMsg">message in NMEA 0183 format</param>
        public void sendMsg(string strMsg)
        {
            rs232Module.SendCommand(strMsg);
        }

        /// <summary>
        /// Check if the connection is open
        /// </summary>
        /// <returns>returns true if serial port is open</returns>
        public bool isConnected()
        {
            return this.rs232Module.IsOpen();
        }

        /// <summary>
        /// Callbak calle when data is received from the sensor, 
        /// searches for the char messages in the received data
        /// calles a method to parse a message
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void callbackAsciiDataReceived(object sender, SerialDataReceivedEventArgs e)
        {
            try
            {
                // read serial buffer for char data
                this.strRec += rs232Module.readExistingString();

                // equalize all buffers, removing "\r\n" from the beginning of the buffer
                while (this.strRec.IndexOf("\r\n") == 0)
                {
                    this.strRec = this.strRec.Substring(2);
                }
                

                // \r\n in strRec.buffer indicates a end of a received message
                string strMsg;
                int nPosEnd = this.strRec.IndexOf("\r\n");

                // Only one message is handled per callback; further complete messages stay
                // buffered until more data arrives.
                if (nPosEnd > 0)
                {
                    // Message received, we find the longest substring we can find and start trying to find a valid message.
                    // this avoids missing a message, because the serial buffer is equalized before we get called, 
                    // thus there might be missing some char data at the beginning of each message
                    strMsg = this.strRec.Substring(0, nPosEnd);  // end of message not included
                    // Anything up to the last NUL is dropped, so "ab\0$DAT" logs and parses only
                    // "$DAT"; with no NUL the whole text is kept.
                    int posLastNullChar = strMsg.LastIndexOf('\0');

                    // log the message, and try parsing it as a message
                    form.logReceivedNmea(strMsg.Substring(posLastNullChar + 1));
                    parseReceivedNmeaMsg(strMsg.Substring(posLastNullChar + 1));
                }
                else
                {
                    // no message received
                    return;
                }

                // remove the received message from out serial buffer
                this.strRec = this.strRec.Substring(nPosEnd);

            }
            catch (Exception ex)
            {
                // Errors are only written to the console so the serial event handler never throws.
                System.Console.WriteLine("Error 112: " + ex.ToString());
            }
        }

        /// <summary>
        /// Parses the received message, check if the message i a message that is valid, if valid then 
        /// calls the form to store the message.
        /// </summary>
        /// <param name="msg">string containing the message</param>
        private void parseReceivedNmeaMsg(string msg)
        {
            try
            {
                // check if the message is a message we can recognize, if not return.
                Msg m = Msg.parseMessage(msg);
                if (m == null)
                    return;

                // handle message
                if (m.TypeOfMsg == Msg.TYPE_CFG)
                {
                    // Configuration and test sentences from the sensor get an acknowledgement;
                    // serial number and data sentences only update the form.
                    this.rs232Module.SendCommand(MsgMode.getMsgModeAck());  // acknowledge
                    this.form.setConfigInfo((MsgMode)m);
                }
                else if (m.TypeOfMsg == Msg.TYPE_TST)
                {
                    this.rs232Module.SendCommand(MsgTST.getMsgTST_ACK());
                }
                else if (m.TypeOfMsg == Msg.TYPE_SNF)
                {
                    this.form.setSNF_Info((MsgSNF)m);
                }
                else if (m.TypeOfMsg == Msg.TYPE_DAT)
                {
                    this.form.setDAT_Info((MsgDAT)m);
                }

            }
            catch (Exception ex)
            {
                System.Console.WriteLine("Error 122: " + ex.ToString());
            }
        }
    }
}
