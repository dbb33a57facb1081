namespace Shared
{
    // measured values of a production test, twin of TestReportBool
    public class TestReport
    {
        public bool bPhase = false;
        public double gain = 0.0;
        public double dev = 0.0;
        public double SNR = 0.0;
        public double INnoise = 0.0;
        public double delay = 0.0;
        public double thd = 0.0;
        public bool bSPDIF_datapresent = false;

        public double out_level = 0.0;
    }
}
