// Stand-in for the DevExpress skin, look-and-feel and DPI calls made at start-up. DevExpress is not
// served here and skins are not rendered: these calls are accepted and change nothing.
using System.Reflection;

namespace DevExpress.Skins
{
    public class SkinManager
    {
        public static SkinManager Default { get; } = new SkinManager();

        public void RegisterAssembly(Assembly assembly)
        {
        }

        public static void EnableFormSkins()
        {
        }
    }
}

namespace DevExpress.UserSkins
{
    /// <summary>Marks the assembly that holds the product's own skin.</summary>
    public class TrimbleSkins
    {
    }

    public static class BonusSkins
    {
        public static void Register()
        {
        }
    }
}

namespace DevExpress.LookAndFeel
{
    public class UserLookAndFeel
    {
        public static UserLookAndFeel Default { get; } = new UserLookAndFeel();

        public void SetSkinStyle(string skinName)
        {
        }
    }
}

namespace DevExpress.Utils.DPI
{
    public enum DpiAwarenessKind
    {
        PerMonitorV2
    }

    public class DpiAwarenessHelper
    {
        public static DpiAwarenessHelper Default { get; } = new DpiAwarenessHelper();

        public void SetDpiAware(DpiAwarenessKind kind)
        {
        }
    }
}
