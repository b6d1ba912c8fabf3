using System;
using System.Windows.Forms;
using RenreVia.Interfaces;

namespace RenreVia.UI
{
	class IntPropertySlider : PropertySlider<int, IIntPropertyControl>
	{
		/// <summary>
		/// Clamps below Minimum first, then above Maximum; if Minimum exceeds Maximum, the result
		/// ends up as Maximum.
		/// </summary>
		protected override void EnsureValueInRange()
		{
			// Ensure the Value of the camera control is in range.  Can't store value
			// here as camera is polled by timer for new value.
			_property.Value = Math.Max(_property.Value, _property.Minimum);
			_property.Value = Math.Min(_property.Value, _property.Maximum);
		}

		/// <summary>
		/// Values are already int, so both conversions pass them through unchanged.
		/// </summary>
		protected override int ConvertToInt(int t)
		{
			return t;
		}

		protected override int ConvertFromInt(int p)
		{
			return p;
		}
	}
}
