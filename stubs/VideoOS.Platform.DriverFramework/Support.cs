// Stand-in for Milestone's MIP Driver Framework settings, exceptions and logging: only the members that the driver uses.
using System;

namespace VideoOS.Platform.DriverFramework.Data.Settings
{
    public class HardwareSetting
    {
    }
}

namespace VideoOS.Platform.DriverFramework.Exceptions
{
    public class MIPDriverException : Exception
    {
        public MIPDriverException(string message) : base(message)
        {
        }
    }

    public class ConnectionLostException : MIPDriverException
    {
        public ConnectionLostException(string message) : base(message)
        {
        }
    }
}

namespace VideoOS.Platform.DriverFramework.Utilities
{
    public static class Toolbox
    {
        public static class Log
        {
            public static void Trace(string message)
            {
                // Logs go to standard error here; the framework's Toolbox.Log writes its own log
                // instead.
                Console.Error.WriteLine(message);
            }

            public static void LogError(string source, string message)
            {
                Console.Error.WriteLine($"{source}: {message}");
            }
        }
    }
}
