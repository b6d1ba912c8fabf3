/*
 * Checks two Help menu jobs. The log form must show lines logged before its handle exists.
 * Program's NBug processing-exception handler must attach a ReportInfo carrying the trace log and
 * machine figures.
 */
using System;
using System.Reflection;
using NBug.Core.Reporting.Info;
using RenreVia.Base.Utilities;
using RenreVia.UI;
using Xunit;

namespace RenreVia.Tests.Main
{
    /// <summary>
    /// The Help menu's jobs below their WPF windows: the log window and the bug report.
    /// </summary>
    public class HelpMenuTests
    {
        [Fact]
        public void TheLogWindowShowsTheLinesLoggedBeforeItOpens()
        {
            using (var form = new LogForm())
            {
                Logger.Info("log window test line");
                // Reading Handle creates the window handle after the line was logged, which is
                // when the text must appear.
                var handle = form.Handle; // as Show creates it
                Assert.Contains("log window test line", form.Controls[0].Text);
            }
        }

        [Fact]
        public void AReportedBugCarriesTheMachineAndTheLog()
        {
            // Program.Main hooks this handler into NBug; BugReportWindow's Send reports the text.
            var handler = (Action<Exception, Report>)Delegate.CreateDelegate(typeof(Action<Exception, Report>),
                typeof(Program).GetMethod("SettingsOnProcessingException", BindingFlags.NonPublic | BindingFlags.Static));
            Report report = null;
            // Subscribed after the program's handler, so it is called second and sees the report
            // with the custom info already attached.
            Action<Exception, Report> keep = (e, r) => report = r;
            NBug.Settings.ProcessingException += handler;
            NBug.Settings.ProcessingException += keep;
            try
            {
                Tracer.Trace(LogLevel.Info, "bug report test line");
                NBug.Exceptions.Report(new ApplicationException("The preview stops after a minute of capture"));
            }
            finally
            {
                // The handlers are removed in finally because NBug.Settings is static and shared
                // with every other test.
                NBug.Settings.ProcessingException -= handler;
                NBug.Settings.ProcessingException -= keep;
            }
            var info = Assert.IsType<ReportInfo>(report.CustomInfo);
            Assert.Contains("bug report test line", info.LogText);
            Assert.True(info.ProcessorCount > 0 && info.SystemMemory > 0);
        }
    }
}
