/*
 * Runs a frequency-sweep impedance measurement over a serial link and turns the readings into a
 * pass/fail verdict. StartTransducerTest reads the sweep limits from the form, allocates parallel
 * sample buffers and sends the start command. Each incoming result message then goes through
 * onTransducerResultReceived into Calculate. Calculate converts three raw readings into impedance,
 * phase, conductance and susceptance, stores them at MemNum and keeps the minimum- and
 * maximum-impedance points up to date. Once the received frequency reaches EndFreq,
 * finishCalculation smooths the conductance curve, finds its peak, derives bandwidth and quality
 * factor from the half-way crossings, and checks the results against limits optionally set by
 * setBoundary.
 */
namespace GALTAVEX
{
    using MellaBex;
    using Microsoft.Win32;
    using System;
    using System.Collections.Generic;
    using System.Windows.Forms;

    public class TransducerTest
    {
        private ButterworthFilter butterworthFilter = new ButterworthFilter();
        /// <summary>
        /// Values for "nUnderState"
        /// </summary>
        private const int USTATE_IDLE = 0;
        /// <summary>
        /// nUnderState is either idle or running; Stop sends the halt command only in the running
        /// state.
        /// </summary>
        private const int USTATE_TRANSDUCER_RUN = 1;
        private const int FILTER_SIZE = 5;
        /// <summary>
        /// getGtMax needs more than this many steps of rise, and then of fall, before a turning
        /// point counts as a peak.
        /// </summary>
        private const int MIN_UP_DOWN = 3;

        private int nUnderState = USTATE_IDLE;
        private RS232Module rs232Module;
        private ETT985Form form1;
        private string presetName = "";
        /// <summary>
        /// Set true by setDcOn and cleared again by finishCalculation.
        /// </summary>
        public bool ComSendFlag;

        /// <summary>
        /// Filled by finishCalculation; both stay 0 when no bandwidth could be found, and the
        /// preset check treats a 0 percentage as a failure.
        /// </summary>
        private float fQualityFactor = 0.0f;
        private float fBandwidthPercent = 0.0f;
        /// <summary>
        /// The last frequency that was processed; a repeat of it is dropped as a duplicate unless
        /// DC mode is active.
        /// </summary>
        private int nLastReceivedFreq = 0;
        private int nExpected_Fmin;
        private int nExpected_Fmax;


        /// <summary>
        /// DcFlag: DC flag, " 00" means normal transducer measurement,
        /// " 01" means DC resistance measurement.
        /// </summary>
        public byte DcFlag;
        public int Result0;
        public int Result1;
        public int Result2;
        /// <summary>
        /// Calculate stores samples only while this is true; it is set by StartTransducerTest and
        /// cleared by Stop or when the sweep end is reached.
        /// </summary>
        bool bAcceptReceivedTransdResults = false;
        /// <summary>
        /// FreqMem, ZrMem, PhaseMem, GtMem and BtMem are parallel arrays of MemLength entries;
        /// index k in each describes the same sample, and MemNum counts the entries filled so far.
        /// </summary>
        public int[] FreqMem;
        public double[] ZrMem;
        public double[] PhaseMem;
        public double[] GtMem;
        public double[] BtMem;
        /// <summary>
        /// GtMin and GtMax start at ±1,000,000 so that the first sample replaces both;
        /// finishCalculation later overwrites GtMax with the conductance at the detected peak.
        /// </summary>
        public double GtMin;
        public double GtMax;
        public double GtStart;
        public double GtEnd;
        public int MemLength;
        public int MemNum;
        public int R;                           /*reference resistor, this value will 
                                                 * only be set from table in phantom
                                                 * measurment mode.
                                                 */
        public double Zt;
        public double Q;
        public bool PhaseFlag;
        public double Gt;
        public double Bt;
        /// <summary>
        /// Counts samples whose impedance had to be clamped or could not be computed; more than 10
        /// makes finishCalculation report an error.
        /// </summary>
        int nReceivedWrongImpedance = 0;

        /// <summary>
        /// Frequencies in these fields are the stored values divided by 10, matching what the form
        /// displays.
        /// </summary>
        public double BandwidthCalculated;
        public double BandwidthTopFreq;
        public double BandwidthStartFreq;
        public double BandwidthEndFreq;
        public double ResonantZt;
        public double ResonantFreq;
        public double ResonantQ = 0.0;
        public double ResonantPhaseFlag = 0.0;
        public double AntiResonantZt;
        public double AntiResonantFreq;
        public double AntiResonantQ = 0.0;
        public double AntiResonantPhaseFlag = 0.0;
        public int StartFreq;
        public int EndFreq;
        public int StepFreq;
        public int ReceiveFreq;
        public int SendFreq;
        public int Ws1;
        public int Hs1;

        /// <summary>
        /// Preset limits from setBoundary; they are only read while hasPresets is true.
        /// </summary>
        float fMin = 0;
        float fMax = 0;
        int Qmax = 0;
        int nZmin = 0;
        int nZmax = 0;
        bool hasPresets = false;

        /// <summary>
        /// The design point is the middle of the sweep; finishCalculation fills in its impedance
        /// and phase when presets are active.
        /// </summary>
        int nDesignFreq = 0, nDesignZr = 0;
        float designPh = 0;

        /// <summary>
        /// Points to the most recently constructed instance, which getTransducerTesetObject
        /// returns.
        /// </summary>
        static TransducerTest thisInstance; // use to this instance from other classes

