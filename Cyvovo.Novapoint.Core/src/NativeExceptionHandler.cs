using System.Reflection;
using log4net;

namespace Cyvovo.Novapoint.Core
{
    /// <summary>
    /// Crash handling for the native modelling code. That code is not part of this build, so there
    /// is no native handler to install: the set-up is logged.
    /// </summary>
    public static class NativeExceptionHandler
    {
        private static readonly ILog m_Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        public static void SetupExceptionHandler(bool smokeTest)
        {
            m_Log.Info("Native exception handler set up" + (smokeTest ? " for a smoke test" : ""));
        }
    }
}
