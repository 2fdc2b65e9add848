/*
 * Shows one project as a card. The constructor resolves a scheduler service, builds the view and
 * watches the view model's conversion state to set the colour, text and visibility of a status
 * text block. On activation, name and description are bound one way. The open, export, rename and
 * delete commands are tied to menu and context-menu items, and a double click on the control also
 * opens the project. When the pointer moves directly over the description, its tooltip gets the
 * text, broken into lines of about 62 characters when it is longer than that.
 */
using System.Linq;
using System.Windows;
using System.Windows.Media;
using ReactiveUI;
using IxneNor.CBus.Commission.ViewModels;
using Splat;
using ReactiveMarbles.ObservableEvents;
using System.Text;
using System;
using System.Reactive;
using System.Reactive.Linq;
using IxneNor.CBus.Services;
using IxneNor.CBus.Models;

namespace IxneNor.CBus.Commission.Views
{
	/// <summary>
	/// Interaction logic for ProjectControl.xaml
	/// </summary>
	public partial class ProjectControl : BaseReactiveView<ProjectViewModel>
    {
        private readonly ISchedulerService schedulerservice;
        public ProjectControl()
        {
            Log.Trace("Entered constructor");

            schedulerservice = Locator.Current.GetService<ISchedulerService>();

            InitializeComponent();

            this.WhenActivated(ViewActivated);

            // This subscription is set up outside WhenActivated, so it keeps running across
            // deactivation and reactivation of the view.
            this
                .WhenAnyValue(x => x.ViewModel.ConversionState)
                .Subscribe(state =>
                {
                    // A failed conversion uses the error brush and every other state uses the grey
                    // one. FindResource throws if either key is missing from the resource lookup
                    // chain.
                    ConversionTextBlock.Foreground = state is ProjectSqlConversionState.ConversionFailed
                    ? (SolidColorBrush)FindResource("SEErrorBrush")
                    : (SolidColorBrush)FindResource("SEDarkGrey2Brush");

                    ConversionTextBlock.Text = ProjectSqlConversionStateHelper.ToDisplayString(state);
                    // Hidden, not Collapsed, so the text block keeps its layout space once the
                    // project is converted.
                    ConversionTextBlock.Visibility = state is ProjectSqlConversionState.Converted
                        ? Visibility.Hidden
                        : Visibility.Visible;
                });

            Log.Trace("Exited constructor");
        }

        #region Binding
        private void ViewActivated(Action<IDisposable> disposable)
        {
            Log.Trace("Entered ViewActivated");

            if (disposable is null)
            {
                Log.Warn("Parameter disposable is null");
            }

            // Each binding handle goes to the activation callback so that it is disposed when the
            // view deactivates.
            disposable(this.OneWayBind(ViewModel, viewmodel => viewmodel.Name, view => view.NameTextBlock.Text));
            disposable(this.OneWayBind(ViewModel, viewmodel => viewmodel.Description, view => view.DescriptionTextBlock.Text));
            // An empty or whitespace-only description hides the block while keeping its space.
            disposable(this.OneWayBind(ViewModel, viewmodel => viewmodel.Description, view => view.DescriptionTextBlock.Visibility, value => string.IsNullOrWhiteSpace(value) ? Visibility.Hidden : Visibility.Visible));
            disposable(this.BindCommand(ViewModel, viewmodel => viewmodel.Open, view => view.OpenProjectMenuItem));
            disposable(this.BindCommand(ViewModel, viewmodel => viewmodel.Export, view => view.ExportProjectMenuItem));
            disposable(this.BindCommand(ViewModel, viewmodel => viewmodel.Rename, view => view.RenameProjectMenuItem));
            disposable(this.BindCommand(ViewModel, viewmodel => viewmodel.Delete, view => view.DeleteProjectMenuItem));
            disposable(this.BindCommand(ViewModel, viewmodel => viewmodel.Open, view => view.OpenProjectContextMenuItem));
            disposable(this.BindCommand(ViewModel, viewmodel => viewmodel.Export, view => view.ExportProjectContextMenuItem));
            disposable(this.BindCommand(ViewModel, viewmodel => viewmodel.Delete, view => view.DeleteProjectContextMenuItem));
            // A double click anywhere on the control is mapped to Unit and runs Open, the same
            // command as the two Open menu items. InvokeCommand skips the call while the command
            // cannot execute.
            disposable(Observable.Select(this.Events().MouseDoubleClick, x => Unit.Default).InvokeCommand(ViewModel, viewmodel => viewmodel.Open));

            Log.Trace("Exited ViewActivated");
        }
        #endregion

        #region TextBlock ToolTip
        private void DescriptionTextBlock_IsMouseDirectlyOverChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // Only the change to directly-over (NewValue true) rebuilds the tooltip; when the
            // pointer leaves, the last tooltip text stays.
            bool val = (bool)e.NewValue;

            if (!val) return;

            // Descriptions longer than 62 characters are wrapped; those of 62 or fewer are copied
            // as they are.
            if (DescriptionTextBlock.Text.Length > 62)
            {
                GetMultiLineProjectDescription();
            }
            else
            {
                // display text on DescriptionToolTip
                DescriptionToolTip.Text = DescriptionTextBlock.Text;
            }
        }

        private void GetMultiLineProjectDescription()
        {
            int count = 0;
            StringBuilder stb = new StringBuilder();
            var txt = DescriptionTextBlock.Text.ToString();

            for (int i = 0; i < txt.Length; i++)
            {
                char charcc = txt[i];

                // The first break comes after 61 characters. After the 61st character stb.Length
                // is 61, so count is 61 and the test fails. The 62nd character is then written
                // after a line break, and count is reset to 0.
                if (count + 1 < 62)
                {
                    stb.AppendFormat("{0}", charcc);
                    // count is taken from the builder's whole length, line breaks included. After
                    // the first break, the next break falls where that total modulo 62 reaches 61,
                    // not after a fixed number of characters on the line.
                    count = stb.Length % 62;
                }
                else
                {
                    stb.AppendFormat("{0}{1}", Environment.NewLine, charcc);
                    count = 0;
                }
            }
            DescriptionToolTip.Text = stb.ToString();
        }
        #endregion
    }
}
