/*
 * An interface whose default method fills a format string containing "{0}" with a one-based index,
 * so "Channel {0}" with index 2 gives "Channel 3".
 */
using System;
using System.Linq;

namespace IxneNor.CBus.PropertyEditor
{
    public interface IIndexedDisplayNameSupported
    {
        public string ToDisplayName(string displayNameCore, int itemIndex)
        {
            if (displayNameCore is null)
                throw new ArgumentNullException(nameof(displayNameCore));
            else if (!displayNameCore.Contains("{0}"))
                throw new ArgumentException(nameof(displayNameCore));

            return string.Format(displayNameCore, itemIndex + 1);
        }
    }
}
