// Stand-in for DevExpress.Utils appearance types: AppearanceObject (colours, font, font style and
// text alignment used when the tree list paints), DefaultBoolean and HorzAlignment.
using System.Drawing;
using DevExpress.Utils.Drawing;

namespace DevExpress.Utils
{
    public enum DefaultBoolean
    {
        Default,
        True,
        False
    }

    public enum HorzAlignment
    {
        Default,
        Near,
        Center,
        Far
    }

    public class AppearanceObject
    {
        public Color BackColor { get; set; }
        public Color ForeColor { get; set; }
        public Color BorderColor { get; set; }
        public Font Font { get; set; }

        /// <summary>Styles added to the control's font when this appearance is painted.</summary>
        public FontStyle FontStyleDelta { get; set; }

        public TextOptions TextOptions { get; } = new TextOptions();

        public void Assign(AppearanceObject source)
        {
            BackColor = source.BackColor;
            ForeColor = source.ForeColor;
            BorderColor = source.BorderColor;
            Font = source.Font;
            FontStyleDelta = source.FontStyleDelta;
            TextOptions.HAlignment = source.TextOptions.HAlignment;
        }
    }
}

namespace DevExpress.Utils.Drawing
{
    public class TextOptions
    {
        public HorzAlignment HAlignment { get; set; }
    }
}