        /// <summary>
        /// Sets the same starting values that initNewTest restores, including the 65535 impedance
        /// sentinel and a 100 reference resistor.
        /// </summary>
        public TransducerTest(ETT985Form form1, RS232Module rs232Module)
        {

            this.rs232Module = rs232Module;
            this.form1 = form1;
            ComSendFlag = false;

            R = 100;
            DcFlag = 0;
            Zt = 65535;
            Q = 0;
            ResonantFreq = 0;
            ResonantZt = 65535;
            ResonantQ = 0;
            AntiResonantFreq = 0;
            AntiResonantZt = 0;
            AntiResonantQ = 0;
            MemNum = 0;
            GtMin = 1000000;
            GtMax = -1000000;
            thisInstance = this;
        }

        public static TransducerTest getTransducerTesetObject()
        {
            return thisInstance;
        }

        /*************
         * Metoder som kalles fra form
         * *****************/
        public void StartTransducerMode()
        {
            // Sending this command resets the state to idle, so a later Stop sends no halt
            // message.
            rs232Module.SendCommand(MsgCommand.getMsgBuffer(Msg.COMMAND_ENTER_TRANSDUCER_TESTER_MODE));
            nUnderState = USTATE_IDLE;
        }

        /// <summary>
        /// Order matters here: the expected range and the accept flag are stored first, initNewTest
        /// then reads the form and allocates the buffers, and the start message goes out last, so
        /// results that arrive find buffers ready.
        /// </summary>
        public void StartTransducerTest(int nExpected_Fmin, int nExpected_Fmax, string presetName)
        {
            this.nExpected_Fmin = nExpected_Fmin;
            this.nExpected_Fmax = nExpected_Fmax;
            this.presetName = presetName;
            bAcceptReceivedTransdResults = true;
            initNewTest();

            form1.changeTransdStartButton(false);
            String strMsg = MsgTransducerControl.getMsgBuffer(1);
            rs232Module.SendCommand(strMsg);
            nUnderState = USTATE_TRANSDUCER_RUN;
        }

        /// <summary>
        /// Replays saved samples from a fixed file path into the buffers and runs the resonance
        /// checks on each one. It does not update the form or call finishCalculation, and it relies
        /// on initNewTest having sized the arrays to hold every sample.
        /// </summary>
        public void simulateFromFile() {
            TransducerMeasurments tMeas = FileReadWrite.readTransducerMeasurments("C://temp/ETN200S after cable modification.tm");

            for (int i = 0; i<tMeas.FreqMem.Length; i++) {
                FreqMem[MemNum] = tMeas.FreqMem[i];
                ReceiveFreq = FreqMem[MemNum];
                ZrMem[MemNum] = tMeas.ZrMem[i];
                Zt = ZrMem[MemNum] ;
                PhaseMem[MemNum] = tMeas.PhaseMem[i];
                Q = PhaseMem[MemNum];
                GtMem[MemNum] = tMeas.GtMem[i];
                BtMem[MemNum] = tMeas.BtMem[i];
                MemNum++;
                ResonanceCheck();
                AntiResonanceCheck();
            }
        }

        /// <summary>
        /// Clearing the accept flag first makes Calculate and the sweep-end check ignore any result
        /// still in flight.
        /// </summary>
        public void Stop()
        {
            bAcceptReceivedTransdResults = false;
            form1.changeTransdStartButton(true);
            if (nUnderState == USTATE_TRANSDUCER_RUN)
            {
                String strMsg = MsgTransducerControl.getMsgBuffer(0);
                rs232Module.SendCommand(strMsg);
            }
            nUnderState = USTATE_IDLE;
        }


        /// <summary>
        /// Resets the counters, the sentinels and the form fields, then rebuilds the sweep plan
        /// from the form's text boxes.
        /// </summary>
        private void initNewTest()
        {
            nReceivedWrongImpedance = 0;
            clearCalculatedValues();
            clearCurrentValues();

            DcFlag = 0;
            Zt = 65535;
            Q = 0;
            ResonantFreq = 0;
            ResonantZt = 65535;
            ResonantQ = 0;
            AntiResonantFreq = 0;
            AntiResonantZt = 0;
            AntiResonantQ = 0;
            R = 100;
            MemNum = 0;
            GtMin = 1000000;
            GtMax = -1000000;
            // Start and end must parse as integers, otherwise int.Parse throws; every stored
            // frequency is ten times the entered value.
            StartFreq = int.Parse(form1.textBox_startFreq.Text) * 10;
            EndFreq = int.Parse(form1.textBox_endFreq.Text) * 10;
            // Only the step is checked; a NaN from the regional conversion shows a message and
            // leaves the method.
            float freqStep = RegionalSettings.convertToFloat(form1.textBox_freqStep.Text);
            if (float.IsNaN(freqStep))
            {
                MessageBox.Show("\"Frequency Step\" must be decimal number or integer");
                return;
            }
            // A step of 0.7 becomes 7 and is then lowered to 6, and 0.9 becomes 8 in the same way;
            // all other steps pass through unchanged.
            StepFreq = (int)(freqStep * 10);
            if (StepFreq == 7) StepFreq = 6;
            if (StepFreq == 9) StepFreq = 8;

            SendFreq = StartFreq;
            // Sample count including both ends, for example start 20, end 30 and step 0.5 give
            // 200, 300 and 5, so (300-200)/5+1 = 21 slots.
            MemLength = (EndFreq - StartFreq) / StepFreq + 1;
            FreqMem = new int[MemLength];
            ZrMem = new double[MemLength];
            PhaseMem = new double[MemLength];
            GtMem = new double[MemLength];
            BtMem = new double[MemLength];
            MemNum = 0;
        }

