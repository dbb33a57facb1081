/*
 * Declares readable and settable low and high thresholds that a series can expose.
 */
namespace EQChartLibrary
{
    public interface IOverRangeSeries
    {
        double ThresholdLow { get; set; }
        double ThresholdHigh { get; set; }
    }
}
