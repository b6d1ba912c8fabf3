using System;
using PythonConsoleControl;
using RenreVia.Models;
using Xunit;

namespace RenreVia.Tests.Main
{
    /// <summary>
    /// Python scripts against the "RenreVia" variable, as the console window runs them: on its
    /// PythonConsole, over the served IronPython. PythonScripting itself holds the WPF window in a
    /// field, so its type does not load under Mono.
    /// </summary>
    public class ScriptingTests
    {
        private class TestWindow : IEnablableWindow
        {
            public IntPtr Handle => IntPtr.Zero;
            public bool Enabled { get; set; } = true;
        }

        [Fact]
        public void AScriptAddsACustomButtonWhosePythonActionRemovesIt()
        {
            using (var model = new RenreVia.Models.Application(new TestWindow()))
            {
                var console = new PythonConsole();
                var output = "";
                console.OutputWritten += text => output += text;
                console.Scope.SetVariable("RenreVia", model); // as PythonScripting does once the console is up

                console.RunStatementsSync("def done():\n\tRenreVia.RemoveCustomButton(RenreVia.CustomButtons[0])\n" +
                                          "RenreVia.AddCustomButton('Done', None, 'Remove me', done)");
                Assert.Equal("", output); // no error written
                var button = Assert.Single(model.CustomButtons);
                Assert.Equal("Remove me", button.ToolTipText);

                button.DoAction(); // the toolbar button is clicked
                Assert.Empty(model.CustomButtons);
            }
        }
    }
}
