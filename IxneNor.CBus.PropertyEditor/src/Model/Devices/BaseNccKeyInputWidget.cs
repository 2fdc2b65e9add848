/*
 * Models one widget of a key-input device in the property grid. The constructor runs the subclass
 * hooks: default bucket values, widget type for the display name, and the list of valid key
 * functions. It also wires every property change to mark the parent device as modified. Raw
 * settings travel as an int array that is cloned on the way in and out, so callers and the widget
 * never share one array. Subscriptions live in `_modelDisposable` and `Activator` until
 * `Dispose(true)` releases them.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.Reactive.Disposables;
using NLog;
using ReactiveUI;
using IxneNor.CBus.Core;
using IxneNor.CBus.Language;
using IxneNor.CBus.PropertyEditor.Editors;
using System.Collections.ObjectModel;
using DynamicData;
using DynamicData.Binding;

namespace IxneNor.CBus.PropertyEditor.Model.Devices;

public abstract class BaseNccKeyInputWidget : BasePropertyEditorObject, IActivatableViewModel, IDisposable
{
    [Browsable(false)]
    public abstract NccKeyInputWidgetType ClassWidgetType { get; }

    [Browsable(false)]
    public ViewModelActivator Activator { get; } = new();

    /// <summary>
    /// Created on first use by `Log` and cleared on dispose; `Log` builds a new one if it is read
    /// again afterwards.
    /// </summary>
    private Logger? _logger;
    private bool _disposedValue;
    /// <summary>
    /// Holds subscriptions that live as long as the model itself, such as the property-changed hook
    /// added in the constructor.
    /// </summary>
    protected readonly CompositeDisposable _modelDisposable;
    private readonly int _widgetIndex;

    private readonly BasePropertyEditorObject _parentDevice;

    private int _indicatorOnColour = 1;
    private int _indicatorOffColour = 0;

    private int restoreLevel;

    private readonly List<KeyValueSelectionPair> restoreLevels;

    private NccKeyInputWidgetCustomFunctionType _keyFunction = NccKeyInputWidgetCustomFunctionType.Invalid;

    [Browsable(false)]
    public abstract ReadOnlyCollection<NccKeyInputWidgetCustomFunctionType> ValidKeyFunctions { get; }

    /// <summary>
    /// Filled once in the constructor from `ValidKeyFunctions`. The same instance is handed to the
    /// grid and to `GetValidKeyFunctionDisplayList`, so any change to it shows in both.
    /// </summary>
    private readonly List<NccKeyInputWidgetFunctionKeyValueSelectionPair> validKeyFunctionDisplayList = new ();

    /// <summary>
    /// Starts as 14 zeros until `PopulateBucketWithDefault` or `InitialiseFromBucket` replaces or
    /// fills it.
    /// </summary>
    [Browsable(false)]
    public int[] InitialWidgetPropertyStructBucket { get; set; } = new int[14];

    public BaseNccKeyInputWidget(int widgetIndex, BasePropertyEditorObject parentDevice)
    {
        Log.Trace("Entered BaseNccKeyInputWidget");
        _modelDisposable = new CompositeDisposable();
        _widgetIndex = widgetIndex;
        _parentDevice = parentDevice;

        // This is an abstract call made from the base constructor, so the override runs before the
        // subclass constructor body.
        PopulateBucketWithDefault();

        // `widgetIndex` is zero-based but shown one-based. For example, index 0 inserts "1 - "
        // followed by the widget type into the localised format.
        DisplayName = string.Format(Language.PropertyEditor.KeyInputUnit_WidgetX, $"{widgetIndex + 1} - {ClassWidgetType}");
        InitialiseValidKeyFunctionDisplayOptions();

        // Built per instance and offered as the standard values for `RestoreLevel`.
        restoreLevels = ComboBoxItemsHelper.MakePercentageOptions(EnumerableUtilities.Range(0, 100, 1), false);


        this.WhenActivated(ViewActivated);

        // Any raised property change, from this class or a subclass, flags the parent device as
        // modified. The subscription ends when `_modelDisposable` is disposed.
        this.WhenAnyPropertyChanged().Subscribe(x => x.SetIsModified()).DisposeWith(_modelDisposable);

        Log.Trace("Exited BaseNccKeyInputWidget");
    }

    public override string ToString()
    {
        return string.Empty;
    }

    /// <summary>
    /// The widget keeps no modified flag of its own. It raises `IsModified` on the parent device so
    /// the device re-reads its own state.
    /// </summary>
    protected override void SetIsModified()
    {
        _parentDevice.RaisePropertyChanged(nameof(IsModified));
    }

    public override bool GetPropertyHasStandardValues(string propertyname)
    {
        switch (propertyname)
        {
            case nameof(KeyFunction):
            case nameof(RestoreLevel):
                return true;
            default:
                return base.GetPropertyHasStandardValues(propertyname);
        }
    }

    /// <summary>
    /// Returns the stored lists themselves, not copies.
    /// </summary>
    public override IEnumerable<object> GetStandardValuesForProperty(string propertyname)
    {
        switch (propertyname)
        {
            case nameof(KeyFunction):
                return validKeyFunctionDisplayList;
            case nameof(RestoreLevel):
                return restoreLevels;
            default:
                return base.GetStandardValuesForProperty(propertyname);
        }
    }

    protected abstract void PopulateBucketWithDefault();

    [Browsable(false)]
    public int WidgetIndex => _widgetIndex;

    [Browsable(false)]
    [Display(
        Name = "KeyInputUnit_Function",
        Description = "KeyInputUnit_FunctionDescription",
        ResourceType = typeof(Language.PropertyEditor),
        Order = 0)]
    [Editor(typeof(CustomComboBoxPropertyEditor), typeof(ActiproSoftware.Windows.Controls.Grids.PropertyEditors.PropertyEditor))]
    public NccKeyInputWidgetCustomFunctionType KeyFunction
    {
        get => _keyFunction;
        set => this.RaiseAndSetIfChanged(ref _keyFunction, value);
    }

    [Browsable(true)]
    [Display(
        Name = "WidgetType_RestoreLevel",
        Description = "WidgetType_RestoreLevel",
        ResourceType = typeof(Language.PropertyEditor),
        Order = 40)]
    [Info(typeof(Language.PropertyEditor), "WidgetType_RestoreLevelInfo")]
    [Editor(typeof(CustomComboBoxPropertyEditor), typeof(ActiproSoftware.Windows.Controls.Grids.PropertyEditors.PropertyEditor))]
    public int RestoreLevel
    {
        get => restoreLevel;
        set => this.SetPropertyIfChanged(ref restoreLevel, value);
    }

    [Browsable(false)]
    public int IndicatorOnColour
    {
        get => _indicatorOnColour;
        set => this.RaiseAndSetIfChanged(ref _indicatorOnColour, value);
    }

    [Browsable(false)]
    public int IndicatorOffColour
    {
        get => _indicatorOffColour;
        set => this.RaiseAndSetIfChanged(ref _indicatorOffColour, value);
    }

    private void InitialiseValidKeyFunctionDisplayOptions()
    {
        foreach (var keyFunction in ValidKeyFunctions)
        {
            var displayValue = NccKeyInputWidgetConstants.ToDisplayNccKeyInputWidgetFunctionType(keyFunction);
            validKeyFunctionDisplayList.Add(new NccKeyInputWidgetFunctionKeyValueSelectionPair() { SelectedValue = keyFunction, DisplayValue = displayValue });
        }
    }

    public List<NccKeyInputWidgetFunctionKeyValueSelectionPair> GetValidKeyFunctionDisplayList()
    {
        return validKeyFunctionDisplayList;
    }

    /// <summary>
    /// Stores a clone, so later changes to the caller's array do not reach this widget.
    /// </summary>
    public virtual void InitialiseFromBucket(int[] widgetSpecificStructBucket)
    {
        InitialWidgetPropertyStructBucket = (int[])widgetSpecificStructBucket.Clone();
    }

    /// <summary>
    /// Copies only the indicator colours and the restore level. `KeyFunction` and the bucket keep
    /// this widget's own values.
    /// </summary>
    public virtual void InitializeFromWidget(BaseNccKeyInputWidget oldWidget)
    {
        IndicatorOnColour = oldWidget.IndicatorOnColour;
        IndicatorOffColour = oldWidget.IndicatorOffColour;
        RestoreLevel = oldWidget.RestoreLevel;
    }

    /// <summary>
    /// Returns a clone, so the caller cannot change the stored bucket through the result.
    /// </summary>
    public virtual int[] SerialiseToBucket()
    {
        return (int[]) InitialWidgetPropertyStructBucket.Clone();
    }

    protected virtual void ViewActivated(CompositeDisposable viewDisposable)
    {
        Log.Trace("Entered ViewActivated");
    }

    #region IDisposable
    /// <summary>
    /// The NLog instance.
    /// </summary>
    [Browsable(false)]
    public Logger Log => _logger ?? (_logger = GetClassLogger());

    /// <summary>
    /// Gets the NLog instance for the class being created using
    /// <see cref="LogManager.GetCurrentClassLogger()"/>.
    /// </summary>
    /// <returns>
    /// The class level <see cref="Logger"/> instance.
    /// </returns>
    public virtual Logger GetClassLogger()
    {
        // Default implementation...
        return LogManager.GetCurrentClassLogger();
    }

    // This code added to correctly implement the disposable pattern.
    protected virtual void Dispose(bool disposing)
    {
        // The flag makes a second call do nothing.
        if (!_disposedValue)
        {
            if (disposing)
            {
                Log.Trace("Entered Dispose");
                Activator.Dispose();
                _modelDisposable.Dispose();
                // If `Log` is read after this, it lazily creates a new logger.
                _logger = null;
            }

            _disposedValue = true;
        }
    }

    /// <summary>
    /// Explicit implementation, so callers reach it only through an `IDisposable` reference. It
    /// always passes `disposing` as true.
    /// </summary>
    void IDisposable.Dispose()
    {
        // Do not change this code. Put cleanup code in Dispose(bool disposing) above.
        Dispose(true);
        GC.SuppressFinalize(this);
    }
    #endregion
}
