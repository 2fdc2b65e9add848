/*
 * Lets a custom control push a value into its property through one arguments object.
 */
namespace IxneNor.CBus.PropertyEditor.Interfaces
{
    public interface ICustomControlProperty
    {
        void UpdatePropertyValue(CustomControlPropertyArgs customControlPropertyArgs);
    }
}
