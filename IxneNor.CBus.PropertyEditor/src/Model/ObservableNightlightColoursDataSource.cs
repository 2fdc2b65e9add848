/*
 * Holds the colour data behind the nightlight editor: a fixed list of sixteen named colour
 * profiles, a set of user-defined colours and five dynamic colours, each kept in a DynamicData
 * cache and bound to a collection for the view. The constructor wires each cache to its bound
 * collection sorted by index, seeds the profile list with indices 0 to 15, and creates one
 * group-backed dynamic colour for each index from 11 to 15. UpdateCustomUserColors stores or
 * merges a user colour and then renames the profile with the same index, so custom names show in
 * the profile list. User colour changes mark the parent device modified through their
 * subscription; dynamic colour changes do so only when NotifyUpdatedDynamicColorDataSource is
 * called.
 */
using DynamicData;
using DynamicData.Alias;
using DynamicData.Binding;
using ReactiveUI;
using IxneNor.CBus.Language;
using IxneNor.CBus.Models;
using IxneNor.CBus.PropertyEditor.Model.CBus;
using System.Collections.ObjectModel;
using System.Linq;
using System.Reactive.Disposables;
using System.Reactive.Linq;

namespace IxneNor.CBus.PropertyEditor.Model
{
    public class ObservableNightlightColoursDataSource : ValidatableModel
    {
        private readonly SourceCache<NameBasedNightlightColourProfile, int> nightlightColourProfileList;
        private readonly ReadOnlyObservableCollection<NameBasedNightlightColourProfile> nightlightColourProfileListCollection;

        private SourceCache<CustomUserColor, int> customUserColors;
        private SourceCache<DynamicColor, int> dynamicColors;
        private readonly BasePropertyEditorObject parentDevice;

        /// <summary>
        /// These instances are the bind targets of the cache pipelines below, so assigning a new
        /// collection through a setter after construction leaves it unfilled by the caches.
        /// </summary>
        public IObservableCollection<CustomUserColor> CustomUserColors { get; set; } = new ObservableCollectionExtended<CustomUserColor>();

        public IObservableCollection<DynamicColor> DynamicColors { get; set; } = new ObservableCollectionExtended<DynamicColor>();

        public ReadOnlyObservableCollection<NameBasedNightlightColourProfile> NightlightColourProfileListCollection => nightlightColourProfileListCollection;

