namespace RenreVia.Base.SimpleSettings
{
    /// <summary>
    /// How a focuser move makes up for backlash: not at all, by adding BacklashAmount when the
    /// direction changes, or by overshooting by OvershootAmount and coming back.
    /// </summary>
    public enum BacklashCompensationType
    {
        None,
        Fixed,
        Overshoot
    }
}
