using System;

namespace MellaBex
{
    /// <summary>
    /// Holds two independent first-order smoothing filters. The array overload restarts from 300 on
    /// every call with its own fixed coefficient. The single-sample overload keeps its last output
    /// in xk_1 between calls, so one instance should follow one signal.
    /// </summary>
    public class SimpleFilter
    {
        private float A;
        private float xk_1 = 0;
        private float RC = 0.05f;
        private float DT = 0.02f;
        private bool bFirst = true;
        public SimpleFilter()
        {
            // With RC 0.05 and DT 0.02, A = 0.02 / 0.07 ≈ 0.286, so each single-sample call moves
            // about 29% of the way from the previous output to the new input.
            A = DT / (RC + DT);
        }
        public float[] lowPassFilter(float[] fDataIn, int nDataLength)
        {           
             // fDataIn must hold at least nDataLength values; a shorter array throws
             // IndexOutOfRangeException inside the loop.
             float[] fDataOut = new float[nDataLength];
            float dt = 0.04f; //40 ms sample rate 
            float cutOffFrequency = 0.001f;
            // 0.001 / 0.041 ≈ 0.0244 gives a very slow response: from the start value 300, an
            // input of 400 gives 300 + 0.0244 × 100 ≈ 302.44.
            float alpha = cutOffFrequency / (dt + cutOffFrequency);
            float previousFilterOutput = 300.0f; //DEFAULT START VALUE 
            for (int i = 0; i < nDataLength; i++)
            {
                fDataOut[i] = previousFilterOutput + alpha * (fDataIn[i] - previousFilterOutput);
                System.Console.WriteLine("IN: " + fDataIn[i].ToString()+", filter: " +fDataOut[i].ToString());
                previousFilterOutput = fDataOut[i];
            }
            return (fDataOut);
        }

        public float  lowPassFilter(float fDataIn)
        {           
            // The first sample seeds the state, so the output starts at the input instead of
            // ramping up from zero.
            if (bFirst==true){
                xk_1=fDataIn;
                bFirst=false;
            }
            float fDataOut = xk_1 + A * (fDataIn - xk_1);
            System.Console.WriteLine("IN: " + fDataIn.ToString()+", filter: " +fDataOut.ToString());
            xk_1 = fDataOut;
            return (fDataOut);           
        }
              
    }

    /// <summary>
    /// Cascade of second-order sections in direct form II. InitButterworth_1 must run before
    /// filterData; otherwise NSections is 0 and samples pass through unchanged.
    /// </summary>
    public class ButterworthFilter
    {
        //    Simple filter functions
        //    Butterworth filters, quasi - linear phase lag
            double[,] C = new double[6, 10];
            /// <summary>
            /// Rows 1–2 of D hold the two delayed intermediate values of each section, and rows 1–5
            /// of C hold that section's coefficients. Column 0 is never used, so at most nine
            /// sections fit.
            /// </summary>
            double[,] D = new double[3, 10];
            int NSections;
            double Tg;
            public double filterData(double Xd)
        {
            double Xdp = Xd;
            double temp;
            double Xdu;
            for (int i = 1; i < NSections + 1; i++)
            {
                // Feedback part: the new intermediate value adds the section input to the weighted
                // two previous intermediates.
                Xdu = Xdp + C[1, i] * D[1, i] + C[2, i] * D[2, i];
                // Feed-forward part scaled by C[5]; its result becomes the input of the next
                // section.
                temp = C[5, i] * (Xdu + C[3, i] * D[1, i] + C[4, i] * D[2, i]);
                // D[1] is shifted into D[2] before D[1] is overwritten, which keeps the two-sample
                // history in order.
                D[2, i] = D[1, i];
                D[1, i] = Xdu;
                Xdp = temp;
            }
            return Xdp;
        }
        /// <summary>
        /// Sets every section to the steady state it would reach under a constant input Xdc, so the
        /// output starts at the settled value instead of a transient from zero.
        /// </summary>
        void InitButterworth_2(double Xdc)
        {
            double Xdp = Xdc;
            double s;
            int j;

            for (int i = 1; i < NSections + 1; i++)
            {
                // For constant input, the intermediate value d satisfies d = x + (C1 + C2)·d,
                // which gives d = x / (1 − C1 − C2).
                D[2, i] = Xdp / (1.0 - C[1, i] - C[2, i]);
                D[1, i] = D[2, i];
                s = 0.0;
                j = 1;
                while (j < 5)
                {
                    s += C[j, i]; j++;
                }
                // Since x + d·(C1 + C2) = d, this equals C5·d·(1 + C3 + C4), the section's settled
                // output, which feeds the next section.
                Xdp = C[5, i] * (Xdp + D[2, i] * s);

            }

        }
        public void InitButterworth_1(double Fc, double Ts, int n, double startValue)
        {
            int i, j, k;
            double g, h;
            double ha, hq, hs, w, x;
            double h0 = 0.0, h1 = 1.0, h2 = 2.0, hh = 0.5;
            double pi = 3.1415926535;

            // Bilinear-transform prewarping: for Fc = 1 and Ts = 0.04, x ≈ 0.126 and g = tan(x) ≈
            // 0.126.
            x = pi * Ts * Fc;
            if (Math.Abs(x) > 2 * pi)
            {
                w = x / 2 / pi; x = x - w*2*pi;
            }

            //LSFET Distortion naar komplex domein
            g = Math.Tan(x);
            //Eerste en hoogste macht v.d. Distortion wordt 3 keer gebruikt 
            h = g * g;

            // Order n splits into n / 2 second-order sections, plus one first-order section when n
            // is odd; n = 3 and n = 4 both give two sections. n must stay at most 18 so NSections
            // fits the nine usable columns.
            k = n % 2;
            if (k == 0) ha = hh; else ha = h0;
            i = n / 2;
            NSections = i + k;
            Tg = h0;
            if (n > 0)
            {
                for (j = 1; j < i + 1; j++)
                {
                    // Pole angle for pair j; for n = 4 (ha = 0.5) the angles are π/8 and 3π/8.
                    hq = g * Math.Cos(pi * (j - ha) / n); Tg = Tg + Ts * hq / h;
                    hs = h2 * hq;
                    w = h1 + hs + h;
                    C[1, j] = -h2 * (h - h1) / w;
                    C[2, j] = -(h1 - hs + h) / w;
                    // Numerator 1 + 2z⁻¹ + z⁻², placing the low-pass zeros at Nyquist.
                    C[3, j] = h2;
                    C[4, j] = h1;
                    C[5, j] = h / w;
                }
                if (ha == h0)
                {
                    // For odd order, the last section is first-order, with C3 = 1 and C4 = 0, so
                    // it uses only one delay.
                    C[1, NSections] = (h1 - g) / (h1 + g);
                    C[2, NSections] = h0;
                    C[3, NSections] = h1;
                    C[4, NSections] = h0;
                    C[5, NSections] = g / (h1 + g);
                    Tg = Tg + Ts / (h2 * g);
                }
            }
            // The delay lines are primed with the coefficients just computed.
            InitButterworth_2(startValue);
        }

    }

