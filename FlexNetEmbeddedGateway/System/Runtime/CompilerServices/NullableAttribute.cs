/*
 * Defines two attributes that carry nullability flags as bytes. NullableAttribute holds one flag
 * per type position, while NullableContextAttribute holds a single flag for a whole class, struct,
 * method, interface or delegate. Neither can be repeated on one target, and neither is inherited.
 */
using System;

namespace System.Runtime.CompilerServices
{
    [AttributeUsage(
        AttributeTargets.Class
        | AttributeTargets.Property
        | AttributeTargets.Field
        | AttributeTargets.Event
        | AttributeTargets.Parameter
        | AttributeTargets.ReturnValue
        | AttributeTargets.GenericParameter, AllowMultiple = false, Inherited = false)]
    [Microsoft.CodeAnalysis.Embedded]
    internal sealed class NullableAttribute : Attribute
    {
        /// <summary>
        /// The single-byte constructor wraps its flag in a one-element array.
        /// </summary>
        public readonly byte[] NullableFlags;

        public NullableAttribute(byte FlagArg)
        {
            NullableFlags = new byte[1] { FlagArg };
        }

        public NullableAttribute(byte[] FlagsArg)
        {
            // Stores the caller's array as given, without copying it.
            NullableFlags = FlagsArg;
        }
    }

    [AttributeUsage(AttributeTargets.Class
        | AttributeTargets.Struct
        | AttributeTargets.Method
        | AttributeTargets.Interface
        | AttributeTargets.Delegate, AllowMultiple = false, Inherited = false)]
    [Microsoft.CodeAnalysis.Embedded]

    internal sealed class NullableContextAttribute : Attribute
    {
        public readonly byte Flag;

        public NullableContextAttribute(byte FlagArg)
        {
            Flag = FlagArg;
        }
    }

}
