/*
 * Enumerates four beta version identifiers; their values follow declaration order from zero.
 */
using System.Windows;
using RenreVia.Base.PropertyControls;

namespace RenreVia.Base
{
    public enum BetaVersionId
    {
        Beta2_10,
        Beta3_1,
        Beta3_2,
        Beta4_0,
    }
}
