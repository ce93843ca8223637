using System;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Cyvovo.Core.Application;
using log4net;

namespace Cyvovo.Novapoint.ExceptionHandler
{
    /// <summary>
    /// Logs every exception that no code catches, on the UI thread and on other threads, and shows
    /// those on the UI thread to the user.
    /// </summary>
    public static class QuadriUnhandledExceptionHandler
    {
        private static readonly ILog m_Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        public static void RegisterEventHandler()
        {
            AppDomain.CurrentDomain.UnhandledException += CurrentDomain_UnhandledException;
            System.Windows.Forms.Application.ThreadException += Application_ThreadException;
        }

        private static void CurrentDomain_UnhandledException(object sender, UnhandledExceptionEventArgs e)
        {
            m_Log.Fatal("Unhandled exception", e.ExceptionObject as Exception);
        }

        private static void Application_ThreadException(object sender, ThreadExceptionEventArgs e)
        {
            m_Log.Fatal("Unhandled exception on the UI thread", e.Exception);
            // With this event handled WinForms shows nothing itself, so the user is told here.
            ApplicationBase application = ApplicationBase.Instance;
            MessageBox.Show(application?.MainForm, e.Exception.Message, application?.Title, MessageBoxButtons.OK, MessageBoxIcon.Error);
        }
    }
}
