using System.Reactive.Linq;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using DynamicData;
using FluentValidation;
using FluentValidation.Results;
using ReactiveUI;
using IxneNor.CBus.Core;
using IxneNor.CBus.Language;
using IxneNor.CBus.PropertyEditor.Editors;
using ActiproSoftware.Windows.Controls.Grids.PropertyEditors;

namespace IxneNor.CBus.PropertyEditor.Model.Devices;

using PropertyEditor = IxneNor.CBus.Language.PropertyEditor;
using ActiproPropertyEditor = ActiproSoftware.Windows.Controls.Grids.PropertyEditors.PropertyEditor;

/// <summary>
/// class <see cref="NccKeyInputWidgetIndicatorSubSection"/> is a sub PropertyEditor for <see cref="NccKeyInputWidgetKeySection"/>
///     to manage the properties specific to a <see cref="NccIntegrationKeyInputWidget"/> to manage the Indicator assignment
///     for the configured Widget
/// </summary>
public class NccKeyInputWidgetIndicatorSubSection : BasePropertyEditorObject
{
    #region private member variables

    private readonly NccKeyInputWidgetKeySection _keySection;

    private readonly List<KeyValueSelectionPair> _widgetIndexItems = new();

    private readonly ObservableNightlightColoursDataSource _nightlightColoursDataSource;
    private readonly ObservableNightlightColours _nightlightOnColour;
    private readonly ObservableNightlightColours _nightlightOffColour;
    private readonly ObservableAsPropertyHelper<BaseNccKeyInputWidget> _indicatorWidgetHelper;

    /// <summary>
    /// 255 is the reserved index meaning no indicator assignment. It matches the last item added to
    /// the drop-down list and IsNonDefaultWidgetIndex.
    /// </summary>
    private int _indicatorWidgetIndex = 255;

    #endregion

    /// <summary>
    /// Gets a Boolean value indicating whether <paramref name="testIndex"/> is not the reserved default index value
    /// </summary>
    public static bool IsNonDefaultWidgetIndex(int testIndex) => testIndex != 255;

    /// <summary>
    /// Gets the <see cref="BaseNccKeyInputWidget"/> that is the <see cref="IndicatorWidgetIndex"/>
    /// </summary>
    [Browsable(false)]
    private BaseNccKeyInputWidget? IndicatorWidget => _indicatorWidgetHelper?.Value;

