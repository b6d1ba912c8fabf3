/*
 * Builds lookup tables that map input pixel levels to output levels for display stretching.
 * CachingLevelStretch keeps one 16-bit table and one 8-bit table, recomputing each only when its
 * requested level counts change, and gets the values from the subclass's CalculateLookupTable.
 * Both stretches rescale each input level to 0..1 between the black and white points and clamp it.
 * They then bend it so the mid-tone point lands near half output and scale the result to
 * outputLevels - 1.
 */
using System;
using System.Linq;

namespace RenreVia.Base.Interfaces
{
    public abstract class CachingLevelStretch : ILevelStretch
    {

        private ushort[] _cache;
        private byte[] _cache8;
        private int _cachedInputLevels;
        private int _cachedOutputLevels;
        private int _cached8InputLevels;

        protected abstract ushort[] CalculateLookupTable(int inputLevels, int outputLevels);

        public ushort[] GetLookupTable(int inputLevels, int outputLevels)
        {
            // Only the level counts form the cache key; the black, mid-tone and white points are
            // not part of it.
            if (_cache != null && inputLevels == _cachedInputLevels && outputLevels == _cachedOutputLevels)
            {
                return _cache;
            }

            _cache = CalculateLookupTable(inputLevels, outputLevels);
            _cachedInputLevels = inputLevels;
            _cachedOutputLevels = outputLevels;
            return _cache;
        }

        /// <summary>
        /// The 8-bit cache keeps its own cached input level field.
        /// </summary>
        public byte[] GetLookupTable8(int inputLevels)
        {
            if (_cache8 != null && inputLevels == _cached8InputLevels)
            {
                return _cache8;
            }

            // Asking for 256 output levels keeps every value in 0..255, so the byte cast loses
            // nothing; the separate key lets 16-bit and 8-bit requests alternate without evicting
            // each other.
            _cache8 = CalculateLookupTable(inputLevels, 256).Select(x => (byte)x).ToArray();
            _cached8InputLevels = inputLevels;
            return _cache8;
        }
    }

    public abstract class ThreeLevelStretch : CachingLevelStretch
    {
        protected double _blackPoint;
        protected double _midTonePoint;
        protected double _whitePoint;

        protected ThreeLevelStretch(double blackPoint, double midTonePoint, double whitePoint)
        {
            _blackPoint = blackPoint;
            _midTonePoint = midTonePoint;
            _whitePoint = whitePoint;
        }
    }

    public class GammaLevelStretch : ThreeLevelStretch
    {
        public GammaLevelStretch(double blackPoint, double midTonePoint, double whitePoint) : base(blackPoint,
            midTonePoint, whitePoint)
        {
        }

        override protected ushort[] CalculateLookupTable(int inputLevels, int outputLevels)
        {
            var inLevels = inputLevels;
            var outLevels = outputLevels - 1;
            // Gamma is chosen so that the mid-tone's normalised position raised to gamma is 0.5:
            // black 0, mid 0.25, white 1 gives log 0.5 / log 0.25 = 0.5, and 0.25^0.5 = 0.5.
            var gamma = Math.Log(0.5) / Math.Log((_midTonePoint - _blackPoint + .00001) / (_whitePoint - _blackPoint + .00001));
            var gammaArray = new ushort[inLevels];
            for (var i = 0; i < inLevels; i++)
            {
                var x = (float)i / (inLevels - 1);
                x = (float)((x - _blackPoint) / (_whitePoint - _blackPoint));
                x = Math.Min(1, Math.Max(0, x));
                var y = Math.Pow(x, gamma);
                gammaArray[i] = (ushort)(y * outLevels);
            }

            return gammaArray;
        }
    }

    public class ReciprocalLevelStretch : ThreeLevelStretch
    {
        public ReciprocalLevelStretch(double blackPoint, double midTonePoint, double whitePoint) : base(blackPoint,
            midTonePoint, whitePoint)
        {
        }

        override protected ushort[] CalculateLookupTable(int inputLevels, int outputLevels)
        {
            var inLevels = inputLevels;
            var midScale = (_midTonePoint - _blackPoint) / (_whitePoint - _blackPoint);
            // At x = midScale, y works out to (1.001 - midScale) / (2.001 - 2*midScale), close to
            // 0.5. With midScale 0.25, rec is about 0.499 and y is about 0.5003, while x = 0 gives
            // 0 and x = 1 gives 1.
            var rec = midScale / (1.001 - 2 * midScale);
            var outLevels = outputLevels - 1;
            var recArray = new ushort[inLevels];
            for (var i = 0; i < inLevels; i++)
            {
                var x = (float)i / (inLevels - 1);
                x = (float)((x - _blackPoint) / (_whitePoint - _blackPoint));
                x = Math.Min(1, Math.Max(0, x));
                var y = (-rec / (x + rec) + 1) / (-rec / (rec + 1) + 1);
                recArray[i] = (ushort)(y * outLevels);
            }

            return recArray;
        }
    }
}
