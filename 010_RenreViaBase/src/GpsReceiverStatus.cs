/*
 * States a GPS receiver can report, from no signal through locked to bad data.
 */
namespace RenreVia.Base
{
    public enum GpsReceiverStatus
    {
        NoSignal,
        Initializing,
        PartialData,
        Locked,
        BadData,
        BadCalibrationReduceEndPos,
    }
}