    /// <summary>
    /// Builds the drop-down items from the widget cache and keeps the selected widget's on and off
    /// colours in step with the two nightlight colour selectors, in both directions.
    /// </summary>
    public NccKeyInputWidgetIndicatorSubSection(NccKeyInputWidgetKeySection keySection,
                                          IObservableCache<BaseNccKeyInputWidget, int> sourceWidgetCache,
                                          ObservableNightlightColoursDataSource nightlightColoursDataSource)
    {
        // Kept so that SetIsModified can notify the parent section.
        _keySection = keySection;
        _nightlightColoursDataSource = nightlightColoursDataSource;
        _nightlightOnColour = new ObservableNightlightColours(_nightlightColoursDataSource);
        // Changes to either colour selector mark this section as modified, and SetIsModified
        // passes that on to the key section.
        _nightlightOnColour.BindIsModifiedTo(this);
        _nightlightOffColour = new ObservableNightlightColours(_nightlightColoursDataSource);
        _nightlightOffColour.BindIsModifiedTo(this);

        // create the list of items to show in the indicator widget selection drop-down
        sourceWidgetCache.Connect().AutoRefresh()
                                   .Subscribe(_ =>
                                   {
                                       // The list is rebuilt in full on every cache change.
                                       // Clearing first stops the items being added again and
                                       // again.
                                       _widgetIndexItems.Clear();

                                       // There are always 16 widget slots, indices 0 to 15. The
                                       // display text uses i + 1, so index 0 is shown with 1 and
                                       // index 15 with 16.
                                       for (var i = 0; i < 16; i++)
                                       {
                                           // always show the item as a selectable option in the list
                                           var isDisabled = false;
                                           // indicator assignment is not supported for local named variable type
                                           // widgets, so change the IsDisabled field to true if the widget is of
                                           // that type.
                                           var x = sourceWidgetCache.Lookup(i);
                                           // A slot with no widget in the cache stays enabled.
                                           if (x.HasValue)
                                           {
                                               isDisabled = x.Value.ClassWidgetType == NccKeyInputWidgetType.NccLocalNamedVar;
                                           }

                                           _widgetIndexItems.Add(new KeyValueSelectionPair
                                           {
                                               SelectedValue = i,
                                               DisplayValue = string.Format(PropertyEditor.KeyInputUnit_WidgetX, $"{i + 1}"),
                                               IsDisabled = isDisabled
                                           });
                                       }

                                       // lastly add the item that means no indicator assignment should be configured as an
                                       // option in the drop-down
                                       _widgetIndexItems.Add(new KeyValueSelectionPair
                                           {
                                               SelectedValue = 255,
                                               DisplayValue = PropertyEditor.KeyInputUnit_IndicatorAssignmentDefault
                                           });

                                       // check if the previously selected 'Widget' element in the list is currently
                                       // disabled (e.g. was previously enabled but is currently not a supported type)
                                       // and in that case set the selected index to the first widget that is of a
                                       // supported type if there is one, otherwise to the first enabled item in the
                                       // list, or zero if there is none
                                       if (_widgetIndexItems.Any(x => (x.SelectedValue == IndicatorWidgetIndex) && x.IsDisabled))
                                       {
                                           // The replacement is the first supported widget in the
                                           // key section's collection, taken from its
                                           // WidgetIndexSelected rather than its position in this
                                           // list.
                                           if (keySection.WidgetsCollection.Any(x => x.Widget.ClassWidgetType != NccKeyInputWidgetType.NccLocalNamedVar))
                                           { 
                                               IndicatorWidgetIndex = keySection.WidgetsCollection.First(x => x.Widget.ClassWidgetType != NccKeyInputWidgetType.NccLocalNamedVar).WidgetIndexSelected;
                                           }
                                           else
                                           {
                                               // With no supported widget, this falls back to the
                                               // first enabled item in the list, or 0 if every item
                                               // is disabled.
                                               IndicatorWidgetIndex = _widgetIndexItems.FirstOrDefault(x => x.IsDisabled == false)?.SelectedValue ?? 0;
                                           }
                                       }

                                       // This is raised even when the index has not changed, so
                                       // the editor reads the rebuilt list of standard values
                                       // again.
                                       this.RaisePropertyChanged(nameof(IndicatorWidgetIndex));
                                   });

        // The index is mapped to the live widget, or to null for 255. With deferSubscription false
        // the helper subscribes now, so IndicatorWidget has a value before the colour
        // subscriptions below are set up.
        _indicatorWidgetHelper = this.WhenAnyValue(x => x.IndicatorWidgetIndex)
                                    .Select(x =>
                                        {
                                            if (IsNonDefaultWidgetIndex(x))
                                            {
                                                // WatchValue emits the cached widget for this key
                                                // and again whenever that entry changes.
                                                return sourceWidgetCache.WatchValue(x);
                                            }
                                            else
                                            {
                                                // With no assignment there is no widget, so the
                                                // WhereNotNull filters below stop colour updates
                                                // from the widget.
                                                return Observable.Return<BaseNccKeyInputWidget?>(null);
                                            }
                                        })
                                    .Switch()
                                    .ToProperty(this, nameof(IndicatorWidget), deferSubscription: false);

        // when the indicator widget changes, watch it for any index changes for its on colour
        // and update the local indicator widget instance
        this.WhenAnyValue(x => x.IndicatorWidget)
            .WhereNotNull()
            .Select(x => x.WhenAnyValue(y => y.IndicatorOnColour))
            .Switch()
            .Subscribe(x => NightlightOnColour.UpdateSelectedColourProfile(x));

        // watch for the on colour nightlight selection change for changes and update the widget on colour
        NightlightOnColour.WhenAnyValue(x => x.SelectedNightlightColourProfile, x => x.Index)
                            .Skip(1)
                            .Subscribe(x =>
                                { 
                                    // The Skip(1) above drops the value emitted on subscription,
                                    // so the selector's starting value is not written into a
                                    // widget. The null check covers the case where no widget is
                                    // assigned.
                                    if (IndicatorWidget is not null)
                                    {
                                        IndicatorWidget.IndicatorOnColour = x;
                                    }
                                });

        // when the indicator widget changes, watch it for any index changes for its off colour
        // and update the local indicator widget instance
        this.WhenAnyValue(x => x.IndicatorWidget)
            .WhereNotNull()
            .Select(x => x.WhenAnyValue(y => y.IndicatorOffColour))
            .Switch()
            .Subscribe(x => NightlightOffColour.UpdateSelectedColourProfile(x));

        // watch for the off colour nightlight selection change for changes and update the widget off colour
        NightlightOffColour.WhenAnyValue(x => x.SelectedNightlightColourProfile, x => x.Index)
                            .Skip(1)
                            .Subscribe(x =>
                                { 
                                    // Same as the on colour. The first emission is skipped, and
                                    // nothing is written when no widget is assigned.
                                    if (IndicatorWidget is not null)
                                    {
                                        IndicatorWidget.IndicatorOffColour = x;
                                    }
                                });

    }

