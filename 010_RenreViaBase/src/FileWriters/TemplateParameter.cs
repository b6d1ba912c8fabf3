/*
 * Keys for values a file writer's name template can insert, covering time, device, exposure and
 * stacking details; DateTime is 0.
 */
namespace RenreVia.Base.FileWriters
{
    public enum TemplateParameter
    {
        DateTime,
        TargetName,
        Camera,
        Filter,
        Extension,
        Date,
        Time,
        Index,
        FrameTime,
        BitDepth,
        StackedFrames,
        TotalExposure,
        AutoSave,
        FrameDate,
        Exposure,
        Gain,
        Temperature,
        BlackLevel,
        FrameType,
        SubExposure
    }
}
