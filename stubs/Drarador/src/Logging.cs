// Stand-in for the maker's platform library (Drarador.dll); not this product's code.
using System;

namespace Drarador.Logging
{
    /// <summary>
    /// 日志接口。
    /// </summary>
    public interface ILogger
    {
        void Debug(string message);

        void Info(string message);

        void Error(string message);

        void Error(string message, Exception exception);
    }

    /// <summary>
    /// 日志管理器：每行写明时间、级别与类型，写到标准错误输出。
    /// </summary>
    public static class LogManager
    {
        public static ILogger GetLogger(Type type)
        {
            return new ConsoleLogger(type);
        }

        private sealed class ConsoleLogger : ILogger
        {
            private readonly string name;

            public ConsoleLogger(Type type)
            {
                this.name = type == null ? string.Empty : type.FullName;
            }

            public void Debug(string message)
            {
                this.Write("DEBUG", message, null);
            }

            public void Info(string message)
            {
                this.Write("INFO", message, null);
            }

            public void Error(string message)
            {
                this.Write("ERROR", message, null);
            }

            public void Error(string message, Exception exception)
            {
                this.Write("ERROR", message, exception);
            }

            private void Write(string level, string message, Exception exception)
            {
                string line = string.Format("{0} {1} {2} - {3}", DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss,fff"), level, this.name, message);
                if (exception != null)
                {
                    line = line + Environment.NewLine + exception;
                }
                Console.Error.WriteLine(line);
            }
        }
    }
}
