/*
 * Abstract base for a checkbox-plus-combo view model. Subclasses supply the checked state, the
 * selected integer value, a tooltip and the options, and each ComboBoxOption pairs display text
 * with its value. The constructor registers those three property names with TrackProperties.
 */
using System.Collections.ObjectModel;
namespace IxneNor.CBus.PropertyEditor.Model;

public abstract class BaseMemberComboVM : BaseCompositeVM
{
    public record ComboBoxOption(string DisplayValue, int SelectedValue);

    public abstract bool IsChecked { get; set; }
    public abstract int SelectedValue { get; set; }
    public abstract string ToolTip { get; }
    public abstract ReadOnlyObservableCollection<ComboBoxOption> ItemsSource { get; }

    protected BaseMemberComboVM()
    {
        Log.Trace($"Entered {nameof(BaseMemberComboVM)}");

        // Things to do when any property changes
        TrackProperties(new[]
        {
            nameof(IsChecked),
            nameof(SelectedValue),
            nameof(ItemsSource)
        });

        Log.Trace($"Exited {nameof(BaseMemberComboVM)}");
    }
}
