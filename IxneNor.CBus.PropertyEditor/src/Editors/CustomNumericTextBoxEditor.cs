/*
 * Internal property editor that only names its value template resource key.
 */
namespace IxneNor.CBus.PropertyEditor.Editors
{
	using ActiproSoftware.Windows.Controls.Grids.PropertyEditors;

	internal class CustomNumericTextBoxEditor : PropertyEditor
	{
		public CustomNumericTextBoxEditor() : base()
		{
      ValueTemplateKey = "CustomNumericTextBoxEditorTemplate";
		}
	}
}
