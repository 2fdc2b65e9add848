/*
 * Declares contracts for output devices. IGroupLevelEditorDevice adds a group address lookup by
 * property name on top of IOutputDeviceEssentials. The numbered application interfaces stack on
 * one another, so each inherits every lower-numbered settable Application property.
 */
using ActiproSoftware.Windows.Controls.Grids.PropertyEditors;
using IxneNor.CBus.PropertyEditor;
using IxneNor.CBus.PropertyEditor.Editors;
using IxneNor.CBus.PropertyEditor.Model.CBus;


namespace IxneNor.CBus.PropertyEditor.Model.Devices
{
    public interface IGroupLevelEditorDevice : IOutputDeviceEssentials
    {
        int GetGroupAddress(string propertyname);
    }

    public interface IOutputDeviceEssentials
    {
        int NetworkAddress { get; }
        
        /// <summary>
        /// The lookup takes a property name, so a device can return a different application for
        /// each property.
        /// </summary>
        int GetApplication(string propertyname);
    }

    public interface IOneApplicationDevice
    {
        public int Application1 { get; set; }
    }    
    
    public interface ITwoApplicationDevice : IOneApplicationDevice
    {
        public int Application2 { get; set; }
    }

    public interface IThreeApplicationDevice : ITwoApplicationDevice
    {
        public int Application3 { get; set; }
    }

    /// <summary>
    /// Implementing this interface therefore requires all of Application1 through Application4,
    /// each with a setter.
    /// </summary>
    public interface IFourApplicationDevice : IThreeApplicationDevice
    {
        public int Application4 { get; set; }
    }
}
