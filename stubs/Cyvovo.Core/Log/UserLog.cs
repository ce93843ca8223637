// Stand-in for the maker's user log: messages meant for the user, written to the program's log.
using System;
using log4net;

namespace Cyvovo.Core.Log
{
    public interface IUserLog
    {
        void Info(string message);

        void Error(string message);

        void Fatal(string message);
    }

    public static class UserLogManager
    {
        public static IUserLog GetLogger(Type type)
        {
            return new UserLog(LogManager.GetLogger(type ?? typeof(UserLog)));
        }

        private class UserLog : IUserLog
        {
            private readonly ILog m_Log;

            public UserLog(ILog log)
            {
                m_Log = log;
            }

            public void Info(string message)
            {
                m_Log.Info(message);
            }

            public void Error(string message)
            {
                m_Log.Error(message);
            }

            public void Fatal(string message)
            {
                m_Log.Fatal(message);
            }
        }
    }
}
