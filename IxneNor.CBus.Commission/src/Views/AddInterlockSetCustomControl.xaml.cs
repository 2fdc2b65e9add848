/*
 * Wires the Add button to an interlock channel section taken from the Actipro category editor in
 * DataContext. The button is enabled only while CanAddInterlockSet is true, and each click calls
 * AddInterlockSet(null). Both subscriptions are disposed when the view deactivates.
 */
using ActiproSoftware.Windows.Controls.Grids.PropertyData;

using IxneNor.CBus.PropertyEditor.Controls;
using IxneNor.CBus.PropertyEditor.Model.Devices;

using ReactiveMarbles.ObservableEvents;

using ReactiveUI;

using System;
using System.Linq;
using System.Reactive.Linq;

namespace IxneNor.CBus.Commission.Views
{
    public partial class AddInterlockSetCustomControl : BaseReactiveView<InterlockChannelsSection>
    {
        public AddInterlockSetCustomControl()
        {
            this.InitializeComponent();

            this.WhenActivated( this.ViewActivated );
        }

        private void ViewActivated( Action<IDisposable> disposable )
        {
            // Nothing is wired unless DataContext is a CategoryEditorModel whose first child is a
            // dynamic property.
            if (this.DataContext is CategoryEditorModel collection && collection.Children.Any() 
                && collection.Children.FirstOrDefault() is PropertyEditorDynamicPropertyModel dynamicProperty)
            {
                // If the target is another type, this is null and the enable subscription is
                // skipped.
                this.ViewModel = dynamicProperty.Target as InterlockChannelsSection;
                var canAddSubscription = this.ViewModel?.WhenAnyValue( x => x.CanAddInterlockSet ).Subscribe( v => this.AddButton.IsEnabled = v );
                if (canAddSubscription != null)
                {
                    disposable( canAddSubscription );
                }
                // The view model is cast at click time, so a click does nothing when it does not
                // implement IChannelInterlockAddSupport.
                disposable( this.AddButton.Events().Click.Do(_ => (this.ViewModel as IChannelInterlockAddSupport)?.AddInterlockSet( null ) ).Subscribe() );
            }
        }
    }
}
