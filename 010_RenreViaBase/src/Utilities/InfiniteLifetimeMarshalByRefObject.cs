/*
 * Remote object whose null lifetime lease keeps it alive without expiring.
 */
using System;

// ReSharper disable once CheckNamespace
namespace RenreVia.Base.Utilities
{
    public class InfiniteLifetimeMarshalByRefObject : MarshalByRefObject
    {
        override public object InitializeLifetimeService()
        {
            return null;
        }
    }
}
