/*
 * Exposes a section of a memory-mapped file, starting at Offset and size bytes long, as a lockable
 * buffer whose pointer exists only while it is in memory. BringIntoMemory maps a view and pins its
 * pointer; DropFromMemory clears the pointer, releases the pin and disposes the view.
 */
using System;
using System.IO;
using System.IO.MemoryMappedFiles;

namespace RenreVia.Base.Memory
{
    public class MemoryMappedFileBuffer : LockableMemoryBuffer
    {
        private readonly MemoryMappedFile _file;
        private readonly uint _size;
        private IntPtr _buffer;
        private MemoryMappedViewAccessor _view;

        public long Offset { get; }

        public MemoryMappedFileBuffer(MemoryMappedFile file, long offset, uint size, BufferCategory category) : base(size, category)
        {
            _file = file;
            Offset = offset;
            _size = size;
        }

        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);
        }


        public override IntPtr Buffer => _buffer;

        protected override void BringIntoMemory()
        {
            try
            {
                BringIntoMemoryImpl();
            }
            catch (IOException e)
            {
                // Mapping failures surface as OutOfMemoryException, so callers handle them like a
                // failed allocation.
                throw new OutOfMemoryException("Failed to map into memory", e);
            }
        }

        private unsafe void BringIntoMemoryImpl()
        {
            _view = _file.CreateViewAccessor(Offset, _size);
            byte* ptr = null;
            _view.SafeMemoryMappedViewHandle.AcquirePointer(ref ptr);
            // The view can begin before the requested offset, so PointerOffset is added to the
            // acquired pointer to reach the first requested byte.
            _buffer = new IntPtr(ptr + _view.PointerOffset);
            if (_buffer == IntPtr.Zero)
                throw new InvalidOperationException("Failed to map view of file");
        }

        protected override void DropFromMemory()
        {
            DropFromMemoryImpl();
        }

        private void DropFromMemoryImpl()
        {
            _buffer = IntPtr.Zero;
            _view.SafeMemoryMappedViewHandle.ReleasePointer();
            _view.Dispose();
            _view = null;
        }
    }
}
