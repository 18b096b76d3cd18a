// Stand-in for the proprietary Common framework's ILog: a logger of one class, as
// LogfileManager.GetCurrentClassLogger gives it.
using System;

namespace Common.Logging.Interfaces
{
    public interface ILog
    {
        void Info(string message);
        void Warning(string message);
        void Error(string message);
        void Exception(Exception exception);
    }
}
