/*
 * Returns baseName unchanged if the set does not contain it. Otherwise it returns the first free
 * "baseName(n)" with no space before the bracket, trying n from 1 up to 32766. It returns an empty
 * string for null arguments or when every candidate is taken. The set itself is never changed.
 */
using System.Collections.Generic;

namespace IxneNor.CBus.Core
{
    public static class DaliUtilities
    {
        public static string GetOrCreateUniqueName(string baseName, ISet<string> existingNames)
        {
            if (baseName == null || existingNames == null)
            {
                return string.Empty;
            }

            var nameToUse = baseName;
            for (int counter = 1; counter < short.MaxValue; counter++)
            {
                if (existingNames?.Contains(nameToUse) ?? false)
                {
                    nameToUse = $"{baseName}({counter})";
                }
                else
                {
                    return nameToUse;
                }
            }

            return string.Empty;
        }
    }
}
