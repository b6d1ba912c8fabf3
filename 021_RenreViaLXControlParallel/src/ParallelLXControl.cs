#region Using directives

using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Xml.Serialization;
using RenreVia.Base.Interfaces;
using RenreVia.Base.Utilities;

#endregion

namespace RenreVia.LXControl.Parallel
{
    /// <summary>
    /// LX control class using an inpout32 parallel port driver to control the port
    /// </summary>
    public class ParallelLXControl : ILXControl, IDisposable
    {
        /// <summary>
        /// Every read and write in this class goes to this single fixed port address.
        /// </summary>
        private const short PortAddress = 0x378;

        /// <summary>
        /// Private class containing p/invokes for inpout32.dll
        /// </summary>
        private static class NativeMethods
        {
            /// <summary>
            /// Determines whether [is in page out driver open].
            /// </summary>
            /// <returns></returns>
            [DllImport("inpout32.dll")]
            public static extern uint IsInpOutDriverOpen();

            /// <summary>Out32s the specified port address.</summary>
            /// <param name="PortAddress">The port address.</param>
            /// <param name="Data">The data.</param>
            [DllImport("inpout32.dll")]
            public static extern void Out32(short PortAddress, short Data);

            /// <summary>Inp32s the specified port address.</summary>
            /// <param name="PortAddress">The port address.</param>
            [DllImport("inpout32.dll")]
            public static extern short Inp32(short PortAddress);

            [DllImport("inpout32.dll")]
            public static extern void DlPortWritePortUshort(Int16 PortAddress, UInt16 Data);

            [DllImport("inpout32.dll")]
            public static extern UInt16 DlPortReadPortUshort(Int16 PortAddress);

            [DllImport("inpout32.dll")]
            public static extern void DlPortWritePortUlong(Int32 PortAddress, UInt32 Data);

            [DllImport("inpout32.dll")]
            public static extern UInt32 DlPortReadPortUlong(Int32 PortAddress);
        }

        /// <summary>
        /// Check whether this interface type is available.
        /// </summary>
        /// <returns>Whether or not this interface is configured and available on this system</returns>
        public bool IsAvailable()
        {
            // If inpout32.dll cannot be loaded or lacks the export, the P/Invoke call throws; that
            // is logged and reported as unavailable rather than propagated.
            try
            {
                bool driverOpen = NativeMethods.IsInpOutDriverOpen() != 0;
                Logger.Info($"Queried for Parallel port driver availability : {driverOpen}");
                return driverOpen;
            }
            catch (Exception ex)
            {
                Logger.Error(ex, "Querying for parallel port driver availability", null, true);
                return false;
            }
        }

        /// <summary>
        /// Open this interface.
        /// </summary>
        /// <returns>
        /// Whether or not the interface was successfully opened.
        /// </returns>
        public bool Open()
        {
            // Open does no setup; the port is accessed directly on each SetBit call.
            return true;
        }

        /// <summary>
        /// Close this interface.
        /// </summary>
        public void Close()
        {
        }

        /// <summary>
        /// The LX control configuration.
        /// </summary>
        private ParallelLXConfig _config = new ParallelLXConfig();

        /// <summary>
        /// Whether this interface can control its guide camera's shutter or not.
        /// </summary>
        /// <returns>
        /// True if the guide camera's shutter can be controlled, false if not.
        /// </returns>
        public bool CanControlShutter()
        {
            return _config.ShutterControlBit != DataBits.None;
        }

        /// <summary>
        /// Set the guide camera's shutter status.
        /// </summary>
        /// <param name="holdOpen">
        /// True to hold the shutter open, false to allow it to close.
        /// </param>
        public void ControlShutter(bool holdOpen)
        {
            // The XOR applies the inversion: holdOpen true drives the pin high, or low when
            // InvertShutterControl is set.
            SetBit(_config.ShutterControlBit, holdOpen ^ _config.InvertShutterControl);
        }

        /// <summary>
        /// Whether this interface can turn the amplifier off or not.
        /// </summary>
        /// <returns>
        /// True if the amplifier can be switched off, false if not.
        /// </returns>
        public bool CanTurnAmpOff()
        {
            return _config.AmpControlBit != DataBits.None;
        }

