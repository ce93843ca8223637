// Stand-in for DevExpress.XtraSplashScreen.SplashScreenManager overlay forms: the busy overlay
// is not rendered, so showing returns a handle and closing it has nothing to remove.
using System.Windows.Forms;

namespace DevExpress.XtraSplashScreen
{
    public interface IOverlaySplashScreenHandle
    {
    }

    public class SplashScreenManager
    {
        public static IOverlaySplashScreenHandle ShowOverlayForm(Control owner)
        {
            return new OverlayHandle();
        }

        public static void CloseOverlayForm(IOverlaySplashScreenHandle handle)
        {
        }

        private sealed class OverlayHandle : IOverlaySplashScreenHandle
        {
        }
    }
}
