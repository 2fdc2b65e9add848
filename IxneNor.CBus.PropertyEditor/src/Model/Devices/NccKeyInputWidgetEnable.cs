/*
 * Models a key-input widget that enables or disables a chosen group, exposing Group, PresetLevel
 * and the inherited KeyFunction to a property grid. The constructor builds the group picker from
 * the supplied network stream and ties PresetLevel to KeyFunction through a subscription. Slots 0,
 * 1 and 2 of an integer bucket carry the group address, the key function and the preset level.
 * InitialiseFromBucket reads them and SerialiseToBucket writes them back, and InitializeFromWidget
 * carries settings over from another widget type. GetPropertyVisibility shows PresetLevel only for
 * the functions that do not fix the level themselves.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using System.Reactive.Linq;
using System.Threading.Tasks;
using ActiproSoftware.Windows.Controls.Grids.PropertyEditors;
using DynamicData.Binding;
using ReactiveUI;
using Splat;
using IxneNor.CBus.Core;
using IxneNor.CBus.Models;
using IxneNor.CBus.PropertyEditor.Model.CBus;
using IxneNor.CBus.PropertyEditor.Editors;
using IxneNor.CBus.PropertyEditor.Classes;
using IxneNor.CBus.Services;

namespace IxneNor.CBus.PropertyEditor.Model.Devices;

public class NccKeyInputWidgetEnable : BaseNccKeyInputWidget, ILevelSliderOptions, IPresetLevelWidgetProperty
{
    private readonly INetworkService networkService;

    private readonly IDialogService dialogService;

    private readonly ISchedulerService schedulerService;

    private CbusObservableGroup group;

    /// <summary>
    /// Backing value for PresetLevel; when loaded from a bucket it is kept within 0 to 255.
    /// </summary>
    private int presetLevel;

    public override NccKeyInputWidgetType ClassWidgetType => NccKeyInputWidgetType.Enable;

    /// <summary>
    /// The enable functions; anything else falls back to UnusedNoFunction.
    /// </summary>
    public override System.Collections.ObjectModel.ReadOnlyCollection<NccKeyInputWidgetCustomFunctionType> ValidKeyFunctions => new System.Collections.ObjectModel.ReadOnlyCollection<NccKeyInputWidgetCustomFunctionType>(
        new List<NccKeyInputWidgetCustomFunctionType>() { NccKeyInputWidgetCustomFunctionType.UnusedNoFunction, NccKeyInputWidgetCustomFunctionType.EnableFunctionEnable, NccKeyInputWidgetCustomFunctionType.EnableFunctionDisable, NccKeyInputWidgetCustomFunctionType.EnableFunctionEnableLongPress, NccKeyInputWidgetCustomFunctionType.EnableFunctionDisableLongPress, NccKeyInputWidgetCustomFunctionType.EnableFunctionExecPreset, NccKeyInputWidgetCustomFunctionType.EnableFunctionSetLevel });

    public NccKeyInputWidgetEnable(int widgetIndex, BasePropertyEditorObject parentObject, IObservable<Network> networkObservable)
        : base(widgetIndex, parentObject)
    {
        // Services come from the Splat locator, so they must be registered before a widget is
        // constructed.
        networkService = Locator.Current.GetService<INetworkService>();
        dialogService = Locator.Current.GetService<IDialogService>();
        schedulerService = Locator.Current.GetService<ISchedulerService>();
        PasteHandler = new PEPasteHandler(networkService, dialogService, schedulerService);
        BaseGroupVM.GroupServices intrinsicItemSourceFactories = new BaseGroupVM.GroupServices(schedulerService, networkService, dialogService);
        // The application stream starts from a single constant and is resolved against each
        // network the observable emits.
        IObservable<int> appObservable = Observable.Return(203);
        IObservable<Application> applicationObservable = networkObservable.TryLatestApplicationObservable(appObservable, networkService);
        CbusObservableGroup.GroupConfig grpconf = new CbusObservableGroup.GroupConfig
        {
            Sort = CbusObservableGroup.GroupConfig.SortNameAsc
        };
        group = new CbusObservableGroup(networkObservable, applicationObservable, null, grpconf, intrinsicItemSourceFactories);
        group.BindIsModifiedTo(this);
        // Disable forces the level to 0, and Enable or EnableLongPress force 255; any other
        // function keeps the current level.
        this.WhenAnyValue((NccKeyInputWidgetEnable x) => x.KeyFunction).Subscribe(delegate (NccKeyInputWidgetCustomFunctionType x)
        {
                // Raised on every KeyFunction change, so listeners re-read PresetLevel even when
                // the switch below leaves it unchanged.
                this.RaisePropertyChanged("PresetLevel");
                switch (x)
                {
                case NccKeyInputWidgetCustomFunctionType.EnableFunctionDisable:
                    PresetLevel = 0;
                    break;
                case NccKeyInputWidgetCustomFunctionType.EnableFunctionEnable:
                case NccKeyInputWidgetCustomFunctionType.EnableFunctionEnableLongPress:
                    PresetLevel = 255;
                    break;
                }
        });
        // Keeps this widget's address and project name following the parent object for the
        // widget's lifetime.
        parentObject.WhenAnyValue((BasePropertyEditorObject x) => x.NetworkAddress).BindTo(this, (NccKeyInputWidgetEnable x) => x.NetworkAddress);
        parentObject.WhenAnyValue((BasePropertyEditorObject x) => x.CurrentProjectName).BindTo(this, (NccKeyInputWidgetEnable x) => x.CurrentProjectName);
    }

    [Browsable(false)]
    public PEPasteHandler PasteHandler { get; private set; }

    [Browsable(true)]
    [Display(Name = "WidgetType_EnableGroup", Description = "WidgetType_EnableGroup", ResourceType = typeof(Language.PropertyEditor), Order = 1)]
    [Editor(typeof(ObservableGroupCustomPropertyEditor), typeof(ActiproSoftware.Windows.Controls.Grids.PropertyEditors.PropertyEditor))]
    public CbusObservableGroup? Group
    {
        get
        {
            return group;
        }
        set
        {
            this.SetPropertyIfChanged(ref group, value, "Group");
        }
    }

    [Browsable(true)]
    [Display(Name = "WidgetType_PresetLevel", Description = "WidgetType_PresetLevel", ResourceType = typeof(Language.PropertyEditor), Order = 2)]
    [Editor(typeof(LevelSliderCustomEditor), typeof(ActiproSoftware.Windows.Controls.Grids.PropertyEditors.PropertyEditor))]
    public int PresetLevel
    {
        get
        {
            return presetLevel;
        }
        set
        {
            this.SetPropertyIfChanged(ref presetLevel, value, "PresetLevel");
        }
    }

    private async Task<bool> IsUserWillingToCreateGroup(string newApplicationName)
    {
        // Yes is the default button, and the result is true only when the dialog reports Yes.
        DialogResult dialogResult = await dialogService.ShowCustomDialogAsync(Language.Common.Confirmation, Language.PropertyEditor.AddMissingGroupsCaption, string.Format(Language.PropertyEditor.AddMissingGroupsDescription, newApplicationName), new DialogButton[2]
        {
            DialogButton.Yes,
            DialogButton.No
        }, DialogButton.Yes, DialogType.Confirmation, null).ConfigureAwait(continueOnCapturedContext: true);
        return dialogResult.Reason == DialogReason.Yes;
    }

    protected override void PopulateBucketWithDefault()
    {
        // Fourteen slots, each 255. Read by InitialiseFromBucket, slot 0 gives group address 255
        // and slot 2 gives preset level 255.
        InitialWidgetPropertyStructBucket = new int[14] { 255, 255, 255, 255, 255, 255, 255, 255, 255, 255, 255, 255, 255, 255 };
    }

    public override void InitialiseFromBucket(int[] bucket)
    {
        base.InitialiseFromBucket(bucket);
        int num = 255;
        // A group address outside 0 to 255 falls back to 255 and is logged rather than thrown.
        if (bucket[0] >= 0 && bucket[0] <= 255)
        {
            num = bucket[0];
        }
        else
        {
            Log.Warn($"{"InitialiseFromBucket"} failed init bucket {"SelectedGroupAddress"} parse {bucket[0]}");
        }
        NccKeyInputWidgetCustomFunctionType functionType = default(NccKeyInputWidgetCustomFunctionType);
        if (NccKeyInputWidgetCustomFunctionTypeHelper.TryParseFromInt(bucket[1], out functionType))
        {
            // A parsed function outside ValidKeyFunctions, such as one belonging to another widget
            // type, is stored as UnusedNoFunction.
            KeyFunction = ((!ValidKeyFunctions.Contains(functionType)) ? NccKeyInputWidgetCustomFunctionType.UnusedNoFunction : functionType);
        }
        else
        {
            KeyFunction = NccKeyInputWidgetCustomFunctionType.UnusedNoFunction;
            Log.Warn($"{"InitialiseFromBucket"} failed init bucket {"KeyFunction"} parse {bucket[1]}");
        }
        this.RaisePropertyChanged("KeyFunction");
        // The level is assigned after KeyFunction, so the stored value replaces the 0 or 255 the
        // KeyFunction subscription may have just set. For example, bucket {12,
        // EnableFunctionEnable, 40} ends with level 40, not 255.
        if (bucket[2] >= 0 && bucket[2] <= 255)
        {
            PresetLevel = bucket[2];
        }
        else
        {
            PresetLevel = 0;
            Log.Warn($"{"InitialiseFromBucket"} failed init bucket {"PresetLevel"} parse {bucket[2]}");
        }
        // The address is applied last, after the function and level are settled.
        Group.SelectedGroupAddress = num;
    }

    public override void InitializeFromWidget(BaseNccKeyInputWidget oldWidget)
    {
        // Resets every field to the defaults before the base class and the old widget overwrite
        // whatever they can supply.
        InitialiseFromBucket(InitialWidgetPropertyStructBucket);
        base.InitializeFromWidget(oldWidget);
        if (oldWidget is IPresetLevelWidgetProperty presetLevelWidgetProperty)
        {
            // The level is copied before KeyFunction is set. If the new function is Enable or
            // Disable and differs from the current one, the subscription replaces the copied level
            // with 255 or 0.
            PresetLevel = presetLevelWidgetProperty.PresetLevel;
        }
        // An old function that this widget does not support becomes UnusedNoFunction.
        KeyFunction = (ValidKeyFunctions.Contains(oldWidget.KeyFunction) ? oldWidget.KeyFunction : NccKeyInputWidgetCustomFunctionType.UnusedNoFunction);
        this.RaisePropertyChanged("KeyFunction");
        SerialiseToBucket();
    }

    public override int[] SerialiseToBucket()
    {
        // The base array is reused and only slots 0 to 2 are overwritten, in the same order
        // InitialiseFromBucket reads them.
        int[] array = base.SerialiseToBucket();
        array[0] = Group.SelectedGroupAddress;
        array[1] = (int)KeyFunction;
        array[2] = PresetLevel;
        return array;
    }

    public override bool GetPropertyVisibility(string propertyname)
    {
        switch (propertyname)
        {
        default:
            return base.GetPropertyVisibility(propertyname);
        case "PresetLevel":
            // PresetLevel is shown for SetLevel, DisableLongPress and ExecPreset. It is hidden for
            // Enable, EnableLongPress and Disable, whose level the KeyFunction subscription fixes,
            // and for UnusedNoFunction.
            if (KeyFunction != NccKeyInputWidgetCustomFunctionType.EnableFunctionSetLevel && KeyFunction != NccKeyInputWidgetCustomFunctionType.EnableFunctionDisableLongPress)
            {
                return KeyFunction == NccKeyInputWidgetCustomFunctionType.EnableFunctionExecPreset;
            }
            return true;
        }
    }

    public override bool GetPropertyHasStandardValues(string propertyname)
    {
        // No property of this widget adds standard values, so the base class decides.
        return base.GetPropertyHasStandardValues(propertyname);
    }

    public override IEnumerable<object> GetStandardValuesForProperty(string propertyname)
    {
        return base.GetStandardValuesForProperty(propertyname);
    }
}
