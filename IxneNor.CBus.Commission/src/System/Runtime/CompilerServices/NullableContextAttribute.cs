/*
 * Defines an internal attribute holding one nullability flag byte, applicable once to a class,
 * struct, method, interface or delegate, and not inherited by derived types.
 */
#nullable enable annotations
namespace System.Runtime.CompilerServices
{
    using System;

    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Struct | AttributeTargets.Method | AttributeTargets.Interface | AttributeTargets.Delegate, AllowMultiple = false, Inherited = false)]
    internal sealed class NullableContextAttribute : Attribute
    {
        public readonly byte Flag;

        public NullableContextAttribute(byte flag) => this.Flag = flag;
    }
} // Namespace: System.Runtime.CompilerServices
#pragma warning restore 1591