        /// <summary>
        /// Calculates Q angle and cos phi.
        /// </summary>
        /// <param name="Result0">Result0: Total result 0, including the voltage dropped across reference resistance R and transducer impedance Zt.</param>
        /// <param name="Result1">Result1: Total result 1, including the voltage dropped across reference resistance R and transducer impedance Zt with DC flags removed.</param>
        /// <param name="Result2">Result2: Total result 2, including voltage dropped across transducer impedance Zt.</param>
        /// <returns></returns>
        private double[] calculate_Q_new(int Result0, int Result1, int Result2)
        {
            // Returns the phase angle in radians in slot 0 and the cosine argument in slot 1; if
            // either reference reading is zero, both slots are 0.
            double[] qArray = new double[2];
            if (Result1 == 0 || Result2 == 0)
            {
                qArray[0] = 0;
                qArray[1] = 0;
                return qArray;
            }

            double Arccos_Param;
            int R1_percent = Result2 * 100 / Result1;

            // These corrections pull the three readings back towards a valid triangle, so that the
            // cosine argument stays inside the range Acos accepts.
            if ((Result0 - (Result1 + Result2))>0)
            {
                Console.WriteLine("!!!!!!!!!!! WRONG, Result0 to high");
                Result0 = Result1 + Result2 - 1;
                Console.WriteLine("after correciton: R0: " + Result0 + " R1: " + Result1 + " R2: " + Result2);
            }

            if ((Result2 - (Result1 + Result0))>0)
            {
                Console.WriteLine("!!!!!!!!!!! WRONG, Result2 to high");
                Result2 = Result1 + Result0 ;
                Console.WriteLine("after correciton: R0: " + Result0 + " R1: " + Result1 + " R2: " + Result2);
            }

            if ((Result1 - (Result0 + Result2))>0)
            {
                Console.WriteLine("!!!!!!!!!!! WRONG, Result1 to high");
                Result1 = Result0 + Result2;
                Console.WriteLine("after correciton: R0: " + Result0 + " R1: " + Result1 + " R2: " + Result2);
            }

            if (Result2 != 0)
            {
                if (Result1 != 0)
                {
                    // The law of cosines with R1 and R2 as sides and R0 opposite the angle between
                    // them. For example, R0=200 and R1=R2=100 give (10000+10000-40000)/20000 = -1,
                    // so Acos is π and the phase below becomes 0. When R0²=R1²+R2² the argument is
                    // 0 and the phase is π/2.
                    Arccos_Param = (double)(Result1 * Result1 + Result2 * Result2 - Result0 * Result0) / (double)(2 * Result1 * Result2);
                    Q = Math.Acos(Arccos_Param);
                    // Converts the triangle's inner angle into the phase shift between the two
                    // voltages; PhaseFlag then gives the sign, because Acos alone cannot tell
                    // which side it lies on.
                    Q = Math.PI - Q;
                    if (PhaseFlag == false)
                    {
                        Q = -Q;
                    }
                }
                else
                {
                    Q = Math.PI / 2.0;
                    Arccos_Param = 0;
                }
            }
            else
            {
                Q = 0;
                Arccos_Param = 1;
            }

            if (Q > 3.14 || Q < -3.14) Q = 1;
            qArray[0] = Q;
            qArray[1] = Arccos_Param;
            return qArray;
        }

