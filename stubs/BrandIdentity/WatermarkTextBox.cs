// Stand-in for BrandIdentity: a text box (the project sets no watermark text on it).
using System.Windows.Controls;

namespace JaldeMex.BrandIdentity.Controls
{
    public class WatermarkTextBox : TextBox
    {
    }
}
