namespace GALTAVEX
{
    /// <summary>
    /// Parallel arrays of one sweep; all must share one length, indexed by sweep point.
    /// </summary>
    public class TransducerMeasurments
    {
        public int[]    FreqMem;     //store measured frequencies 
        public double[] ZrMem;  //store equvilant impedance magnitud values 
        public double[] PhaseMem;   //store measured phase values in degrees -90 to +90 
        public double[] GtMem;      //store equvilant transducer Conductance (Gt) 
        public double[] BtMem;      //store equvilant transducer Suscetance (Bt) 
    }
}