        /// <summary>
        /// Turns the latest raw readings into one stored sample and pushes its values to the form.
        /// Results arriving when nothing is accepted or the buffers are full are dropped.
        /// </summary>
        public void Calculate()
        {
            Console.WriteLine("                  R0: " + Result0 + " R1: " + Result1 + " R2: " + Result2);
            if (bAcceptReceivedTransdResults == false) return;
            if (MemNum >= MemLength) return;
            // Impedance is R scaled by the ratio Result2/Result1. The arithmetic is integer, so
            // 301*100/600 gives 50 and the fraction is dropped.
            if (Result1 != 0)
            {
                Zt = Result2 * R / Result1;
            }
            else
            {
                Zt = 65535;
                nReceivedWrongImpedance++;
            }
            // Impedance is clamped to the range 1 to 65535, and each clamp counts as a wrong
            // reading. The value 65535 also serves as the "no result" sentinel that
            // AntiResonanceCheck skips.
            if (Zt > 65535)
            {
                Zt = 65535;
                nReceivedWrongImpedance++;
            }

            if (Zt < 1)
            {
                nReceivedWrongImpedance++;
                Zt = 1;
            }

            // calculate_Q_new also writes the Q field, but the value it returns is the one used
            // from here on.
            double[] qArray = calculate_Q_new(Result0, Result1, Result2);
            Q = qArray[0];
            double Arccos_Param = qArray[1];

            /* Calculate Gt & Bt */
            double rt1 = Zt * Math.Cos(Q);
            double xt1 = Zt * Math.Sin(Q);
            // With rt = Zt·cosQ and xt = Zt·sinQ, this reduces to cosQ/Zt, the real part of the
            // admittance 1/Z.
            Gt = rt1 / (rt1 * rt1 + xt1 * xt1);
            // |Y|² = 1/Zt² = Gt² + Bt², so the remainder is Bt². A negative remainder, from
            // rounding, gives 0. The sign again comes from PhaseFlag.
            Bt = 1 / (Zt * Zt) - Gt * Gt;

            if (Bt >= 0)
            {
                Bt = Math.Sqrt(Bt);
                if (PhaseFlag == false)
                {
                    Bt = -Bt;
                }
            }
            else
            {
                Bt = 0;
            }

            // The phase is stored and displayed in degrees from here on.
            Q = Q * (180.0 / 3.14);

            // Scaled by 1000, so Zt=100 with Q=0 gives Gt = 0.01 × 1000 = 10, the unit reported as
            // mS.
            Gt *= 1000.0;
            Bt *= 1000.0;
            if (Gt > 10000000.0) Gt = 10000000.0;
            if (Bt > 10000000.0) Bt = 10000000.0;
            // The minimum and maximum are updated before the duplicate check below, so a sample
            // that is then skipped still affects them.
            if (GtMin > Gt)
            {
                GtMin = Gt;
            }
            if (GtMax < Gt)
            {
                GtMax = Gt;
            }
            if (MemNum > 0 && FreqMem[MemNum] == ReceiveFreq)
                return;
            FreqMem[MemNum] = ReceiveFreq;
            ZrMem[MemNum] = Zt;
            PhaseMem[MemNum] = Q;
            GtMem[MemNum] = Gt;
            BtMem[MemNum] = Bt;
            MemNum++;
            // Resonance tracking only applies to frequency sweeps; DC-mode samples are stored but
            // not ranked.
            if (DcFlag == 0)
            {
                ResonanceCheck();
                AntiResonanceCheck();
            }

            form1.setRecFreq(ReceiveFreq / 10.0);
            form1.setResistance(Zt);
            form1.setPhase(Q);
            form1.setGt(Gt);
            form1.setBt(Bt);
            form1.addMeasurment(ReceiveFreq,(float) Zt, (float)Q, (float)Bt, (float)Gt);
        }


        /// <summary>
        /// Tracks the stored sample with the lowest impedance. ResonantZt starts at the 65535
        /// sentinel, so a clamped sample never wins, and the strict comparison keeps the earliest
        /// of equal minima.
        /// </summary>
        private void ResonanceCheck()
        {
            if (Zt < ResonantZt)
            {
                ResonantFreq = ReceiveFreq;
                ResonantZt = Zt;
                ResonantQ = Q;
            }

        }

        /// <summary>
        /// Tracks the highest impedance, ignoring samples at the 65535 sentinel; the strict
        /// comparison keeps the earliest of equal maxima.
        /// </summary>
        private void AntiResonanceCheck()
        {
            if (Zt == 65535)
            {
                return;
            }

            if (Zt > AntiResonantZt)
            {
                AntiResonantFreq = ReceiveFreq;
                AntiResonantZt = Zt;
                AntiResonantQ = Q;
            }
        }

        /// <summary>
        /// apply filter to input data
        /// </summary>
        /// <param name="dataIn"></param>
        /// <returns>value array after filter applied</returns>
        private double[] applyFilterSavitzky_Golay(double[] dataIn)
        {
            double[] dataOut = new double[dataIn.Length];
            // These are the 17-point Savitzky–Golay smoothing weights. They sum to 323, the
            // divisor used below, so a constant input such as all 5s comes out unchanged.
            var coeffs = new int[]{-21,-6,7,18,27,34,39,42,43,42,39,34,27,18,7,-6,-21};           			// SGolay Coeff's

            int half = (coeffs.Length - 1) / 2;   /* Get index to center element in window */
            // A sweep shorter than the kernel is left unfiltered.
            if (dataIn.Length < coeffs.Length) return (double[])dataIn.Clone();

            /* Sum over the kernel, centered on the value being defined */
            int N = coeffs.Length;
            double acc;
            int nLowLimit = half;
            // Only positions with a full window on both sides are computed: indices 8 through
            // Length-9.
            int nHighLimit = dataIn.Length - half;
            for (int i = nLowLimit; i < nHighLimit;  /* Apply over the image width */
                    ++i)
            {
                acc = 0;
                for (int j = 0;  /* Apply over the image height */
                        j < N;
                        ++j)
                {
                    acc += dataIn[i + j - half] * coeffs[j];            /* Sum in weighted inputs */
                }
                // A negative weighted sum is clamped to 0 before normalising, so the output is
                // never negative.
                if (acc < 0) acc = 0;
                dataOut[i] = acc / 323.0;              /* Normalize and Copy to output */
            }

            // Each of the 8 unfiltered positions at either end copies the nearest computed value.
            for (int i = 0; i < nLowLimit; ++i)
            {
                dataOut[i] = dataOut[nLowLimit];
                dataOut[nHighLimit + i] = dataOut[nHighLimit - 1];
            }
            return dataOut;
        }

        /// <summary>
        /// A first-order lag whose gain adapts sample by sample. The first output equals data[0],
        /// and each later output moves a fraction a towards the new input.
        /// </summary>
        private double[] filter(double[] data)
        {
            double[] result = new double[data.Length];
            double output;
            double uaLag1 = data[0];
            float sSampleCounter = 0;
            float iTau = 0.042f;
            float Fs = 9.1F;
            float a;
            float sum;

            for (int k = 0; k < data.Length; k++)
            {
                sum = sSampleCounter + iTau;
                // The gain is sum/(sum+Fs). At the first sample, sum is 0.042, so a ≈ 0.042/9.142
                // ≈ 0.0046. The counter then carries (1-a)·sum into the next step.
                a = sum * (1 / (sum + Fs));

                output = uaLag1 + a * ((float)data[k] - uaLag1);

                result[k] = output;
                sSampleCounter = (1 - a) * sum;

                uaLag1 = output;
            }
            return result;
        }

