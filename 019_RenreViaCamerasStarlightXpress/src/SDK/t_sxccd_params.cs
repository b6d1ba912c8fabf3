using System;
using System.Runtime.InteropServices;

namespace RenreVia.Cameras.StarlightXpress.SDK
{
    /// <summary>
    /// Field order and types must match the driver's C struct exactly, because
    /// Marshal.PtrToStructure copies the fields sequentially.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct t_sxccd_params
    {
        public UInt16 hfront_porch;  /* number of columns in the horizontal front porch # */
        public UInt16 hback_porch;  /* number of columns in the horizontal back porch region # */
        public UInt16 width;  /* number of pixels in x direction */

        public UInt16 vfront_porch;  /* number of rows in the horizontal front porch # */
        public UInt16 vback_porch;  /* number of rows in the vertical back porch region # */
        public UInt16 height;  /* number of pixels in y direction */

        public float pix_width;  /* pixel width in microns # */
        public float pix_height;  /*  pixel height in microns # */
        public UInt16 color_matrix;  /* matrix type (0=Mono, 1=Bayer etc) # */
        public byte bits_per_pixel;  /* data format # */
        public byte num_serial_ports;  /* number of serial ports 1-9 # */
        /// <summary>
        /// Bit flags decoded in readInfoPack: 1 = STAR2000, 4 = EEPROM, 8 = guider, 16 = cooler, 32
        /// = shutter.
        /// </summary>
        public byte extra_caps;  /* bit set returns on cams with extra capabilities # */
        public byte vclk_delay;  /* audio detect port VCLK delay line setting # */
    };
}
