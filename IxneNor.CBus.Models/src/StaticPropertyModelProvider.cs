namespace IxneNor.CBus.Models;

using ReactiveUI;

/// <summary>
/// Defines the <see cref="StaticPropertyModelProvider{TViewModel, TTargetType}" />
/// </summary>
/// <typeparam name="TViewModel">.</typeparam>
/// <typeparam name="TTargetType">.</typeparam>
public class StaticPropertyModelProvider<TViewModel, TTargetType> : IPropertyModelProvider<TViewModel, TTargetType> where TTargetType : class where TViewModel : ReactiveObject
{
    #region Fields

    /// <summary>
    /// Defines the device
    /// </summary>
    private readonly TTargetType device;

    /// <summary>
    /// Defines the vm
    /// </summary>
    private readonly TViewModel vm;

    #endregion

    #region Constructors

    /// <summary>
    /// Initializes a new instance of the <see cref="StaticPropertyModelProvider{TViewModel, TTargetType}"/> class.
    /// </summary>
    /// <param name="vm">The vm<see cref="TViewModel"/></param>
    /// <param name="device">The device<see cref="TTargetType"/></param>
    public StaticPropertyModelProvider(TViewModel vm, TTargetType device)
    {
        // Both references are stored as given, with no null check. The two properties return them
        // unchanged for the provider's lifetime.
        this.vm = vm;
        this.device = device;
    }

    #endregion

    #region Properties

    /// <summary>
    /// Gets the PropertyModelTarget
    /// </summary>
    public TTargetType PropertyModelTarget => device;

    /// <summary>
    /// Gets the PropertyModelValue
    /// </summary>
    public TViewModel PropertyModelValue => vm;

    #endregion
}
