/*
 * Declares NullableContextAttribute and NullableAttribute in System.Runtime.CompilerServices, the
 * namespace and shape C# uses for nullable reference type metadata. Both are internal and sealed,
 * so they stay private to this assembly.
 */
using System;

#pragma warning disable IDE0130

#pragma warning disable CS9113 // Parameter is unread.

namespace System.Runtime.CompilerServices
{
    [AttributeUsage(
        AttributeTargets.Class |
        AttributeTargets.Struct |
        AttributeTargets.Method |
        AttributeTargets.Interface |
        AttributeTargets.Delegate,
        AllowMultiple = false,
        Inherited = false)]
    internal sealed class NullableContextAttribute : Attribute
    {
        /// <summary>
        /// A single byte that applies to the whole declaration it marks.
        /// </summary>
        public readonly byte Flag;

        public NullableContextAttribute(byte i) => Flag = i;
    }

    [AttributeUsage(
        AttributeTargets.Class |
        AttributeTargets.Property |
        AttributeTargets.Field |
        AttributeTargets.Parameter |
        AttributeTargets.ReturnValue |
        AttributeTargets.Event |
        AttributeTargets.GenericParameter,
        AllowMultiple = false,
        Inherited = false)]
    internal sealed class NullableAttribute : Attribute
    {
        /// <summary>
        /// Holds one byte per type position. The single-byte constructor wraps its argument in a
        /// one-element array, while the array constructor stores the given array as is.
        /// </summary>
        public readonly byte[] NullableFlags;

        public NullableAttribute(byte i) => NullableFlags = new[] { i };
        public NullableAttribute(byte[] i) => NullableFlags = i;
    }
}


#pragma warning restore CS9113
#pragma warning restore IDE0130
