// Stands in for ASCOM.DeviceInterface.ICameraV2 (ASCOM.DeviceInterfaces.dll): the members of the
// camera interface that the ASCOM camera plug-in (012) uses. ImageArray is int[NumX, NumY] for a
// monochrome or Bayer sensor, int[NumX, NumY, 3] for a colour one.
using System.Collections;

namespace ASCOM.DeviceInterface
{
    public interface ICameraV2
    {
        bool Connected { get; set; }
        string Description { get; }
        string DriverInfo { get; }
        void SetupDialog();

        string SensorName { get; }
        SensorType SensorType { get; }
        int CameraXSize { get; }
        int CameraYSize { get; }
        double PixelSizeX { get; }
        double PixelSizeY { get; }
        int MaxADU { get; }
        double FullWellCapacity { get; }
        short BayerOffsetX { get; }
        short BayerOffsetY { get; }

        short BinX { get; set; }
        short BinY { get; set; }
        short MaxBinX { get; }
        short MaxBinY { get; }
        bool CanAsymmetricBin { get; }
        int NumX { get; set; }
        int NumY { get; set; }
        int StartX { get; set; }
        int StartY { get; set; }

        short Gain { get; set; }
        short GainMin { get; }
        short GainMax { get; }
        ArrayList Gains { get; }

        double ExposureMin { get; }
        double ExposureMax { get; }
        double ExposureResolution { get; }
        void StartExposure(double duration, bool light);
        bool CanStopExposure { get; }
        void StopExposure();
        bool CanAbortExposure { get; }
        void AbortExposure();
        CameraStates CameraState { get; }
        bool ImageReady { get; }
        object ImageArray { get; }

        bool CoolerOn { get; set; }
        bool CanSetCCDTemperature { get; }
        double SetCCDTemperature { get; set; }
        double CCDTemperature { get; }
        double HeatSinkTemperature { get; }
        bool CanGetCoolerPower { get; }
        double CoolerPower { get; }
    }
}
