/*
 * Lamp profile view model over the shared data source. It exposes the source's name list and
 * custom details, and keeps SelectedLampProfile matched to the integer ProfileSelection. Edits to
 * custom profiles are passed straight to the data source.
 */
using DynamicData;
using DynamicData.Binding;
using ReactiveUI;
using System.Collections.ObjectModel;

namespace IxneNor.CBus.PropertyEditor.Model
{
    public class ObservableLampProfiles : BaseLampProfileVM
    {
        ObservableLampProfileAndDimmingCurvesDataSource lampProfileAndDimmingCurveDataSource;
        NameBasedLampProfile selectedLampProfile;
        private int profileSelection;

        public ObservableLampProfiles(ObservableLampProfileAndDimmingCurvesDataSource dataSource)
        {
            lampProfileAndDimmingCurveDataSource = dataSource;
            // The data source must be stored before this subscription, since WhenAnyValue fires at
            // once with the initial selection 0 and the handler reads the list through it.
            this.WhenAnyValue(x => x.ProfileSelection).Subscribe(UpdateSelectedLampProfile);
        }

        public override int ProfileSelection
        {
            get => profileSelection;
            set => this.RaiseAndSetIfChanged(ref profileSelection, value);
        }
        public override IObservableCollection<CustomLoadProfileDetails> CustomProfileDetails => lampProfileAndDimmingCurveDataSource.CustomLamProfileDetailsCollection;

        public override NameBasedLampProfile SelectedLampProfile
        {
            get => selectedLampProfile;
            set => this.RaiseAndSetIfChanged(ref selectedLampProfile, value);
        }

        public override ReadOnlyObservableCollection<NameBasedLampProfile> LampProfilesList => lampProfileAndDimmingCurveDataSource.LampProfileListCollection;

        public override void UpdateDataSource(int currentIndex, CustomLoadProfileDetails customLampProfileDetails)
        {
            lampProfileAndDimmingCurveDataSource.UpdateCustomLampProfileData(currentIndex, customLampProfileDetails);
        }

        private void UpdateSelectedLampProfile(int selection)
        {
            // The selection must be an index in the list (0, 1 or 4 to 7), and any other value
            // makes First throw.
            SelectedLampProfile = LampProfilesList.First(x => x.Index.Equals(selection));
        }
    }
}
