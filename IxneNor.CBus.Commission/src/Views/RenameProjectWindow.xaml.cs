/*
 * A rename dialog that implements IViewFor by hand. The constructor closes the window from the
 * view model's DialogResult. Activation binds the names, the validation state and the Rename and
 * Cancel commands, and these bindings are disposed on deactivation.
 */
using ReactiveUI;

using System;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Windows;

using IxneNor.CBus.Commission.ViewModels;

namespace IxneNor.CBus.Commission.Views
{
	public partial class RenameProjectWindow : BaseWindow, IViewFor<RenameProjectViewModel>
	{
		/// <summary>
		/// Stored as a dependency property so that WhenAnyValue and the ReactiveUI bindings can
		/// observe changes to ViewModel.
		/// </summary>
		public static readonly DependencyProperty ViewModelProperty = DependencyProperty.Register( "ViewModel", typeof( RenameProjectViewModel ), typeof( RenameProjectWindow ) );

		public RenameProjectViewModel ViewModel
			{ get => (RenameProjectViewModel)this.GetValue( ViewModelProperty ); set => this.SetValue( ViewModelProperty, value ); }

		object IViewFor.ViewModel
		{
			get => this.ViewModel;
			// A value of any other type is stored as null instead of throwing.
			set => this.ViewModel = value as RenameProjectViewModel;
		}

		public RenameProjectWindow()
		{
			Log.Trace( "Entered constructor" );

			this.InitializeComponent();

			this.DataContext = this.ViewModel;

			this.WhenActivated( d => this.ViewActivated(d) );

			// WhereNotNull skips null results. Setting Window.DialogResult closes a window shown
			// with ShowDialog. This subscription is not passed to the activation disposables.
			this.WhenAnyValue( x => x.ViewModel.DialogResult ).WhereNotNull().Subscribe( result => this.DialogResult = result );

			Log.Trace( "Exited constructor" );
		}

		private void ViewActivated( Action<IDisposable> disposables )
		{
			Log.Trace( "Entered ViewActivated()" );

			disposables( this.OneWayBind( this.ViewModel, viewmodel => viewmodel.CurrentName, view => view.CurrentNameTextBlock.Text ) );
			disposables( this.Bind( this.ViewModel, viewmodel => viewmodel.Name, view => view.NewNameTextBox.Text ) );
			disposables( this.OneWayBind( this.ViewModel, viewmodel => viewmodel.NameErrors, view => view.NewNameErrorTextBlock.ToolTip ) );
			// The error marker is Hidden while the name is valid and Visible otherwise. Using
			// Hidden keeps its layout space reserved.
			disposables( this.OneWayBind( this.ViewModel, viewmodel => viewmodel.IsNameValid, view => view.NewNameErrorTextBlock.Visibility, value => value ? Visibility.Hidden : Visibility.Visible ) );
			disposables( this.BindCommand( this.ViewModel, vm => vm.Rename, v => v.RenameButton ) );
			disposables( this.BindCommand( this.ViewModel, vm => vm.Cancel, v => v.CancelButton ) );

			// Focus is set on each activation so the new name can be typed at once.
			this.NewNameTextBox.Focus(); /* Better user experience */

			Log.Trace( "Exited ViewActivated()" );
		}
	}
}
