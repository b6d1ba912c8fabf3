/*
 * Writes a one-time snapshot of version, memory, operating system and CPU details to the trace
 * log. Run starts a background thread so slower queries such as the WMI processor lookup do not
 * hold up the caller. Being a background thread, it does not keep the process alive on exit.
 */
using System;
using System.Diagnostics;
using System.Management;
using System.Threading;
using RenreVia.Base.Utilities;
using Microsoft.VisualBasic.Devices;

namespace RenreVia
{
    static class LogSystemInfo
    {
        public static void Run()
        {
            new Thread(ThreadProc) { IsBackground = true, Name = "LogInfo Thread" }.Start();
        }

        private static void ThreadProc()
        {
            try
            {
                Tracer.Trace(LogLevel.Info, "RenreVia Version {0}", System.Reflection.Assembly.GetExecutingAssembly().GetName().Version.ToString());
                // Each memory figure is bytes divided by 1024 twice with integer division, so
                // 1,572,864 bytes logs as 1Mb.
                Tracer.Trace(LogLevel.Info, string.Format("GC Memory {0}Mb", GC.GetTotalMemory(false) / 1024 / 1024));
                Tracer.Trace(LogLevel.Info, string.Format("Process Memory {0}Mb", Process.GetCurrentProcess().PagedMemorySize64 / 1024 / 1024));
                Tracer.Trace(LogLevel.Info, string.Format("Total Physical Memory {0}Mb", new ComputerInfo().TotalPhysicalMemory / 1024 / 1024));
                Tracer.Trace(LogLevel.Info, string.Format("Available Physical Memory {0}Mb", new ComputerInfo().AvailablePhysicalMemory / 1024 / 1024));
                Tracer.Trace(LogLevel.Info, string.Format("Operating System : {0}", Environment.OSVersion.ToString()));
                var cores = Environment.ProcessorCount;
                var searcher = new ManagementObjectSearcher("root\\CIMV2", "SELECT * FROM Win32_Processor");
                foreach (ManagementObject queryObj in searcher.Get())
                {
                    // Logs one line per processor object WMI returns, each showing the
                    // machine-wide logical processor count.
                    Tracer.Trace(LogLevel.Info, string.Format("CPU : {0} with {1} cores.", queryObj["name"], cores));
                }
                
            }
            catch (Exception ex)
            {
                // A failure skips the remaining entries but is logged rather than ending the
                // thread with an unhandled exception.
                Tracer.TraceException("Logging system info", ex);
            }

        }
    }
}