        /// <summary>
        /// Finds the index of the highest peak in the smoothed curve that rises before it and falls
        /// after it for more than MIN_UP_DOWN steps. Returns 0 when no such peak exists. Equal
        /// neighbouring values change none of the counters.
        /// </summary>
        private int getGtMax(double[] filterGt)
        {
            int hasValues = 0;
            int downCount = 0;
            List<int> valuesOverThreshold = new List<int>();
            double tempMax = 0;
            int hasPassedTheThreshold = 0;
            int indexGtMax = 0, indexTmp = 0;
            for (int i = 1; i < filterGt.Length; i++)
            {
                // The first rise enters the up state; each further rise adds to downCount, which
                // in this state counts rises.
                if (filterGt[i] > filterGt[i - 1])
                {
                    if (hasPassedTheThreshold == 1)
                    {
                        downCount++;
                    }
                    else
                    {
                        hasPassedTheThreshold = 1; //Up state
                        downCount = 0;
                    }
                }
                else if (filterGt[i] < filterGt[i - 1])
                {
                    if (hasPassedTheThreshold == 1)
                    {
                        // More than 3 extra rises, which means at least 5 consecutive increases,
                        // mark the previous sample as a candidate peak. A shorter climb discards
                        // any earlier candidate.
                        if (downCount > MIN_UP_DOWN)
                        {
                            Console.WriteLine("Freq: " + (StartFreq + (i - 1) * StepFreq) / 10f);
                            hasValues = 1;
                            indexTmp = i - 1;
                        }
                        else
                            hasValues = 0;
                        downCount = 0;
                        hasPassedTheThreshold = 0; //Down state
                    }
                    else
                    {
                        // In the down state, more than 3 further falls after the first one, so at
                        // least 5 decreases, confirm the candidate. A new rise before then sends
                        // the state machine back to the up state.
                        if (hasValues == 1)
                        {
                            downCount++;
                            if (downCount > MIN_UP_DOWN)
                            {
                                valuesOverThreshold.Add(indexTmp);
                                downCount = 0;
                                hasValues = 0;
                            }
                        }
                        else
                            downCount = 0;
                    }
                }
            }
            // tempMax starts at 0, so if every confirmed peak is at 0 the result is index 0 as
            // well.
            if (valuesOverThreshold.Count == 0) return 0;
            tempMax = 0;
            indexGtMax = 0;
            for (int i = 0; i < valuesOverThreshold.Count; i++)
            {
                if (filterGt[valuesOverThreshold[i]] > tempMax)
                {
                    tempMax = filterGt[valuesOverThreshold[i]];
                    indexGtMax = valuesOverThreshold[i];
                }
            }
            return indexGtMax;
        }

