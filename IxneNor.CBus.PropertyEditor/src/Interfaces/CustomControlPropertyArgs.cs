namespace IxneNor.CBus.PropertyEditor.Interfaces
{
    /// <summary>
    /// This class  is used to handle the custom property change event raised in the
    /// custom controls used in the grid.
    /// This event arguments uses  as a property changed notifier of
    /// a control hosted in the custom grid(Captures the property that has changed
    /// and the values it has changed to)
    /// </summary>
    public class CustomControlPropertyArgs
    {
        /// <summary>
        /// All three values are fixed at construction. No argument is checked, so any of them may
        /// be null.
        /// </summary>
        public string PropertyName { get; }
        public object NewValue { get; }
        public object OldValue { get; }

        /// <summary>
        /// Initializes a new instance of <see cref="CustomControlPropertyArgs"/>.
        /// </summary>
        /// <param name="proprtyname">Name of the property.</param>
        /// <param name="newvalue">The newvalue.</param>
        /// <param name="oldvalue">The oldvalue.</param>
        public CustomControlPropertyArgs(string proprtyname, object newvalue, object oldvalue)
        {
            PropertyName = proprtyname;
            NewValue = newvalue;
            OldValue = oldvalue;
        }
    }
}
