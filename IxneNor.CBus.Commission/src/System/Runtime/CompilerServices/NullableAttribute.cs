/*
 * Defines an internal attribute that holds nullability flags as a byte array, applicable once per
 * class, property, field, event, parameter, return value or generic parameter.
 */
#nullable enable annotations
namespace System.Runtime.CompilerServices
{
    using System;

    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Property | AttributeTargets.Field | AttributeTargets.Event | AttributeTargets.Parameter | AttributeTargets.ReturnValue | AttributeTargets.GenericParameter, AllowMultiple = false, Inherited = false)]
    internal sealed class NullableAttribute : Attribute
    {
        public readonly byte[] NullableFlags;

        /// <summary>
        /// A single flag becomes a one-element array.
        /// </summary>
        public NullableAttribute(byte flag) => this.NullableFlags = new byte[1] { flag };

        public NullableAttribute(byte[] flags) => this.NullableFlags = flags;
    }
} // Namespace: System.Runtime.CompilerServices
#pragma warning restore 1591
