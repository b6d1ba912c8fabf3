/*
 * Pier side of a mount; Unknown is -1, so an unassigned value reads as EastSideLookingWest, not
 * Unknown.
 */
namespace RenreVia.Base.Interfaces
{
    public enum SideOfPier
    {
        Unknown = -1,
        EastSideLookingWest = 0,
        WestSideLookingEast = 1
    }
}
