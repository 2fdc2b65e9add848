/*
 * Enumerates nested signatures lazily and depth first, yielding those whose Kind shares at least
 * one flag with the requested kind.
 */
using System.Collections.Generic;

namespace AuthenticodeExaminer
{
    internal static class SignatureExtensions
    {
        /// <summary>
        /// A child that matches is yielded and always searched further; a child that does not match
        /// is searched only when deep is true. Example: a root has a non-matching child B, and B
        /// has a matching child C; with deep false nothing is yielded, with deep true C is yielded.
        /// </summary>
        internal static IEnumerable<ICmsSignature> VisitAll(this ICmsSignature signature, SignatureKind kind, bool deep)
        {
            // Visit all the nested children of this signature.
            foreach (ICmsSignature nested in signature.GetNestedSignatures())
            {
                if ((nested.Kind & kind) > 0)
                {
                    yield return nested;

                    // Visit any of its children.
                    foreach (ICmsSignature nestVisit in nested.VisitAll(kind, deep))
                    {
                        yield return nestVisit;
                    }
                }
                else if (deep)
                {
                    // Even if it doesn't match the kind criterion:
                    // Go deep and visit any of its children.
                    foreach (ICmsSignature nestVisit in nested.VisitAll(kind, true))
                    {
                        yield return nestVisit;
                    }
                }
            }
        }

        internal static IEnumerable<ICmsSignature> VisitAll(this IReadOnlyList<ICmsSignature> signatures, SignatureKind kind, bool deep)
        {
            foreach (ICmsSignature signature in signatures)
            {
                if ((signature.Kind & kind) > 0)
                {
                    yield return signature;
                }

                // The root's nested signatures are visited whether or not the root itself matched.
                foreach (ICmsSignature nested in signature.VisitAll(kind, deep))
                {
                    yield return nested;
                }
            }
        }
    }
}
