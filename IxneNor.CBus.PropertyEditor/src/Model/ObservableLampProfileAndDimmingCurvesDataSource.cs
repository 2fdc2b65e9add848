/*
 * Holds the lamp profile and dimming curve choices for one device: sorted name lists of inbuilt
 * and custom entries, plus editable details for the custom indexes 4 to 7. Each detail cache is
 * bound into a public observable collection, and each change it emits raises PropertyChanged for
 * the parent's IsModified. Callers change custom entries through UpdateCustomLampProfileData and
 * UpdateCustomDimmingCurveData. These edit the cached items in place and then refresh the caches
 * so the bindings and the parent react.
 */
using DynamicData;
using DynamicData.Binding;
using ReactiveUI;
using IxneNor.CBus.Models;
using IxneNor.CBus.PropertyEditor.Model.Devices;
using System.Collections.ObjectModel;
using System.Drawing;
using System.Reactive.Linq;

namespace IxneNor.CBus.PropertyEditor.Model
{
    public class ObservableLampProfileAndDimmingCurvesDataSource : ValidatableModel
    {
        readonly SourceCache<NameBasedLampProfile, int> lampProfileList;
        readonly ReadOnlyObservableCollection<NameBasedLampProfile> lampProfileListCollection;
        /// <summary>
        /// This field is assigned in InitializeCustomProfileAndCurveDetails rather than the
        /// constructor, so it cannot be readonly.
        /// </summary>
        SourceCache<CustomLoadProfileDetails, int> customLampProfileDetails;

        public IObservableCollection<CustomLoadProfileDetails> CustomLamProfileDetailsCollection { get; set; } = new ObservableCollectionExtended<CustomLoadProfileDetails>();

        readonly SourceCache<NameBasedDimmingCurve, int> dimmingCurveList;
        readonly ReadOnlyObservableCollection<NameBasedDimmingCurve> dimmingCurveListCollection;
        SourceCache<CustomDimmingCurveDetails, int> customDimmingCurveDetails;

        public IObservableCollection<CustomDimmingCurveDetails> CustomDimmingCurveDetailsCollection { get; set; } = new ObservableCollectionExtended<CustomDimmingCurveDetails>();

