/*
 * Configures a sensor over a shared serial module, then assembles fixed-length raw-data frames
 * from the module's data-received events. The constructor opens the port or changes its settings
 * to 4800 baud and sends a configuration command chosen by the raw type. It then switches to
 * 115200 baud and attaches the receive callback. The callback appends each chunk to rawBuffer,
 * using nRawBuffPos as the fill level. A full frame is parsed by the parser for the current type
 * and passed to the form, and any bytes that begin the next frame are carried over. close sends a
 * firmware reload frame before closing the port.
 */
using GALTAVEX.ZENDEVEL;
using System;
using System.IO.Ports;
using System.Windows.Forms;

namespace GALTAVEX.DL1simulator
{
    public class DLSensorHandlerRawData
    {
        /// <summary>
        /// Supplies the pulse length used in configuration commands, and receives each parsed frame
        /// through addRawDataMeasurment.
        /// </summary>
        RawDataRS232UserControl form;
        /// <summary>
        /// Taken from RS232ModuleDL1.getInstance(); opening, baud changes, listening and closing
        /// all act on that one instance.
        /// </summary>
        RS232ModuleDL1 rs232Module;
        /// <summary>
        /// Selects the configuration string and, on every receive event, the frame length and
        /// parser; setRawMode may replace it while data is arriving.
        /// </summary>
        RawDatMsg.RAW_TYPE rawType;
        CircularBuffer circularBuffer = null;
        /// <summary>
        /// Frame length for the DL1 type and the size of rawBuffer; the DL2 frame lengths are
        /// smaller, so every frame fits.
        /// </summary>
        private const int MAX_RAW_DATA_MSG_LENGTH = 8207;

        /// <summary>
        /// Chci číst celou zprávu o velikosti 8207 Bytu.
        /// </summary>
        private byte[] rawBuffer = new byte[MAX_RAW_DATA_MSG_LENGTH];
        /// <summary>
        /// Zero means no frame has started, and only then is the frame-start check applied to a new
        /// chunk.
        /// </summary>
        private int nRawBuffPos = 0; //číslo Bytu = délka načítané zprávy "rawBuffer" 
        private int nPosDol = 0;
        private int nTest = 0;


        /// <summary>
        /// The configuration is sent while the port runs at 4800 baud. Only afterwards is the port
        /// raised to 115200 and the listener attached, so no raw-data callback runs before the
        /// sensor has been configured.
        /// </summary>
        public DLSensorHandlerRawData(RawDataRS232UserControl form, string strCommNo, RawDatMsg.RAW_TYPE rawType)
        {
            this.form = form;
            this.rawType = rawType;
            this.rs232Module = RS232ModuleDL1.getInstance();

            // On a port that is already open, strCommNo is not used; only the line settings
            // change.
            if (!rs232Module.IsOpen())
            {
                rs232Module.Open(strCommNo, 4800, Parity.None, 8, StopBits.One);
            }
            else
            {
                rs232Module.ChangeCom(4800, Parity.None, 8, StopBits.One);
            }
            System.Threading.Thread.Sleep(100);

            setRawMode(rawType);                        // on 4800

            circularBuffer = new CircularBuffer();
            System.Threading.Thread.Sleep(500);

            rs232Module.ChangeCom(115200, Parity.None, 8, StopBits.One);

            rs232Module.addListening(callbackRawDataReceived);
        }
        public void close()
        {
            if (rs232Module != null && rs232Module.IsOpen())
            {
                // The reload frame goes out first, while the port is still open to carry it.
                Reload_FPGA();
                rs232Module.Close();
            }
        }
        private bool Reload_FPGA()
        {
            // Layout: nine ASCII header bytes at indexes 0–8, the command byte 0x00 at 9, then CR
            // and LF, 12 bytes in all.
            byte[] buff = new byte[12];     //$PSKPFIRM, 0x00, CR, LF
            System.Text.Encoding.UTF8.GetBytes("$PSKPFIRM").CopyTo(buff, 0);
            buff[9] = 0x00;
            buff[10] = 0x0D;
            buff[11] = 0x0A;

            return rs232Module.SendCommand(buff, buff.Length);
        }
        public bool isConnected()
        {
            return rs232Module.IsOpen();
        }

