/*
 * Mutable holders for dialog input and output. DialogOptions carries whether to show a check box,
 * its text and its initial state. DialogResult carries the chosen reason and the final check box
 * state.
 */
namespace IxneNor.CBus.Services
{
    public class DialogOptions
    {
        private string _checkBoxText = string.Empty;
        public string CheckBoxText
            {
            get => _checkBoxText;
            set { _checkBoxText = value; }
        }
        private bool _showCheckBox;
        public bool ShowCheckBox
        {
            get => _showCheckBox;
            set
            {
                _showCheckBox = value;
            }
        }
        private bool _isChecked;
        public bool IsChecked 
        {
            get => _isChecked;
            set { _isChecked = value; }
        }
    }

    public class DialogResult
    {
        /// <summary>
        /// Starts as None, so a result that nothing has set reads as having no reason.
        /// </summary>
        private DialogReason _reason = DialogReason.None;
        public DialogReason Reason 
        {
            get => _reason;
            set { _reason = value; }
        }
        private bool _isChecked;
        public bool IsChecked 
        {
            get => _isChecked;
            set { _isChecked = value; }
        }

    }
}
