/*
 * Drives an echosounder test over the serial module and grades what comes back. StartEchoMode
 * sends the enter-simulator command and marks the tester as receiving. StartEchoSending disables
 * the form's start button and sends an echo-control message built with 1. Stop re-enables the
 * button and sends the one built with 0 only if sending was under way. Parameter messages are
 * copied straight onto the form, while result messages are checked against the form's min/max
 * criteria, each value shown with its own error flag, and the overall status passed on only when
 * it changes.
 */
namespace GALTAVEX
{
    public class EchosounderTester
    {
        private const int USTATE_IDLE = 0;
        private const int USTATE_RECEIVNING = 1;
        private const int USTATE_SENDING_ECHO = 2;

        private RS232Module rs232Module;
        private ETT985Form form1;
        private int nUnderState = USTATE_IDLE;

        /// <summary>
        /// Last status passed to setStatusEchoSounder; because it starts false, a first result that
        /// passes every check updates no status.
        /// </summary>
        bool bOldStatusIsError = false;


        public EchosounderTester(ETT985Form form1, RS232Module rs232Module)
        {
            this.rs232Module = rs232Module;
            this.form1 = form1;
        }
        public void StartEchoMode()
        {

            rs232Module.SendCommand(MsgCommand.getMsgBuffer(Msg.COMMAND_ENTER_ECHO_SIMULATOR_MODE));
            nUnderState = USTATE_RECEIVNING;
        }

        public void StartEchoSending()
        {
            form1.changeEchoStartButton(false);
            string buffer = MsgEchoControl.getMsgBuffer(1);
            rs232Module.SendCommand(buffer);
            nUnderState = USTATE_SENDING_ECHO;
        }

        public void Stop()
        {
            form1.changeEchoStartButton(true);
            if (nUnderState == USTATE_SENDING_ECHO)
            {
                string buffer = MsgEchoControl.getMsgBuffer(0);
                rs232Module.SendCommand(buffer);
            }
            nUnderState = USTATE_IDLE;
        }

        public void onEchoParametersReceived(MsgEchoParamTransf msg)
        {
            form1.setEchoParams(msg.FishMode, msg.Freq, msg.Vpp, msg.BottomWidth, msg.BottomDepth,
                    msg.FishWidth, msg.FishDepth, msg.FishRatioOn, msg.FishRatioOff);
        }

        public void onEchoResultReceived(MsgEchoResult msg)
        {
            // The raw frequency is divided by ten, e.g. 1234 gives 123.4, which is what the form
            // shows, while the range check uses the truncated 123.
            double fFreq = (double)msg.Ifreq / 10;
            string sDescription = "OK";
            bool bIsError = false;

            // All ranges are inclusive: a value equal to its min or max passes.
            if (((int)fFreq) < form1.nCriteriaMinFreq || ((int)fFreq) > form1.nCriteriaMaxFreq)
            {
                bIsError = true;
                form1.setEchosounderFreq(true, fFreq);
                sDescription = "Measured frequency out of spec";
            } else
            {
                form1.setEchosounderFreq(false, fFreq);
            }

            if ((msg.Iperiod < form1.nCriteriaMinPeriod) || (msg.Iperiod > form1.nCriteriaMaxPeriod))
            {
                bIsError = true;
                form1.setEchosounderPeriod(true, msg.Iperiod);
                sDescription = "Measured period out of spec";
            } else
            {
                form1.setEchosounderPeriod(false, msg.Iperiod);
            }

            if ((msg.Iwidth < form1.nCriteriaMinWidth) || (msg.Iwidth > form1.nCriteriaMaxWidth))
            {
                bIsError = true;
                form1.setEchosounderPulseWidth(true, msg.Iwidth);
                sDescription = "Measured pulse width out of spec";
        } else
            {

                form1.setEchosounderPulseWidth(false, msg.Iwidth);
            }

            if ((msg.Ivpp < form1.dCriteriaMinVpp) || (msg.Ivpp > form1.dCriteriaMaxVpp))
            {
                bIsError = true;
                form1.setEchosounderMeasuredVpp(true, msg.Ivpp);
                sDescription = "Measured Vpp out of spec";
            }
            else
            {
                form1.setEchosounderMeasuredVpp(false, msg.Ivpp);
            }

            // When several checks fail, the description is the last one set, in the order
            // frequency, period, width, Vpp; a change of failing reason alone sends nothing.
            if (bIsError != bOldStatusIsError)
            {
                bOldStatusIsError = bIsError;
                form1.setStatusEchoSounder(bIsError, sDescription);
            }
        }


    }
}