        /// <summary>
        /// Switch the amplifier off.
        /// </summary>
        /// <param name="enable">
        /// True to enable the amplifier, false to switch it off.
        /// </param>
        public void TurnAmpOff(bool enable)
        {
             // Same XOR rule as the shutter: enable true sets the pin high unless InvertAmpControl
             // is set.
             SetBit(_config.AmpControlBit, enable ^ _config.InvertAmpControl);
        }

        /// <summary>
        /// Whether or not this interface can take exposures of a configurable length or not.
        /// </summary>
        /// <returns>True if long exposures can be controlled, false if not.</returns>
        public bool CanTakeLongExposures()
        {
            return _config.ExposureControlBit != DataBits.None;
        }

        /// <summary>
        /// Set the interface to start taking a guide exposure.
        /// </summary>
        public void StartExposure()
        {
            // Starting an exposure drives the pin low by default and high when inverted;
            // StopExposure always writes the opposite level.
            SetBit(_config.ExposureControlBit, _config.InvertExposureControl);
        }

        /// <summary>
        /// Set the interface to stop taking a guide exposure.
        /// </summary>
        public void StopExposure()
        {
            SetBit(_config.ExposureControlBit, !_config.InvertExposureControl);
        }

        /// <summary>
        /// Opens a configuration dialog box for the driver.
        /// </summary>
        /// <param name="parentWindow">The parent window which owns this dialog box.</param>
        /// <returns>Whether the user has chosen to accept the configuration settings from this dialog or not.</returns>
        public bool DoConfigControl(System.Windows.Forms.IWin32Window parentWindow)
        {
            // The dialog edits a clone and copies into this same _config instance only on OK, so
            // cancelling leaves the settings unchanged.
            ParallelLXConfigControl lxControlConfigControl = new ParallelLXConfigControl(_config);
            return lxControlConfigControl.ShowDialog(parentWindow) == System.Windows.Forms.DialogResult.OK;
        }

        /// <summary>
        /// Gets the serialized config for this interface.
        /// </summary>
        /// <returns>A String containing the serialized configuration settings for this driver.</returns>
        public string GetConfig()
        {
            return _config.Serialize();
        }

        /// <summary>
        /// Loads a previously serialized configuration for this interface.
        /// </summary>
        /// <param name="config">The string serialized configuration data.</param>
        public void LoadConfig(string config)
        {
            // Null or empty text means nothing was saved; the defaults leave every Can* query
            // false.
            if (String.IsNullOrEmpty(config))
            {
                _config = new ParallelLXConfig();
                return; // No saved config
            }
            // Malformed XML makes Deserialize throw before the assignment, leaving the previous
            // _config in place.
            XmlSerializer xmlSerializer = new XmlSerializer(typeof(ParallelLXConfig));
            using (StringReader textReader = new StringReader(config))
            {
                _config = (ParallelLXConfig)xmlSerializer.Deserialize(textReader);
            }

            // Keeps _config non-null, since the Can* and control methods dereference it without
            // checks.
            if (_config == null)
            {
                _config = new ParallelLXConfig(); // Something went wrong...
            }
        }

        /// <summary>
        /// The description of this LX interface type.
        /// </summary>
        /// <value><c>A short description of this instance.</c></value>
        public string Description
        {
            get { return "Parallel LX Configuration ..."; }
        }

        /// <summary>
        /// The system unique type identifier for this driver.
        /// </summary>
        /// <value>
        /// A string containing this interfaces unique type name.
        /// </value>
        public string TypeID
        {
            get { return "ParallelLXControl"; }
        }

        /// <summary>
        /// Disposes of this object.
        /// </summary>
        public void Dispose()
        {
        }

        /// <summary>
        /// Set a bit in the parallel port
        /// </summary>
        /// <param name="bit">The bit index (0-7)</param>
        /// <param name="value">The bit value</param>
        private void SetBit(DataBits bit, bool value)
        {
            // Read the current value on the port
            short oldVal = NativeMethods.Inp32(PortAddress);
            // Create a value with the bit we want set
            int bitVal = (1 << (int)bit);
            // Now update the bit
            int outVal = oldVal;
            // Read-modify-write keeps the other data pins as they were. Example: the port reads
            // 0x05; setting Data1 (bitVal 2) writes 0x07, while clearing Data0 (bitVal 1) writes
            // 0x04.
            if (value)
                outVal |= bitVal;
            else
                outVal &= ~bitVal;

            // Write it back
            NativeMethods.Out32(PortAddress, (short)outVal);
        }
    }
}
