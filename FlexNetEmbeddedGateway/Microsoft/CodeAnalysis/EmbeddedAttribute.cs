/*
 * Empty marker attribute for classes, interfaces, structs, delegates and enums; both nullable
 * attributes here carry it.
 */
using System;

namespace Microsoft.CodeAnalysis
{
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Interface | AttributeTargets.Struct | AttributeTargets.Delegate | AttributeTargets.Enum)]
    internal sealed class EmbeddedAttribute : Attribute
    {
    }
}
