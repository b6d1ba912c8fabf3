/*
 * Holds optional metadata for a captured frame. Most properties carry a FitsHeader attribute that
 * pairs them with a FITS keyword and a comment text. GPS timing sits in a separate GPSInfo object
 * whose properties are tagged the same way. Nullable types let a value be absent instead of
 * reading as zero.
 */
using System;
using System.Collections.Generic;

namespace RenreVia.Base
{
    // This class contains extended information about a captured frame, eg filter name.
    public class ExtendedFrameData : ICloneable
    {
        /// <summary>
        /// Starts as an empty dictionary, so it is only null if a caller assigns null.
        /// </summary>
        public Dictionary<string, object> AdditionalInfo { get; set; } = new Dictionary<string, object>();

        [FitsHeader("OBSLAT", "")]
        public double? ObsLat { get; set; }

        [FitsHeader("OBSLONG", "")]
        public double? ObsLong { get; set; }

        [FitsHeader("FOCALLEN", "")]
        public double? FocalLength { get; set; }

        [FitsHeader("RA", "")]
        public double? RA { get; set; }

        [FitsHeader("DEC", "")]
        public double? DEC { get; set; }

        [FitsHeader("OBJCTRA", "")]
        public string ObjectRA { get; set; }

        [FitsHeader("OBJCTDEC", "")]
        public string ObjectDec { get; set; }

        [FitsHeader("EQUINOX", "")]
        public double? Equinox { get; set; }

        [FitsHeader("FILTER", "")]
        public string Filter { get; set; }

        [FitsHeader("FOCUSPOS", "")]
        public int? FocusPos { get; set; }

        [FitsHeader("GAIN", "")]
        public double? Gain { get; set; }

        /// <summary>
        /// Carries the same GAIN keyword as Gain but holds the value as text.
        /// </summary>
        [FitsHeader("GAIN", "")]
        public string GainValue { get; set; }

        [FitsHeader("OBJECT", "")]
        public string Target
        {
            get;
            set;
        }
        
        [FitsHeader("BLKLEVEL", "")]
        public double? BlackLevel { get; set; }
        
        /// <summary>
        /// Has no tag itself; the GPSInfo class tags its own properties with GPS keywords.
        /// </summary>
        public GPSInfo GPSInfo { get; set; }

        [FitsHeader("SUBEXP", "")]
        public double? SubExposure { get; set; }
        
        public string LiveStackPauseReason { get; set; }

        [FitsHeader("CAMID", "")]
        public string SerialNumber { get; set; }

        /// <summary>
        /// MemberwiseClone makes a shallow copy. The clone shares the AdditionalInfo dictionary and
        /// the GPSInfo object with the original, so changes made through either copy show in both.
        /// Strings and nullable values are copied as values.
        /// </summary>
        public object Clone()
        {
            return this.MemberwiseClone();
        }
    }

    /// <summary>
    /// Timing data for one frame. The start, end and now times are each stored as a DateTime plus a
    /// separate microseconds value, with a flag field beside each one.
    /// </summary>
    public class GPSInfo
    {
        [FitsHeader("GPS_SEQ", "Sequence Number")]
        public uint SequenceNum { get; set; }

        [FitsHeader("GPS_TMP", "TempSequenceNum")]
        public Int32 TempSequenceNum { get; set; }

        [FitsHeader("GPS_W", "Width")]
        public int Width { get; set; }

        [FitsHeader("GPS_H", "Height")]
        public int Height { get; set; }

        [FitsHeader("GPS_LAT", "Latitude")]
        public double Latitude { get; set; }

        [FitsHeader("GPS_LONG", "Longitude")]
        public double Longitude { get; set; }

        [FitsHeader("GPS_SFLG", "StartFlag")]
        public Int32 StartFlag { get; set; }

        [FitsHeader("GPS_ST", "StartShutterTime")]
        public DateTime StartShutterTime { get; set; }

        [FitsHeader("GPS_SU", "StartShutterMicroSeconds")]
        public double StartShutterMicroSeconds { get; set; }

        [FitsHeader("GPS_EFLG", "EndFlag")]
        public Int32 EndFlag { get; set; }

        [FitsHeader("GPS_ET", "EndShutterTime")]
        public DateTime EndShutterTime { get; set; }

        [FitsHeader("GPS_EU", "EndShutterMicroSeconds")]
        public double EndShutterMicroSeconds { get; set; }

        [FitsHeader("GPS_NFLG", "NowFlag")]
        public Int32 NowFlag { get; set; }

        [FitsHeader("GPS_NT", "NowShutterTime")]
        public DateTime NowShutterTime { get; set; }

        [FitsHeader("GPS_NU", "NowShutterMicroSeconds")]
        public double NowShutterMicroSeconds { get; set; }

        [FitsHeader("GPS_PPSC", "PPSCounter")]
        public Int32 PPSCounter { get; set; }
        
        [FitsHeader("GPSSTAT", "GPS Status")]
        public string Status { get; set; }

        [FitsHeader("GPS_EXPU", "Exposure (microseconds)")]
        public double ExposureMicroseconds { get; set; }

        [FitsHeader("GPS_DSYS", "System clock - GPS clock offset (s)")]
        public double GPSOffset { get; set; }

        [FitsHeader("GPS_DSTB", "Time offset stable for (s)")]
        public double TimeStableFor { get; set; }

        [FitsHeader("GPS_ALT", "Altitude (m)")]
        public double Altitude { get; set; }
    }
}
