/*
 * Wait dialog that shows a caption and a message. The constructor fills both through SetText,
 * which can be called again to change the text.
 */
namespace IxneNor.CBus.Commission.Views {
    /// <summary>
    ///     Interaction logic for WaitDialogWindow.xaml
    /// </summary>
    public partial class WaitDialogWindow {

        public WaitDialogWindow(string caption, string message) {
            InitializeComponent();

            SetText(caption, message);
        }

        /// <summary>
        /// This sets UI elements, so it must be called on the window's thread.
        /// </summary>
        public void SetText(string caption, string message) {
            CaptionTextBlock.Text = caption;
            MessageTextBlock.Text = message; 
        }
    }
}
