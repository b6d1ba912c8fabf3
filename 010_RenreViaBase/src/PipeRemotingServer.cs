/*
 * Runs in the child process. It connects to the two named pipes the parent created, then loops: it
 * reads one ASCII request per block and writes back one serialized reply. A request has the form
 * "assembly:type:method". ProcessMessage creates the type through its parameterless constructor,
 * calls the named public parameterless method, and serializes the return value. If any step
 * throws, it serializes the caught exception instead, and ReadObject on the parent side rethrows
 * it.
 */
using System;
using System.IO;
using System.IO.Pipes;
using System.Reflection;
using System.Runtime.Serialization.Formatters.Binary;
using System.Text;

namespace RenreVia.Base
{
    public class PipeRemotingServer : PipeRemotingBase
    {
        /// <summary>
        /// The parameter order matches the pipe names the client puts on the command line.
        /// </summary>
        public PipeRemotingServer(string readPipeName, string writePipeName)
        {
            var readPipe = new NamedPipeClientStream(".", readPipeName, PipeDirection.In);
            var writePipe = new NamedPipeClientStream(".", writePipeName, PipeDirection.Out);
            // Each Connect waits up to 30 s. The parent waits for both connections at once, so
            // connecting read before write cannot stall it.
            readPipe.Connect(30000);
            writePipe.Connect(30000);
            _readPipe = readPipe;
            _writePipe = writePipe;
        }

        public void ProcessMessages()
        {
            // The connection is checked only between messages; ReadBlock blocks until the next
            // request arrives.
            while (_readPipe.IsConnected)
            {
                var message = Encoding.ASCII.GetString(ReadBlock());
                Write(ProcessMessage(message));
            }
        }

        private static byte[] ProcessMessage(string message)
        {
            try
            {
                var msg = message.Split(':');
                var assembly = msg[0];
                var type = msg[1];
                var method = msg[2];
                var instance = Activator.CreateInstance(assembly, type).Unwrap();
                // With Type.EmptyTypes, only a parameterless overload matches. If none exists,
                // GetMethod yields null and the failing Invoke is caught below like any other
                // error.
                var result = instance.GetType().GetMethod(method, Type.EmptyTypes).Invoke(instance, new object[] { });
                return SerializeResult(result);
            }
            catch (Exception e)
            {
                // The exception goes back as an ordinary reply, so the loop keeps serving after a
                // failed request.
                return SerializeResult(e);
            }
        }

        private static byte[] SerializeResult(object result)
        {
            var binaryFormatter = new BinaryFormatter();
            using (var ms = new MemoryStream())
            {
                binaryFormatter.Serialize(ms, result);
                return ms.ToArray();
            }
        }

    }
}
