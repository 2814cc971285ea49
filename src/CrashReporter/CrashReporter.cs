using System;

using Launcher.Diagnostics;
using Sentry;

namespace Launcher.CrashReporter
{
    /// <summary>
    /// Crash reports through Sentry. The DSN comes from Sentry's own SENTRY_DSN environment
    /// variable; with none set, nothing is sent.
    /// </summary>
    public static class CrashReporter
    {
        public static void Initialize()
        {
            SentrySdk.Init(options =>
            {
                // Sentry refuses a missing DSN; an empty one turns it off.
                options.Dsn = Environment.GetEnvironmentVariable("SENTRY_DSN") ?? string.Empty;
                options.Release = AssemblyInfo.VersionString;
            });
        }

        public static void SendException(Exception? exception)
        {
            if (exception != null)
            {
                SentrySdk.CaptureException(exception);
            }
        }
    }
}