        public ObservableNightlightColoursDataSource(IPropertyEditorObject parentPEObject, IObservable<Network> networkObservable, IObservable<IxneNor.CBus.Models.Application> applicationObservable)
        {
            // The cast throws if the parent is not a BasePropertyEditorObject, and the loop below
            // further requires it to be a CBusDevice.
            parentDevice = (BasePropertyEditorObject)parentPEObject;

            customUserColors = new SourceCache<CustomUserColor, int>(x => x.ColorIndex);
            // Keyed by ColorIndex, so there is at most one user colour per index. Every changeset
            // that reaches the bound collection raises IsModified on the parent device, so adds,
            // updates and refreshes all mark the device modified.
            customUserColors
                .Connect()
                .DistinctUntilChanged()
                .Sort(SortExpressionComparer<CustomUserColor>.Ascending(x => x.ColorIndex))
                .Bind(CustomUserColors)
                .Subscribe(_ => parentDevice.RaisePropertyChanged(nameof(parentDevice.IsModified)));

            dynamicColors = new SourceCache<DynamicColor, int>(x => x.ColorIndex);
            // Unlike the user colour pipeline, this one raises nothing on the parent;
            // NotifyUpdatedDynamicColorDataSource does that instead.
            dynamicColors
                .Connect()
                .DistinctUntilChanged()
                .Sort(SortExpressionComparer<DynamicColor>.Ascending(x => x.ColorIndex))
                .Bind(DynamicColors)
                .Subscribe();

            nightlightColourProfileList = new SourceCache<NameBasedNightlightColourProfile, int>(x => x.Index);
            nightlightColourProfileList.Connect()
                .Sort(SortExpressionComparer<NameBasedNightlightColourProfile>.Ascending(x => x.Index))
                .Bind(out nightlightColourProfileListCollection)
                .Subscribe();

            // Indices 0 to 8 are fixed colours and not editable, 9 and 10 are the two user
            // colours, and 11 to 15 are the five dynamic colours, which is why the loop below uses
            // i + 11.
            nightlightColourProfileList
                .AddOrUpdate(new NameBasedNightlightColourProfile() { Index = 0, Name = Language.PropertyEditor.Off, IsEditable = false });
            nightlightColourProfileList
                .AddOrUpdate(new NameBasedNightlightColourProfile() { Index = 1, Name = Language.PropertyEditor.White, IsEditable = false });
            nightlightColourProfileList
                .AddOrUpdate(new NameBasedNightlightColourProfile() { Index = 2, Name = Language.PropertyEditor.Red, IsEditable = false });
            nightlightColourProfileList
                .AddOrUpdate(new NameBasedNightlightColourProfile() { Index = 3, Name = Language.PropertyEditor.Green, IsEditable = false });
            nightlightColourProfileList
                .AddOrUpdate(new NameBasedNightlightColourProfile() { Index = 4, Name = Language.PropertyEditor.Blue, IsEditable = false });
            nightlightColourProfileList
                .AddOrUpdate(new NameBasedNightlightColourProfile() { Index = 5, Name = Language.PropertyEditor.Cyan, IsEditable = false });
            nightlightColourProfileList
                .AddOrUpdate(new NameBasedNightlightColourProfile() { Index = 6, Name = Language.PropertyEditor.Magenta, IsEditable = false });
            nightlightColourProfileList
                .AddOrUpdate(new NameBasedNightlightColourProfile() { Index = 7, Name = Language.PropertyEditor.Yellow, IsEditable = false });
            nightlightColourProfileList
                .AddOrUpdate(new NameBasedNightlightColourProfile() { Index = 8, Name = Language.PropertyEditor.Orange, IsEditable = false });
            nightlightColourProfileList
                .AddOrUpdate(new NameBasedNightlightColourProfile() { Index = 9, Name = Language.PropertyEditor.User1, IsEditable = true });
            nightlightColourProfileList
                .AddOrUpdate(new NameBasedNightlightColourProfile() { Index = 10, Name = Language.PropertyEditor.User2, IsEditable = true });
            nightlightColourProfileList
                .AddOrUpdate(new NameBasedNightlightColourProfile() { Index = 11, Name = Language.PropertyEditor.Dynamic1, IsEditable = true });
            nightlightColourProfileList
                .AddOrUpdate(new NameBasedNightlightColourProfile() { Index = 12, Name = Language.PropertyEditor.Dynamic2, IsEditable = true });
            nightlightColourProfileList
                .AddOrUpdate(new NameBasedNightlightColourProfile() { Index = 13, Name = Language.PropertyEditor.Dynamic3, IsEditable = true });
            nightlightColourProfileList
                .AddOrUpdate(new NameBasedNightlightColourProfile() { Index = 14, Name = Language.PropertyEditor.Dynamic4, IsEditable = true });
            nightlightColourProfileList
                .AddOrUpdate(new NameBasedNightlightColourProfile() { Index = 15, Name = Language.PropertyEditor.Dynamic5, IsEditable = true });

            // All five dynamic colour groups share this config, which sorts group names in
            // ascending order.
            var groupConfig = new CbusObservableGroup.GroupConfig
            {
                Sort = CbusObservableGroup.GroupConfig.SortNameAsc
            };

            for (int i = 0; i < 5; i++)
            {
                var dynamicGroupName = new CbusObservableGroup(
                   networkObservable,
                   applicationObservable,
                   default,
                   groupConfig,
                   default
                );

                var device = (IxneNor.CBus.PropertyEditor.Model.Devices.CBusDevice)parentDevice;

                var iPM = new StaticPropertyModelProvider<BaseGroupVM, Devices.ValidatableDevice>(dynamicGroupName, device);

                // For i = 0 this gives ColorIndex 11 and the name Dynamic1, up to ColorIndex 15
                // and Dynamic5 for i = 4, lining up with profile indices 11 to 15.
                var dynamicColor = new DynamicColor()
                {
                    ColorIndex = i + 11,
                    ColorName = $"Dynamic{i + 1}",
                    ModelProvider = iPM,
                };
                dynamicColors.AddOrUpdate(dynamicColor);
            }
        }

        public void UpdateNightlightColorProfileList(int colorIndex, string colorName)
        {
            // Only existing profiles are renamed; since the list is seeded once with 0 to 15, an
            // index outside that range is ignored rather than added.
            var exist = nightlightColourProfileList.Items.Any(x => x.Index == colorIndex);
            if (exist)
            {
                // The name is changed in place on the stored instance, which produces no
                // changeset, so Refresh is called afterwards to push the renamed entry through the
                // sorted binding.
                nightlightColourProfileList.Edit(c =>
                {
                    var existing = c.Items.FirstOrDefault(x => x.Index == colorIndex);
                    existing.Name = colorName;
                });
                nightlightColourProfileList.Refresh();
            }
        }

        public void UpdateCustomUserColors(int colorSelection, CustomUserColor updatedCustomColor)
        {
            // The index is set on the incoming colour first, so that if it is added, the cache's
            // key selector files it under colorSelection.
            updatedCustomColor.ColorIndex = colorSelection;
            var exist = customUserColors.Items.Any(x => x.ColorIndex == colorSelection);
            if (exist)
            {
                // An existing entry keeps its instance: name, saturation, angle and sextant are
                // assigned onto it, and Refresh then re-emits it so the sort, the binding and the
                // IsModified subscription see the change.
                customUserColors.Edit(c =>
                {
                    var existing = c.Items.FirstOrDefault(x => x.ColorIndex.Equals(colorSelection));
                    existing.UserColourName = updatedCustomColor.UserColourName;
                    existing.Saturation = updatedCustomColor.Saturation;
                    existing.Angle = updatedCustomColor.Angle;
                    existing.Sextant = updatedCustomColor.Sextant;
                });
                customUserColors.Refresh();
            }
            else
            {
                customUserColors.AddOrUpdate(updatedCustomColor);
            }
            // The profile with the same index takes the colour's name; for example, saving a
            // colour at index 9 renames the User1 profile.
            UpdateNightlightColorProfileList(colorSelection, updatedCustomColor.UserColourName);
        }

        public void NotifyUpdatedDynamicColorDataSource()
        {
            parentDevice.RaisePropertyChanged(nameof(parentDevice.IsModified));
        }
    }
}
