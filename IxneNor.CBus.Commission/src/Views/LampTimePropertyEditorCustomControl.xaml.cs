/*
 * Code-behind for a lamp time editor whose reset button writes zero to the bound property model's
 * Value.
 */
using System;

using ActiproSoftware.Windows.Controls.Grids.PropertyData;

using IxneNor.CBus.PropertyEditor.Model;

namespace IxneNor.CBus.Commission.Views
{
    public partial class LampTimePropertyEditorCustomControl
        : BaseReactiveView<System.Windows.Controls.UserControl>
    {
        public LampTimePropertyEditorCustomControl()
        {
            this.InitializeComponent();
        }

        /// <summary>
        /// The DataContext must be a CachedPropertyModelBase or NotSupportedException is thrown;
        /// the zero is written as a uint (0u).
        /// </summary>
        private void LampTimeResetBtn_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            ((DataContext as CachedPropertyModelBase)
                ?? throw new NotSupportedException($"{nameof(LampTimePropertyEditorCustomControl)}: The DataContext type {DataContext.GetType()} is not supported."))
                .Value = 0u;
        }
    }
}
