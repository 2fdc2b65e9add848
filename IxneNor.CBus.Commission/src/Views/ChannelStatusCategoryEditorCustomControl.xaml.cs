/*
 * Builds the channel status category editor and registers an activation handler that wires no
 * bindings.
 */
using ReactiveUI;

using System;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Windows;
using System.Windows.Controls;

using ActiproSoftware.Windows.Controls.Grids.PropertyData;

namespace IxneNor.CBus.Commission.Views
{
	public partial class ChannelStatusCategoryEditorCustomControl : BaseReactiveView<UserControl>
	{
		public ChannelStatusCategoryEditorCustomControl()
		{
			InitializeComponent();

			this.WhenActivated( d => this.ViewActivated( d ) );
        }

        /// <summary>
        /// The body is empty, so the disposable callback is never called.
        /// </summary>
        private void ViewActivated( Action<IDisposable> d )
		{
        }
    }
}
