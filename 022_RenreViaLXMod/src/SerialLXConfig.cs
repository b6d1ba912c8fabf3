/*
 * Holds which serial line (DTR, RTS or None) drives the exposure, LX and amp signals, whether each
 * signal is inverted, and the port name.
 */
using System;
namespace RenreVia.LXMod
{
  /// <summary>
  /// Stores the config of the LX control using Serial Lines.  Must be XML serializable.
  /// </summary>
  [Serializable]
  public class SerialLXConfig : ICloneable
  {
    public SerialLine ExposureControlLine { get; set; }
    public SerialLine LXControlLine { get; set; }
    public SerialLine AmpControlLine { get; set; }
    public bool InvertExposureControlLine { get; set; }
    public bool InvertLXControlLine { get; set; }
    public bool InvertAmpControlLine { get; set; }
    public string portName { get; set; }
    #region ICloneable Members

    public object Clone()
    {
      // A shallow copy is enough because every property is an enum, a bool or an immutable string.
      return MemberwiseClone();
    }

    #endregion

    internal void ApplyConfig(SerialLXConfig copyConfig)
    {
      // Uses reflection to copy each public property from copyConfig onto this instance, so all of
      // them must keep public getters and setters.
      foreach(var pi in GetType().GetProperties())
      {
        var getmeth = pi.GetGetMethod();
        var setmeth = pi.GetSetMethod();
        var val = getmeth.Invoke(copyConfig, null);
        setmeth.Invoke(this, new object[] { val });
      }
    }
  }
}
