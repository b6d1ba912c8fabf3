/*
 * Static extension helpers for the rest of the program. They cover clearing bitmaps and mapping
 * pixel formats to colour spaces, Welford variance and standard deviation, tagging exceptions
 * through Exception.Data, and wrappers that log, swallow, convert or rethrow exceptions. They also
 * hold WPF Dispatcher checks that read a private field by reflection, degree-minute-second angle
 * formatting, lenient parsing, clamping and file-name sanitising. The methods hold no shared
 * state. The links between them are these: GetFieldValue feeds the dispatcher checks, the ToDMS
 * family calls itself for negative values, and AdjustForFlip, OffsetX and OffsetY share the same
 * Bayer pattern swaps.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Threading;
using RenreVia.Base.Interfaces;
using RenreVia.Base.Utilities;
#pragma warning disable CA1416

namespace RenreVia.Base
{
    /// <summary>
    /// Stateless holder: every member is static, and the only outside state touched is the shared
    /// Logger and the message box shown by LaunchAsUrl.
    /// </summary>
    public static class ExtensionMethods
    {
        /// <summary>
        /// Fill memory with zeros using an optimised loop
        /// </summary>
        public static void ClearToBlack(this Bitmap bm)
        {
            // Locks the whole bitmap in its own pixel format so the buffer layout is unchanged;
            // WriteOnly is enough because the old contents are never read.
            var bmd = bm.LockBits(new Rectangle(0,0,bm.Width, bm.Height), ImageLockMode.WriteOnly, bm.PixelFormat);
            // Stride already includes the padding at the end of each row, so Stride times Height
            // covers every byte of the locked buffer. For a 10-pixel-wide 24bpp bitmap the stride
            // is 32 rather than 30, so 5 rows clear 160 bytes.
            NativeMethods.RtlFillMemory(bmd.Scan0, bmd.Stride * bmd.Height, 0);
            // Unlocking commits the zeroed buffer back to the bitmap; it must follow every
            // LockBits or the bitmap stays locked.
            bm.UnlockBits(bmd);
        }

        /// <summary>
        /// Cancel the cancellation token source
        /// Does not throw if the source has already been disposed
        /// </summary>
        public static void SafeCancel(this CancellationTokenSource cts)
        {
            // A null source is treated as nothing to cancel, so callers can pass a field that was
            // never created.
            if (cts == null) return;
            try
            {
                // Cancel runs registered callbacks synchronously, so besides a disposed source
                // this can also surface exceptions thrown by those callbacks; all of them are
                // caught below.
                cts.Cancel();
            }
            catch (Exception ex)
            {
                // The failure is only logged; the caller carries on as if cancellation had been
                // requested.
                Logger.Warn(ex, "Cancellation token source already disposed?");
            }
        }

        /// <summary>
        /// Internal Variance calculation
        /// </summary>
        /// <param name="source">The enumerable to calculate the variance of</param>
        /// <param name="isSample">true for a sample variance, false for a population variance</param>
        private static double CalculateVariance(IEnumerable<double> source, bool isSample)
        {
            // Knuth and Welford Online algorithm - https://en.wikipedia.org/wiki/Algorithms_for_calculating_variance#Online_algorithm
            var n = 0;
            // Single-pass Welford update: avg is the running mean and sumSqDelta the running sum
            // of squared deviations, so the sequence is enumerated exactly once. For 2, 4, 6:
            // after 2 the mean is 2 and the sum 0; after 4 the mean is 3 and the sum 2; after 6
            // the mean is 4 and the sum 8.
            var avg = 0.0;
            var delta = 0.0;
            var sumSqDelta = 0.0;
            foreach (var x in source)
            {
                n++;
                delta = x - avg;
                avg = avg + delta / n;
                // delta uses the old mean and (x - avg) the new one; multiplying the two avoids
                // the cancellation that summing squares and subtracting mean squared would suffer.
                sumSqDelta = sumSqDelta + delta * (x - avg);
            }

            // Sample variance divides by n - 1 (Bessel's correction). For 2, 4, 6 that is 8 / 2 =
            // 4. With fewer than two values it returns 0 instead of dividing by zero.
            if (isSample)
            {
                if (n > 1) return sumSqDelta / (n - 1);
                return 0.0;
            }

            // Population variance divides by n, so 2, 4, 6 gives 8 / 3 ≈ 2.667. An empty sequence
            // gives 0.
            if (n > 0) return sumSqDelta / n;
            return 0.0;
        }

        /// <summary>
        /// Calculates the <see href="https://en.wikipedia.org/wiki/Variance#Population_variance">Population Variance</see>
        /// </summary>
        /// <param name="source">The enumerable to calculate the variance of</param>
        /// <returns>The calculated variance</returns>
        public static double VarianceOfPopulation(this IEnumerable<double> source)
        {
            // The null check sits here rather than in CalculateVariance because foreach on a null
            // source would otherwise throw NullReferenceException.
            if (source == null) throw new ArgumentNullException(nameof(source));
            return CalculateVariance(source,false);
        }

        /// <summary>
        /// Calculates the <see href="https://en.wikipedia.org/wiki/Variance#Sample_variance">Sample Variance</see>
        /// </summary>
        /// <param name="source">The enumerable to calculate the variance of</param>
        /// <returns>The calculated variance</returns>
        public static double VarianceOfSample(this IEnumerable<double> source)
        {
            if (source == null) throw new ArgumentNullException(nameof(source));
            return CalculateVariance(source, true);
        }

        /// <summary>
        /// Calculates the <see href="https://en.wikipedia.org/wiki/Standard_deviation#Definition_of_population_values">Population Standard Deviation</see>
        /// </summary>
        /// <param name="source">The enumerable to calculate the value of</param>
        /// <returns>The calculated standard deviation</returns>
        public static double StdDevOfPopulation(this IEnumerable<double> source)
        {
            // The null check and the single-pass enumeration both come from VarianceOfPopulation;
            // 2, 4, 6 gives sqrt(2.667) ≈ 1.633.
            return Math.Sqrt(source.VarianceOfPopulation());
        }
        /// <summary>
        /// Calculates the <see href="https://en.wikipedia.org/wiki/Standard_deviation#Definition_of_sample_values">Sample Standard Deviation</see>
        /// </summary>
        /// <param name="source">The enumerable to calculate the value of</param>
        /// <returns>The calculated standard deviation</returns>
        public static double StdDevOfSample(this IEnumerable<double> source)
        {
            // For 2, 4, 6 this is sqrt(4) = 2.
            return Math.Sqrt(source.VarianceOfSample());
        }
        /// <summary>
        /// Calculates the <see href="https://en.wikipedia.org/wiki/Standard_deviation#Definition_of_population_values">Population Standard Deviation</see>
        /// </summary>
        /// <param name="source">The enumerable to calculate the value of</param>
        /// <returns>The calculated standard deviation</returns>
        public static double StdDevOfPopulation(this IEnumerable<float> source)
        {
            // Widens each float to double lazily, so the whole calculation runs in double
            // precision.
            return Math.Sqrt(source.Select(x => (double) x).VarianceOfPopulation());
        }
        /// <summary>
        /// Calculates the <see href="https://en.wikipedia.org/wiki/Standard_deviation#Definition_of_sample_values">Sample Standard Deviation</see>
        /// </summary>
        /// <param name="source">The enumerable to calculate the value of</param>
        /// <returns>The calculated standard deviation</returns>
        public static double StdDevOfSample(this IEnumerable<float> source)
        {
            return Math.Sqrt(source.Select(x => (double) x).VarianceOfSample());
        }

        /// <summary>
        /// Returns the dispatcher's count of active processing-disabled scopes; zero means events
        /// are being processed.
        /// </summary>
        public static int GetDisableCount(this Dispatcher target)
        {
            // Null is reported as zero so the assert helpers below can be called on a possibly
            // missing dispatcher.
            if (target == null) return 0;

            // Sadly this field isn't exposed, but we need to know the number of locks on it
           return GetFieldValue<int>(target, "_disableProcessingCount");
        }

        /// <summary>
        /// Logging-only check: it warns but lets the caller continue, unlike AssertNotDisabled.
        /// </summary>
        public static void DebugAssertNotDisabled(this Dispatcher target, string checkReason)
        {
            if (target == null) return;
            // GetFieldValue returns 0 when the private field cannot be found, so this check then
            // never warns.
            int disableCount = GetDisableCount(target);
            if (disableCount > 0)
            {
                // The dispatcher frame will be started, but events won't be processed, causng a deadlock
                Logger.Warn($"Dispatcher is currently disabled (count {disableCount}), but about to {checkReason}");
            }
        }

        /// <summary>
        /// Throwing variant used before showing a message box. A null target passes, because
        /// GetDisableCount returns 0 for null.
        /// </summary>
        public static void AssertNotDisabled(this Dispatcher target)
        {
            if (target.GetDisableCount() > 0)
            {
                // The dispatcher frame will be started, but events won't be processed, causng a deadlock
                throw new Exception("Trying to show a message box while the dispatcher is disabled");
            }
        }

        /// <summary>
        /// Reads an instance field by name through reflection on the runtime type. A missing field
        /// yields default(T) rather than an exception.
        /// </summary>
        public static T GetFieldValue<T>(this object obj, string name)
        {
            // Set the flags so that private and public fields from instances will be found
            var bindingFlags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;
            // With these flags GetField finds public fields, inherited public fields and private
            // fields declared on the exact runtime type; private fields declared only on a base
            // class are not found.
            var field = obj.GetType().GetField(name, bindingFlags);
            if (field == null) return default(T);
            // The cast unboxes or converts the stored value; asking for the wrong T throws
            // InvalidCastException.
            return (T)field.GetValue(obj);
        }

        /// <summary>
        /// Decodes a fixed-size buffer that may hold a zero terminator. For a 4-byte buffer whose
        /// third byte is zero, only the first two bytes are decoded.
        /// </summary>
        public static string GetNullTerminatedString(this Encoding enc, byte[] data)
        {
            // In a single-byte encoding a zero byte can only be the terminator, so a byte search
            // is enough to find the end of the text.
            if (enc.IsSingleByte)
            {
                // Use IndexOf to find the first zero byte
                int index = Array.IndexOf(data, (byte)0);
                
                // If no zero byte is found, use the array's length
                if (index == -1)
                    index = data.Length;
                
                // Decode the bytes up to the zero byte
                return enc.GetString(data, 0, index);
            }
            else
            {
                throw new NotImplementedException();
            }
        }

        /// <summary>
        /// Add some extra data to an exception
        /// </summary>
        public static void SetSource(this Exception e, string source)
        {
            // Stored under the "Source" key of Exception.Data, which is separate from the
            // Exception.Source property; GetDataIfPresent reads these keys back.
            e.Data["Source"] = source;
        }
        public static void SetCategory(this Exception e, string category)
        {
            e.Data["Category"] = category;
        }
        public static void SetShouldReport(this Exception e)
        {
            // ShouldReport and ShouldNotReport are independent flags; an exception can carry both,
            // and callers decide which one wins.
            e.Data["ShouldReport"] = true;
        }
        public static bool ShouldReport(this Exception e)
        {
            // True only when the key exists and holds a boxed bool equal to true; a missing key, a
            // false value or a value of any other type all give false.
            if (e.Data.Contains("ShouldReport") && (e.Data["ShouldReport"] is bool report) && report)
                return true;
            else return false;
        }
        public static void SetShouldNotReport(this Exception e)
        {
            e.Data["ShouldNotReport"] = true;
        }
        public static bool ShouldNotReport(this Exception e)
        {
            // Same rule as ShouldReport: only a stored boolean true counts.
            if (e.Data.Contains("ShouldNotReport") && (e.Data["ShouldNotReport"] is bool report) && report)
                return true;
            else
                return false;

        }

        /// <summary>
        /// Returns the same exception so it can be tagged inline, as in throw
        /// ex.SetSubCategory(...).
        /// </summary>
        public static Exception SetSubCategory(this Exception e, string subCategory)
        {
            e.Data["SubCategory"] = subCategory;
            return e;
        }

        public static void SetDevice(this Exception e, string device)
        {
            e.Data["Device"] = device;
        }

        private static string GetDataIfPresent(this Exception e, string name)
        {
            // Returns null both when the key is absent and when the stored value is null; any
            // other value is turned into a string with ToString.
            return e.Data.Contains(name) ? e.Data[name]?.ToString() : null;
        }
        public static string GetCategory(this Exception e) => e.GetDataIfPresent("Category");
        public static string GetSubCategory(this Exception e) => e.GetDataIfPresent("SubCategory");
        public static string GetDevice(this Exception e) => e.GetDataIfPresent("Device");

        /// <summary>
        /// Only checks that the path is non-empty and can be made absolute without an exception;
        /// the file or folder does not need to exist.
        /// </summary>
        public static bool IsValidPath(this string path)
        {
            try
            {
                if (string.IsNullOrEmpty(path)) return false;
                // The result is discarded; the call is made only for the exceptions it throws on
                // malformed paths.
                Path.GetFullPath(path);
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Iterates all the exceptions including the top exception and all nested exceptions
        /// </summary>
        public static IEnumerable<Exception> AllExceptions(this Exception target)
        {
            // The target itself comes first, then a depth-first walk. For an AggregateException
            // holding A (whose inner is B) and C, the order is the aggregate, A, B, C.
            yield return target;
            foreach (var t in target.AllInnerExceptions())
                yield return t;
        }
        public static IEnumerable<Exception> AllInnerExceptions(this Exception target)
        {
            // Results are produced lazily, so the walk happens only as the caller enumerates.
            switch (target)
            {
                // For an AggregateException every entry of InnerExceptions is visited. Its
                // InnerException is the first of these, so it is not walked separately and nothing
                // is yielded twice.
                case AggregateException ae:
                    foreach (var sub in ae.InnerExceptions)
                    {
                        yield return sub;
                        foreach (var t in sub.AllInnerExceptions())
                            yield return t;
                    }
                    break;
                // A null target yields nothing; AllExceptions(null) therefore yields just the
                // single null.
                case null:
                    yield break;
                default:
                    // Ordinary exceptions follow the InnerException chain one link at a time,
                    // recursing until an exception has no inner exception.
                    if (target.InnerException != null)
                    {
                        yield return target.InnerException;
                        foreach (var t in target.InnerException.AllInnerExceptions())
                            yield return t;
                    }
                    break;
            }
        }

        /// <summary>
        /// Runs the action and turns any failure into ExternalHardwareException, passing the
        /// original exception to its constructor after logging it.
        /// </summary>
        public static void WrapExternalException(this object o, Action a)
        {
            try
            {
                a();
            }
            catch (Exception ex)
            {
                Logger.Error(ex, "Error from external device.");
                // Every exception type is wrapped, including cancellation, so callers catch one
                // hardware-level type.
                throw new ExternalHardwareException(ex);
            }
        }

        /// <summary>
        /// Like WrapExternalException, but the replacement exception also carries the device name
        /// given by the caller.
        /// </summary>
        public static void WrapFailedToConnectException(this object o, Action a, string deviceName)
        {
            try
            {
                a();
            }
            catch (Exception ex)
            {
                Logger.Error(ex, "Error connecting to external device.");
                throw new FailedToConnectException(deviceName, ex);
            }
        }

        /// <summary>
        /// Runs the given action, ignoring ALL exceptions
        /// </summary>
        public static void IgnoreExceptions(this object o, Action a)
        {
            // Every exception is swallowed without logging, so a failure inside the action leaves
            // no trace.
            try
            {
                a();
            }
            catch (Exception)
            {
                // Ignore!
            }
        }

        public static void LogThenRethrow(this object o, Action a)
        {
            try
            {
                a();
            }
            catch (Exception ex)
            {
                // Logged with an empty message; the exception text itself identifies the failure.
                Logger.Error(ex, "");
                // A bare throw keeps the original stack trace, which throw ex would reset.
                throw;
            }
        }

        /// <summary>
        /// Execute an action, ignoring but logging any exception
        /// </summary>
        /// <param name="message">A message to include in the log message to identify the failure</param>
        /// <param name="a">The action to execute</param>
        public static void LogExceptions(this object o, string message, Action a)
        {
            // Message comes before the action in this overload but after the function in the two
            // generic ones.
            try
            {
                a();
            }
            catch (Exception ex)
            {
                Logger.Warn(ex, message);
            }
        }
        /// <summary>
        /// Execute an action, ignoring but logging any exception
        /// </summary>
        /// <param name="message">A message to include in the log message to identify the failure</param>
        /// <param name="a">The action to execute</param>
        public static T LogExceptions<T>(this object o, Func<T> a, string message)
        {
            try
            {
                return a();
            }
            catch (Exception ex)
            {
                Logger.Warn(ex, message);
                // On failure the caller gets default(T): null for reference types, 0 or false for
                // value types.
                return default;
            }
        }
        /// <summary>
        /// Execute an action, ignoring but logging any exception
        /// </summary>
        /// <param name="message">A message to include in the log message to identify the failure</param>
        /// <param name="a">The action to execute</param>
        public static T LogExceptions<T>(this object o, Func<T> a, T defVal, string message)
        {
            try
            {
                return a();
            }
            catch (Exception ex)
            {
                Logger.Warn(ex, message);
                // Lets the caller choose the fallback where default(T) could be mistaken for a
                // real result.
                return defVal;
            }
        }

        public static Task SuppressCancellationExceptions(this Task t)
        {
            // The continuation runs whatever the outcome of t, and the returned task reflects what
            // happens inside it.
            return t.ContinueWith(x =>
            {
                // A cancelled task makes the continuation return normally, so the returned task
                // completes successfully and the cancellation is absorbed.
                if (x.IsCanceled) return;
                if (x.IsFaulted)
                    Logger.Error(x.Exception, "Top level async UI did not observe task exception.");
                // For a faulted task Wait rethrows the fault as an AggregateException, so the
                // returned task faults after the error is logged; for a successful task Wait
                // returns at once.
                x.Wait();
            }, TaskContinuationOptions.None);
        }

        public static Task<T> SuppressCancellationExceptions<T>(this Task<T> t)
        {
            return t.ContinueWith(x =>
            {
                // A cancelled task completes the returned task with default(T) instead of a
                // cancellation.
                if (x.IsCanceled) return default;
                if (x.IsFaulted)
                    Logger.Error(x.Exception, "Exception propagating from Task<T> with Suppressed Cancellation");
                // Result rethrows a fault as an AggregateException, which faults the returned
                // task; otherwise it passes the value through.
                return x.Result;
            }, TaskContinuationOptions.None);
        }

        /// <summary>
        /// Runs the selector and then disposes target, even if the selector throws; the returned
        /// value must not depend on target staying usable.
        /// </summary>
        public static T Using<T, U>(this U target, Func<U, T> selector) where U : IDisposable
        {
            using (target)
            {
                return selector(target);
            }
        }

        public static Rectangle ToRect(this RectangleF src)
        {
            // The casts truncate toward zero rather than rounding: X = -1.7 becomes -1 and Width =
            // 10.9 becomes 10.
            return new Rectangle((int)src.X, (int)src.Y, (int)src.Width, (int)src.Height);
        }

        public static void LogInfo(this AccessViolationException e)
        {
            try
            {
                // Reads private fields of AccessViolationException by reflection; each field that
                // cannot be found is skipped without a log line.
                var ipField = typeof(AccessViolationException).GetField("_ip", BindingFlags.NonPublic | BindingFlags.Instance);
                if (ipField != null)
                    Logger.Info($"Access Violation at address 0x{ToHex((IntPtr)ipField.GetValue(e))}");
                ipField = typeof(AccessViolationException).GetField("_target", BindingFlags.NonPublic | BindingFlags.Instance);
                if (ipField != null)
                    Logger.Info($"Trying to access memory at 0x{ToHex((IntPtr)ipField.GetValue(e))}");
                ipField = typeof(AccessViolationException).GetField("_accessType", BindingFlags.NonPublic | BindingFlags.Instance);
                if (ipField != null)
                    Logger.Info($"The memory was being {( (int) ipField.GetValue(e) == 1 ? "written" : "read")}");

            }
            catch (Exception ex)
            {
                Logger.Warn(ex, "Failed to extract details from AccessViolationException :(");
                // The extraction failure is logged and then rethrown to the caller.
                throw;
            }
        }

        /// <summary>
        /// Returns the Bayer layout seen after mirroring the image. A horizontal flip swaps the two
        /// columns of the 2x2 cell, so BGGR becomes GBRG; a vertical flip swaps the rows, so BGGR
        /// becomes GRBG.
        /// </summary>
        public static ColourSpaceId AdjustForFlip(this ColourSpaceId id, bool horizFlip, bool vertFlip)
        {
            var thisId = id;
            // Ids outside the four RGB Bayer layouts, such as Mono, RGB or the CMY variants, pass
            // through unchanged.
            if (horizFlip)
            {
                switch (thisId)
                {
                    case ColourSpaceId.Bayer_BGGR:
                        thisId = ColourSpaceId.Bayer_GBRG;
                        break;
                    case ColourSpaceId.Bayer_GBRG:
                        thisId = ColourSpaceId.Bayer_BGGR;
                        break;
                    case ColourSpaceId.Bayer_GRBG:
                        thisId = ColourSpaceId.Bayer_RGGB;
                        break;
                    case ColourSpaceId.Bayer_RGGB:
                        thisId = ColourSpaceId.Bayer_GRBG;
                        break;
                }
            }

            // The vertical swap applies to the result of the horizontal one, so flipping both ways
            // turns BGGR into GBRG and then into RGGB.
            if (vertFlip)
            {
                switch (thisId)
                {
                    case ColourSpaceId.Bayer_BGGR:
                        thisId = ColourSpaceId.Bayer_GRBG;
                        break;
                    case ColourSpaceId.Bayer_GBRG:
                        thisId = ColourSpaceId.Bayer_RGGB;
                        break;
                    case ColourSpaceId.Bayer_GRBG:
                        thisId = ColourSpaceId.Bayer_BGGR;
                        break;
                    case ColourSpaceId.Bayer_RGGB:
                        thisId = ColourSpaceId.Bayer_GBRG;
                        break;
                }
            }

            return thisId;
        }

        /// <summary>
        /// Hands the string to Process.Start. If that fails, the error is logged and the user sees
        /// the target in a message box; nothing is thrown.
        /// </summary>
        public static void LaunchAsUrl(this string target)
        {
            try
            {
                Process.Start(target);
            }
            catch (Exception ex)
            {
                Logger.Warn(ex, "Failed to launch URL");
                MessageBoxHub.Instance.Show("Failed to launch browser to show\r\n\r\n" + target, "RenreVia", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Hand, System.Windows.Forms.MessageBoxDefaultButton.Button1);
            }
        }

        public static string ToDMSSigned(this double value)
        {
            // Zero and positive values get '+'; the digits always come from the absolute value, so
            // 12.5 gives +12:30:00 and -12.5 gives -12:30:00.
            return $"{(value >= 0 ? '+' : '-')}{ToDMS(Math.Abs(value))}";
        }

        public static double ToRadians(this double value)
        {
            // Degrees to radians: 180 gives π and 90 gives π/2.
            return (value / 180.0) * Math.PI;
        }

        public static string ToDMSSignedF(this double value)
        {
            // Same sign handling as ToDMSSigned, with ToDMSF's millisecond field.
            return $"{(value >= 0 ? '+' : '-')}{ToDMSF(Math.Abs(value))}";
        }

        public static string ToDMSNS(this double value)
        {
            // Latitude style: the magnitude is formatted and a localised N or S suffix is added,
            // with zero counting as N.
            return ToDMS(Math.Abs(value)) + (" " + (value >= 0 ? Resource.ExtensionMethods_ToDMSNS_N : Resource.ExtensionMethods_ToDMSNS_S));
        }

        public static string ToDMS(this double value)
        {
            // Negative input is routed through ToDMSSigned, which calls back here with the
            // absolute value, so the recursion ends after one step.
            if (value < 0.0)
                return value.ToDMSSigned();

            // Minutes and seconds are truncated, not rounded. For 1.2345 the fraction 0.2345 × 60
            // = 14.07 gives 14 minutes, and the leftover 0.0011667° × 3600 = 4.2 gives 4 seconds,
            // printed as 01:14:04.
            var deg = (int)Math.Floor(value);
            var min = (int)Math.Floor((value - deg) * 60.0);
            var sec = (int)((value - deg - min / 60.0) * 3600.0);
            // D2 pads to at least two digits; three-digit degrees such as 123 are printed in full.
            return string.Format("{0:D2}:{1:D2}:{2:D2}", deg, min, sec);
        }


        public static string ToDMSF(this double value)
        {
            // Negative input goes through ToDMSSignedF, which calls back with the absolute value.
            if (value < 0.0)
                return value.ToDMSSignedF();

            var deg = (int)Math.Floor(value);
            var min = (int)Math.Floor((value - deg) * 60.0);
            var sec = (int)((value - deg - min / 60.0) * 3600.0);
            // Milliseconds come from whatever remains after the whole degrees, minutes and
            // seconds. For 1.2345 about 0.0000556° is left, that is about 0.2 s, printed as three
            // truncated millisecond digits.
            var milli = (int)((value - (deg + min / 60.0 + sec / 3600.0)) * 3600.0 * 1000);
            return string.Format("{0:D2}:{1:D2}:{2:D2}.{3:D3}", deg, min, sec, milli);
        }

        public static string ToRealDMS(this double value)
        {
            // Negative values are formatted from their magnitude with a leading minus, so -1.2345
            // gives -01°14'04".
            if (value < 0.0)
                return "-" + (-value).ToRealDMS();
            var deg = (int)Math.Floor(value);
            var min = (int)Math.Floor((value - deg) * 60.0);
            var sec = (int)((value - deg - min / 60.0) * 3600.0);
            return string.Format("{0:D2}°{1:D2}'{2:D2}\"", deg, min, sec);
        }

        /// <returns>true if colourSpaceId is a raw debayerable format</returns>
        public static bool IsRaw(this ColourSpaceId colourSpaceId)
        {
            // Counts both the RGB Bayer layouts and the CMY-type mosaics as raw sensor data.
            switch(colourSpaceId)
            {
                case ColourSpaceId.Bayer_CYYM:
                case ColourSpaceId.Bayer_YMCY:
                case ColourSpaceId.Bayer_MYYC:
                case ColourSpaceId.Bayer_RGGB:
                case ColourSpaceId.Bayer_GRBG:
                case ColourSpaceId.Bayer_GBRG:
                case ColourSpaceId.Bayer_BGGR:
                    return true;
                default:
                    return false;
            }
        }

        /// <summary>
        /// Gives the layout seen when the image origin moves one pixel along x. In a 2x2 repeat
        /// this matches the horizontal-flip swap in AdjustForFlip.
        /// </summary>
        public static ColourSpaceId OffsetX(this ColourSpaceId colourSpaceId)
        {
            // Only the four RGB Bayer layouts have a mapping here.
            switch(colourSpaceId)
            {
                case ColourSpaceId.Bayer_BGGR:
                    return ColourSpaceId.Bayer_GBRG;
                case ColourSpaceId.Bayer_GBRG:
                    return ColourSpaceId.Bayer_BGGR;
                case ColourSpaceId.Bayer_GRBG:
                    return ColourSpaceId.Bayer_RGGB;
                case ColourSpaceId.Bayer_RGGB:
                    return ColourSpaceId.Bayer_GRBG;
                default:
                    throw new NotImplementedException();
            }
        }

        /// <summary>
        /// Gives the layout seen when the origin moves one row down; it matches the vertical-flip
        /// swap in AdjustForFlip.
        /// </summary>
        public static ColourSpaceId OffsetY(this ColourSpaceId colourSpaceId)
        {
            // As in OffsetX, only the four RGB Bayer layouts are mapped.
            switch(colourSpaceId)
            {
                case ColourSpaceId.Bayer_BGGR:
                    return ColourSpaceId.Bayer_GRBG;
                case ColourSpaceId.Bayer_GBRG:
                    return ColourSpaceId.Bayer_RGGB;
                case ColourSpaceId.Bayer_GRBG:
                    return ColourSpaceId.Bayer_BGGR;
                case ColourSpaceId.Bayer_RGGB:
                    return ColourSpaceId.Bayer_GBRG;
                default:
                    throw new NotImplementedException();
            }
        }

        /// <summary>
        /// Int multiplication: in the default unchecked context a product above int.MaxValue wraps
        /// to a negative or wrong count.
        /// </summary>
        public static int GetPixelCount(this Size size) => size.Width * size.Height;

        public static string Subst(this string format, params object[] args)
        {
            // Thin wrapper over string.Format, so a placeholder index beyond args throws
            // FormatException.
            return string.Format(format, args);
        }

        public static int Constrain(this int value, int min, int max)
        {
            // If min > max, min wins: value 5 with min 10 and max 0 gives 10. EnforceRange gives 0
            // for the same input.
            return Math.Max(min, Math.Min(value, max));
        }

        /// <summary>
        /// Rounds a value up to the next power of 2
        /// </summary>
        public static int NextPowerOfTwo(this int v)
        {
            // Subtracting first keeps exact powers unchanged: 8 becomes 7, the ORs leave 7, and
            // adding one gives 8 again.
            v--;
            // The shifts copy the highest set bit into every lower bit. For 5: 4 becomes 6 after
            // the 1-bit shift and 7 after the rest, then v++ gives 8.
            v |= v >> 1;
            v |= v >> 2;
            v |= v >> 4;
            v |= v >> 8;
            v |= v >> 16;
            // Edge cases: 0 becomes -1, all bits set, which wraps back to 0; inputs above 2^30
            // wrap to int.MinValue.
            v++;
            return v;
        }

        public static double Constrain(this double value, double min, double max)
        {
            // Same ordering as the int overload: min wins when it exceeds max.
            return Math.Max(min, Math.Min(value, max));
        }

        /// <summary>
        /// Determines whether the value is neither Not a Number (NaN) nor infinity
        /// </summary>
        public static bool IsNumeric(this float value)
        {
            if (float.IsNaN(value)) return false;
            if (float.IsInfinity(value)) return false;
            return true;
        }
        /// <summary>
        /// Determines whether the value is neither Not a Number (NaN) nor infinity
        /// </summary>
        public static bool IsNumeric(this double value)
        {
            if (double.IsNaN(value)) return false;
            if (double.IsInfinity(value)) return false;
            return true;
        }

        /// <summary>
        /// Given an item that may or may not be in a sequence, return the index of that item
        /// </summary>
        public static int IndexOf<T>(this IEnumerable<T> sequence, T target)
        {
            // Walks the sequence only until the first match, pairing each item with its position;
            // with no match FirstOrDefault returns null and the result is -1. Instance methods
            // named IndexOf, as on List<T>, take precedence over this extension.
            var itemWithIndex = sequence.Select((item, index) => new { item, index }).FirstOrDefault(x => EqualCheck(x.item, target));
            return itemWithIndex?.index ?? -1;
        }

        private static bool EqualCheck(object item, object target)
        {
            // Two nulls count as equal, so a null target finds the first null item.
            if (item == null && target == null) return true;
            if (item == null || target == null) return false;
            // Uses the virtual Equals of the item, so value types are compared after boxing and
            // custom equality is honoured.
            return item.Equals(target);
        }

        public static bool RespondsTo(this object item, string methodName)
        {
            // GetMethods and GetProperties without binding flags return only public members,
            // inherited ones included; any overload with the name counts.
            if (item.GetType().GetMethods().Any(x => x.Name == methodName)) return true;
            if (item.GetType().GetProperties().Any(x => x.Name == methodName)) return true;
            return false;
        }

        public static double? ParseDouble(this string source)
        {
            if (source == null) return null;
            // Tries the current culture first, then the invariant culture with NumberStyles.Any,
            // which also accepts signs, thousands separators and currency symbols.
            if (double.TryParse(source, out var result)) return result;
            if (double.TryParse(source, System.Globalization.NumberStyles.Any, System.Globalization.CultureInfo.InvariantCulture, out result)) return result;
            return null;
        }
        public static int? ParseInt(this string source)
        {
            if (source == null) return null;
            // Current culture only; overflowing or malformed text returns null instead of
            // throwing.
            if (int.TryParse(source, out var result)) return result;
            return null;
        }
        public static long? ParseLong(this string source)
        {
            if (source == null) return null;
            // Same rules as ParseInt, widened to 64 bits.
            if (long.TryParse(source, out long result)) return result;
            return null;
        }

        /// <summary>
        /// Get the text display version of the value trying to display just 3-4 SF
        /// </summary>
        public static string GetValueText(this double value)
        {
            // Magnitudes below 1e-10 print as 0.00 so rounding noise is not shown in scientific
            // form.
            if (Math.Abs(value) < 1E-10) return value.ToString("F2");
            // The bands give about three significant figures by magnitude: 0.0003 gives 3.0e-4,
            // 0.05 gives .0500, 0.5 gives 0.500, 5 gives 5.00, 50 gives 50.0 and 500 gives 500.
            // Negative values use the band of their magnitude.
            if (Math.Abs(value) < 0.0005) return value.ToString("0.0e-0");
            if (Math.Abs(value) < 0.1) return value.ToString(".0000");
            if (Math.Abs(value) < 1.0) return value.ToString("F3");
            if (Math.Abs(value) < 10.0) return value.ToString("F2");
            if (Math.Abs(value) < 100.0) return value.ToString("F1");
            return value.ToString("F0");
        }

        /// <summary>
        /// Returns bits per channel, not per pixel, so 24bppRgb and 32bppArgb both give 8. Unlisted
        /// formats give 0 instead of throwing.
        /// </summary>
        public static int GetBitDepth(this PixelFormat pixelFormat)
        {
            switch (pixelFormat)
            {
                case PixelFormat.Format8bppIndexed:
                case PixelFormat.Format24bppRgb:
                case PixelFormat.Format32bppRgb:
                case PixelFormat.Format32bppArgb:
                case PixelFormat.Format32bppPArgb:
                    return 8;

                case PixelFormat.Format16bppGrayScale:
                    return 16;

                case PixelFormat.Format48bppRgb:
                case PixelFormat.Format64bppArgb:
                case PixelFormat.Format64bppPArgb:
                    return 16;
            }

            return 0;
        }

        /// <summary>
        /// Whole bytes per pixel, so the 32-bit RGB variants and ARGB all give 4. Unlisted formats
        /// throw, unlike GetBitDepth.
        /// </summary>
        public static int GetBytesPerPixel(this PixelFormat pixelFormat)
        {
            switch(pixelFormat)
            {
                case PixelFormat.Format8bppIndexed:
                    return 1;
                case PixelFormat.Format24bppRgb:
                    return 3;
                case PixelFormat.Format16bppGrayScale:
                    return 2;
                case PixelFormat.Format32bppArgb:
                case PixelFormat.Format32bppPArgb:
                case PixelFormat.Format32bppRgb:
                    return 4;
                case PixelFormat.Format48bppRgb:
                    return 6;
                case PixelFormat.Format64bppArgb:
                case PixelFormat.Format64bppPArgb:
                    return 8;
            }
            throw new ArgumentOutOfRangeException(nameof(pixelFormat));
        }

        /// <summary>
        /// Only mono or RGB can be read from a GDI+ format; Bayer layouts cannot be recovered from
        /// a pixel format.
        /// </summary>
        public static ColourSpaceId GetSpaceId(this PixelFormat pixelFormat)
        {
            switch(pixelFormat)
            {
                case PixelFormat.Format8bppIndexed:
                case PixelFormat.Format16bppGrayScale:
                    return ColourSpaceId.Mono;

                case PixelFormat.Format24bppRgb:
                case PixelFormat.Format32bppRgb:
                case PixelFormat.Format48bppRgb:
                case PixelFormat.Format32bppArgb:
                case PixelFormat.Format32bppPArgb:
                case PixelFormat.Format64bppArgb:
                case PixelFormat.Format64bppPArgb:
                    return ColourSpaceId.RGB;
            }
            throw new ArgumentOutOfRangeException(nameof(pixelFormat), pixelFormat, null);
        }

        /// <summary>
        /// 32bppRgb reports four planes like the ARGB formats, matching its 4-byte layout; 48bppRgb
        /// reports three.
        /// </summary>
        public static int GetPlanes(this PixelFormat pixelFormat)
        {
            switch(pixelFormat)
            {
                case PixelFormat.Format8bppIndexed:
                case PixelFormat.Format16bppGrayScale:
                    return 1;
                case PixelFormat.Format24bppRgb:
                    return 3;
                case PixelFormat.Format32bppRgb:
                    return 4;
                case PixelFormat.Format48bppRgb:
                    return 3;
                case PixelFormat.Format32bppArgb:
                case PixelFormat.Format64bppArgb:
                case PixelFormat.Format32bppPArgb:
                case PixelFormat.Format64bppPArgb:
                    return 4;
            }

            throw new ArgumentOutOfRangeException(nameof(pixelFormat));
        }

        public static string SanitizeFilename(this string targetName)
        {
            // Null or empty input becomes an empty string, whereas SanitizePath returns it
            // unchanged.
            if (string.IsNullOrEmpty(targetName))
                return string.Empty;
            // Combines the invalid path and file-name sets, so directory separators and drive
            // colons are replaced too: "a/b:c" becomes "a_b_c". Only use it on a single name.
            var invalids = System.IO.Path.GetInvalidPathChars().Concat(System.IO.Path.GetInvalidFileNameChars()).Distinct();
            foreach (var c in invalids) targetName = targetName.Replace(c, '_');
            return targetName;
        }

        public static string SanitizePath(this string path)
        {
            if (string.IsNullOrEmpty(path)) return path;
            // Replaces only invalid path characters, so separators and colons survive and the
            // folder structure is kept.
            foreach (var c in  System.IO.Path.GetInvalidPathChars().Distinct()) path = path.Replace(c,'_');
            return path;
        }

        public static string SanitizeFilePath(this string filepath)
        {
            if (string.IsNullOrEmpty(filepath)) return filepath;
            // Splits at the last separator of either kind so the directory and the file name can
            // be cleaned with different rules.
            var lastSep = filepath.LastIndexOfAny(new char[] {'\\', '/'});
            // With no separator the whole string is treated as a file name, so "C:name" becomes
            // "C_name".
            if (lastSep == -1) return filepath.SanitizeFilename();
            var filePart = filepath.Substring(lastSep + 1);
            var dirPart = filepath.Substring(0, lastSep);
            // A bare drive such as "C:" gets a backslash so Path.Combine yields "C:\file" rather
            // than the drive-relative "C:file". "C:/a?.txt" becomes "C:\a_.txt".
            if (dirPart.EndsWith(":"))
                dirPart += "\\";
            return Path.Combine(dirPart.SanitizePath(), filePart.SanitizeFilename());
        }

        public static bool FilePathHasInvalidChars(this string path)
        {
            if (string.IsNullOrEmpty(path))
                return false;
            // Checks only the invalid path characters, not the stricter file-name set that
            // SanitizeFilename uses.
            return path.IndexOfAny(Path.GetInvalidPathChars()) >= 0;
        }

        public static PixelFormat DeterminePixelFormat(this IColourSpace colourSpaceControl, bool debayer)
        {
            // The debayer flag matters only for the four RGB Bayer layouts; mono and CMY-type data
            // always map to a single-channel format.
            switch (colourSpaceControl.ColourSpaceId)
            {
                case ColourSpaceId.RGB:
                    return DetermineRGBPixelFormat(colourSpaceControl);
                case ColourSpaceId.Bayer_RGGB:
                case ColourSpaceId.Bayer_GRBG:
                case ColourSpaceId.Bayer_GBRG:
                case ColourSpaceId.Bayer_BGGR:
                    // 1 byte per pixel debayers to 32bppRgb and 2 bytes to 64bppArgb; without
                    // debayering the raw mosaic is kept as 8bppIndexed or 16bppGrayScale.
                    if (colourSpaceControl.BytesPerPixel == 1)
                    {
                        return debayer ? PixelFormat.Format32bppRgb : PixelFormat.Format8bppIndexed;
                    }
                    else if (colourSpaceControl.BytesPerPixel == 2)
                    {
                        return debayer ? PixelFormat.Format64bppArgb : PixelFormat.Format16bppGrayScale;
                    }
                    // Any other BytesPerPixel falls out of the switch to the
                    // InvalidOperationException below, as do ids not listed.
                    break;
                case ColourSpaceId.Mono:
                case ColourSpaceId.Bayer_CYYM:
                case ColourSpaceId.Bayer_YMCY:
                case ColourSpaceId.Bayer_MYYC:
                    if (colourSpaceControl.BytesPerPixel == 1)
                    {
                        return PixelFormat.Format8bppIndexed;
                    }
                    else if (colourSpaceControl.BytesPerPixel == 2)
                    {
                        return PixelFormat.Format16bppGrayScale;
                    }
                    break;
            }
            // The message includes all three inputs so the failing combination can be seen in
            // logs.
            throw new InvalidOperationException($"Cannot determine pixel format for ColourSpace={colourSpaceControl.ColourSpaceId}, BytesPerPixel={colourSpaceControl.BytesPerPixel}, debayer={debayer}");
        }

        private static PixelFormat DetermineRGBPixelFormat(IColourSpace colourSpaceControl)
        {
            // Total bits per pixel: 8×3 = 24, 16×3 = 48, 8×4 = 32 and 16×4 = 64. Any other product
            // returns Undefined rather than throwing, and DeterminePixelFormat passes that
            // through.
            switch (colourSpaceControl.BitDepth*colourSpaceControl.ColorPlanes)
            {
                case 24:
                    return PixelFormat.Format24bppRgb;
                case 48:
                    return PixelFormat.Format48bppRgb;
                case 32:
                    return PixelFormat.Format32bppRgb;
                case 64:
                    return PixelFormat.Format64bppArgb;
            }
            return PixelFormat.Undefined;
        }

        public static DisposableFrame ToDisposableFrame(this BufferFrame frame)
        {
            // Constructs a DisposableFrame around the frame, for use in a using block.
            return new DisposableFrame(frame);
        }

        /// <summary>
        /// Return the hex representation of an IntPtr value
        /// </summary>
        public static string ToHex(this IntPtr ptr)
        {
            // Pads to the pointer width of the process: 0x1234 becomes 0000000000001234 in a
            // 64-bit process and 00001234 in a 32-bit one.
            return Environment.Is64BitProcess
                ? $"{ptr.ToInt64():X16}"
                : $"{ptr.ToInt32():X8}";
        }

        public static int EnforceRange(this int value, int min, int max)
        {
            // Applies min first and max last, so if min > max the result is max; Constrain gives
            // min for the same input.
            value = Math.Max(value, min);
            return Math.Min(value, max);
        }
        public static double EnforceRange(this double value, double min, double max)
        {
            value = Math.Max(value, min);
            return Math.Min(value, max);
        }
        public static long EnforceRange(this long value, long min, long max)
        {
            value = Math.Max(value, min);
            return Math.Min(value, max);
        }

        /// <summary>
        /// Creates a restore point for a graphics object to allow
        /// cliping and transforms to be safely applied and be removed for
        /// general rendering to be done. This restore point remains active 
        /// until the returned object is Disposed. Warning - Disposing of the graphics object
        /// will release this restore point too.
        /// </summary>
        public static IDisposable SaveState(this Graphics target)
        {
            return new GraphicsRestoreState(target);
        }

        /// <summary>
        /// Runs the action on the dispatcher's thread and waits for it; directly when already there.
        /// </summary>
        public static void RunSyncInUIThread(this Dispatcher dispatcher, Action action)
        {
            // On the dispatcher's own thread the action runs inline; from any other thread Invoke
            // blocks until the UI thread has run it, and exceptions reach the caller either way.
            if (dispatcher.CheckAccess()) action(); else dispatcher.Invoke(action);
        }

        public static T RunSyncInUIThread<T>(this Dispatcher dispatcher, Func<T> func)
        {
            // Same rule as the void overload, returning the function's result to the calling
            // thread.
            return dispatcher.CheckAccess() ? func() : dispatcher.Invoke(func);
        }

    }
}
