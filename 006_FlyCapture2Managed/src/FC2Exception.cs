/*
 * Wraps FlyCapture2 failures as a .NET exception that can also hold a pointer to a native
 * FlyCapture2.Error. Every constructor here starts that pointer as null, and Dispose(true) passes
 * cleanup to ReleaseNativeError.
 */
using System;
using System.Runtime.InteropServices;

namespace FlyCapture2Managed
{
    /// <summary>
    /// An exception thrown by FC2 errors.
    /// </summary>
    public partial class FC2Exception : Exception, System.IDisposable
    {
        private unsafe FlyCapture2.Error* m_pError;

        protected FC2Exception(System.Runtime.Serialization.SerializationInfo serializationInfo, System.Runtime.Serialization.StreamingContext context)
            : base( serializationInfo, context )
        {
            unsafe
            {
                m_pError = null;
            }
        }

        public FC2Exception(string @string, Exception exception)
            : base(@string, exception)
        {
            unsafe
            {
                m_pError = null;
            }
        }

        public FC2Exception( string @string ) : base( @string )
        {
            unsafe
            {
                m_pError = null;
            }
        }

        public FC2Exception()
        {
            unsafe
            {
                m_pError = null;
            }
        }

        protected virtual void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
        {
            // Only the public Dispose passes true; when disposing is false, ReleaseNativeError is
            // skipped.
            if (disposing)
            {
                ReleaseNativeError();
            }
        }

        public void Dispose()
        {
            this.Dispose(true);
            // Tells the runtime not to finalize this object once it has been disposed.
            GC.SuppressFinalize(this);
        }
    }
}
