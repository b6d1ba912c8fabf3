using RenreVia.Base.Utilities;

namespace RenreVia.Cameras.NewDirectShow
{
    public class ComUtil
    {
        /// <summary>
        /// Utility method that detects whether a <seealso cref="DirectShowLib.HResult"/>
        /// value indicates Error, logging the failure if so
        /// </summary>
        /// <param name="hr">HRESULT value to check</param>
        /// <returns>true for Error, false for Success</returns>
        protected static bool FAILED(int hr)
        {
            if (SUCCEEDED(hr))
                return false;
            Logger.LogIfFailed(hr);
            return true;
        }

        /// <summary>
        /// Utility method that detects whether a <seealso cref="DirectShowLib.HResult"/>
        /// value indicates Success (<seealso cref="DirectShowLib.HResult.Severity"/> is not Error
        /// </summary>
        /// <param name="hr">HRESULT value to check</param>
        /// <returns>true for Success, false for Error</returns>
        protected static bool SUCCEEDED(int hr)
        {
            // Any non-negative HRESULT counts as success, S_FALSE and other informational codes
            // included.
            return hr >= 0;
        }
    }
}
