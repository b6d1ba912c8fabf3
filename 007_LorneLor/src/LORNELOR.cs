namespace LorneLor
{
    /// <summary>
    /// The i-Nova SDK's native camera object. Opaque here: the managed side only holds a pointer
    /// to it and hands that back to every NativeMethods call.
    /// </summary>
    public struct LORNELOR
    {
    }
}
