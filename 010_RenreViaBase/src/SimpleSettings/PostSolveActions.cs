namespace RenreVia.Base.SimpleSettings
{
    /// <summary>
    /// What happens after a plate solve succeeds: nothing, sync the mount to the solved position,
    /// or sync and then slew back to the target.
    /// </summary>
    public enum PostSolveActions
    {
        None,
        Sync,
        SyncAndRecenter
    }
}
