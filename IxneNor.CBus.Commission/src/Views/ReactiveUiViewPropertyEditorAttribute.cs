using ReactiveUI;

namespace IxneNor.CBus.Commission.Views
{
    /// <summary>
    /// Marks a view as the property editor view for the given view model type.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class)]
    public class ReactiveUiViewPropertyEditorAttribute : Attribute
    {
        public ReactiveUiViewPropertyEditorAttribute(Type viewModelType) => ViewModelType = viewModelType;

        public Type ViewModelType { get; }
    }

    /// <summary>View model of <see cref="CustomButtonControl"/>.</summary>
    public class CustomButtonVM : ReactiveObject
    {
    }

    /// <summary>View model of <see cref="CheckBoxWithComboBoxControl"/>.</summary>
    public class CheckBoxWithComboboxVM : ReactiveObject
    {
    }

    /// <summary>View model of <see cref="CustomInt32EditBox"/>.</summary>
    public class CustomInt32EditBoxVM : ReactiveObject
    {
    }
}
