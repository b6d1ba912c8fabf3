/*
 * Collects a snapshot of host and installation details for a report when constructed. The three
 * values read inside IgnoreExceptions stay null if reading them throws, and LogText is left for
 * the caller to fill.
 */
using System;
using System.Globalization;
using System.IO;
using System.Reflection;
using RenreVia.Properties;
using Microsoft.VisualBasic.Devices;
using Environment = System.Environment;

namespace RenreVia.UI
{
    public class ReportInfo
    {
        public ReportInfo()
        {
            OSVersion = Environment.OSVersion.ToString();
            ProcessorCount = Environment.ProcessorCount;
            // Total physical memory is converted from bytes to MiB by integer division, so
            // 17179869184 bytes become 16384.
            SystemMemory = new ComputerInfo().TotalPhysicalMemory / 1024 / 1024;
            CurrentDirectory = Environment.CurrentDirectory;
            RenreViaExecutablePath = Assembly.GetExecutingAssembly().CodeBase;

            IgnoreExceptions (()=> {
                Path = Environment.GetEnvironmentVariable("PATH");
            });
            IgnoreExceptions (()=> {
                InstallationId = Settings.Default.InstallationID;
            });
            IgnoreExceptions(() => {
                Culture = CultureInfo.InstalledUICulture.Name;
            });
        }

        /// <summary>
        /// Runs the action and swallows any exception, so one failed lookup does not stop the rest
        /// of the report from being built.
        /// </summary>
        private static void IgnoreExceptions(Action a)
        {
            try
            {
                a();
            }
            catch (Exception) { }
        }

        public string Culture { get; set; }
        public string InstallationId { get; set; }
        public string Path { get; set; }
        public string RenreViaExecutablePath { get; set; }
        public string CurrentDirectory { get; set; }
        public ulong SystemMemory { get; set; }
        public int ProcessorCount { get; set; }
        public string OSVersion { get; set; }
        public string LogText { get; set; }
    }
}
