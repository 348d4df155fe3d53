/*
 * GetLogger builds a new ErrorLog on every call, named by the given string or by a type's full
 * name; its Warn writes one line, WARN [name] message, to Console.Error.
 */
using System;

namespace Ufida.T.EAP.Logging
{
    public interface ILog
    {
        void Warn(object message);
    }

    /// <summary>
    /// 日志: 警告写到标准错误，带日志名
    /// </summary>
    public class LogManager
    {
        public static ILog GetLogger(string name)
        {
            return new ErrorLog(name);
        }

        public static ILog GetLogger(Type type)
        {
            return GetLogger(type.FullName);
        }

        private class ErrorLog : ILog
        {
            private string name;

            public ErrorLog(string name)
            {
                this.name = name;
            }

            public void Warn(object message)
            {
                Console.Error.WriteLine("WARN [" + name + "] " + message);
            }
        }
    }
}