        /// <summary>
        /// Runs once when the sweep reaches EndFreq. It pushes the resonance and antiresonance
        /// results to the form, derives bandwidth and quality factor from the conductance curve,
        /// and posts a verdict that uses the preset limits when present.
        /// </summary>
        private void finishCalculation()
        {
            form1.stopTransResTimer();
            if (hasPresets)
            {
                nDesignFreq = StartFreq + (EndFreq - StartFreq) / 2;
                nDesignZr = 0;
                designPh = 0;
            }
            int indexGtMax;
            int nDesignFreqIndex = 0;
         
            form1.setResonantFreq(ResonantFreq / 10.0);
            form1.setResonantZt(ResonantZt);
            form1.setResonantPhase(ResonantQ);
            form1.setAntiresonantFreq(AntiResonantFreq / 10.0);
            form1.setAntiResonantZt(AntiResonantZt);
            form1.setAntiResonantPhase(AntiResonantQ);
            this.ComSendFlag = false;
            int startBandwithIndex = 0;
            int stopBandwithIndex = 0;
            double bandwithReferenceValue;


            // With presets, this records the impedance and phase of the first stored sample at or
            // above the mid-sweep design frequency.
            for (int i = 0; i < MemNum - 1; i++)
            {
                if (hasPresets)
                {
                    if (nDesignFreqIndex == 0 && nDesignFreq <= FreqMem[i])
                    {
                        nDesignFreqIndex = i;
                        nDesignZr =(int) ZrMem[i];
                        designPh = (float)PhaseMem[i];
                    }
                }
            }

            //Gt Find maximum gt
            double[] filterGt = applyFilterSavitzky_Golay(GtMem);
            // The peak is located on the smoothed curve, but GtMax takes the raw value at that
            // index, so noise cannot shift the reported level.
            indexGtMax = getGtMax(filterGt);
            GtMax = GtMem[indexGtMax];
            BandwidthTopFreq = (StartFreq + (indexGtMax) * StepFreq) / 10f;
            // The reference is the midpoint between peak and minimum: GtMax 20 and GtMin 4 give 20
            // - 16/2 = 12.
            bandwithReferenceValue = GtMax - (GtMax - GtMin) / 2;
            Console.WriteLine("GtMax: " + GtMax + "     GtMin: " + GtMin + "   dRef: " + bandwithReferenceValue);
            // Only the first upward crossing of the reference counts as the band start; the break
            // below stops the outer scan after it.
            for (int i = 0; i < MemNum - 1; i++)
            {
                if (GtMem[i] <= bandwithReferenceValue && GtMem[i + 1] >= bandwithReferenceValue)
                {
                    startBandwithIndex = i;
                    Console.WriteLine("START FOUND: " + startBandwithIndex + ". Freq: " + FreqMem[i] + " G: " + GtMem[i]);
                    GtStart = GtMem[i];
                    bool isDownGt = false;
                    // From the start, the scan first looks for a sample exactly equal to GtMax,
                    // then for the first downward crossing after it. If either is missing,
                    // stopBandwithIndex stays 0 and no bandwidth is reported.
                    for (int j = i; j < MemNum - 1; j++)
                    {
                        if (isDownGt == true)
                        {
                            if (GtMem[j] >= bandwithReferenceValue && GtMem[j + 1] <= bandwithReferenceValue)
                            {
                                Console.WriteLine("END FOUND: " + j + ". Freq: " + FreqMem[j] + " G: " + GtMem[j]);
                                stopBandwithIndex = j;
                                GtEnd = GtMem[j];
                                break;
                            }
                        }
                        else
                        {
                            if (GtMem[j] == GtMax)
                            {
                                isDownGt = true;
                                Console.WriteLine("TOP FOUND: " + j + ". Freq: " + FreqMem[j] + " G: " + GtMem[j]);
                            }
                        }
                    }
                    break;
                }
            }
            // A band is accepted only if its end lies after its start and a resonance was found;
            // otherwise the quality factor and the percentage are both 0.
            if (startBandwithIndex < stopBandwithIndex && ResonantFreq > 0)
            {
                // The stored frequency difference is multiplied by 100, and the next line
                // multiplies ResonantFreq by 100 as well. The percentage is therefore
                // Δ·100/ResonantFreq: Δ=50 with resonance 500 gives 10 %, and the quality factor
                // 100/10 = 10.
                BandwidthCalculated = ((FreqMem[stopBandwithIndex] - FreqMem[startBandwithIndex])) * 100;
                fBandwidthPercent = (float)(BandwidthCalculated * 100.0 / (ResonantFreq * 100.0));
                fQualityFactor = 100f / fBandwidthPercent;
                form1.paintTransducerResult((float)ResonantFreq/10.0f, FreqMem[startBandwithIndex] / 10.0f, FreqMem[stopBandwithIndex] / 10.0f);
            }
            else
            {
                fQualityFactor = 0;
                fBandwidthPercent = 0;
            }
            Console.WriteLine("nStartBandwithIndex: " + startBandwithIndex + " nStopBandwithIndex: " + stopBandwithIndex);
            Console.WriteLine("nBandwidth: " + BandwidthCalculated + "[Hz], quality: " + fQualityFactor.ToString("#0.0"));
            Console.WriteLine("NLT BandwidthFactor: " + BandwidthCalculated.ToString("#0.0"));
            form1.setQualityFactor(fQualityFactor);
            form1.setBandwidthPercent(fBandwidthPercent);

            // When no band was found, both indices are 0, so start and end both report the first
            // sample's frequency.
            BandwidthStartFreq = FreqMem[startBandwithIndex] / 10f;    //Hz
            BandwidthEndFreq = FreqMem[stopBandwithIndex] / 10f;    //Hz
            form1.setBandwidth_Start_Stop(BandwidthStartFreq, BandwidthEndFreq, BandwidthTopFreq);
            form1.setBandwidth_Start_StopValue(GtStart, GtEnd, GtMax);
            form1.enablePrinting();
            form1.changeTransdStartButton(true);
            // test results to user
            if (nReceivedWrongImpedance > 10)
            {
                // More than 10 clamped or uncomputable impedances override every other verdict.
                strTestResultMsg = "ERROR. To high or to low impedance measured";
                MessageBox.Show("Please check connection. " + strTestResultMsg);
                form1.setTransducerTestResultMsg(false, "ERROR");
            }
            else
            {
                if (hasPresets)
                {
                    // The preset checks run in order, and only the first failing one is reported.
                    // The frequency is compared in display units, the stored value divided by 10,
                    // and the impedances are compared after truncation to int.
                    if (((ResonantFreq / 10.0) > fMax) || ((ResonantFreq / 10.0) < fMin))
                    {
                        strTestResultMsg = "Error. Resonant frequency outside expected range";
                        form1.setTransducerTestResultMsg(false, strTestResultMsg);
                    }
                    else if (((int)ResonantZt) > nZmax || ((int)ResonantZt) < nZmin)
                    {
                        strTestResultMsg = "Error. Resonant impedance outside expected range";
                        form1.setTransducerTestResultMsg(false, strTestResultMsg);
                    }
                    else if (nDesignZr > nZmax || nDesignZr < nZmin)
                    {
                        strTestResultMsg = "Error. Design impedance outside expected range";
                        form1.setTransducerTestResultMsg(false, strTestResultMsg);
                    }
                    else if (fBandwidthPercent == 0)
                    {
                        strTestResultMsg = "Error. Design conductance outside expected range";
                        form1.setTransducerTestResultMsg(false, strTestResultMsg);
                    }
                    // A Qmax of 0, as for an empty cell, sets no limit.
                    else if (Qmax > 0 && fQualityFactor > Qmax)
                    {
                        strTestResultMsg = "Error. Quality factor outside expected range";
                        form1.setTransducerTestResultMsg(false, strTestResultMsg);
                    }
                    else
                    {
                        strTestResultMsg = "OK. Test passed";
                        form1.setTransducerTestResultMsg(true, strTestResultMsg);
                    }
                }
                else
                {
                    strTestResultMsg = "OK. Please check if values are as expected.";
                    form1.setTransducerTestResultMsg(true, strTestResultMsg);
                }
            }
            // The design-point values reach the form only when presets are active.
            if (hasPresets)
                form1.setDesignFreqResults(nDesignFreq / 10f, nDesignZr, designPh);
        }

