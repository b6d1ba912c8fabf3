/*
 * Turns a getter and setter delegate into an integer feature. The value is read once at
 * construction and cached, and later writes are pushed through the setter.
 */
using System;
using RenreVia.Base.Features;
using RenreVia.Base.PropertyControls;

namespace RenreVia.Cameras.Pelrolia
{
	internal class LambdaIntFeature : IntFeatureBase
	{
		private readonly Action<int> _setter;
		private int _value;

		public LambdaIntFeature(PropertyName name, Action<int> setter, Func<int> getter,
			int min, int max, int def, Func<bool> isAvailable) :
			base(name, isAvailable)
		{
			_setter = setter;
			_value = getter();
			Initialize(new PInvoke.Pelrolia.PelroliaCam.Range(min, max, def));
		}

		public override long Value {
			get { return _value; }
			set {
				// Skips the setter when the value is unchanged; ApplyValue resends the cached
				// value every time.
				if (_value == value)
					return;
				_value = (int)value;
				_setter(_value);
			}
		}

		public override void ApplyValue()
		{
			_setter(_value);
		}
	}
}
