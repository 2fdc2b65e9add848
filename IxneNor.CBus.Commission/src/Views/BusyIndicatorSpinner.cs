using System.Windows.Controls;

namespace IxneNor.CBus.Commission.Views
{
    /// <summary>
    /// Busy indicator shown while a view waits for work: an indeterminate progress bar.
    /// </summary>
    public class BusyIndicatorSpinner : UserControl
    {
        public BusyIndicatorSpinner()
        {
            Content = new ProgressBar { IsIndeterminate = true, Width = 100, Height = 10 };
        }
    }
}
