// Stand-in for the Divelements SandGrid and SandRibbon and the TD.SandDock libraries, which are
// not served here. Only ActivateProduct is called; it records nothing and activates nothing.
namespace Divelements.SandGrid
{
    public class SandGridBase
    {
        public static void ActivateProduct(string key)
        {
        }
    }
}

namespace Divelements.SandRibbon
{
    public class Ribbon
    {
        public static void ActivateProduct(string key)
        {
        }
    }
}

namespace TD.SandDock
{
    public class SandDockManager
    {
        public static void ActivateProduct(string key)
        {
        }
    }
}
