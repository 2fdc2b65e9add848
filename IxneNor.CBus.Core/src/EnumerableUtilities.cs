/*
 * Lazily yields min, then min + step and so on, up to and including max: (0, 10, 5) gives 0, 5,
 * 10.
 */
using System.Collections.Generic;

namespace IxneNor.CBus.Core
{
    public static class EnumerableUtilities
    {
        public static IEnumerable<int> Range(int min, int max, int step)
        {
            for (int i = min; i <= max; i = i + step)
                yield return i;
        }
    }
}