    /// <summary>
    /// Gets or sets the index of the widget that is assigned as the indicator
    /// </summary>
    [Browsable(true)]
    [Display(Name = nameof(PropertyEditor.KeyInputUnit_IndicatorAssignment), 
                Description = nameof(PropertyEditor.KeyInputUnit_IndicatorAssignmentDescription), 
                ResourceType = typeof(PropertyEditor), 
                Order = 0)]
    [Editors.Info(typeof(PropertyEditor), nameof(PropertyEditor.KeyInputUnit_IndicatorAssignmentInfo))]
    [Editor(typeof(CustomComboBoxPropertyEditor), typeof(ActiproPropertyEditor))]
    public int IndicatorWidgetIndex 
    {
        get => _indicatorWidgetIndex;
        set
        {
            // The colour properties are notified as well, because their visibility in
            // GetPropertyVisibility depends on this index.
            this.RaiseAndSetIfChanged(ref _indicatorWidgetIndex, value);
            this.RaisePropertyChanged(nameof(NightlightOnColour));
            this.RaisePropertyChanged(nameof(NightlightOffColour));
        }
    }

    /// <summary>
    /// Gets <see cref="ObservableNightlightColours"/> for this <see cref="NccKeyInputWidgetIndicatorSubSection"/>
    /// </summary>
    [Display(Name = nameof(PropertyEditor.KeyInputUnit_IndicatorOnColour), 
               Description = nameof(PropertyEditor.KeyInputUnit_IndicatorOnColourDescription),
               ResourceType = typeof(PropertyEditor), 
               Order = 1)]
    [Editor(typeof(NightlightColourComboBoxEditor), typeof(ActiproPropertyEditor))]
    public ObservableNightlightColours NightlightOnColour => _nightlightOnColour;

    /// <summary>
    /// Gets <see cref="ObservableNightlightColours"/> for this <see cref="NccKeyInputWidgetIndicatorSubSection"/>
    /// </summary>
    [Display(Name = nameof(PropertyEditor.KeyInputUnit_IndicatorOffColour), 
               Description = nameof(PropertyEditor.KeyInputUnit_IndicatorOffColourDescription),
               ResourceType = typeof(PropertyEditor), 
               Order = 2)]
    [Editor(typeof(NightlightColourComboBoxEditor), typeof(ActiproPropertyEditor))]
    public ObservableNightlightColours NightlightOffColour => _nightlightOffColour;

    /// <summary>
    /// Gets the String value for this <see cref="NccKeyInputWidgetIndicatorSubSection"/>
    /// </summary>
    public override string ToString() => string.Empty;

    /// <summary>        
    /// Is called to raise notification of the <see cref="BasePropertyEditorObject.IsModified"/> property
    /// </summary>
    protected override void SetIsModified() => _keySection.RaisePropertyChanged(nameof(NccKeyInputWidgetKeySection.IsModified));

    /// <summary>
    /// Gets a Boolean value indicating whether the property identified by <paramref name="propertyname"/> should be
    /// visible in the property editor.
    /// </summary>
    /// <param name="propertyname">The name of a property of this class</param>
    /// <returns>A Boolean value</returns>
    public override bool GetPropertyVisibility(string propertyname)
    {
        // The on and off colours are shown only while a widget is assigned, which means any index
        // other than 255.
        return propertyname switch
        {
            nameof(NightlightOnColour) => IsNonDefaultWidgetIndex(IndicatorWidgetIndex),
            nameof(NightlightOffColour) => IsNonDefaultWidgetIndex(IndicatorWidgetIndex),
            _ => base.GetPropertyVisibility(propertyname)
        };
    }

    /// <summary>
    /// Gets a Boolean value indicating whether the property identified by <paramref name="propertyname"/> has a
    /// standard values enumeration which should be shown in the property editor
    /// </summary>
    /// <param name="propertyname">The name of a property of this class</param>
    /// <returns>A Boolean value</returns>
    public override bool GetPropertyHasStandardValues(string propertyname)
    {
        // This makes the index editor a drop-down filled from GetStandardValuesForProperty.
        return propertyname switch
        {
            nameof(IndicatorWidgetIndex) => true,
            _ => base.GetPropertyHasStandardValues(propertyname)
        };
    }

    /// <summary>
    /// When <see cref="BasePropertyEditorObject.GetPropertyHasStandardValues"/> returns true, this method returns the
    /// values that should be shown in the property editor for this property
    /// </summary>
    /// <param name="propertyname">The name of a property of this class</param>
    /// <returns>An IEnumerable of objects to display in the property editor as the allowed values of this property</returns>
    /// <remarks>
    /// When GetPropertyHasStandardValues returns false then the validity of this method is not defined
    /// </remarks>
    public override IEnumerable<object> GetStandardValuesForProperty(string propertyname)
    {
        // While no widget is assigned, every item is offered, including the 255 item. Once a
        // widget is selected, the 255 item is left out, so only the widget slots are listed.
        return propertyname switch
        {
            nameof(IndicatorWidgetIndex) => _widgetIndexItems.Where(x => (!IsNonDefaultWidgetIndex(IndicatorWidgetIndex) || IsNonDefaultWidgetIndex(x.SelectedValue))),
            _ => base.GetStandardValuesForProperty(propertyname)
        };
    }

}
