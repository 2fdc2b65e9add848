/*
 * Copies each CommandBinding from a bindable collection into the CommandBindings of the ListBox it
 * is attached to. This lets that list box handle those commands. Copying happens both on attach
 * and when the property is set, so the list box and the collection can arrive in either order.
 */
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Microsoft.Xaml.Behaviors;

namespace IxneNor.CBus.Commission.Classes
{
    /// <summary>
    /// Adds the bound command bindings (the view model's Copy/Paste) to the list box it is attached to.
    /// </summary>
    public class AttachCommandBindingsBehavior : Behavior<ListBox>
    {
        public static readonly DependencyProperty CommandBindingsProperty = DependencyProperty.Register(
            nameof(CommandBindings), typeof(ObservableCollection<CommandBinding>), typeof(AttachCommandBindingsBehavior),
            new PropertyMetadata(null, (d, _) => ((AttachCommandBindingsBehavior)d).AddBindings()));

        public ObservableCollection<CommandBinding> CommandBindings
        {
            get => (ObservableCollection<CommandBinding>)GetValue(CommandBindingsProperty);
            set => SetValue(CommandBindingsProperty, value);
        }

        protected override void OnAttached() => AddBindings();

        private void AddBindings()
        {
            // Before attaching there is no list box, and before binding there is no collection.
            // The later of the two events does the copying.
            if (AssociatedObject == null || CommandBindings == null)
            {
                return;
            }

            foreach (var binding in CommandBindings)
            {
                // Without this check, a binding would be added twice when both OnAttached and the
                // property callback run.
                if (!AssociatedObject.CommandBindings.Contains(binding))
                {
                    AssociatedObject.CommandBindings.Add(binding);
                }
            }
        }
    }
}
