using System;
using System.IO;
using System.Reflection;

namespace SyroTec
{
    /// <summary>
    /// The program's log: one file in the temp folder named after the program, one line per entry.
    /// </summary>
    public class Logger : IDisposable
    {
        private static Logger instance;

        private static readonly object instanceSync = new object();

        private readonly object sync = new object();

        private readonly string logFile;

        private StreamWriter writer;

        // Set to null at exit; the next write makes a new one.
        public static Logger Instance
        {
            get
            {
                lock (instanceSync)
                {
                    if (instance == null)
                        instance = new Logger();
                    return instance;
                }
            }
            set
            {
                lock (instanceSync)
                {
                    instance = value;
                }
            }
        }

        private Logger()
        {
            Assembly entry = Assembly.GetEntryAssembly();
            string name = entry != null ? entry.GetName().Name : "SyroTec";
            logFile = Path.Combine(Path.GetTempPath(), name + ".log");
        }

        public void WriteToLogInformation(string message)
        {
            Write("INFO", message);
        }

        public void WriteToLogVerbose(string message)
        {
            Write("VERBOSE", message);
        }

        public void WriteException(string message, Exception ex)
        {
            Write("ERROR", message + ": " + ex);
        }

        public void WriteUnhandledException(string message, Exception ex)
        {
            Write("FATAL", message + ": " + ex);
        }

        private void Write(string level, string message)
        {
            lock (sync)
            {
                try
                {
                    if (writer == null)
                        writer = new StreamWriter(logFile, true) { AutoFlush = true };
                    writer.WriteLine("{0:yyyy-MM-dd HH:mm:ss.fff} {1} {2}", DateTime.Now, level, message);
                }
                catch (IOException)
                {
                    // A log that can't be written must not stop the program.
                }
            }
        }

        public void Dispose()
        {
            lock (sync)
            {
                if (writer != null)
                {
                    writer.Dispose();
                    writer = null;
                }
            }
        }
    }
}
