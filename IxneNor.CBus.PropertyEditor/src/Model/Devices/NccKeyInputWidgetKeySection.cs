/*
 * Models one key of a key-input device for a property grid. It tracks which of 16 widget slots
 * belong to the key in a bit array, and it turns the shared widget cache into a sorted, bound
 * collection of widget sections filtered by that array. AddWidget, ChangeWidgetIndex, RemoveWidget
 * and CleanupLinkedWidgetsIfControlWidgetChange edit the array in place and then raise a change
 * for WidgetAssignmentArray, which rebuilds the filter and recomputes CanAddWidget. Most of them
 * also call the parent's RaiseKeySectionChange, and every property change on this object is passed
 * on to the parent as RaiseIsModified. The pipeline subscriptions live in one CompositeDisposable
 * that Dispose releases.
 */
using Splat;
using DynamicData;
using DynamicData.Binding;
using DynamicData.Kernel;

using ReactiveUI;

using IxneNor.CBus.Core;
using IxneNor.CBus.Core.Classes;
using IxneNor.CBus.PropertyEditor.Editors;
using IxneNor.CBus.Services;

using System;
using System.Collections;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Linq;

namespace IxneNor.CBus.PropertyEditor.Model.Devices
{
    public class NccKeyInputWidgetKeySection : BasePropertyEditorObject, INccKeyInputWidgetKeyOwner, IDisposable
    {
        private NLog.Logger _logger;

        private bool _disposedValue;
        private readonly IDialogService dialogservice;
        protected readonly CompositeDisposable _modelDisposable;
        private readonly int _keyIndex;
        private readonly ISchedulerService _schedulerService;
        private readonly INccKeyInputWidgetParent _parentDevice;

        private readonly ObservableAsPropertyHelper<bool> _canAddWidgetHelper;

        protected readonly ReadOnlyObservableCollection<NccKeyInputWidgetIndexTypeSection> widgetsCollection;
        private readonly NccKeyInputWidgetIndicatorSubSection _indicator;

        /// <summary>
        /// Bit i set means the widget with WidgetIndex i is assigned to this key. There are 16 bits
        /// and all start clear, so any index outside 0..15 makes the BitArray indexer throw.
        /// </summary>
        private readonly BitArray _widgetAssignmentArray = new(16, false);

        /// <summary>
        /// This is the widget cache shared with the caller. It is read by the pipeline, the filter,
        /// AddWidget and AnyUnassignedWidgetOfNonLinkedType.
        /// </summary>
        private readonly IObservableCache<BaseNccKeyInputWidget, int> _sourcewidgetcache;
        private readonly CustomButtonVm _customButtonVm;