        private string strTestResultMsg = "";
        /// <summary>
        /// Passes MemNum so the export knows how many samples were filled; saveMeasurments below
        /// passes the arrays without that count.
        /// </summary>
        public void ExportData(string strFilePath)
        {
            FileReadWrite.writeExportFile(strFilePath, MemNum, FreqMem, ZrMem, PhaseMem, GtMem, BtMem);
        }

        public void onTransducerParametersReceived(MsgTransParamTransf msg)
        {

        }

        /// <summary>
        /// Stores the received table version globally and shows it on the form; the count is only
        /// logged.
        /// </summary>
        public void onTransducerLimitsCountReceived(MsgTransLimitsCount msg)
        {
            Version.ETT_TransducerTableVersion = msg.Version;
            form1.showSkipperTransdTableVersion(msg.Version);
            Console.WriteLine("TODO: !!!! onTransducerLimitsCountReceived: " + msg.Count);
        }

        /// <summary>
        /// Entry point for each result message. It copies the readings into the fields Calculate
        /// uses, so they must be set before it runs.
        /// </summary>
        public void onTransducerResultReceived(MsgTransResult msgTransResult)
        {
            Result0 = msgTransResult.Result0;
            Result1 = msgTransResult.Result1;
            Result2 = msgTransResult.Result2;
            ReceiveFreq = msgTransResult.TransFreq;
            PhaseFlag = msgTransResult.PhaseFlag;
            
            // A repeat of the previous frequency is dropped during a sweep. In DC mode every
            // reading is processed, because the frequency there never changes.
            if (nLastReceivedFreq != ReceiveFreq || DcFlag > 0)
            {
                Console.WriteLine(MemNum + ", ReceiveFreq: " + ReceiveFreq + ", PhaseFlag: " + PhaseFlag + ", R0: " + Result0 + ", R1: " + Result1 + ", R2: " + Result2);
                nLastReceivedFreq = ReceiveFreq;
                Calculate();
            } else {
                Console.WriteLine("!!! Duplicate, ReceiveFreq: " + ReceiveFreq);
            }

            // Only a running sweep ends, and only once; DC mode (EndFreq 0) has no sweep to end.
            if (bAcceptReceivedTransdResults && DcFlag == 0 && EndFreq <= ReceiveFreq)
            {
                bAcceptReceivedTransdResults = false;
                finishCalculation();
            }
        }

        /// <summary>
        /// calculates value of arccos. C++ version of this function.
        /// </summary>
        /// <param name="x">
        /// Example:
        /// double a;
        /// a = Arccos(-0.5);  // returns value of pi * 2/3
        /// </param>
        /// <returns>return value parameter is double</returns>

        private double Arccos(double x)
        {
            // Inputs outside -1 to 1 return 0 instead of failing. Exactly 1 returns 0 and exactly
            // -1 returns π.
            if (Math.Abs(x) > 1)
            {
                return 0;
            }
            else if (x == 1)
            {
                return 0;
            }
            else if (x == -1)
            {
                return Math.PI;
            }
            else
            {
                // The identity acos(x) = atan(-x/√(1-x²)) + π/2, for example x=0 gives π/2.
                return Math.Atan(-x / Math.Sqrt(-x * x + 1)) + Math.PI / 2;
            }
        }

        /// <summary>
        /// Switches to DC resistance mode: a zero-width sweep with step 1, and results stored
        /// without resonance tracking or a sweep end. Calculate still stores nothing unless the
        /// accept flag is already true, which this method does not set.
        /// </summary>
        public void setDcOn()
        {
            clearCalculatedValues();
            clearCurrentValues();
            DcFlag = 1;
            StartFreq = 0;
            EndFreq = 0;
            StepFreq = 1;
            SendFreq = StartFreq;
            ComSendFlag = true;
        }

        /// <summary>
        /// Zeroes the derived results on the form and empties the verdict text that the report
        /// prints.
        /// </summary>
        public void clearCalculatedValues()
        {
            form1.setQualityFactor(0.0);
            form1.setBandwidthPercent(0.0);
            form1.setResonantFreq(0.0);
            form1.setResonantZt(0.0);
            form1.setResonantPhase(0.0);
            form1.setAntiresonantFreq(0.0);
            form1.setAntiResonantZt(0.0);
            form1.setAntiResonantPhase(0.0);
            strTestResultMsg = "";
        }

        public void clearCurrentValues()
        {
            form1.setRecFreq(0.0);
            form1.setResistance(0.0);
            form1.setPhase(0.0);
            form1.setGt(0.0);
            form1.setBt(0.0);
        }


