using System;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.IO.Pipes;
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
                    FileName = processName
                }
            };

            AnonymousPipeServerStream writePipe = null;
            AnonymousPipeServerStream readPipe = null;
            try
            {
                // The pipe handles must be inheritable so the child process can open them from the
                // handle strings passed on its command line.
                writePipe = new AnonymousPipeServerStream(PipeDirection.Out, HandleInheritability.Inheritable);
                readPipe = new AnonymousPipeServerStream(PipeDirection.In, HandleInheritability.Inheritable);

                // The child receives our write pipe first and our read pipe second, so its read
                // side comes first.
                _pipeClient.StartInfo.Arguments =
                    writePipe.GetClientHandleAsString() + " " +
                    readPipe.GetClientHandleAsString();

                // UseShellExecute must be false for the child to inherit the pipe handles.
                _pipeClient.StartInfo.UseShellExecute = false;
                _pipeClient.StartInfo.CreateNoWindow = true;
                _pipeClient.StartInfo.WindowStyle = ProcessWindowStyle.Minimized;
                _pipeClient.Start();

                // The parent's copies of the client handles are released after the start. Without
                // this, the pipes would not report disconnection when the child exits.
                writePipe.DisposeLocalCopyOfClientHandle();
                readPipe.DisposeLocalCopyOfClientHandle();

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
            _writePipe.WaitForPipeDrain();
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
