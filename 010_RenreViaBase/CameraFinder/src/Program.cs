using System.IO;
using RenreVia.Base;

namespace RenreVia.CameraFinder
{
    /// <summary>
    /// The child process of PipeRemotingClient: its two arguments are the pipes to read requests
    /// from and write replies to. It answers until the client closes them.
    /// </summary>
    internal static class Program
    {
        private static int Main(string[] args)
        {
            try
            {
                using (var server = new PipeRemotingServer(args[0], args[1]))
                {
                    server.ProcessMessages();
                }
            }
            catch (IOException)
            {
                // The client closed the pipes: nothing is left to answer.
            }
            return 0;
        }
    }
}
