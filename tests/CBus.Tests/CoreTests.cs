/*
 * Checks two CBus.Core helpers: picking a name that is not in a set of taken names, and converting
 * levels between C-Bus and DALI in both directions.
 */
using IxneNor.CBus.Core;
using IxneNor.CBus.Core.Classes;
using Xunit;

namespace CBus.Tests;

public class CoreTests
{
    [Fact]
    public void UniqueNameAddsCounterToBaseName()
    {
        var names = new HashSet<string> { "Hall 12", "Hall 12 (1)" };
        // Both "Hall 12" and "Hall 12 (1)" are taken, so the counter moves on to (2).
        Assert.Equal("Hall 12 (2)", CBusUtilities.GetOrCreateUniqueName(12, "Hall ", names));
        // A blank base name gives the number alone, while a null one gives an empty string.
        Assert.Equal("12", CBusUtilities.GetOrCreateUniqueName(12, "  ", names));
        Assert.Equal(string.Empty, CBusUtilities.GetOrCreateUniqueName(12, null, names));
    }

    [Fact]
    public void DaliAndCbusLevelsMapBothWays()
    {
        Assert.Equal(0, DaliLevelHelper.CbusLevelToDaliLevel(1, 254, 0));
        Assert.Equal(1, DaliLevelHelper.CbusLevelToDaliLevel(1, 254, 1));
        Assert.Equal(128, DaliLevelHelper.CbusLevelToDaliLevel(1, 254, 128));
        Assert.Equal(254, DaliLevelHelper.CbusLevelToDaliLevel(1, 254, 255));
        Assert.Equal(3, DaliLevelHelper.DaliLevelToCbusLevel(1, 254, 3));
        Assert.Equal(255, DaliLevelHelper.DaliLevelToCbusLevel(100, 100, 50));
    }
}
