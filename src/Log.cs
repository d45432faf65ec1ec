/*
 * Wraps NLog behind a lazily created singleton so code anywhere can log through Log.Instance with
 * a source tag. The first access to Instance loads NLog configuration from file. Each of the six
 * levels has three overloads: message with format arguments, bare exception, and exception with
 * message. Each overload writes to the NLog logger named after the source, then echoes text to the
 * console. A failing console write is ignored.
 */
using NLog;
using NLog.Config;

namespace PeltaFen
{
    public sealed class Log
    {
        #region singleton implementation
        /// <summary>
        /// Volatile, so a thread that sees a non-null reference outside the lock also sees a fully
        /// initialized instance.
        /// </summary>
        private static volatile Log _instance;
        private static readonly object Sync = new();

        public static Log Instance
        {
            get
            {
                // The outer test skips the lock once the instance exists. The inner test stops two
                // threads that both saw null from each creating an instance.
                if (_instance == null)
                {
                    lock (Sync)
                    {
                        if (_instance == null)
                        {
                            var log = new Log();
                            log.Init();
                            // Published only after Init finishes, so no caller receives an
                            // instance before NLog is configured.
                            _instance = log;
                        }
                    }
                }

                return _instance;
            }
        }
        #endregion

        private NLog.LogFactory _factory;

        private void Init()
        {
            if (_factory == null)
            {
                _factory = new NLog.LogFactory();
            }

            // Configures the global LogManager from NLog's default configuration file. Logger
            // below takes its loggers from that same LogManager.
            NLog.LogManager.Setup().LoadConfigurationFromFile();
        }

        private NLog.Logger Logger(object obj)
        {
            // A string source is used as the logger name itself, such as "Program". Any other
            // object names the logger after its runtime type. A null source throws a
            // NullReferenceException here.
            return NLog.LogManager.GetLogger(obj as string ?? obj.GetType().Name);
        }

        public void Info(object obj, string message, params object[] args)
        {
            Logger(obj).Info(message, args);
            try
            {
                // Console.WriteLine treats the message as a composite format with the same args. A
                // message with unmatched braces throws FormatException here, after NLog has
                // already recorded it.
                Console.WriteLine(message, args);
            }
            catch { }
        }

        public void Info(object obj, Exception ex)
        {
            Logger(obj).Info(ex);
            try
            {
                // Only the exception's Message reaches the console. NLog receives the full
                // exception.
                Console.WriteLine(ex.Message);
            }
            catch { }
        }

        public void Info(object obj, Exception ex, string message, params object[] args)
        {
            Logger(obj).Info(ex, message, args);
            try
            {
                // The console shows only the formatted message, not the exception.
                Console.WriteLine(message, args);
            }
            catch { }
        }

        public void Warn(object obj, string message, params object[] args)
        {
            Logger(obj).Warn(message, args);
            try
            {
                Console.WriteLine(message, args);
            }
            catch { }
        }

        public void Warn(object obj, Exception ex)
        {
            Logger(obj).Warn(ex);
            try
            {
                Console.WriteLine(ex.Message);
            }
            catch { }
        }

        public void Warn(object obj, Exception ex, string message, params object[] args)
        {
            Logger(obj).Warn(ex, message, args);
            try
            {
                Console.WriteLine(message, args);
            }
            catch { }
        }

        public void Debug(object obj, string message, params object[] args)
        {
            // Request and response bodies logged by Environment pass through here. They reach the
            // console whatever level filtering NLog applies.
            Logger(obj).Debug(message, args);
            try
            {
                Console.WriteLine(message, args);
            }
            catch { }
        }

        public void Debug(object obj, Exception ex)
        {
            Logger(obj).Debug(ex);
            try
            {
                Console.WriteLine(ex.Message);
            }
            catch { }
        }

        public void Debug(object obj, Exception ex, string message, params object[] args)
        {
            Logger(obj).Debug(ex, message, args);
            try
            {
                Console.WriteLine(message, args);
            }
            catch { }
        }

        public void Error(object obj, string message, params object[] args)
        {
            Logger(obj).Error(message, args);
            try
            {
                Console.WriteLine(message, args);
            }
            catch { }
        }

        public void Error(object obj, Exception ex)
        {
            Logger(obj).Error(ex);
            try
            {
                Console.WriteLine(ex.Message);
            }
            catch { }
        }

        public void Error(object obj, Exception ex, string message, params object[] args)
        {
            Logger(obj).Error(ex, message, args);
            try
            {
                Console.WriteLine(message, args);
            }
            catch { }
        }

        public void Trace(object obj, string message, params object[] args)
        {
            Logger(obj).Trace(message, args);
            try
            {
                Console.WriteLine(message, args);
            }
            catch { }
        }

        public void Trace(object obj, Exception ex)
        {
            Logger(obj).Trace(ex);
            try
            {
                Console.WriteLine(ex.Message);
            }
            catch { }
        }

        public void Trace(object obj, Exception ex, string message, params object[] args)
        {
            Logger(obj).Trace(ex, message, args);
            try
            {
                Console.WriteLine(message, args);
            }
            catch { }
        }

        public void Fatal(object obj, string message, params object[] args)
        {
            Logger(obj).Fatal(message, args);
            try
            {
                Console.WriteLine(message, args);
            }
            catch { }
        }

        public void Fatal(object obj, Exception ex)
        {
            Logger(obj).Fatal(ex);
            try
            {
                Console.WriteLine(ex.Message);
            }
            catch { }
        }

        public void Fatal(object obj, Exception ex, string message, params object[] args)
        {
            Logger(obj).Fatal(ex, message, args);
            try
            {
                Console.WriteLine(message, args);
            }
            catch { }
        }
    }
}
