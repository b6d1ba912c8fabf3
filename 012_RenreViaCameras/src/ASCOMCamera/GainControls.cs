/*
 * Two gain settings for the ASCOM proxy, both of which read and write the camera's Gain on every
 * access instead of keeping a copy. IntegerGainControl is used when the driver reports a numeric
 * range and treats Gain as the value itself. DiscreteGainsControl is used with a list of named
 * gains and treats Gain as an index into that list. Both save and load their values through
 * PropertyUtils.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using System.IO;
using RenreVia.Interfaces;
using RenreVia.Base.PropertyControls;
using global::ASCOM.DeviceInterface;
using System.Windows.Forms;

namespace RenreVia.Cameras.ASCOMCamera
{
	/// <summary>
	/// For cameras providing a range of integer gains
	/// </summary>
    internal class IntegerGainControl : IIntPropertyControl
    {
		readonly ICameraV2 _camera;
		readonly short _min, _max;
		/// <summary>
		/// Holds the camera gain at construction time, which is offered as the default.
		/// </summary>
		readonly int _default;
		
		public IntegerGainControl(ICameraV2 camera, short min, short max)
		{
			_camera = camera;
			_min = min;
			_max = max;
			_default = camera.Gain;
		}
		
		#region IIntPropertyControl Members

        public string Name
        {
            get { return "Gain"; }
        }

        public CommonPropertyIDs Id
        {
            get { return CommonPropertyIDs.Gain; }  
        }

        public bool Available
        {
            get { return true; }
        }

        public event EventHandler<EventArgs> Changed;

        public void Initialize()
        {
            
        }

        public void WriteValue(TextWriter tw)
        {
            PropertyUtils.WriteValue(this, tw);
        }

        public void ReadValue(string value)
        {
            PropertyUtils.ReadValue(this, value);
        }

        public void Refresh()
        {
            
        }

        public bool StopPreviewWhenChanging
        {
            get { return false; }
        }

        public bool ManualAvailable
        {
            get { return true; }
        }

        public bool AutoAvailable
        {
            get { return false; }
        }

        public bool Automatic
        {
            get
            {
                return false;
            }
            set
            {
                throw new NotImplementedException();
            }
        }

        public int Minimum
        {
            get { return _min; }
        }

        public int Maximum
        {
            get { return _max; }
        }

        public int Default
        {
            get { return _default; }
        }

        /// <summary>
        /// Goes straight to the driver on each access. The int is narrowed to short on write, and
        /// the range is expressed only through Minimum and Maximum.
        /// </summary>
        public int Value
        {
            get
            {
                return _camera.Gain;
            }
            set
            {
                _camera.Gain = (short)value;
            }
        }

        public int Step
        {
            get { return 1; }
        }

        #endregion
    }

	/// <summary>
	/// For cameras providing the gain as a discrete set of values
	/// </summary>
    internal class DiscreteGainsControl : IDiscreteValuePropertyControl
    {
		readonly ICameraV2 _camera;
		/// <summary>
		/// Holds each driver entry as a string, in the driver's order, so a string's position is
		/// the index the driver uses as its Gain.
		/// </summary>
		readonly List<string> _values = new List<string>();
		
		public DiscreteGainsControl(ICameraV2 camera, ArrayList gains)
		{
			_camera = camera;
			foreach( object g in gains )
			{
				_values.Add(g.ToString());
			}
		}
		
#region IDiscretePropertyControl Members

        public string Name
        {
            get { return "Gain"; }
        }

        public CommonPropertyIDs Id
        {
            get { return CommonPropertyIDs.Gain; }
        }

        public bool Available
        {
            get { return true; }
        }

        public event EventHandler<EventArgs> Changed;

        public void Initialize()
        {
            
        }

        public void WriteValue(TextWriter tw)
        {
            PropertyUtils.WriteValue(this, tw);
        }

        public void ReadValue(string value)
        {
            PropertyUtils.ReadValue(this, value);
        }

        public void Refresh()
        {
            
        }

        public IEnumerable<string> AvalailableValues
        {
            get { return _values; }
        }

        /// <summary>
        /// Here Gain is an index: the getter looks it up in _values, and the setter writes the
        /// position of the given string. A string not in the list makes IndexOf give -1 and is
        /// ignored.
        /// </summary>
        public string Value
        {
            get
            {
                return _values[_camera.Gain];
            }
            set
            {
                short index = (short)_values.IndexOf(value);
                if (index != -1)
                {
                    _camera.Gain = index;
                }
            }
        }

#endregion

        public bool HasProperties
        {
            get { return false; }
        }

        public void ShowProperties()
        {
            throw new NotImplementedException();
        }

        public bool StopPreviewWhenChanging
        {
            get { return false; }
        }
    }
}
