/*
 * Wraps an optional action as a WPF ICommand that can always execute and carries display text;
 * executing with no action set does nothing.
 */
using System;
using System.Windows.Input;

namespace IxneNor.CBus.PropertyEditor.Model.Devices
{
    public class CustomButtonVm : ICommand
    {
        public string DisplayText { get; set; }

        public Action<Object> Command { get; set; }
        public event EventHandler CanExecuteChanged;

        public bool CanExecute(object parameter)
        {
            return true;
        }

        public void Execute(object parameter)
        {
            Command?.Invoke(parameter);
        }
    }

}
