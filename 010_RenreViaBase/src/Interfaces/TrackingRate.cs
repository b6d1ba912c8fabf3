namespace RenreVia.Base.Interfaces
{
    public enum TrackingRate
    {
        /// <summary>
        /// Off (not tracking) is 0, so a TrackingRate that has not been assigned reads as Off.
        /// </summary>
        Off = 0,
        Sidereal = 1,
        Lunar = 2,
        Solar = 3,
        King = 4,
        Custom = 5,
    }
}