        public NccKeyInputWidgetKeySection(int keyIndex, INccKeyInputWidgetParent parentDevice, IObservableCache<BaseNccKeyInputWidget, int> sourceWidgetCache, ObservableNightlightColoursDataSource nightlightColoursDataSource)
        {
            Log.Trace("Entered NccKeyInputWidgetKeySection");
            this.dialogservice = Splat.Locator.Current.GetService<IDialogService>();
            this._modelDisposable = new();
            this._keyIndex = keyIndex;
            this._parentDevice = parentDevice;
            this._schedulerService = Splat.Locator.Current.GetService<ISchedulerService>();
            this._indicator = new(this, sourceWidgetCache, nightlightColoursDataSource);
            this._sourcewidgetcache = sourceWidgetCache;

            // Each WidgetAssignmentArray notification, plus the initial value, produces a new
            // predicate. Handing Filter a new predicate makes it re-check every cached widget
            // against the current bits.
            var classfilter = this.WhenPropertyChanged(x => x.WidgetAssignmentArray, notifyOnInitialValue: true).Select(x => x.Value)
                .Select(a => new Func<BaseNccKeyInputWidget, bool>(y => FilterWidgetForTheKey(a, y)));

            var sourceeventsitems = sourceWidgetCache.Connect();
            var changeSetBuffer = TimeSpan.FromMilliseconds(30);
            // AutoRefresh buffers item changes for 30 ms on the thread pool, then hands them to
            // the dispatcher. After that, filtering, building sections and binding all run there.
            // DisposeMany disposes sections that drop out of the set. A change set with more than
            // 25 changes resets the bound collection instead of applying each change.
            sourceeventsitems.AutoRefresh(changeSetBuffer, scheduler: this._schedulerService.ThreadPool)
                .ObserveOn(this._schedulerService.Dispatcher)
                .Filter(classfilter)
                .Transform(x => new NccKeyInputWidgetIndexTypeSection(x, parentDevice, this))
                .DisposeMany()
                .SortBy(x => x.Widget.WidgetIndex)
                .Bind(out this.widgetsCollection, 25)
                .Subscribe()
                .DisposeWith(this._modelDisposable);

            // The first condition is true only when at least one of the 16 bits is still clear and
            // some clear slot holds a widget that is not Linked.
            var change1 = this.WhenPropertyChanged(x => x.WidgetAssignmentArray, notifyOnInitialValue: true).Select(x => x.Value).Select(a => BitmaskUtilities.ConvertToBitmask16(a) != 0xFFFF && this.AnyUnassignedWidgetOfNonLinkedType(a));
            // The second condition is true only while every displayed widget has a known type. An
            // empty collection counts as true.
            var change2 = widgetsCollection.ToObservableChangeSet().QueryWhenChanged(x => x.All(a => a.Widget.ClassWidgetType != NccKeyInputWidgetType.Unknown));

            // Adding is enabled only when both conditions hold on their latest values.
            this._canAddWidgetHelper = Observable.CombineLatest(change1, change2).Select(x => x[0] && x[1]).ToProperty(this, nameof(CanAddWidget));
            // The key index is shown one-based, so key index 0 is displayed with the number 1.
            DisplayName = string.Format(Language.PropertyEditor.KeyInputUnit_KeyX, keyIndex + 1);

            this.WhenAnyPropertyChanged().Subscribe(x => this.SetIsModified()).DisposeWith(this._modelDisposable);

            // The button passes -1, which does not matter because AddWidget never reads its
            // argument.
            this._customButtonVm = new() { DisplayText = Language.PropertyEditor.KeyInputUnit_AddWidget, Command = (_) => AddWidget(-1) };
            Log.Trace("Exited NccKeyInputWidgetKeySection");
        }

        /// <summary>
        /// An assigned widget is always shown. An unassigned one is shown only if it is Linked and
        /// points at a widget assigned here. For example, with only bit 2 set, a Linked widget at
        /// index 5 whose WidgetIndexSelected is 2 is shown, while a non-linked widget at 5 is not.
        /// </summary>
        private bool FilterWidgetForTheKey(BitArray widgetassignment, BaseNccKeyInputWidget inputwidget)
        {
            if (widgetassignment[inputwidget.WidgetIndex] == false)
            {
                return inputwidget is NccKeyInputWidgetLinked linkedwg
                    && this._sourcewidgetcache.Items.Any(x => widgetassignment[x.WidgetIndex] && linkedwg.WidgetIndexSelected == x.WidgetIndex);
            }

            return true;
        }

        [Browsable(false)]
        public int KeyIndex => this._keyIndex;

        [Browsable(false)]
        public bool CanAddWidget => this._canAddWidgetHelper.Value;

        [Browsable(false)]
        public BitArray WidgetAssignmentArray => this._widgetAssignmentArray;

        [Editor(typeof(CustomButtonPropertyEditor), typeof(ActiproSoftware.Windows.Controls.Grids.PropertyEditors.PropertyEditor))]
        [Display(Name = "KeyInputUnit_AddWidget",
            Description = "KeyInputUnit_AddWidgetDescription",
            GroupName = "CategoryKeys",
            ResourceType = typeof(Language.PropertyEditor),
            Order = 0)]
        public CustomButtonVm AddWidgetWhenEmptyButton => this._customButtonVm;

        [Browsable(true)]
        [ReadOnly(false)]
        [PromoteItems]
        [Editor(typeof(NccKeyInputWidgetIndexTypeEditor), typeof(ActiproSoftware.Windows.Controls.Grids.PropertyEditors.PropertyEditor))]
        [Display(Name = "KeyInputUnit_WidgetX",
            Description = "KeyInputUnit_WidgetDescription",
            GroupName = "CategoryKeys",
            ResourceType = typeof(Language.PropertyEditor),
            Order = 1)]
        public ReadOnlyObservableCollection<NccKeyInputWidgetIndexTypeSection> WidgetsCollection => this.widgetsCollection;

