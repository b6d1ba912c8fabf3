/*
 * Reports one fixed axis rate range, 0.004 to 5.0, as the only entry in an IAxisRates collection.
 */
using ASCOM.DeviceInterface;
using System;
using System.Collections;

namespace RenreVia.MountProxy.ASCOM
{
    class MeadeAxisRates : global::ASCOM.DeviceInterface.IAxisRates
    {
        public void Dispose()
        {
        }

        private readonly IRate[] _rates = new IRate[] { new MeadeAxisRate() };

        public int Count
        {
            get
            {
                return _rates.Length;
            }
        }

        public IRate this[int Index]
        {
            get
            {
                // Any Index returns the single rate, and Count is always 1.
                return _rates[0];
            }
        }

        IEnumerator IAxisRates.GetEnumerator()
        {
            return _rates.GetEnumerator();
        }
    }

    class MeadeAxisRate : IRate
    {
        public void Dispose()
        {
        }

        public double Maximum
        {
            // Each new MeadeAxisRates gets its own rate with these defaults, and the setters can
            // change the range it reports.
            get;set;
        } = 5.0;

        public double Minimum
        {
            get;set;
        } = 0.004;
    }

}
