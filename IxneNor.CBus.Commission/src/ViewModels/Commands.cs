/*
 * Holds, as compile-time string constants, the attribute names used to read and set a channel's
 * dimming mode and its output status. Two are literal here and the rest take their value from
 * CBusConstants.
 */
using IxneNor.CBus.Core;

namespace IxneNor.CBus.Commission.ViewModels;

/// <summary>
/// The C-Gate unit attribute names that ConfirmChannelDimmingModeViewModel reads and sets. Those
/// that CBusConstants holds come from it.
/// </summary>
internal static class Commands
{
    /// <summary>
    /// Only this name and the next are spelled out in this class; each name below them equals the
    /// CBusConstants value of the same name.
    /// </summary>
    public const string DimmerModes = "DimmerModes";
    public const string DimmerModeOverriddenFlags = "DimmerModeOverriddenFlags";
    /// <summary>
    /// A const takes its value when this assembly is compiled, so a changed CBusConstants string
    /// reaches these names only after a rebuild.
    /// </summary>
    public const string ModeOverriddenFlag = CBusConstants.ModeOverriddenFlag;
    public const string ReadOutputChannelStatus = CBusConstants.ReadOutputChannelStatus;
    public const string TestDimmerChannelConduction = CBusConstants.TestDimmerChannelConduction;
    public const string RequestedConduction = CBusConstants.RequestedConduction;
    public const string ActualConduction = CBusConstants.ActualConduction;
    public const string OverTempWindBackActive = CBusConstants.OverTempWindBackActive;
    public const string NoLoadDetected = CBusConstants.NoLoadDetected;
    public const string OverCurrentShutdown = CBusConstants.OverCurrentShutdown;
    public const string ModeError = CBusConstants.ModeError;
    public const string LoadIncompatible = CBusConstants.LoadIncompatible;
    public const string ChannelOffline = CBusConstants.ChannelOffline;
    public const string OverTemperatureShutdown = CBusConstants.OverTemperatureShutdown;
}
