/*
 * Describes a combo box whose string entries can be edited in place. IsValidValue tests candidate
 * text and UpdateItem writes new text into the entry at an index. Error and IsValid are settable,
 * so a validation outcome can be stored on the object.
 */
using DynamicData.Binding;
using IxneNor.CBus.PropertyEditor.Model.Devices;

namespace IxneNor.CBus.PropertyEditor
{
    public interface IInlineEditableStringComboBox
    {
        int SelectedLabelIndex { get; set; }

        IObservableCollection<KeyValueSelectionPair> ComboBoxItemSource { get; }

        string Error { get; set; }

        bool IsValid { get; set; }

        bool IsValidValue(string inputText);

        void UpdateItem(int index, string newItem);
    }
}
