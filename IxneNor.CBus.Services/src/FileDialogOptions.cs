/*
 * Mutable set of file dialog options whose defaults live in the backing fields, so a new instance
 * can be used without setting anything.
 */
namespace IxneNor.CBus.Services
{
    public class FileDialogOptions
    {
        /// <summary>
        /// On by default are adding the extension, checking that the path exists and prompting
        /// before overwrite; checking that the file exists, the create prompt and multiselect start
        /// off.
        /// </summary>
        private bool _addExtension = true;
        private bool _checkFileExists;
        private bool _checkPathExists = true;
        private bool _createPrompt;
        /// <summary>
        /// The text options start as empty strings rather than null, so callers can read them
        /// without null checks.
        /// </summary>
        private string _defaultExt = string.Empty;
        private string _fileName = string.Empty;
        private string _filter = string.Empty;
        private int _filterIndex = 1;
        private string _initialDirectory = string.Empty;
        private bool _multiselect;
        private bool _overwritePrompt = true;
        private string _title = string.Empty;

        public bool AddExtension { get => _addExtension; set => _addExtension = value; }
        public bool CheckFileExists { get => _checkFileExists; set => _checkFileExists = value; }
        public bool CheckPathExists { get => _checkPathExists; set => _checkPathExists = value; }
        public bool CreatePrompt { get => _createPrompt; set => _createPrompt = value; }
        public string DefaultExt { get => _defaultExt; set => _defaultExt = value; }
        public string FileName { get => _fileName; set => _fileName = value; }
        public string Filter { get => _filter; set => _filter = value; }
        public int FilterIndex { get => _filterIndex; set => _filterIndex = value; }
        public string InitialDirectory { get => _initialDirectory; set => _initialDirectory = value; }
        public bool Multiselect { get => _multiselect; set => _multiselect = value; }
        public bool OverwritePrompt { get => _overwritePrompt; set => _overwritePrompt = value; }
        public string Title { get => _title; set => _title = value; }
        /// <summary>
        /// The only option with no backing field or default value, so it stays null until something
        /// sets it.
        /// </summary>
        public string[] FileNames { get; set; }

        public FileDialogOptions()
        {
        }
    }
}
