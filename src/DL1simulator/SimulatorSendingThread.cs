/*
 * Periodically builds simulated DL1 sensor sentences from the values on a
 * SensorSimulatorUserControl and writes them to the shared RS232ModuleDL1 serial port on a
 * background thread. startThread launches the loop and stopSending clears the flag it checks.
 * setInTestMode or setInNormalMode chooses whether speeds come from the required-speed label or
 * from the two speed controls. Each pass reads the form's check boxes to pick which of the DAT,
 * VBW, MTW and ALMA sentences to send. It logs each sent sentence, or a send error, back to the
 * form, then sleeps for the interval typed on the form.
 */
using System.Text;
using System.Threading;
using System.Windows.Forms;
using GALTAVEX.DL1simulator;
using GALTAVEX.ZENDEVEL.DL1;

namespace GALTAVEX.DL1simulator
{
    public class SimulatorSendingThread
    {
        private SensorSimulatorUserControl form;
        /// <summary>
        /// Cleared by stopSending, but the loop checks it only once per pass, so a pass already
        /// under way finishes and its sleep completes before the thread exits.
        /// </summary>
        private bool bRunSending = false;
        private RS232ModuleDL1 rs232Module;
        /// <summary>
        /// Read at the start of every pass, so switching mode takes effect on the next pass without
        /// restarting the thread.
        /// </summary>
        private bool runningInTestMode = false;
        private Thread thread;

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="form">SensorSimulatorUserControl form</param>
        public SimulatorSendingThread(SensorSimulatorUserControl form)
        {
            this.form = form;
            this.rs232Module = RS232ModuleDL1.getInstance();
        }

        /// <summary>
        /// If the form is in test mode thre ar no buttons available, thus this methos is called
        /// </summary>
        public void setInTestMode()
        {
            this.runningInTestMode = true;
        }

        public void setInNormalMode()
        {
            this.runningInTestMode = false;
        }

        /// <summary>
        /// Must be called in order to start the thread
        /// </summary>
        public void startThread()
        {
            // A second call while the flag is set does nothing, so only one loop is started per
            // start-stop cycle.
            if (this.bRunSending)
                return;

            thread = new Thread(new ThreadStart(SendingThreadImplementation));
            this.bRunSending = true;
            thread.IsBackground = true;
            thread.Start();
        }

        public void stopSending()
        {
            this.bRunSending = false;
        }

 

        /// <summary>
        /// This is the actual implementation of the thread
        /// </summary>
        private void SendingThreadImplementation()
        {
            Thread.Sleep(1000);

            float fForwSpeed = 0.5f;
            float fAftSpeed = 0.5f;

            // Comparing the stored thread with the current one makes an older loop quit at its
            // next check if stopSending and startThread replaced it while it was still asleep,
            // instead of sending alongside the new loop.
            while (this.bRunSending && this.thread == Thread.CurrentThread)
            {
                if (this.runningInTestMode)
                {
                    try
                    {
                        // In test mode the label text is the speed: for example, "3.2" gives
                        // forward 3.2 and aft -3.2. Text that does not parse sets both speeds to
                        // 0.
                        fForwSpeed = float.Parse(form.get_labelRequiredSpeed_Text());
                        fAftSpeed = -1.0f * fForwSpeed;
                    }
                    catch
                    {
                        fForwSpeed = 0;
                        fAftSpeed = 0;
                    }
                }
                else
                {
                    // Control values are in tenths, so 125 becomes 12.5. The same scaling applies
                    // to the temperature and VBW speed controls below.
                    fForwSpeed = ((float)form.get_numericUpDownForwSpeed_Value()) / 10.0f;
                    fAftSpeed = ((float)form.get_numericUpDownAftSpeed_Value()) / 10.0f;
                }

                
                string strMsg;

                // send DAT message
                bool bValidCRC = true;
                // The corrupt-CRC flag is passed to the DAT, VBW and MTW builders; the ALMA
                // builders take no such flag.
                if ( form.is_checkBoxCorruptCRC_Checked() )
                bValidCRC = false;

                if (form.is_checkBoxDAT_Checked())
                {
                    
                    strMsg = MsgDAT.getMsgDAT(1, fForwSpeed, (int)form.get_numericUpDownQuality1_Value(), 
                        fAftSpeed, (int)form.get_numericUpDownQuality2_Value(),
                        (float)form.get_numericUpDownTemper_Value() / 10f, 1, 1, 2, bValidCRC);
                    if (!this.rs232Module.SendCommand(System.Text.Encoding.UTF8.GetBytes(strMsg), strMsg.Length))
                        form.LogSent("Error sending msg");
                    else
                        form.LogSent(strMsg);
                }

                // send VBW message
                if (form.is_checkBoxVBWF_Checked())
                {
                    float fBackSpeedTrans = 0;
                    float fBackSpeedLong = 0;
                    try
                    {
                        fBackSpeedTrans = (float)form.get_numericUpDownTra_Value() / 10f;
                        fBackSpeedLong = (float)form.get_numericUpDownLon_Value() / 10f;
                    }
                    catch
                    {

                    }

                    strMsg = MsgVBWF.getMsgVBWF(fBackSpeedLong, fBackSpeedTrans, true, bValidCRC);
                    
                    if (!this.rs232Module.SendCommand(System.Text.Encoding.UTF8.GetBytes(strMsg), strMsg.Length))
                        form.LogSent("Error sending msg");
                    else
                        form.LogSent(strMsg);
                }

                // send MTW message
                if (form.is_checkBoxMTWF_Checked())
                {
                    strMsg = MsgMTWF.getMsgMTWF((float)form.get_numericUpDownTemper_Value() / 10f, bValidCRC);
                    if(!this.rs232Module.SendCommand(System.Text.Encoding.UTF8.GetBytes(strMsg), strMsg.Length))
                        form.LogSent("Error sending msg");
                    else
                        form.LogSent(strMsg);
                }

                // send ALMA message
                if (form.is_checkBoxALMA_Checked())
                {
                    strMsg = MsgALMA.getMsgALMA_Speed(fForwSpeed);
                    if (!this.rs232Module.SendCommand(System.Text.Encoding.UTF8.GetBytes(strMsg), strMsg.Length))
                        form.LogSent("Error sending msg");
                    else
                        form.LogSent(strMsg);

                    
                    strMsg = MsgALMA.getMsgALMA_Temperature((float)form.get_numericUpDownTemper_Value() / 10f);
                    if (!this.rs232Module.SendCommand(System.Text.Encoding.UTF8.GetBytes(strMsg), strMsg.Length))
                        form.LogSent("Error sending msg");
                    else
                        form.LogSent(strMsg);
                }

                int sendingIntervalms = 0;
                try
                {
                    // A non-numeric interval falls back to 500 ms and turns the box red, while a
                    // parsed value of zero or less becomes 1000 ms.
                    sendingIntervalms = int.Parse(form.get_textBoxSendingInterval_Text());
                    form.changeColor(System.Drawing.Color.White);
                }
                catch
                {
                    sendingIntervalms = 500;
                    form.changeColor(System.Drawing.Color.Red);
                }
                if(sendingIntervalms <= 0)
                    sendingIntervalms = 1000;

                Thread.Sleep(sendingIntervalms);
            }
        }
    }
}