        /// <summary>
        /// The new type is stored even when the port is closed, so the callback uses its frame
        /// length from then on. The command is sent only on an open port, with up to five attempts
        /// that stop at the first non-empty reply.
        /// </summary>
        public void setRawMode(RawDatMsg.RAW_TYPE rawType)
        {
            this.rawType = rawType;
            if (rs232Module != null && rs232Module.IsOpen())
            {
                string command;
                int pulse_length = form.calculatePulseLength();

                command = getCFG_command();

                string retStr = "";
                for (int i = 0; i < 5; i++)
                {
                    retStr = rs232Module.SendCommandOn4800_andWaitAnswer(command, "$PSKPCFG", 100);
                    if (retStr != null && retStr.Length > 0)
                        break;
                    Console.WriteLine("!!! Sensor not answering on command. Trial: " + (i + 1));
                }
            }
        }
        
        /// <summary>
        /// Only DL1 and the four DL2 speed types carry the form's pulse length. DL2_DEPTH_LOW and
        /// the final branch, which catches DL2_DEPTH_HIGH and any other value, send fixed fields
        /// with 1 in that place.
        /// </summary>
        public string getCFG_command() 
        {
            string command;
            int pulse_length = form.calculatePulseLength();            
            
            if (rawType == RawDatMsg.RAW_TYPE.DL1)
            {
                command = Msg.getMsgBufferSkipper(Msg.TYPE_CFG, "1,1,3," + pulse_length.ToString() + ",01,1000");
            }
            else if (rawType == RawDatMsg.RAW_TYPE.DL2_STW_LOW)
            {
                command = Msg.getMsgBufferSkipper(Msg.TYPE_CFG, "4,1,3," + pulse_length.ToString() + ",10,1000");
            }
            else if (rawType == RawDatMsg.RAW_TYPE.DL2_STW_HIGH)
            {
                command = Msg.getMsgBufferSkipper(Msg.TYPE_CFG, "4,3,3," + pulse_length.ToString() + ",10,1000");
            }
            else if ( rawType == RawDatMsg.RAW_TYPE.DL2_SOG_LOW ) 
            {
                command = Msg.getMsgBufferSkipper(Msg.TYPE_CFG, "4,1,2," + pulse_length.ToString() + ",10,1000");
            }
            else if ( rawType == RawDatMsg.RAW_TYPE.DL2_SOG_HIGH ) 
            {
                command = Msg.getMsgBufferSkipper(Msg.TYPE_CFG, "4,3,2," + pulse_length.ToString() + ",10,1000");
            }
            else if ( rawType == RawDatMsg.RAW_TYPE.DL2_DEPTH_LOW )
            {
                command = Msg.getMsgBufferSkipper(Msg.TYPE_CFG, "4,1,1,1,10,1000");
            }
            else
            {
                command = Msg.getMsgBufferSkipper(Msg.TYPE_CFG, "4,3,1,1,10,1000");
            }
            return command;
        }

        /// <summary>
        /// Resends the configuration built from the current rawType and pulse length. It uses the
        /// same five-attempt loop as setRawMode, but without the IsOpen check.
        /// </summary>
        public void setPulseLength()
        {
            if (rs232Module != null)
            {
                string retStr = "";
                for (int i = 0; i < 5; i++)
                {                    
                    retStr = rs232Module.SendCommandOn4800_andWaitAnswer(getCFG_command(), "$PSKPCFG", 100);
                    if (retStr != null && retStr.Length > 0)
                        break;
                    Console.WriteLine("!!! Sensor not answering on command. Trial: " + (i + 1));
                }
            }
        }

        private bool openSerialRawData(string strCommNo)
        {
            return rs232Module.Open(strCommNo, 115200, Parity.None, 8, StopBits.One);
        }


