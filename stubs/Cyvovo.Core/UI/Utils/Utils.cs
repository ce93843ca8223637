// Stand-in for the maker's UI utilities: SVG rendering (not rebuilt: a blank bitmap of the asked
// size) and the wait cursor.
using System;
using System.Drawing;
using System.Windows.Forms;

namespace Cyvovo.Core.UI.Utils
{
    public class BaseSvgImageHelper
    {
        public static BaseSvgImageHelper Create()
        {
            return new BaseSvgImageHelper();
        }

        public Bitmap ConvertSvgToBitmap_FromResource(string resourceKey, byte[] svg, int width, int height)
        {
            return new Bitmap(Math.Max(width, 1), Math.Max(height, 1));
        }
    }

    public sealed class WaitCursor : IDisposable
    {
        private readonly Cursor m_Previous = Cursor.Current;

        public WaitCursor()
        {
            Cursor.Current = Cursors.WaitCursor;
        }

        public void Dispose()
        {
            Cursor.Current = m_Previous;
        }
    }
}
