// Stand-in for the maker's drawing helpers: DPI scaling (Mono has no Control.DeviceDpi, so the
// main window's DPI is used) and the product colours.
using System.Drawing;
using System.Windows.Forms;
using Cyvovo.Core.Application;

namespace Cyvovo.Core.UI
{
    public static class ScaleHelper
    {
        public static int ScaleValue(int value, int dpi)
        {
            return value * dpi / 96;
        }

        public static int ScaleValue(int value, Control control)
        {
            return ScaleValue(value, ApplicationBase.Instance?.MainForm?.DeviceDpi ?? 96);
        }
    }

    public static class ImageExtensions
    {
        /// <summary>The image scaled from 96 DPI to the control's DPI.</summary>
        public static Image MakeScaledImage(this Image image, Control control)
        {
            int width = ScaleHelper.ScaleValue(image.Width, control);
            return width == image.Width ? image : new Bitmap(image, width, ScaleHelper.ScaleValue(image.Height, control));
        }
    }

    public static class BrimetoColourDefinitions
    {
        public static readonly Color BrimetoBluePale = Color.FromArgb(204, 228, 247);

        public static readonly Color BrimetoBlack = Color.FromArgb(30, 30, 30);
    }
}
