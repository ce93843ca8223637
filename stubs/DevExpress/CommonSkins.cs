// Stand-in for DevExpress.Skins.CommonSkins and the skin elements read from it: skins are not
// rendered here, every element answers a fixed light grey border colour.
using System.Drawing;
using DevExpress.LookAndFeel;

namespace DevExpress.Skins
{
    public static class CommonSkins
    {
        public const string SkinFilterRowCard = "FilterRowCard";

        private static readonly Skin s_Skin = new Skin();

        public static Skin GetSkin(UserLookAndFeel lookAndFeel)
        {
            return s_Skin;
        }
    }

    public class Skin
    {
        private static readonly SkinElement s_Element = new SkinElement();

        public SkinElement this[string elementName] => s_Element;
    }

    public class SkinElement
    {
        public SkinBorder Border { get; } = new SkinBorder();
    }

    public class SkinBorder
    {
        public Color All { get; } = Color.FromArgb(214, 214, 214);
    }
}