    /// <summary>
    /// Static copy of the same cascade plus a scalar Kalman smoother; its state is shared by every
    /// caller in the process.
    /// </summary>
    public class Filter
    {
        static int SIZE = 401;
        static double[,] C = new double[6, 10];
        static double[,] D = new double[3, 10];
        static double[] signalInData = new double[SIZE];
        static double[] filtered = new double[SIZE];
        static char[] myResult = new char[SIZE];
        static int NSections;
        static double Tg;
        public static double[] kalmanFilter(double[] inArray)
        {
            // inArray must not be empty, since inArray[0] seeds the estimate.
            int arrayLength = inArray.Length;
            double[] outArray = new double[arrayLength];
            double Xhat = inArray[0];
            //intial guesses
            double P = 0.0;
            double Q = 0.042;
            double R = 9.1;
            double K;
            double PP;
            for (int k = 0; k < arrayLength; ++k)
            {
                // With P starting at 0, the first gain is 0.042 / 9.142 ≈ 0.0046, so the first
                // output equals inArray[0]; later gains settle to a fixed value set by Q and R.
                PP = P + Q;
                K = PP * (1.0 / (PP + R));
                outArray[k] = Xhat + K * (inArray[k] - Xhat);
                P = (1.0 - K) * PP;
                Xhat = outArray[k];
            }
            return outArray;
        }
        public static double ButterworthFilter(double Xd)
        {
            //Quasi lineaire faseafwijking
            double Xdp = Xd;
            double temp;
            double Xdu;
            for (int i = 1; i < NSections + 1; i++)
            {
                // Same section update as ButterworthFilter.filterData, working on the static
                // arrays.
                Xdu = Xdp + C[1, i] * D[1, i] + C[2, i] * D[2, i];
                temp = C[5, i] * (Xdu + C[3, i] * D[1, i] + C[4, i] * D[2, i]);
                D[2, i] = D[1, i];
                D[1, i] = Xdu;
                Xdp = temp;
            }
            return Xdp;
        }
        static void InitButterworth_2(double Xdc)
        {
            double Xdp = Xdc;
            double s;
            int j;

            for (int i = 1; i < NSections + 1; i++)
            {
                D[2, i] = Xdp / (1.0 - C[1, i] - C[2, i]);
                D[1, i] = D[2, i];
                s = 0.0;
                j = 1;
                while (j < 5)
                {
                    s += C[j, i]; j++;
                }
                Xdp = C[5, i] * (Xdp + D[2, i] * s);

            }

        }
        /// <summary>
        /// Same coefficient design as ButterworthFilter.InitButterworth_1, writing the static
        /// state; it must run before ButterworthFilter(double) is used.
        /// </summary>
        public static void InitButterworth_1(double Fc, double Ts, int n, double startValue)
        {
            int i, j, k;
            double g, h;
            double ha, hq, hs, w, x;
            double h0 = 0.0, h1 = 1.0, h2 = 2.0, hh = 0.5;
            double pi = 3.1415926535;

            x = pi * Ts * Fc;
            if (Math.Abs(x) > 2 * pi)
            {
                w = x / 2 / pi; x = x - w*2*pi;
            }

            //LSFET Distortion naar komplex domein
            g = Math.Tan(x);
            //Eerste en hoogste macht v.d. Distortion wordt 3 keer gebruikt 
            h = g * g;

            k = n % 2;
            if (k == 0) ha = hh; else ha = h0;
            i = n / 2;
            NSections = i + k;
            Tg = h0;
            if (n > 0)
            {
                for (j = 1; j < i + 1; j++)
                {
                    hq = g * Math.Cos(pi * (j - ha) / n); Tg = Tg + Ts * hq / h;
                    hs = h2 * hq;
                    w = h1 + hs + h;
                    C[1, j] = -h2 * (h - h1) / w;
                    C[2, j] = -(h1 - hs + h) / w;
                    C[3, j] = h2;
                    C[4, j] = h1;
                    C[5, j] = h / w;
                }
                if (ha == h0)
                {
                    C[1, NSections] = (h1 - g) / (h1 + g);
                    C[2, NSections] = h0;
                    C[3, NSections] = h1;
                    C[4, NSections] = h0;
                    C[5, NSections] = g / (h1 + g);
                    Tg = Tg + Ts / (h2 * g);
                }
            }
            // The delay lines are primed with the coefficients just computed.
            InitButterworth_2(startValue);
        }
    }
}
