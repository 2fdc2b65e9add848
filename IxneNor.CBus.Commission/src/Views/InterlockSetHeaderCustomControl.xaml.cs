/*
 * Code-behind for an interlock set header whose remove handler deletes the entry held in the
 * property model's Value through that model's Target.
 */
using IxneNor.CBus.PropertyEditor.Controls;
using IxneNor.CBus.PropertyEditor.Model.Devices;
using ReactiveUI;
using System.Reactive.Disposables;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Reactive.Linq;

namespace IxneNor.CBus.Commission.Views
{
    /// <summary>
    /// Interaction logic for InterlockSetHeaderCustomControl.xaml
    /// </summary>
    public partial class InterlockSetHeaderCustomControl : BaseReactiveView<UserControl>
    {
        #region Construction/Destruction

        public InterlockSetHeaderCustomControl()
        {
            InitializeComponent();
          
        }

        /// <summary>
        /// This does nothing unless DataContext is a PropertyEditorDynamicPropertyModel whose
        /// Target implements IChannelInterlockRemoveSupport. The item removed is the model's own
        /// Value.
        /// </summary>
        private void RemoveButton_Click(object sender, RoutedEventArgs e)
        {
            {
                if (DataContext is PropertyEditorDynamicPropertyModel model &&
                    model.Target is IChannelInterlockRemoveSupport interlockRemovable)
                {
                    interlockRemovable.RemoveInterlockSet(model.Value);
                }
            }
        }

        #endregion
    }
}
