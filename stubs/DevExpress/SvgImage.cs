// Stand-in for DevExpress.Utils.Svg.SvgImage: the type menu items accept for SVG icons. SVG is
// not rendered here; menus show the plain Image instead.
namespace DevExpress.Utils.Svg
{
    public class SvgImage
    {
    }
}
