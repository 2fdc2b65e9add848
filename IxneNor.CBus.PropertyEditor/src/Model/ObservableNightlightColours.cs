/*
 * Presents the nightlight colour lists held by a shared data source and tracks the selected
 * profile by its index. The constructor subscribes to ColourSelection, so each change to that
 * index looks up the matching entry in the data source's profile list and stores it in
 * SelectedNightlightColourProfile. The initial value 0 is looked up the same way when the object
 * is constructed. Edits to custom and dynamic colours are passed straight through to the data
 * source.
 */
using DynamicData.Binding;
using ReactiveUI;
using IxneNor.CBus.PropertyEditor.Model.CBus;
using System.Collections.ObjectModel;
using System.Linq;

namespace IxneNor.CBus.PropertyEditor.Model
{
    public class ObservableNightlightColours : BaseNightlightColourVM
    {
        private readonly ObservableNightlightColoursDataSource nightlightColoursDataSource;

        public ObservableNightlightColours(ObservableNightlightColoursDataSource dataSource)
        {
            nightlightColoursDataSource = dataSource;
            // WhenAnyValue emits the current value immediately, so the data source's profile list
            // must already contain index 0 when this runs.
            this.WhenAnyValue(x => x.ColourSelection).Subscribe(UpdateSelectedColourProfile);
        }

        public override IObservableCollection<CustomUserColor> CustomUserColors => nightlightColoursDataSource.CustomUserColors;

        public override IObservableCollection<DynamicColor> DynamicColors => nightlightColoursDataSource.DynamicColors;

        public override ReadOnlyObservableCollection<NameBasedNightlightColourProfile> NightlightColourProfilesList => nightlightColoursDataSource.NightlightColourProfileListCollection;

        private int colourSelection;

        public override int ColourSelection
        {
            get => colourSelection;
            set => this.RaiseAndSetIfChanged(ref colourSelection, value);
        }

        private NameBasedNightlightColourProfile selectedNightlightColourProfile;
        public override NameBasedNightlightColourProfile SelectedNightlightColourProfile
        {
            get => selectedNightlightColourProfile;
            set => this.RaiseAndSetIfChanged(ref selectedNightlightColourProfile, value);
        }

        public override void UpdateUserColorDataSource(int currentIndex, CustomUserColor customUserColor)
        {
            nightlightColoursDataSource.UpdateCustomUserColors(currentIndex, customUserColor);
        }

        public override void NotifyUpdatedDynamicColorDataSource()
        {
            nightlightColoursDataSource.NotifyUpdatedDynamicColorDataSource();
        }

        public void UpdateSelectedColourProfile(int selection)
        {
            // First throws if no profile has the given Index; with the data source's fixed entries
            // 0 to 15, a selection of 9 resolves to the User1 profile.
            SelectedNightlightColourProfile = NightlightColourProfilesList.First(x => x.Index == selection);
        }
    }
}
