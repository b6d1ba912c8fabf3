/*
 * Starts the desktop application on an STA thread. When no debugger is attached, it configures
 * NBug crash reporting and routes the AppDomain, WinForms, dispatcher and task unhandled-exception
 * events to NBug's handlers. It then logs system information, migrates user settings to decide
 * whether the splash shows, and runs the main form. Command-line switches can register a native
 * crash-dump filter before the form runs. While NBug builds each report, it calls back into
 * SettingsOnProcessingException, which attaches the trace log and dumps buffer state on
 * out-of-memory errors.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using System.Windows.Threading;
using NBug;
using NBug.Core.Reporting.Info;
using NBug.Core.Util.Storage;
using NBug.Enums;
using RenreVia.Properties;
using Settings = RenreVia.Properties.Settings;
using SettingsBase = System.Configuration.SettingsBase;
using Task = System.Threading.Tasks.Task;
using TaskScheduler = System.Threading.Tasks.TaskScheduler;
using Thread = System.Threading.Thread;
using Application = System.Windows.Forms.Application;
using Handler = NBug.Handler;
using RenreVia.Base;
using RenreVia.Base.Memory;
using RenreVia.Base.Utilities;
using RenreVia.UI;

namespace RenreVia
{
    static class Program
    {
        /// <summary>
        /// Directory holding the running assembly, passed to NBug as its working directory.
        /// </summary>
        public static string AssemblyDirectory
        {
            get
            {
                UriBuilder uri = new UriBuilder(System.Reflection.Assembly.GetExecutingAssembly().CodeBase);
                return Path.GetDirectoryName(Uri.UnescapeDataString(uri.Path));
            }
        }

        /// <summary>
        /// Bit flags combined with OR and passed as an int DumpType to the native dump functions
        /// below. Each member occupies its own bit, so any combination stays distinct.
        /// </summary>
        [Flags]
        enum MINIDUMP_TYPE
        {
            MiniDumpNormal = 0x0000,
            MiniDumpWithDataSegs = 0x0001,
            MiniDumpWithFullMemory = 0x0002,
            MiniDumpWithHandleData = 0x0004,
            MiniDumpFilterMemory = 0x0008,
            MiniDumpScanMemory = 0x0010,
            MiniDumpWithUnloadedModules = 0x0020,
            MiniDumpWithIndirectlyReferencedMemory = 0x0040,
            MiniDumpFilterModulePaths = 0x0080,
            MiniDumpWithProcessThreadData = 0x0100,
            MiniDumpWithPrivateReadWriteMemory = 0x0200,
            MiniDumpWithoutOptionalData = 0x0400,
            MiniDumpWithFullMemoryInfo = 0x0800,
            MiniDumpWithThreadInfo = 0x1000,
            MiniDumpWithCodeSegs = 0x2000,
            MiniDumpWithoutAuxiliaryState = 0x4000,
            MiniDumpWithFullAuxiliaryState = 0x8000,
            MiniDumpWithPrivateWriteCopyMemory = 0x10000,
            MiniDumpIgnoreInaccessibleMemory = 0x20000,
            MiniDumpWithTokenInformation = 0x40000,
        }

        /// <summary>
        /// P/Invoke entry points into clrdump.dll. Of these, only RegisterFilter is called from
        /// Main; it sets the file name and dump type used when a dump is written.
        /// </summary>
        private static class NativeMethods
        {
            [DllImport("clrdump.dll", CharSet = CharSet.Unicode, SetLastError = true)]
            [SuppressMessage("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
            public static extern int CreateDump(int ProcessId, string FileName,
                int DumpType, int ExcThreadId, IntPtr ExtPtrs);

            [DllImport("clrdump.dll", CharSet = CharSet.Unicode, SetLastError = true)]
            public static extern int RegisterFilter(string FileName, int DumpType);

            [DllImport("clrdump.dll", SetLastError = true)]
            [SuppressMessage("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
            public static extern int UnregisterFilter();

            [DllImport("clrdump.dll")]
            [SuppressMessage("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
            public static extern int SetFilterOptions(int Options);
        }

        /// <summary>
        /// Held in a static field so the form reference outlives the try block that creates and
        /// runs it.
        /// </summary>
        static RenreViaForm mainForm;

        [SuppressMessage("Microsoft.Reliability", "CA2000:Dispose objects before losing scope")]
        [SuppressMessage("Microsoft.Usage", "CA1806:DoNotIgnoreMethodResults", MessageId = "RenreVia.Program+NativeMethods.RegisterFilter(System.String,System.Int32)")]
        [STAThread]
        static void Main()
        {
            // Crash reporting is wired up only outside a debugger, so exceptions during a
            // debugging session reach the debugger instead of NBug.
            if(!Debugger.IsAttached)
            {
                // Report destinations are added one per connection string: an S3 upload, a MAPI
                // mail with a prompt in the body, and a manual save whose folder is the user's
                // desktop.
                NBug.Settings.AddDestinationFromConnectionString(@"Type=S3Upload;BucketName=bugs.capture-app.example;AccessToken=YOUR_ACCESS_TOKEN;Key=YOUR_SECRET_KEY;S3FolderPath={AppName}/{AppVersion}/{TargetSite}");

                NBug.Settings.AddDestinationFromConnectionString(
                    @"Type=MapiMail;To=bugreports@capture-app.example;CustomBody=Please described what you were trying to do when the bug occurred:");
                NBug.Settings.AddDestinationFromConnectionString(string.Format("Type=Manual;SaveFolder={0}", Environment.GetFolderPath(Environment.SpecialFolder.Desktop)));

              
                    // Configures how the reporter behaves after a crash: it exits the application
                    // at once, waits before sending, and stops reporting after the given limit.
                    NBug.Settings.ExitApplicationImmediately = true;
                    NBug.Settings.SleepBeforeSend = 5;
                    NBug.Settings.StopReportingAfter = 90;
                    
                    NBug.Settings.ReleaseMode = true;

                    NBug.Settings.UIMode = UIMode.Full;
                    NBug.Settings.UIProvider = UIProvider.WinForms;

                    NBug.Settings.WriteLogToDisk = false;

                    // Reports are staged in the Windows temp folder. NBug itself writes no
                    // minidump, since the optional dump comes from the clrdump filter in Main.
                    NBug.Settings.StoragePath = NBug.Enums.StoragePath.WindowsTemp;
                    NBug.Settings.MiniDumpType = NBug.Enums.MiniDumpType.None;

                    // Report file names are built from the exception type, the failing type and
                    // method, the line number and a bug ID.
                    NBug.Settings.ReportFileNameTemplate = @"{ShortExceptionType} at {TargetType}.{TargetFunc}:{LineNumber}{BugId}";

                    NBug.Settings.NBugDirectory = AssemblyDirectory;

                    // Reports are processed immediately rather than queued for a later run. Before
                    // each one is processed, NBug raises ProcessingException, which is where the
                    // trace log gets added.
                    NBug.Settings.DeferredReporting = false;
                    NBug.Settings.ProcessingException += SettingsOnProcessingException;

                    // Register NBug to handle unhandled exceptions
                    AppDomain.CurrentDomain.UnhandledException +=
                        new UnhandledExceptionEventHandler(Handler.UnhandledException);

                    // For handling unhandled UI exceptions
                    Application.ThreadException +=
                        new System.Threading.ThreadExceptionEventHandler(Handler.ThreadException);
                    // Dispatcher.CurrentDispatcher creates or returns the dispatcher of this main
                    // thread, so this hook covers WPF content running on the UI thread.
                    Dispatcher.CurrentDispatcher.UnhandledException +=
                        new DispatcherUnhandledExceptionEventHandler(Handler.DispatcherUnhandledException);

                    // For handling unhandled background exceptions
                    AppDomain.CurrentDomain.UnhandledException +=
                        new UnhandledExceptionEventHandler(Handler.UnhandledException);

                    // For handling unhandled Task exceptions
                    TaskScheduler.UnobservedTaskException +=
                        new EventHandler<System.Threading.Tasks.UnobservedTaskExceptionEventArgs>(Handler.UnobservedTaskException);
                
            }

            // Logging system information and upgrading settings both happen before any window
            // exists, so their results are ready when the form is created.
            LogSystemInfo.Run();

            // UpgradeSettings returns true once after an update. A nonags.txt file, resolved
            // against the current working directory, overrides that and suppresses the splash.
            bool showSplash = UpgradeSettings();

            if (File.Exists("nonags.txt"))
            {
                showSplash = false;
            }
            // Both calls must come before any window is created; SetCompatibleTextRenderingDefault
            // throws once a window exists.
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            // With CatchException, UI-thread exceptions go to Application.ThreadException, which
            // is the NBug hook above when no debugger is attached. WinForms rejects this call
            // after a window exists, so it must stay before the form is constructed.
            Application.SetUnhandledExceptionMode(UnhandledExceptionMode.CatchException);
            try
            {
                mainForm = new RenreViaForm();
                // The argument list includes the executable path as its first element. Contains
                // matches whole, case-sensitive strings, so only the exact forms /dump, -dump,
                // /fulldump and -fulldump are recognised.
                var args = new List<string>(Environment.GetCommandLineArgs());
                if (args.Contains(@"/dump") || args.Contains(@"-dump") || args.Contains(@"/fulldump") ||
                    args.Contains(@"-fulldump"))
                {
                    // Base flags: 0x1000 | 0x0004 | 0x0040 = 0x1044. The full-dump switch adds
                    // MiniDumpWithFullMemory (0x0002), giving 0x1046.
                    var dumpType = (int)(MINIDUMP_TYPE.MiniDumpWithThreadInfo | MINIDUMP_TYPE.MiniDumpWithHandleData |
                                         MINIDUMP_TYPE.MiniDumpWithIndirectlyReferencedMemory);

                    if (args.Contains(@"/fulldump") || args.Contains(@"-fulldump"))
                    {
                        dumpType |= (int)MINIDUMP_TYPE.MiniDumpWithFullMemory;
                    }
                    // The filter's int result is not checked. The dump file is named RenreVia.dmp
                    // and placed on the user's desktop.
                    NativeMethods.RegisterFilter(
                        Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Desktop), "RenreVia.dmp"),
                        dumpType);
                }
                // Set before Application.Run, so the form already knows whether to show the splash
                // when it loads.
                mainForm.ShowSplash = showSplash;

                // Blocks until the main form closes.
                Application.Run(mainForm);
                // After the form closes, a forced collection followed by a wait runs pending
                // finalizers before Main returns.
                GC.Collect();
                GC.WaitForPendingFinalizers();   
            }
            catch (ArgumentException exception)
            {
                //This can happen for certain cameras that we can't test ourselves, we have protections for this case but they would only show if the error happens on start-up.
                if (exception.TargetSite.Name.Contains("CreateNativeFont"))
                {
                    // The localized message is formatted with the exception text. Main then
                    // returns normally, so the process ends without a crash report.
                    MessageBox.Show(string.Format(Resources.Program_Main_MissingFonts, exception.Message));
                }
                else
                {
                    // Any other ArgumentException is rethrown unchanged so it keeps its stack
                    // trace.
                    throw;
                }
            }
        }

        /// <summary>
        /// Carries the settings of the previous version over once after an update (true: show
        /// the What's New splash) and gives the installation its ID.
        /// </summary>
        internal static bool UpgradeSettings()
        {
            bool showSplash = false;
            // UpgradeSettings is a stored flag that is true until the first run after a version
            // change clears it.
            if (Settings.Default.UpgradeSettings)
            {
                // Upgrade copies values from the previous version's settings store. A failure is
                // only traced, so start-up continues with defaults.
                try
                {
                    Settings.Default.Upgrade();
                }
                catch (Exception ex)
                {
                    Tracer.TraceException("Upgrading settings", ex); //We don't want this to be a problem
                }
                // The flag is cleared and saved even if Upgrade failed, so the migration and
                // splash happen at most once per version.
                Settings.Default.UpgradeSettings = false;
                Settings.Default.Save();
                showSplash = true;
            }

            // An ID is generated only when none exists yet, so an ID carried over by Upgrade is
            // kept.
            if (string.IsNullOrEmpty(Settings.Default.InstallationID))
            {
                Settings.Default.InstallationID = Guid.NewGuid().ToString();
                Settings.Default.Save();
            }
            return showSplash;
        }

        /// <summary>
        /// NBug calls this while building each report. The report's custom info is replaced with
        /// the complete trace text so the log travels with the bug.
        /// </summary>
        private static void SettingsOnProcessingException(Exception arg1, Report report)
        {
            // On out-of-memory, buffer state is dumped first, so any trace output it writes can
            // still land in the log attached below.
            if (arg1 is OutOfMemoryException)
            {
                BufferMonitor.Dump();
            }
            report.CustomInfo = new ReportInfo
            {
                LogText = Tracer.GetAllTraceText()
            };
        }
    }
}
