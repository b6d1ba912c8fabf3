/*
 * Length-prefixed block framing over two one-way pipes. Each block is a 4-byte length in
 * BitConverter byte order followed by that many bytes. Write sends and flushes one block, and
 * ReadBlock reads one back. ReadObject deserializes a block with BinaryFormatter and rethrows a
 * deserialized Exception as TargetInvocationException, so a failure on the far side is raised at
 * the caller. Subclasses must assign both pipe fields before any call, and Dispose closes both.
 */
using System;
using System.IO;
using System.IO.Pipes;
using System.Reflection;
using System.Runtime.Serialization.Formatters.Binary;

namespace RenreVia.Base
{
    public class PipeRemotingBase : IDisposable
    {
        protected PipeStream _readPipe;
        protected PipeStream _writePipe;

        protected byte[] ReadBlock()
        {
            var block = new byte[4];
            ReadFully(block, 4);
            // Example: on a little-endian machine the bytes 10 00 00 00 give a length of 16.
            var length = BitConverter.ToInt32(block, 0);
            var dataBlock = new byte[length];
            ReadFully(dataBlock, length);
            return dataBlock;
        }

        private void ReadFully(byte[] buffer, int count)
        {
            var offset = 0;
            while (offset < count)
            {
                var read = _readPipe.Read(buffer, offset, count - offset);
                // A zero-byte read means the other end has closed. The loop stops and leaves the
                // unread part of the buffer as zeros.
                if (read == 0) break;
                offset += read;
            }
        }

        protected void Write(byte[] data)
        {
            _writePipe.Write(BitConverter.GetBytes(data.Length), 0, 4);
            _writePipe.Write(data, 0, data.Length);
            // Flush pushes the prefix and payload out together so the reader is not left waiting
            // on buffered data.
            _writePipe.Flush();
        }

        protected object ReadObject()
        {
            var data = ReadBlock();
            var binaryFormatter = new BinaryFormatter();
            using (var ms = new MemoryStream(data))
            {
                var resultObj = binaryFormatter.Deserialize(ms);
                var error = resultObj as Exception;
                if (error != null)
                {
                    throw new TargetInvocationException(error);
                }
                return resultObj;
            }
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            _readPipe.Close();
            _writePipe.Close();
        }
    }
}
