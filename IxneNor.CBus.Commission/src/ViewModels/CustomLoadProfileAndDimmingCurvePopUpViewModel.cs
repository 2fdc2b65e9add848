/*
 * Builds the choice list and caption for a pop-up that offers four custom slots, keyed 4 to 7,
 * depending on the property name the caller passes. The name is compared with localized resource
 * strings, so it must match one of them exactly.
 */
using ReactiveUI;
using IxneNor.CBus.Language;
using System.Collections.Generic;
using System.Linq;

namespace IxneNor.CBus.Commission.ViewModels
{
    public class CustomLoadProfileAndDimmingCurvePopUpViewModel : ValidatableViewModel
    {
        private KeyValuePair<int, string> selecteditem;

        public CustomLoadProfileAndDimmingCurvePopUpViewModel(string propertySelected)
        {
            // Items are built before SelectedItem because ElementAt(0) needs them. An unmatched
            // property name yields an empty dictionary, and ElementAt(0) then throws
            // ArgumentOutOfRangeException.
            CustomSelectionItems = LoadCustomSelectionList(propertySelected);
            SelectedItem = CustomSelectionItems.ElementAt(0);
            CaptionText = GetCaptionText(propertySelected);
        }

        public IDictionary<int, string> CustomSelectionItems { get; }

        public KeyValuePair<int, string> SelectedItem
        {
            get => selecteditem;
            set => this.RaiseAndSetIfChanged(ref selecteditem, value);
        }

        public string CaptionText { get; }

        private IDictionary<int, string> LoadCustomSelectionList(string selectedProperty)
        {
            // The load-profile choice lists curve names and the dimming-curve choice lists profile
            // names. Both use the same keys 4 to 7.
            if (selectedProperty == Language.PropertyEditor.LoadProfile)
            {
                return new Dictionary<int, string>
                {
                    {4, "Custom Curve A" },
                    {5, "Custom Curve B"},
                    {6, "Custom Curve C"},
                    {7, "Custom Curve D"}
                };
            }
            else if (selectedProperty == Language.PropertyEditor.DimmingCurve)
            {
                return new Dictionary<int, string>
                {
                    {4, "Custom Profile A" },
                    {5, "Custom Profile B"},
                    {6, "Custom Profile C"},
                    {7, "Custom Profile D"}
                };
            }
            else
            {
                return new Dictionary<int, string>();
            }
        }

        private string GetCaptionText(string selectedProperty)
        {
            // Mirrors the list choice: load profile returns the dimming-curve caption, dimming
            // curve returns the load-profile caption, and anything else returns an empty string.
            if (selectedProperty == Language.PropertyEditor.LoadProfile)
            {
                return Language.PropertyEditor.CustomDimmingCurveReadFromFile;
            }
            else if (selectedProperty == Language.PropertyEditor.DimmingCurve)
            {
                return Language.PropertyEditor.CustomLoadProfileReadFromFile;
            }
            else
            {
                return string.Empty;
            }
        }
    }
}
