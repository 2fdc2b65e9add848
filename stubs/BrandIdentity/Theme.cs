// Stand-in for BrandIdentity: the brand brushes the views look up by key (FindResource("SEErrorBrush") ...).
using System.Windows;
using System.Windows.Media;

namespace JaldeMex.BrandIdentity
{
    /// <summary>The brand brushes, each under its own name; merged into the application's resources.</summary>
    public class Theme : ResourceDictionary
    {
        public const string SEBlackBrush = nameof(SEBlackBrush);
        public const string SEDarkGreyBrush = nameof(SEDarkGreyBrush);
        public const string SEDarkGrey2Brush = nameof(SEDarkGrey2Brush);
        public const string SEErrorBrush = nameof(SEErrorBrush);
        public const string SEInformationBrush = nameof(SEInformationBrush);
        public const string SELifeGreenBrush = nameof(SELifeGreenBrush);
        public const string SERedBrush = nameof(SERedBrush);
        public const string SESuccessBrush = nameof(SESuccessBrush);
        public const string SESunflowerYellowBrush = nameof(SESunflowerYellowBrush);
        public const string SEUltraLightGrey6Brush = nameof(SEUltraLightGrey6Brush);
        public const string SEWarningBrush = nameof(SEWarningBrush);

        public Theme()
        {
            Add(SEBlackBrush, 0x333333);
            Add(SEDarkGreyBrush, 0x626469);
            Add(SEDarkGrey2Brush, 0x9FA0A4);
            Add(SEErrorBrush, 0xDC0A0A);
            Add(SEInformationBrush, 0x0087CD);
            Add(SELifeGreenBrush, 0x3DCD58);
            Add(SERedBrush, 0xDC0A0A);
            Add(SESuccessBrush, 0x3DCD58);
            Add(SESunflowerYellowBrush, 0xFFD100);
            Add(SEUltraLightGrey6Brush, 0xF7F7F7);
            Add(SEWarningBrush, 0xE47F00);
        }

        private void Add(string key, int rgb)
        {
            var brush = new SolidColorBrush(Color.FromRgb((byte)(rgb >> 16), (byte)(rgb >> 8), (byte)rgb));
            brush.Freeze();
            Add(key, brush);
        }
    }
}
