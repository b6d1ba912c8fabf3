// Stand-in for NBug.Core.Reporting.Info.Report (NBug crash reporter): one report, with the program's own data.
using System;

namespace NBug.Core.Reporting.Info
{
    public class Report
    {
        public Report(Exception exception)
        {
            Exception = exception;
            CreatedAt = DateTime.UtcNow;
        }

        public Exception Exception { get; }

        public DateTime CreatedAt { get; }

        /// <summary>
        /// Data the program attaches to the report (serialized with it by the real library).
        /// </summary>
        public object CustomInfo { get; set; }
    }
}
