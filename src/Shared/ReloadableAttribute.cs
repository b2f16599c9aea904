/*
 * Marker attribute for constructors and methods; it carries no data and has no behaviour of its
 * own.
 */
using System;

namespace Zalvilor.Shared
{
    [AttributeUsage(AttributeTargets.Constructor | AttributeTargets.Method)]
    internal sealed class ReloadableAttribute : Attribute
    {
    }
}
