// Stand-in for IronPythonConsole.PythonConsoleWindow (Python console control): a plain WPF window with the
// output above and one input line below; Enter runs the line. ConsoleInitialized is raised once the
// window is loaded and its engine is ready.
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using Microsoft.Scripting.Hosting;
using PythonConsoleControl;

namespace IronPythonConsole
{
    public class PythonConsoleWindow : Window
    {
        private readonly TextBox _output;
        private readonly TextBox _input;

        public PythonConsoleWindow()
        {
            Title = "Python Console";
            PythonConsole = new PythonConsole();
            _output = new TextBox
            {
                IsReadOnly = true,
                FontFamily = new FontFamily("Consolas, Courier New"),
                VerticalScrollBarVisibility = ScrollBarVisibility.Auto,
                HorizontalScrollBarVisibility = ScrollBarVisibility.Auto,
                TextWrapping = TextWrapping.NoWrap
            };
            _input = new TextBox { FontFamily = _output.FontFamily };
            _input.KeyDown += InputOnKeyDown;
            var panel = new DockPanel();
            DockPanel.SetDock(_input, Dock.Bottom);
            panel.Children.Add(_input);
            panel.Children.Add(_output);
            Content = panel;
            PythonConsole.OutputWritten += text => Dispatcher.BeginInvoke((Action) (() =>
            {
                _output.AppendText(text);
                _output.ScrollToEnd();
            }));
            Loaded += (s, e) => ConsoleInitialized?.Invoke(this, EventArgs.Empty);
        }

        public event EventHandler ConsoleInitialized;

        public PythonConsole PythonConsole { get; }

        public ScriptScope PythonScope => PythonConsole.Scope;

        private void InputOnKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key != Key.Enter)
                return;
            var line = _input.Text;
            _input.Clear();
            _output.AppendText(">>> " + line + Environment.NewLine);
            PythonConsole.RunStatementsSync(line);
            e.Handled = true;
        }
    }
}
