/*
 * Holds an exposure time in seconds as a plain in-memory value. Setting Value raises Changed only
 * when the number actually differs. ExposureMs converts to and from milliseconds through Value,
 * and reading and writing the stored text go through PropertyUtils. The range is fixed at 0.3 to
 * 300 with a default of 1, and automatic mode is never available.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using RenreVia.Base;
using RenreVia.Base.PropertyControls;
namespace RenreVia.LXMod
{
	public class LXExposureControl : IDoubleExposureProperty, IDoublePropertyControl, IValuePropertyControlT<double>, IValuePropertyControl, IBasePropertyControl, IAutoCapable, IExposurePropertyControl, IExposureProperty
	{
		/// <summary>
		/// Exposure time in seconds, set to 1.0 by Initialize from the constructor.
		/// </summary>
		private double _value;

		public LXExposureControl()
		{
			this.Initialize();
		}

		[SuppressMessage("Microsoft.Performance", "CA1822:MarkMembersAsStatic")]
		public bool HasProperties
		{
			get
			{
				return false;
			}
		}

		public bool Available
		{
			get
			{
				return true;
			}
		}

		public void Initialize()
		{
			this._value = 1.0;
		}

		public double Value
		{
			get
			{
				return this._value;
			}
			set
			{
				// The comparison and the event args are taken before overwriting so the old value
				// is kept; setting 2.0 over 1.0 raises Changed with 1.0 and 2.0, while setting 1.0
				// again raises nothing.
				bool flag = this._value != value;
				CameraPropertyChangedEventArgs ev = new CameraPropertyChangedEventArgs(this._value, value);
				this._value = value;
				if (flag && this.Changed != null)
				{
					this.Changed(this, ev);
				}
			}
		}

		public event EventHandler<CameraPropertyChangedEventArgs> Changed;

		public PropertyName Name
		{
			get
			{
				return ControlNames.Exposure;
			}
		}

		public void WriteValue(TextWriter tw)
		{
			PropertyUtils.WriteValue<double>(this, tw);
		}

		public void ReadValue(string value)
		{
			PropertyUtils.ReadValue<double>(this, value);
		}

		/// <summary>
		/// Refresh and ApplyValue are empty, so the value exists only in _value.
		/// </summary>
		public void Refresh()
		{
		}

		public void ApplyValue()
		{
		}

		public CommonPropertyIDs Id
		{
			get
			{
				return CommonPropertyIDs.Exposure;
			}
		}

		public bool Logarithmic
		{
			get
			{
				return true;
			}
		}

		public double DisplayScaling
		{
			get
			{
				return 1.0;
			}
		}

		public bool ManualAvailable
		{
			get
			{
				return true;
			}
		}

		public bool AutoAvailable
		{
			get
			{
				return false;
			}
		}

		public bool Automatic
		{
			get
			{
				return false;
			}
			set
			{
				// The assigned value is ignored and Automatic stays false, yet AutoChanged is
				// still raised with null args on every set.
				if (this.AutoChanged != null)
				{
					this.AutoChanged(this, null);
				}
			}
		}

		public double Minimum
		{
			get
			{
				// Minimum and Maximum are in seconds; the Value setter itself does not clamp to
				// them.
				return 0.3;
			}
		}

		public double Maximum
		{
			get
			{
				return 300.0;
			}
		}

		public double Default
		{
			get
			{
				return 1.0;
			}
		}

		[SuppressMessage("Microsoft.Performance", "CA1822:MarkMembersAsStatic")]
		public void ShowProperties()
		{
		}

		public bool StopPreviewWhenChanging
		{
			get
			{
				return false;
			}
		}

		public string ToolTip
		{
			get
			{
				// The format asks for the seconds value with two decimals and an "s" suffix.
				return "{0:F2} s".Subst(new object[]
				{
					this._value
				});
			}
		}

		public double ExposureMs
		{
			get
			{
				// Value is in seconds, so 0.3 s reads as 300 ms, and setting 2500 ms stores 2.5 s
				// through Value, which can raise Changed.
				return this._value * 1000.0;
			}
			set
			{
				this.Value = value / 1000.0;
			}
		}

		public RawExposureValueType ExposureValueType
		{
			get
			{
				return RawExposureValueType.Raw;
			}
		}

		public string ValueText
		{
			get
			{
				double value = this.Value;
				return value.GetValueText();
			}
		}

		public double? TryParse(string text)
		{
			return text.ParseDouble();
		}

		public event EventHandler<EventArgs> AutoChanged;

		public bool Enabled
		{
			get
			{
				return true;
			}
		}

		public void SetEnabled(bool value)
		{
		}

		public bool DeviceIndependent => false;

		public int LoadOrder => 0;

		/// <summary>
		/// Returns the same text as ValueText.
		/// </summary>
		public string ValueAsString => ValueText;

		public bool IsFromCamera { get; set; }

		public string BlocksProfileSaving() => null;

		public double ResolutionMs => 1.0;
	}
}
