namespace IxneNor.CBus.Models;

/// <summary>
/// Defines the <see cref="RelayChannelCountExtensions"/>
/// </summary>
public static class RelayChannelCountExtensions
{
    #region Methods

    /// <summary>
    /// The ToDisplayString
    /// </summary>
    /// <param name="count">The count<see cref="RelayChannelCount"/></param>
    /// <returns>The <see cref="string"/></returns>
    public static string ToDisplayString(this RelayChannelCount count)
    {
        // Any value other than the three named members, including an integer cast to the enum,
        // gives "Unknown" instead of throwing.
        switch (count)
        {
            case RelayChannelCount.FourChannel:
                return "4 Channel";

            case RelayChannelCount.EightChannel:
                return "8 Channel";

            case RelayChannelCount.SixteenChannel:
                return "16 Channel";

            default:
                return "Unknown";
        }
    }

    /// <summary>
    /// The ToUpperDisplayString
    /// </summary>
    /// <param name="count">The count<see cref="RelayChannelCount"/></param>
    /// <returns>The <see cref="string"/></returns>
    public static string ToUpperDisplayString(this RelayChannelCount count) => count.ToDisplayString().ToUpper();

    #endregion
}