        /// <summary>
        /// Builds a report laid out in groups of four cells: a label, the measured value, and the
        /// minimum and maximum limits where they apply. The 19 groups plus the device ID and the
        /// preset name fill all 78 slots exactly.
        /// </summary>
        public String[] getTransducerTestResultsStrings()
        {
            String[] records = new String[78];
            int i = 0;
            records[i++] = "Nordvale GALTAVEX test results";
            // The date comes out as year, day, month.
            string date_format = ("yyyy dd MM");

            records[i++] = DateTime.Now.ToString(date_format);
            string time_format = "HH:mm:ss";
            records[i++] = DateTime.Now.ToString(time_format);
            records[i++] = "";

            records[i++] = "Test result: ";
            records[i++] = strTestResultMsg;
            records[i++] = "";
            records[i++] = "";

            records[i++] = "ETT selftest: ";
            records[i++] = form1.selftestResult;
            records[i++] = "";
            records[i++] = "";

            records[i++] = "Start Frequency: ";
            records[i++] = (StartFreq / 10).ToString();
            records[i++] = "";
            records[i++] = "";

            records[i++] = "Stop Frequency: ";
            records[i++] = (EndFreq / 10).ToString();
            records[i++] = "";
            records[i++] = "";

            records[i++] = "Frequency Step: ";
            records[i++] = (StepFreq / 10.0f).ToString("#0.0");
            records[i++] = "";
            records[i++] = "";

            // Design-point cells are filled only when presets exist and a design frequency was
            // set; otherwise four blanks keep the layout.
            if (hasPresets && nDesignFreq > 0)
            {
                records[i++] = "Design frequency: ";
                records[i++] = (nDesignFreq / 10.0f).ToString("#0.0") + "kHz";
                records[i++] = designPh.ToString("#0.0") + " deg";
                records[i++] = nDesignZr.ToString() + " Ohm";
            }
            else
            {
                records[i++] = "";
                records[i++] = "";
                records[i++] = "";
                records[i++] = "";
            }

            records[i++] = "";
            records[i++] = "Measured";
            records[i++] = "Min";
            records[i++] = "Max";
            records[i++] = "Quality Factor (Q): ";
            records[i++] = fQualityFactor.ToString("#0.0");
            records[i++] = "";
            if (hasPresets)
                records[i++] = (Qmax).ToString();
            else
                records[i++] = "";

            records[i++] = "Bandwidth Percent: ";
            records[i++] = fBandwidthPercent.ToString("#0.0");
            records[i++] = "";
            records[i++] = "";
            records[i++] = "Bandwidth top: ";
            records[i++] = BandwidthTopFreq.ToString("#0.0");
            records[i++] = GtMax.ToString("#0.0") + "mS";
            records[i++] = "";

            records[i++] = "Bandwidth Start Freq: ";
            records[i++] = BandwidthStartFreq.ToString("#0.0");
            records[i++] = GtStart.ToString("#0.0") + "mS";
            records[i++] = "";

            records[i++] = "Bandwidth End Freq: ";
            records[i++] = BandwidthEndFreq.ToString("#0.0");
            records[i++] = GtEnd.ToString("#0.0") + "mS";
            records[i++] = "";
            records[i++] = "Resonant Frequency: ";
            records[i++] = (ResonantFreq / 10.0).ToString("#0.0");
            if (hasPresets)
            {
                records[i++] = fMin.ToString();
                records[i++] = fMax.ToString();
            }
            else
            {
                records[i++] = "";
                records[i++] = "";
            }
            records[i++] = "Resonant Impedance: ";
            records[i++] = ResonantZt.ToString();
            records[i++] = "";
            records[i++] = "";
            records[i++] = "Resonant Phase: ";
            records[i++] = ResonantQ.ToString("#0.0");
            records[i++] = "";
            records[i++] = "";
            records[i++] = "Antiresonant Frequency: ";
            records[i++] = (AntiResonantFreq / 10.0).ToString("#0.0");
            records[i++] = "";
            records[i++] = "";
            records[i++] = "Antiresonant Impedance: ";
            records[i++] = AntiResonantZt.ToString();
            records[i++] = "";
            records[i++] = "";
            records[i++] = "Antiresonant Phase: ";
            records[i++] = AntiResonantQ.ToString("#0.0");
            records[i++] = "";
            records[i++] = "";

            // The last two slots hold the device ID from the form and the preset name given to
            // StartTransducerTest.
            records[i++] = form1.nGALTAVEX_ID.ToString();
            records[i++] = presetName;
            return records;

        }

        /// <summary>
        /// Enables the preset checks in finishCalculation and the limit columns in the report.
        /// </summary>
        public void setBoundary(float fMin, float fMax, int Qmax, int nZmin, int nZmax)
        {
            hasPresets = true;
            this.fMin = fMin;
            this.fMax = fMax;
            this.Qmax = Qmax;
            this.nZmin = nZmin;
            this.nZmax = nZmax;
        }

        /// <summary>
        /// The impedance limits keep their values here, but nothing reads them while hasPresets is
        /// false.
        /// </summary>
        public void removeBoundary()
        {
            hasPresets = false;
            fMin = 0;
            fMax = 0;
            Qmax = 0;
        }

        /// <summary>
        /// Writes the full buffers, including slots not filled in this sweep.
        /// </summary>
        public void saveMeasurments(string myFilePath)
        {
            FileReadWrite.saveTransducerMeasurments(myFilePath, FreqMem, ZrMem, PhaseMem, GtMem, BtMem);
        }
    }
}
