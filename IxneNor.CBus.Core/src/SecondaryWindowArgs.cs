/*
 * Carries which secondary window to open, together with an untyped list of parameters for it.
 */
namespace IxneNor.CBus.Core
{
    public class SecondaryWindowArgs
    {
        public SecondaryWindowArgs()
        { }
        /// <summary>
        /// Because of params, callers can pass any number of window arguments directly.
        /// </summary>
        public SecondaryWindowArgs(SecondaryWindow windowtype, params object[] windowparameters)
        {
            WindowType = windowtype;
            WindowParameters = windowparameters;
        }

        public SecondaryWindow WindowType { get; set; }
        public object[] WindowParameters { get; set; } 
    }
}
