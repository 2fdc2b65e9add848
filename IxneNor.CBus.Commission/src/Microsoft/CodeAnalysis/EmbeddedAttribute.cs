/*
 * An empty, sealed, internal attribute that only tags what it marks.
 */
using System;

namespace Microsoft.CodeAnalysis
{
    internal sealed class EmbeddedAttribute : Attribute
    {
    }
}
