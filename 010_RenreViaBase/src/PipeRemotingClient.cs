using System;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.IO.Pipes;
using System.Threading.Tasks;
using System.Runtime.Serialization.Formatters.Binary;
using System.Text;

namespace RenreVia.Base
{
    /// <summary>
    /// Starts a helper process and talks to it over two anonymous pipes. It owns the process and
    /// kills it on dispose if it is still running.
    /// </summary>
    public sealed class PipeRemotingClient : PipeRemotingBase
    {
        private readonly Process _pipeClient;

        [SuppressMessage("Microsoft.Reliability", "CA2000:Dispose objects before losing scope")]
        public PipeRemotingClient(string processName)
        {
            _pipeClient = new Process
            {
                StartInfo =
                {
                    // Found beside this assembly, as Windows finds it beside the program.
                    FileName = Path.Combine(Path.GetDirectoryName(typeof(PipeRemotingClient).Assembly.Location), processName)
                }
            };

            NamedPipeServerStream writePipe = null;
            NamedPipeServerStream readPipe = null;
            try
            {
                // Named pipes, whose names the child opens from its command line (Mono does not
                // pass inherited handles to a child process).
                var writeName = "RenreVia-" + Guid.NewGuid().ToString("N");
                var readName = "RenreVia-" + Guid.NewGuid().ToString("N");
                writePipe = new NamedPipeServerStream(writeName, PipeDirection.Out, 1, PipeTransmissionMode.Byte, PipeOptions.Asynchronous);
                readPipe = new NamedPipeServerStream(readName, PipeDirection.In, 1, PipeTransmissionMode.Byte, PipeOptions.Asynchronous);

                // The child receives our write pipe first and our read pipe second, so its read
                // side comes first.
                _pipeClient.StartInfo.Arguments = writeName + " " + readName;

                _pipeClient.StartInfo.UseShellExecute = false;
                _pipeClient.StartInfo.CreateNoWindow = true;
                _pipeClient.StartInfo.WindowStyle = ProcessWindowStyle.Minimized;
                _pipeClient.Start();

                // A child that does not connect within 30 s (it failed to start) ends in an error.
                if (!Task.WaitAll(new[] { writePipe.WaitForConnectionAsync(), readPipe.WaitForConnectionAsync() }, 30000))
                    throw new TimeoutException(processName + " did not connect");

                _writePipe = writePipe;
                _readPipe = readPipe;
            }
            catch (Exception)
            {
                writePipe?.Dispose();
                readPipe?.Dispose();
                throw;
            }
        }

        public object SendMessage(Type toType, string command)
        {
            // The message format is "assembly:type:method". The full assembly display name is
            // used, and the server splits on ':' to read it.
            Write(Encoding.ASCII.GetBytes(string.Format("{0}:{1}:{2}", toType.Assembly.GetName(), toType.FullName, command)));
            // Unix pipes cannot wait for the drain; the blocking read below waits for the reply.
            if (Environment.OSVersion.Platform == PlatformID.Win32NT) _writePipe.WaitForPipeDrain();
            // A reply that holds an exception is rethrown inside a TargetInvocationException.
            return ReadObject();
        }

        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);
            // Closing the pipes first lets the child notice the disconnect and exit. It gets 500
            // ms before it is killed.
            if (_pipeClient.HasExited == false)
            {
                _pipeClient.WaitForExit(500);
                if (_pipeClient.HasExited == false)
                {
                    _pipeClient.Kill();
                }
            }
            _pipeClient.Dispose();
        }
    }
}
