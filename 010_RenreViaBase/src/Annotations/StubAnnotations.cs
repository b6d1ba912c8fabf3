/*
 * Flag and plain enums in the annotations namespace, with compiler warnings suppressed for the
 * region; several flag members are unions of others.
 */
using System;
using System.Diagnostics.CodeAnalysis;
// ReSharper disable UnusedParameter.Local
#pragma warning disable 1591
#pragma warning disable 612
#pragma warning disable 419

#region ReSharper stubs for Rider
namespace RenreVia.Base.Annotations
{
    [Flags]
    public enum ImplicitUseKindFlags
    {
        /// <summary>
        /// Default is 7, the union of Access (1), Assign (2) and
        /// InstantiatedWithFixedConstructorSignature (4), leaving out
        /// InstantiatedNoFixedConstructorSignature (8).
        /// </summary>
        Default = 7,
        Access = 1,
        Assign = 2,
        InstantiatedWithFixedConstructorSignature = 4,
        InstantiatedNoFixedConstructorSignature = 8
    }

    [Flags]
    public enum ImplicitUseTargetFlags
    {
        Default = 1,
        Itself = 1,
        Members = 2,
        /// <summary>
        /// WithMembers is 3, Itself (1) combined with Members (2).
        /// </summary>
        WithMembers = 3
    }

    public enum AssertionConditionType
    {
        IS_TRUE,
        IS_FALSE,
        IS_NULL,
        IS_NOT_NULL
    }

    [Flags]
    public enum CollectionAccessType
    {
        None = 0,
        Read = 1,
        ModifyExistingContent = 2,
        /// <summary>
        /// UpdatedContent is 6: the ModifyExistingContent bit (2) plus bit 4, which no member names
        /// alone.
        /// </summary>
        UpdatedContent = 6
    }
}
#pragma warning restore 1591
#endregion
