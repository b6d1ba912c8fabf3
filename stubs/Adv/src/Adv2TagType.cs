// Stands in for Adv (the ADV video recorder library, AdvLib), not served on NuGet: the value types of a status tag.

namespace Adv
{
    public enum Adv2TagType
    {
        TypeUInt8,
        TypeInt16,
        TypeInt32,
        TypeInt64,
        TypeDouble,
        TypeString
    }
}
