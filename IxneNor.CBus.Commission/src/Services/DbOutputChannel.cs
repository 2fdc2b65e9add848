/*
 * A value type grouping an output channel's index, tag name and address, all held as strings and
 * copied on assignment.
 */
namespace IxneNor.CBus.Commission.Services
{
    internal struct DbOutputChannel
    {
        internal string index;
        internal string TagName;
        internal string Address;
    }
}