        [Browsable(true)]
        [Display(Name = "KeyInputUnit_Indicator",
            Description = "KeyInputUnit_IndicatorDescription",
            GroupName = "CategoryKeys",
            ResourceType = typeof(Language.PropertyEditor),
            Order = 20)]
        [TypeConverter(typeof(ExpandableObjectConverter))]
        public NccKeyInputWidgetIndicatorSubSection Indicator => this._indicator;

        /// <summary>
        /// Moves an assignment from one slot to another. If the target slot is already used or the
        /// source slot is not assigned, the call only logs a warning and nothing changes or is
        /// raised.
        /// </summary>
        public void ChangeWidgetIndex(int currentIndex, int newIndex)
        {
            Log.Trace("Entered ChangeWidgetIndex");
            if (this._widgetAssignmentArray[newIndex])
            {
                Log.Warn($"{nameof(ChangeWidgetIndex)} Cannot change widget at index {currentIndex} in key {this.KeyIndex} as new {newIndex} already used");
            }
            else if (!this._widgetAssignmentArray[currentIndex])
            {
                Log.Warn($"{nameof(ChangeWidgetIndex)} Cannot change widget at index {currentIndex} in key {this.KeyIndex} as not used");
            }
            else
            {
                Log.Debug($"{nameof(ChangeWidgetIndex)} Changing widget at index {currentIndex} in key {this.KeyIndex} to {newIndex}");
                this._widgetAssignmentArray[currentIndex] = false;
                this._widgetAssignmentArray[newIndex] = true;
                this.RaisePropertyChanged(nameof(this.WidgetAssignmentArray));

                this._parentDevice.RaiseKeySectionChange();
            }

            Log.Trace("Exited ChangeWidgetIndex");
        }

        /// <summary>
        /// Chooses the slot equal to the key index if it is free and the cache holds a non-linked
        /// widget there. Otherwise it takes the lowest free slot holding a non-linked widget. If
        /// neither exists, it only logs.
        /// </summary>
        public void AddWidget(int widgetIndex)
        {
            Log.Trace("Entered AddWidget");
            int freeIndex = -1;
            bool found = false;

            if (!this._widgetAssignmentArray[this.KeyIndex] && this._sourcewidgetcache.Items.Any(x => x.WidgetIndex == this.KeyIndex && x.ClassWidgetType != NccKeyInputWidgetType.Linked))
            {
                freeIndex = this.KeyIndex;
                found = true;
            }
            else
            {
                // freeIndex starts at -1 and is incremented before each test, so the loop checks
                // slots 0 to 15 in order. For example, for key 3 with bits 0, 1 and 3 set and a
                // non-linked widget at 2, it picks 2. When nothing is found, freeIndex is left at
                // 15 but is not used.
                foreach (bool widgetAssignmentItem in this._widgetAssignmentArray)
                {
                    freeIndex++;
                    if (!widgetAssignmentItem && this._sourcewidgetcache.Items.Any(x => x.WidgetIndex == freeIndex && x.ClassWidgetType != NccKeyInputWidgetType.Linked))
                    {
                        found = true;
                        break;
                    }
                }
            }

            if (found)
            {
                Log.Debug($"{nameof(AddWidget)} Adding widget at index {freeIndex} in key {this.KeyIndex}");
                this._widgetAssignmentArray[freeIndex] = true;
                this.RaisePropertyChanged(nameof(this.WidgetAssignmentArray));

                this._parentDevice.RaiseKeySectionChange();
            } // else we cannot add anymore widgets to this key.
            else
            {
                Log.Warn($"{nameof(AddWidget)} No free indexes in key {this.KeyIndex}");
            }

            Log.Trace("Exited AddWidget");
        }

