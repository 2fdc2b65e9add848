/*
 * Copies the value of the first child property of a CategoryEditorModel data context into the
 * PlaceHolderText element each time the control loads.
 */
using ActiproSoftware.Windows.Controls.Grids.PropertyData;
using IxneNor.CBus.PropertyEditor.Controls;
using System.Linq;
using System.Windows;
using System.Windows.Controls;


namespace IxneNor.CBus.Commission.Views
{
    /// <summary>
    /// Interaction logic for TextPlaceholderCustomControl.xaml
    /// </summary>
    public partial class TextPlaceholderCustomControl : BaseReactiveView<UserControl>
    {
        public TextPlaceholderCustomControl()
        {
            InitializeComponent();

            // The handler is subscribed once in the constructor, so the text is read again on
            // every Loaded event.
            Loaded += TextPlaceholderCustomControl_Loaded;
        }

        private void TextPlaceholderCustomControl_Loaded(object sender, RoutedEventArgs e)
        {
            // Get the data context.
            var categoryEditorModel = DataContext as CategoryEditorModel;

            if (categoryEditorModel != null && categoryEditorModel.Children.Any())
            {
                // This is a proper property model through which we can change value.
                var propertyModel = categoryEditorModel.Children.FirstOrDefault() as PropertyEditorDynamicPropertyModel;
                // If the first child is not a PropertyEditorDynamicPropertyModel, the existing
                // text stays; if its Value is not a string, the text is set to null.
                if (propertyModel != null)
                {
                    PlaceHolderText.Text = propertyModel.Value as string;
                }
            }
        }


    }
}
