namespace IxneNor.CBus.Models
{
    /// <summary>
    /// Hardware variant list. Unknown is 0, so it is the default value.
    /// </summary>
    public enum EdltVariant
    {
        Unknown,
        StellarisPCI,
        TivaPCI,
        TivaNCC
    }
}