        /// <summary>
        /// Zpracování zprávy obsahujicí raw data
        /// </summary>
        /// <param name="sender">Simulátor</param>
        /// <param name="e"></param>
        private void callbackRawDataReceived(Object sender, SerialDataReceivedEventArgs e)
        {
            // Runs once per data-received event and grows rawBuffer until it holds
            // rawDataMsgLength bytes; any exception drops the partial frame.
            try
            {
                int rawDataMsgLength;
                int waitTime;
                if (rawType == RawDatMsg.RAW_TYPE.DL1)
                {
                    rawDataMsgLength = MAX_RAW_DATA_MSG_LENGTH;
                    // The frame's transfer time in milliseconds at 11520 bytes per second (115200
                    // baud at ten bits per byte), plus 5. For DL1, 1000 × 8207 / 11520 = 712,
                    // giving 717.
                    waitTime = ((1000 * rawDataMsgLength) / 11520) + 5;
                }
                else if (rawType == RawDatMsg.RAW_TYPE.DL2_DEPTH_LOW || rawType == RawDatMsg.RAW_TYPE.DL2_DEPTH_HIGH)
                {
                    // Evaluates to 40 + 2550 = 2590 bytes.
                    rawDataMsgLength = 40 + 50 * 51; //2575
                    waitTime = ((1000 * rawDataMsgLength) / 11520) + 5;
                }
                else
                {
                    rawDataMsgLength = 14 + 1000 + 23; //1037
                    waitTime = ((1000 * rawDataMsgLength) / 11520) + 5;
                }

                byte[] newData = rs232Module.readAvailable(rawDataMsgLength, 100);

                // A null result leaves the partial frame untouched until the next event.
                if (newData == null)
                    return;
                // A frame may only start with a chunk whose byte 0 is '$' and byte 7 is 'W'. Other
                // chunks arriving between frames are thrown away, so the stream resynchronises on
                // the next frame start.
                if (nRawBuffPos == 0 && !(newData[0] == '$' && newData[7] == 'W'))
                    return;

                int dataLength = newData.Length;
                byte[] tmpData = null;

                // A chunk that runs past the frame end is cut to the bytes still needed. When the
                // byte right after the cut is '$', the rest is kept as the start of the next
                // frame. Example: a fill of 1000 of 1037 and a 100-byte chunk use 37 bytes, and if
                // newData[37] is '$', 63 bytes are kept.
                if (nRawBuffPos + dataLength > rawDataMsgLength)
                {
                    dataLength = rawDataMsgLength - nRawBuffPos;
                    if (newData[dataLength] == '$')
                    {
                        int newLength = newData.Length - dataLength;
                        tmpData = new byte[newLength];
                        Array.Copy(newData, dataLength, tmpData, 0, newLength);
                    }
                }
                Array.Copy(newData, 0, rawBuffer, nRawBuffPos, dataLength);
                nRawBuffPos += dataLength;

                if (nRawBuffPos < rawDataMsgLength)
                    return;


                // A null parse result shows nothing, but the buffer is still reset or seeded
                // below.
                RawDatMsg rawDatMsg;
                if (rawType == RawDatMsg.RAW_TYPE.DL1)
                {
                    rawDatMsg = RawDatMsg.parseRawDat_DL1_speed(rawBuffer);
                }
                else if (rawType == RawDatMsg.RAW_TYPE.DL2_DEPTH_LOW || rawType == RawDatMsg.RAW_TYPE.DL2_DEPTH_HIGH)
                {
                    rawDatMsg = RawDatMsg.parseRawDepthMsg_DL2(rawType, rawBuffer);
                }
                else
                {
                    rawDatMsg = RawDatMsg.parseRawDatMsg_DL2_speed(rawType, rawBuffer);
                }


                if (rawDatMsg != null)
                {
                    form.addRawDataMeasurment(rawDatMsg.fileBuffer, rawDatMsg.ch1Measurment, rawDatMsg.ch2Measurment);
                }
                // Carried bytes move to the buffer start and set the fill level, so the next chunk
                // appends to them without the '$'/'W' check. A carry longer than the frame length
                // resets the fill level to 0.
                if (tmpData != null && tmpData.Length > 0)
                {
                    Array.Copy(tmpData, 0, rawBuffer, 0, tmpData.Length);
                    nRawBuffPos = tmpData.Length;
                    if (nRawBuffPos > rawDataMsgLength)
                        nRawBuffPos = 0;
                    tmpData = null;
                }
                else
                    this.nRawBuffPos = 0;
            }
            catch (Exception exc)
            {
                // The message is dropped, and the next one is collected from the buffer start.
                Console.WriteLine("ERROR: " + exc);
                this.nRawBuffPos = 0;
            }
        }
    }
}
