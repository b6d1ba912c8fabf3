/*
 * Lists the camera's resolutions as "WxH" strings, built once at construction. The current choice
 * is not stored here but read from and written to the camera's ESize index.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.Contracts;
using RenreVia.Base;
using RenreVia.Base.Features;
using RenreVia.Base.PropertyControls;

namespace RenreVia.Cameras.Pelrolia
{
	internal class ResolutionFeature : FeatureBase, IEnumFeature
	{
		private readonly List<string> _availableResolutions = new List<string>();
		private readonly PInvoke.Pelrolia.PelroliaCam _cam;

		public ResolutionFeature(PInvoke.Pelrolia.PelroliaCam cam) :
			base(ControlNames.CaptureArea)
		{
			_cam = cam;

			var num = _cam.ResolutionNumber;
			for (uint i = 0; i < num; i++)
			{
				var r = cam.GetResolution(i);
				_availableResolutions.Add(string.Format("{0}x{1}", r.Width, r.Height));
			}
		}

		public string Value {
			// ESize indexes the list built in the constructor, so index i matches
			// GetResolution(i).
			get { return _availableResolutions[(int)_cam.ESize]; }
			set {
				Contract.Requires(value != null);
				// An exact string match, such as "640x480", is required; any other string throws
				// and leaves ESize unchanged.
				var index = _availableResolutions.IndexOf(value);
				if (index < 0)
					throw new ArgumentOutOfRangeException("value");
				_cam.ESize = (uint)index;
			}
		}

		public IEnumerable<string> GetAvailableValues()
		{
			return _availableResolutions;
		}
	}
}