        public ObservableLampProfileAndDimmingCurvesDataSource(IPropertyEditorObject parentPEObject)
        {
            // The parent must be a BasePropertyEditorObject, and any other type makes this cast
            // throw.
            var parentDevice = (BasePropertyEditorObject)parentPEObject;

            // This must run before the pipelines below, because it creates the two detail caches
            // they connect to and fills each with four default entries.
            InitializeCustomProfileAndCurveDetails();
            // Connect replays the entries already in the cache, so the bound collection starts
            // with indexes 4 to 7. IsModified is raised once during construction as well as on
            // later changes.
            customLampProfileDetails
                .Connect()
                .DistinctUntilChanged()
                .Sort(SortExpressionComparer<CustomLoadProfileDetails>.Ascending(x => x.LoadProfileIndex))
                .Bind(CustomLamProfileDetailsCollection)
                .Subscribe(_ => parentDevice.RaisePropertyChanged(nameof(parentDevice.IsModified)));

            // The name lists are keyed by Index, so adding an existing index replaces that entry.
            lampProfileList = new(x => x.Index);
            // Subscribe activates the pipeline; without it the sorted collection would never be
            // filled.
            lampProfileList
                .Connect()
                .Sort(SortExpressionComparer<NameBasedLampProfile>.Ascending(x => x.Index))
                .Bind(out lampProfileListCollection)
                .Subscribe();

            // Indexes 2 and 3 are not listed. The inbuilt entries use 0 and 1 and the custom ones
            // use 4 to 7, matching the keys of the lamp profile detail cache.
            lampProfileList.AddOrUpdate(new NameBasedLampProfile { Index = 0, Name = "TE Dimmable Profile", IsInbuilt = true });
            lampProfileList.AddOrUpdate(new NameBasedLampProfile { Index = 1, Name = "LE Dimmable Profile", IsInbuilt = true });
            lampProfileList.AddOrUpdate(new NameBasedLampProfile { Index = 4, Name = "Custom Profile A", IsInbuilt = false });
            lampProfileList.AddOrUpdate(new NameBasedLampProfile { Index = 5, Name = "Custom Profile B", IsInbuilt = false });
            lampProfileList.AddOrUpdate(new NameBasedLampProfile { Index = 6, Name = "Custom Profile C", IsInbuilt = false });
            lampProfileList.AddOrUpdate(new NameBasedLampProfile { Index = 7, Name = "Custom Profile D", IsInbuilt = false });

            customDimmingCurveDetails
                .Connect()
                .DistinctUntilChanged()
                .Sort(SortExpressionComparer<CustomDimmingCurveDetails>.Ascending(x => x.CurveIndex))
                .Bind(CustomDimmingCurveDetailsCollection)
                .Subscribe(_ => parentDevice.RaisePropertyChanged(nameof(parentDevice.IsModified)));

            dimmingCurveList = new(x => x.Index);
            dimmingCurveList
                .Connect()
                .Sort(SortExpressionComparer<NameBasedDimmingCurve>.Ascending(x => x.Index))
                .Bind(out dimmingCurveListCollection)
                .Subscribe();
            // The curve list has a single inbuilt entry at 0, and its custom entries 4 to 7 match
            // the curve detail cache.
            dimmingCurveList.AddOrUpdate(new NameBasedDimmingCurve { Index = 0, Name = "Linear 1:1 Curve", IsInbuilt = true });
            dimmingCurveList.AddOrUpdate(new NameBasedDimmingCurve { Index = 4, Name = "Custom Curve A", IsInbuilt = false });
            dimmingCurveList.AddOrUpdate(new NameBasedDimmingCurve { Index = 5, Name = "Custom Curve B", IsInbuilt = false });
            dimmingCurveList.AddOrUpdate(new NameBasedDimmingCurve { Index = 6, Name = "Custom Curve C", IsInbuilt = false });
            dimmingCurveList.AddOrUpdate(new NameBasedDimmingCurve { Index = 7, Name = "Custom Curve D", IsInbuilt = false });
        }

        public ReadOnlyObservableCollection<NameBasedLampProfile> LampProfileListCollection => lampProfileListCollection;

        /// <summary>
        /// Indexes below 4 are inbuilt and are ignored, while an index above 7 has no cached entry,
        /// so First throws. The caller's object has its LoadProfileIndex overwritten. Fields are
        /// copied onto the cached instance rather than replacing it, so the cache keeps the same
        /// key and object.
        /// </summary>
        public void UpdateCustomLampProfileData(int customLamProfileSelection, CustomLoadProfileDetails updatedLampProfileDetails) // > 3 indexes are custom lamp profiles
        {
            if (customLamProfileSelection < 4) return;

            updatedLampProfileDetails.LoadProfileIndex = customLamProfileSelection;
            customLampProfileDetails.Edit(c =>
            {
                var profileToUpdate = c.Items.First(x => x.LoadProfileIndex.Equals(customLamProfileSelection));
                profileToUpdate.LoadBrand = updatedLampProfileDetails.LoadBrand;
                profileToUpdate.LoadModel = updatedLampProfileDetails.LoadModel;
                profileToUpdate.LoadQuantity = updatedLampProfileDetails.LoadQuantity;
                profileToUpdate.CustomNotes = updatedLampProfileDetails.CustomNotes;
                profileToUpdate.LoadTypeName = updatedLampProfileDetails.LoadTypeName;
                profileToUpdate.DimmingModeName = updatedLampProfileDetails.DimmingModeName;
                profileToUpdate.MainsFrequency = updatedLampProfileDetails.MainsFrequency;
                profileToUpdate.MinConduction = updatedLampProfileDetails.MinConduction;
                profileToUpdate.MaxConduction = updatedLampProfileDetails.MaxConduction;
                profileToUpdate.FadeWhenOnStepSize = updatedLampProfileDetails.FadeWhenOnStepSize;
                profileToUpdate.FadeToOffStepSize = updatedLampProfileDetails.FadeToOffStepSize;
                profileToUpdate.StartupDuration = updatedLampProfileDetails.StartupDuration;
                profileToUpdate.StartupConduction = updatedLampProfileDetails.StartupConduction;
                profileToUpdate.StartupFadeStepSize = updatedLampProfileDetails.StartupFadeStepSize;
                profileToUpdate.StartupFadeToTargetStepSize = updatedLampProfileDetails.StartupFadeToTargetStepSize;
            });

            // The edit changed an existing object in place, so Refresh emits refresh notifications
            // for the cached items, which the pipeline passes on and which raise IsModified.
            customLampProfileDetails.Refresh();
        }

