/*
 * Wraps the exposure control so that, outside long exposures, writes are throttled per frame. The
 * first change after a frame is written at once, and later ones are held until OnFrame, which
 * either applies the held value or unlocks the feature. While the current exposure exceeds
 * 2000000, writes go straight through and a video restart is requested once until RestartComplete
 * is called.
 */
using System;
using RenreVia.Base.PropertyControls;
using AlvaRa.ASISDK.ObjectModel;

namespace RenreVia.Cameras.ASI {
	class ExposureIntFeature : IntFeature {
		private readonly object _lock = new object();
		private long? _pendingValue;
		private bool _lockedForFrame;
		private bool _pendingRestart;

		public ExposureIntFeature(PropertyName name, CameraControl control)
			: base(name, control) {

		}

		public override long Value {
			get { return _pendingValue ?? base.Value; }
			set {
				lock (_lock) {
					//Special case - changing exposure while in long exposure mode requires a restart
					if (base.Value > 2000000) {
						base.Value = value;
						if (!_pendingRestart) {
							VideoRestartRequested?.BeginInvoke(this, null, null, null);
							_pendingRestart = true;
						}
						return;
					}
					if (_lockedForFrame) {
						_pendingValue = value;
						return;
					}
					_lockedForFrame = true;
				}
				base.Value = value;
			}
		}

		public event EventHandler<EventArgs> VideoRestartRequested;

		public void OnFrame() {
			lock (_lock) {
				if (_pendingValue != null) {
					base.Value = Value;
					_pendingValue = null;
				}
				else {
					_lockedForFrame = false;
				}
			}
		}

		public void RestartComplete() {
			_pendingRestart = false;
		}
	}
}