        /// <summary>
        /// Finds the section by its selected index. A Linked widget is not unassigned here: after
        /// the user confirms, the parent changes its type to Empty. Other widgets just have their
        /// bit cleared.
        /// </summary>
        public void RemoveWidget(int widgetIndex)
        {
            Log.Trace("Entered RemoveWidget");
            var widgetbeingremoved = WidgetsCollection.FirstOrDefault(x => x.WidgetIndexSelected == widgetIndex);

            if (widgetbeingremoved?.Widget is NccKeyInputWidgetLinked)
            {
                var outcome = this.dialogservice.ShowCustomDialog(
                    Language.Common.Confirmation,
                    Language.PropertyEditor.DeleteWidgetConfirmation,
                    Language.PropertyEditor.DeleteLinkedWidgetMessage,
                    new[] { DialogButton.Ok, DialogButton.Cancel },
                    DialogButton.Cancel,
                    DialogType.Warning);

                // Cancelling returns before the final WidgetAssignmentArray notification, so
                // nothing is refreshed.
                if (outcome.Reason == DialogReason.Cancel)
                {
                    return;
                }

                this._parentDevice.ChangeWidgetType(widgetIndex, NccKeyInputWidgetType.Empty, this.KeyIndex);
            }
            else if (this._widgetAssignmentArray[widgetIndex])
            {
                Log.Debug($"{nameof(RemoveWidget)} Removing widget at index {widgetIndex} from key {this.KeyIndex}");
                this._widgetAssignmentArray[widgetIndex] = false;

                this._parentDevice.RaiseKeySectionChange();
            }
            else
            {
                Log.Warn($"{nameof(RemoveWidget)} Cannot remove widget at index {widgetIndex} in key {this.KeyIndex} as already removed");
            }

            // This runs on every path except the cancelled one, including when the slot was
            // already clear.
            this.RaisePropertyChanged(nameof(this.WidgetAssignmentArray));
            Log.Trace("Exited RemoveWidget");
        }

        public override string ToString() => string.Empty;

        /// <summary>
        /// Edits are reported to the parent device rather than tracked on this section.
        /// </summary>
        protected override void SetIsModified()
        {
            this._parentDevice.RaiseIsModified();
        }

        protected override bool GetDefaultIsExpaned()
        {
            return true;
        }

        public override bool GetPropertyVisibility(string propertyname)
        {
            switch (propertyname)
            {
                case nameof(AddWidgetWhenEmptyButton):
                    // The add button is visible only while no widget at all is assigned to the
                    // key.
                    return BitmaskUtilities.ConvertToBitmask16(this.WidgetAssignmentArray) == 0;
                default:
                    return base.GetPropertyVisibility(propertyname);
            }
        }

        [Browsable(false)]
        public NLog.Logger Log => _logger ?? (_logger = GetClassLogger());

        public virtual NLog.Logger GetClassLogger() => NLog.LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Only the first call does any work. With disposing true, that call ends the widget
        /// pipeline and the modified-forwarding subscription.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!_disposedValue)
            {
                if (disposing)
                {
                    Log.Trace("Entered Dispose");
                    this._modelDisposable.Dispose();
                    this._logger = null;
                }
                _disposedValue = true;
            }
        }

        void IDisposable.Dispose()
        {
            // Do not change this code. Put cleanup code in 'Dispose(bool disposing)' method
            Dispose(disposing: true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// When the widget at currentIndex becomes Linked, its bit is cleared. It then stays
        /// visible only through the filter's linked rule. The notification is raised whatever the
        /// new type is.
        /// </summary>
        public void CleanupLinkedWidgetsIfControlWidgetChange(int currentIndex, NccKeyInputWidgetType newWidgetType)
        {
            Log.Trace("Entered CleanupLinkedWidgetsIfControlWidgetChange");
            if (newWidgetType == NccKeyInputWidgetType.Linked)
            {
                this._widgetAssignmentArray[currentIndex] = false;
            }

            this.RaisePropertyChanged(nameof(this.WidgetAssignmentArray));
            Log.Trace("Exited CleanupLinkedWidgetsIfControlWidgetChange");
        }

        /// <summary>
        /// Returns true at the first clear slot whose cache entry exists and is not Linked. It
        /// returns false when all 16 slots are set, or when every clear slot is either empty in the
        /// cache or holds a Linked widget.
        /// </summary>
        private bool AnyUnassignedWidgetOfNonLinkedType(BitArray a)
        {
            for (int i = 0; i < 16; i++)
            {
                if (a[i] == false)
                {
                    var opt = this._sourcewidgetcache.Lookup(i);
                    if (opt != null && opt.HasValue)
                    {
                        if (opt.Value.ClassWidgetType != NccKeyInputWidgetType.Linked)
                        {
                            return true;
                        }
                    }
                }
            }

            return false;
        }
    }
}