        public ReadOnlyObservableCollection<NameBasedDimmingCurve> DimmingCurveListCollection => dimmingCurveListCollection;

        public void UpdateCustomDimmingCurveData(int customDimmingCurveSelection, CustomDimmingCurveDetails updatedDimmingCurveDetails) // > 3 indexes are custom dimming curves
        {
            if (customDimmingCurveSelection < 4) return;

            // Stamps the caller's object with the selected index, as the lamp profile update does.
            updatedDimmingCurveDetails.CurveIndex = customDimmingCurveSelection;

            customDimmingCurveDetails.Edit(c =>
            {
                var curveToUpdate = c.Items.First(x => x.CurveIndex.Equals(customDimmingCurveSelection));
                curveToUpdate.MinConduction = updatedDimmingCurveDetails.MinConduction;
                curveToUpdate.MaxConduction = updatedDimmingCurveDetails.MaxConduction;
                // Points are cleared and re-added through AddCurvePoints, so the cached curve ends
                // up with the caller's points in the same order.
                curveToUpdate.CurvePoints.Clear();

                for (int i = 0; i < updatedDimmingCurveDetails.CurvePoints.Count; i++)
                {
                    Point point = updatedDimmingCurveDetails.CurvePoints[i];
                    curveToUpdate.AddCurvePoints(point.X, point.Y);
                }
            });

            // Emits refresh notifications so the curve collection and the IsModified subscription
            // pick up the in-place edit.
            customDimmingCurveDetails.Refresh();
        }

        /// <summary>
        /// Creates both detail caches, keyed by LoadProfileIndex and CurveIndex, and adds one
        /// default lamp profile and one default curve for each custom index from 4 to 7.
        /// </summary>
        private void InitializeCustomProfileAndCurveDetails()
        {
            customLampProfileDetails = new(x => x.LoadProfileIndex);
            customDimmingCurveDetails = new(x => x.CurveIndex);

            for (int customCurveSelection = 4; customCurveSelection <= 7; customCurveSelection++)
            {
                customLampProfileDetails.AddOrUpdate(new CustomLoadProfileDetails
                {
                    LoadProfileIndex = customCurveSelection,
                    LoadBrand = string.Empty,
                    LoadModel = string.Empty,
                    LoadQuantity = 0,
                    CustomNotes = string.Empty,
                    MinConduction = 1800,
                    MaxConduction = 8000,
                    StartupFadeStepSize = 100m,
                    FadeToOffStepSize = 124m,
                    StartupFadeToTargetStepSize = 200m,
                    FadeWhenOnStepSize = 124m,
                    StartupConduction = 3000,
                    StartupDuration = 0m
                });

                customDimmingCurveDetails.AddOrUpdate(GetDefaultDimmingCurveDetails(customCurveSelection));
            }
        }

        /// <summary>
        /// Builds a curve with the 1800 to 8000 window and eight points: (0xffff, 0x251c) first,
        /// then seven (0xffff, 0xffff). UpdateSelectedDimmingCurve builds the same point sequence
        /// to compare against.
        /// </summary>
        private CustomDimmingCurveDetails GetDefaultDimmingCurveDetails(int customCurveSelection)
        {
            CustomDimmingCurveDetails updatedDimmingCurveDetails = new()
            {
                CurveIndex = customCurveSelection,
                MinConduction = 1800,
                MaxConduction = 8000
            };

            updatedDimmingCurveDetails.AddCurvePoints(0xffff, 0x251c);

            for (int pointCounter = 1; pointCounter < 8; pointCounter++)
            {
                updatedDimmingCurveDetails.AddCurvePoints(0xffff, 0xffff);
            }

            return updatedDimmingCurveDetails;
        }
    }
}
