/*
 * Exposes a camera's binning as a list of string choices and passes the chosen one to the camera.
 * The constructor builds the list once from the camera's maximum bin, capped at 8 per axis.
 * Cameras that can bin asymmetrically get "NxM" strings; other cameras get single numbers. Value
 * formats the cached point in the same style. Setting Value parses the string, stores the point
 * and calls Bin on the camera. Refresh and ApplyValue do nothing, so the camera's binning is read
 * only once, in the constructor.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using RenreVia.Base.PropertyControls;

namespace RenreVia.Base.Features
{
    public class BinningFeature : IEnumFeature
    {
        readonly List<string> _values = new List<string>();
        readonly ICameraWithBinning _camera;
        readonly bool _canAsymmetricBin;
        Point _value;
        public BinningFeature(ICameraWithBinning camera)
        {
            _camera = camera;
            Point maxBin = _camera.GetMaxBin();
            // Caps each axis at 8; e.g. a maximum of 16x4 gives maxX 8 and maxY 4.
            int maxX = Math.Min(maxBin.X, 8);
            int maxY = Math.Min(maxBin.Y, 8);
            _canAsymmetricBin = _camera.CanAsymmetricBin();
            if (_canAsymmetricBin)
            {
                //Offer the symmetric ones first
                for (int i = 1; i <= Math.Min(maxX, maxY); i++)
                    _values.Add(i + "x" + i);
                // The other pairs follow; with maxX 2 and maxY 3 the full list is 1x1, 2x2, 1x2,
                // 1x3, 2x1, 2x3.
                for (int i = 1; i <= maxX; i++)
                { 
                    for (int j = 1; j <= maxY; j++)
                    {
                        if(i != j)
                            _values.Add(i + "x" + j);
                    }
                }
                
            }
            else
            {
                // Symmetric-only cameras get plain numbers from 1 up to the capped Y maximum.
                for (int i = 1; i <= maxY; i++)
                    _values.Add(i.ToString());
            }
            _value = _camera.GetBin();


        }

        public string Value
        {
            get
            {
                var current = _value;
                return _canAsymmetricBin ? (current.X + "x" + current.Y) : current.X.ToString();
            }
            set
            {
                if (_canAsymmetricBin)
                {
                    // Expects the "NxM" form: a string without an x leaves values[1] out of range,
                    // and non-numeric parts make int.Parse throw.
                    string[] values = value.Split('x');
                    int x = int.Parse(values[0]);
                    int y = int.Parse(values[1]);
                    _value = new Point(x, y);
                    _camera.Bin(_value);
                }
                else
                {
                    // The single number applies to both axes, so "2" bins 2x2.
                    int bin = int.Parse(value);
                    _value = new Point(bin, bin);
                    _camera.Bin(_value);
                }

            }
        }

        public IEnumerable<string> GetAvailableValues()
        {
            return _values;
        }

        public void Refresh()
        { }

        public void ApplyValue()
        { }

        public PropertyName Name => ControlNames.Binning;

        public string Id => CommonPropertyIDs.Binning.ToString();      

        public bool IsImplemented => true;

        /// <summary>
        /// Offered only when there is more than one choice, that is, when the capped maximum
        /// exceeds 1 on an axis.
        /// </summary>
        public bool IsAvailable => _values.Count > 1;

        public bool IsReadable => true;

        public bool IsWritable => true;
    }
}
