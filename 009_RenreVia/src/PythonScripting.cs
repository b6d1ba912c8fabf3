/*
 * Hosts an IronPython console window over the application model, which scripts see as the variable
 * RenreVia. The window is created lazily and may start hidden; scripts can only run after it
 * raises ConsoleInitialized. Until then, a requested file script is parked in _pythonRunScript and
 * startup scripts are postponed. The initialization handler exposes the model, marks the console
 * running, runs the startup scripts and any parked script, then loads the imports and a help()
 * function. Closing the window only hides it, so the same console and its Python state are reused
 * on later calls.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using System.Windows.Forms.Integration;
using System.Windows.Interop;
using System.Windows.Threading;
using IronPythonConsole;
using PythonConsoleControl;
using RenreVia.Base;
using RenreVia.Base.Utilities;
using RenreVia.Models;

namespace RenreVia
{
    internal class PythonScripting
    {
        #region Fields

        private readonly Models.Application _model;
        /// <summary>
        /// Becomes true only in PcwOnConsoleInitialized and never returns to false. Every path that
        /// wants to run code checks it first.
        /// </summary>
        private bool _pythonRunning;
        /// <summary>
        /// Holds one file script requested before the console was ready; a later request overwrites
        /// it. It is run and cleared in PcwOnConsoleInitialized.
        /// </summary>
        private string _pythonRunScript;
        /// <summary>
        /// Lazily created console window. It stays non-null for the object's lifetime because
        /// closing only hides it.
        /// </summary>
        private PythonConsoleWindow _pcw;

        #endregion

        #region Ctor

        #endregion

        #region Python Member Functions

        public PythonScripting(Models.Application model)
        {
            _model = model;
        }

        public void ShowConsole()
        {
            InitializePythonWindow();
        }

        [SuppressMessage("Microsoft.Reliability", "CA2000:Dispose objects before losing scope")]
        public void BrowseAndRunScript()
        {
            // The dialog accepts only a single existing file and defaults to .py, though the
            // second filter allows any file.
            using (var openFileDialog = new OpenFileDialog
                {
                    CheckFileExists = true,
                    CheckPathExists = true,
                    DefaultExt = ".py",
                    Multiselect = false,
                    Filter = "Python Scripts (*.py)|*.py|All Files (*.*)|*.*"
                })
            {
                // The dialog is owned by the main window. Any result other than OK (cancel or
                // close) leaves without running anything.
                if (openFileDialog.ShowDialog(_model.MainWindow) == DialogResult.OK)
                {
                    var scriptFileName = openFileDialog.FileName;
                    RunPythonScriptFile(scriptFileName);
                }
            }
        }

        public void RunStartupScripts()
        {
            // Script paths are split on carriage returns, with empty entries dropped, so an empty
            // setting yields no scripts and nothing happens.
            var scripts =
                _model.Settings.StartupScripts.Split(new[] { '\r' }, StringSplitOptions.RemoveEmptyEntries);

            if (scripts.Any())
            {
                // Before the console is ready, this only creates the window hidden.
                // PcwOnConsoleInitialized calls this method again once _pythonRunning is true, and
                // the scripts run on that second pass.
                if (_pythonRunning)
                {
                    foreach (var script in scripts)
                    {
                        RunPythonScriptFile(script);
                    }
                }
                else
                {
                    InitializePythonWindow(false);
                }
            }
        }
        #endregion

        #region Other member functions

        private void RunPythonScriptFile(string scriptFileName)
        {
            // A missing file is reported as an error notification rather than an exception, and
            // nothing is run or parked.
            if (!File.Exists(scriptFileName))
            {
                _model.ShowNotification(new NotificationMessage(
                    "The startup script does not exist : " + scriptFileName, NotificationStatus.Error, true));
                return;
            }
            try
            {
                var pythonRunScript = File.ReadAllText(scriptFileName);
                // A print statement announcing the source path is put in front of the script text.
                // DisplayPython doubles backslashes, so a Windows path prints as written.
                pythonRunScript = DisplayPython("Running script from " + scriptFileName) + "\r\n" + pythonRunScript;

                if (_pythonRunning)
                {
                    RunPythonScript(pythonRunScript);
                }
                else
                {
                    // The console isn't ready yet, so the script waits in _pythonRunScript and the
                    // window is created without being shown.
                    _pythonRunScript = pythonRunScript;
                    InitializePythonWindow(false);
                }
            }
            catch (Exception ex)
            {
                // Read errors, and errors raised while running the script synchronously, are
                // traced and shown as an error notification naming the file.
                Tracer.TraceException("Running python script", ex);
                _model.ShowNotification(new NotificationMessage(
                    "Error running script (see log for more details) : " + scriptFileName, NotificationStatus.Error,
                    true));
            }
        }

        private void InitializePythonWindow(bool show = true)
        {
            if (_pcw == null)
            {
                // The window is built and wired only once; later calls skip straight to the show
                // step.
                _pcw = new PythonConsoleWindow
                    {
                        Width = 960, //Not available when loading settings
                        Height = 800
                    };
                _pcw.Closing += _pcw_Closing;
                _pcw.ConsoleInitialized += PcwOnConsoleInitialized;

                // Lets this WPF window receive keyboard input while it runs modeless under the
                // WinForms message loop.
                ElementHost.EnableModelessKeyboardInterop(_pcw);

                // Setting the owner to the main window's handle ties the console to the main
                // window. The helper object itself is not kept.
                var utilities = new WindowInteropHelper(_pcw)
                {
                    Owner = _model.MainWindow.Handle
                };
            }
            if (show)
            {
                _pcw.Show();
            }
        }

        void _pcw_Closing(object sender, CancelEventArgs e)
        {
            // Cancelling the close keeps the window and its Python session alive, so the next
            // ShowConsole only shows it again.
            _pcw.Hide();
            e.Cancel = true;
        }

        private void PcwOnConsoleInitialized(object sender, EventArgs eventArgs)
        {
            // The work is marshalled onto the console window's dispatcher thread before it touches
            // the window's Python scope and console.
            _pcw.Dispatcher.Invoke((Action)(() =>
            {
                // Exposed before any script runs, so startup and parked scripts can reference
                // RenreVia.
                _pcw.PythonScope.SetVariable("RenreVia", _model);

                // Must be set before RunStartupScripts; otherwise that method would only re-enter
                // InitializePythonWindow instead of running the scripts.
                _pythonRunning = true;

                RunStartupScripts();
                if (!string.IsNullOrEmpty(_pythonRunScript))
                {
                    RunPythonScript(_pythonRunScript);
                    _pythonRunScript = null;
                }

                // Imports and the help() definition run last, after the user scripts, and end with
                // the ready message.
                var startupFile = GetImports() + "\r\n" + GetHelpPython();

                RunPythonScript(startupFile);
            }));
        }

        private void RunPythonScript(string pythonRunScript)
        {
            // Runs the statements synchronously, so errors surface to the caller, for example the
            // catch in RunPythonScriptFile.
            _pcw.PythonConsole.RunStatementsSync(pythonRunScript);
        }

        private static string GetImports()
        {
            // A single line of semicolon-separated statements. It loads the RenreVia.Base assembly
            // and imports CommonPropertyIDs, which the help examples use.
            return
                @"import clr ; clr.AddReference('RenreVia.Base') ; from RenreVia.Base.PropertyControls import CommonPropertyIDs;  ";
        }

        private static string GetHelpPython()
        {
            // Generates the Python source for a help() function whose body is tab-indented print
            // lines, for example "\tprint('#List the cameras available')". The last two lines are
            // not indented, so they run immediately rather than as part of help().
            var helpBuilder = new StringBuilder();
            helpBuilder.AppendLine(@"def help():");
            helpBuilder.AppendLine(DisplayPythonTab("Try some of the following:"));
            helpBuilder.AppendLine(DisplayPythonTab(""));
            helpBuilder.AppendLine(DisplayPythonTab("#List the cameras available"));
            helpBuilder.AppendLine(DisplayPythonTab("print RenreVia.Cameras"));
            helpBuilder.AppendLine(DisplayPythonTab(""));
            helpBuilder.AppendLine(DisplayPythonTab("#Open the first camera"));
            helpBuilder.AppendLine(DisplayPythonTab("RenreVia.SelectedCamera = RenreVia.Cameras[0]"));
            helpBuilder.AppendLine(DisplayPythonTab(""));
            helpBuilder.AppendLine(DisplayPythonTab("#List the controls on the open camera"));
            helpBuilder.AppendLine(DisplayPythonTab("print RenreVia.SelectedCamera.Controls"));
            helpBuilder.AppendLine(DisplayPythonTab(""));
            helpBuilder.AppendLine(DisplayPythonTab("#Print the value of the first control"));
            helpBuilder.AppendLine(DisplayPythonTab("print RenreVia.SelectedCamera.Controls[0].Value"));
            helpBuilder.AppendLine(DisplayPythonTab(""));
            helpBuilder.AppendLine(DisplayPythonTab("#Find the exposure control and set its value to 0.1"));
            helpBuilder.AppendLine(DisplayPythonTab("RenreVia.SelectedCamera.Controls.Find(lambda x:x.Id == CommonPropertyIDs.Exposure).Value = 0.1"));
            helpBuilder.AppendLine(DisplayPythonTab(""));
            helpBuilder.AppendLine(DisplayPythonTab("#Do the same a slightly simpler way"));
            helpBuilder.AppendLine(DisplayPythonTab("RenreVia.SelectedCamera.GetControl(CommonPropertyIDs.Exposure).Value = 0.1"));
            helpBuilder.AppendLine(DisplayPythonTab(""));
            helpBuilder.AppendLine(DisplayPythonTab("#Add a custom button to the toolbar that will open the first camera when it is clicked"));
            helpBuilder.AppendLine(DisplayPythonTab("def selectFirstCamera():"));
            helpBuilder.AppendLine(DisplayPythonTab("\tRenreVia.SelectedCamera=RenreVia.Cameras[0]"));
            helpBuilder.AppendLine(DisplayPythonTab("RenreVia.AddCustomButton(\"Test\", None, \"Select the first camera\", selectFirstCamera)"));
            helpBuilder.AppendLine(DisplayPythonTab(""));
            helpBuilder.AppendLine(DisplayPythonTab("#remove the first custom button"));
            helpBuilder.AppendLine(DisplayPythonTab("RenreVia.RemoveCustomButton(RenreVia.CustomButtons[0])"));
            helpBuilder.AppendLine(DisplayPythonTab(""));
            helpBuilder.AppendLine(DisplayPythonTab("#import enough to run the above samples in a custom script"));
            // The import line's single quotes are swapped for double quotes so it fits inside the
            // single-quoted print literal that DisplayPythonTab produces.
            helpBuilder.AppendLine(DisplayPythonTab(GetImports().Replace("'", "\"")));
            helpBuilder.AppendLine(DisplayPythonTab(""));
            helpBuilder.AppendLine(DisplayPython("use help() for some basic help."));
            helpBuilder.AppendLine(DisplayPython(@"RenreVia scripting ready..."));
            return helpBuilder.ToString();
        }

        private static string DisplayPythonTab(string text)
        {
            // Adds a leading tab so the line becomes part of the help() body. The text is inserted
            // without escaping.
            return string.Format("\tprint('{0}')", text);
        }

        private static string DisplayPython(string text)
        {
            return string.Format(@"print('{0}')", text.Replace(@"\", @"\\"));
        }
        #endregion
    }
}
