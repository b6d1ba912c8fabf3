/*
 * Defines the enumerations that the camera wrapper passes to, or casts from, the driver: baud
 * rate, resolution mode, frame speed, guide direction, sensor model and pixel data width. Several
 * enums add alias members that share the value of an earlier member, so the two names compare
 * equal and either can be passed.
 */
namespace LorneLor {
    /// <summary>
    /// Byte-backed because InitUart looks up the driver's InitUart by a byte parameter, so the five
    /// rates go over as 0 to 4.
    /// </summary>
    public enum ENUM_BAUD_RATE : byte
    {
        BAUD_RATE_9600 = 0,
        BAUD_RATE_19200 = 1,
        BAUD_RATE_38400 = 2,
        BAUD_RATE_57600 = 3,
        BAUD_RATE_115200 = 4
    }
    
    public enum ENUM_RESOLUTION : byte
    {
        RESOLUTION_FULL = 0,
        RESOLUTION_ROI = 1,
        RESOLUTION_BIN = 2,
        // The names RenreVia.Cameras.BriroBex uses for the same modes.
        ENUM_RESOLUTION_MAX = RESOLUTION_FULL,
        ENUM_RESOLUTION_ROI = RESOLUTION_ROI,
        ENUM_RESOLUTION_2 = RESOLUTION_BIN,
        Ultra_High = RESOLUTION_ROI
    }
    
    public enum ENUM_FRAME_SPEED : byte
    {
        FRAME_SPEED_LOW = 0,
        FRAME_SPEED_NORMAL = 1,
        FRAME_SPEED_HIGH = 2,
        /// <summary>
        /// FRAME_SPEED_TEST sits at 5, outside the 0 to 2 run; GrabFrame treats every speed except
        /// FRAME_SPEED_HIGH as 16-bit.
        /// </summary>
        FRAME_SPEED_TEST = 5,
        // The names RenreVia.Cameras.BriroBex uses: the pixel clock divider; the high speed
        // (no divider) is the one whose frames come as 8-bit data.
        DIV_1 = FRAME_SPEED_HIGH,
        V2 = FRAME_SPEED_HIGH,
        DIV_2 = FRAME_SPEED_NORMAL,
        DIV_10 = FRAME_SPEED_LOW
    }
    
    public enum ENUM_DIRECTION : byte
    {
        /// <summary>
        /// The values are not in compass order, so map directions by member name and do no
        /// arithmetic on them.
        /// </summary>
        DIRECTION_NONE = 15,
        DIRECTION_NORTH = 13,
        DIRECTION_NORTHWEST = 5,
        DIRECTION_WEST = 7,
        DIRECTION_SOUTHWEST = 3,
        DIRECTION_SOUTH = 11,
        DIRECTION_SOUTHEAST = 10,
        DIRECTION_EAST = 14,
        DIRECTION_NORTHEAST = 12
    }

    /// <summary>
    /// Int-backed, unlike the byte enums above. After SENSOR_ID_NONE at -1 the members count up
    /// from 0, so SENSOR_ID_MT9M034M is 13, and SENSOR_ID_IMX185 jumps to 16, leaving 14 and 15
    /// unused.
    /// </summary>
    public enum ENUM_SENDOR_ID
    {
        SENSOR_ID_NONE = -1,
        SENSOR_ID_ICX618AL,
        SENSOR_ID_ICX098BQ,
        SENSOR_ID_ICX204AK,
        SENSOR_ID_ICX445AL,
        SENSOR_ID_ICX445AQ,
        SENSOR_ID_ICX098BLE,
        SENSOR_ID_ICX204AL,
        SENSOR_ID_ICX205AK,
        SENSOR_ID_ICX205AL,
        SENSOR_ID_ICX674ALA,
        SENSOR_ID_ICX265ALA,
        SENSOR_ID_MT9M001,
        SENSOR_ID_MT9M034,
        SENSOR_ID_MT9M034M,
        SENSOR_ID_IMX185=16
    }

    /// <summary>
    /// SetDataWide casts to byte before passing, so DATA_WIDTH_8 is sent as 0 and DATA_WIDTH_12 as
    /// 1.
    /// </summary>
    public enum  ENUM_DATA_WIDTH
    {
        DATA_WIDTH_8,//8bits/pixel
        DATA_WIDTH_12,//12bits/pixel
        ENUM_DATA_WIDTH_8 = DATA_WIDTH_8,
        ENUM_DATA_WIDTH_12 = DATA_WIDTH_12
    }
}
