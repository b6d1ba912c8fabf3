// Stand-in for NBug.Settings (NBug crash reporter): holds the settings the program sets; no report is ever sent.
using System;
using System.Collections.Generic;
using NBug.Core.Reporting.Info;
using NBug.Enums;

namespace NBug
{
    public static class Settings
    {
        private static readonly List<string> _destinations = new List<string>();

        /// <summary>
        /// Raised for every report before it would be sent, so the program can add its own data.
        /// </summary>
        public static event Action<Exception, Report> ProcessingException;

        public static bool ExitApplicationImmediately { get; set; }
        public static int SleepBeforeSend { get; set; }
        public static int StopReportingAfter { get; set; }
        public static bool ReleaseMode { get; set; }
        public static UIMode UIMode { get; set; }
        public static UIProvider UIProvider { get; set; }
        public static bool WriteLogToDisk { get; set; }
        public static StoragePath StoragePath { get; set; }
        public static MiniDumpType MiniDumpType { get; set; }
        public static string ReportFileNameTemplate { get; set; }
        public static string NBugDirectory { get; set; }
        public static bool DeferredReporting { get; set; }

        /// <summary>
        /// Destinations are remembered but never used: this stand-in sends nothing anywhere.
        /// </summary>
        public static void AddDestinationFromConnectionString(string connectionString)
        {
            _destinations.Add(connectionString);
        }

        internal static Report Process(Exception exception)
        {
            var report = new Report(exception);
            ProcessingException?.Invoke(exception, report);
            return report;
        }
    }
}
