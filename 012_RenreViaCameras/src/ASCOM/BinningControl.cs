/*
 * Exposes an ASCOM camera's binning as a discrete property whose values are strings like "2x2".
 * The constructor builds the offered modes from the camera's bin limits. Reading the value reports
 * the camera's current BinX and BinY; setting it parses the string, pauses the preview while
 * writing both axes, and raises Changed.
 */
using System;
using System.Collections.Generic;
using System.IO;
using ASCOM.DeviceInterface;
using RenreVia.Base.PropertyControls;
using RenreVia.Interfaces;

namespace RenreVia.Cameras.ASCOM{
	internal class BinningControl : IDiscreteValuePropertyControl{
		private readonly ICameraV2 _camera;
		private readonly List<string> _values = new List<string>();
		private readonly IPreviewControl _previewControl;
		public BinningControl(ICameraV2 _camera, IPreviewControl _previewControl){
			this._camera = _camera;
			this._previewControl = _previewControl;

			var maxBinX = _camera.MaxBinX;
			var maxBinY = _camera.MaxBinY;

			// With asymmetric binning every X/Y pair is offered, so MaxBinX=2 and MaxBinY=2 give
			// 1x1, 1x2, 2x1, 2x2; otherwise only square modes up to MaxBinY.
			if (_camera.CanAsymmetricBin){
				for (var x = 1; x <= maxBinX; x++){
					for (var y = 1; y <= maxBinY; y++){
						_values.Add(x + "x" + y);
					}
				}
			} else{
				for (var y = 1; y <= maxBinY; y++){
					_values.Add(y + "x" + y);
				}
			}
		}

		public IEnumerable<string> AvalailableValues{
			get { return _values; }
		}
		public string Value{
			get { return _camera.BinX + "x" + _camera.BinY; }
			set{
				var parts = value.Split('x');
				var x = int.Parse(parts[0]);
				var y = int.Parse(parts[1]);
				// Writing the current mode again returns early, so the preview is not restarted.
				if (x == _camera.BinX && y == _camera.BinY){
					return;
				}

				// Changed fires while the preview is still stopped; the preview restarts only
				// afterwards.
				_previewControl.StopPreview();
				_camera.BinX = (short) x;
				_camera.BinY = (short) y;
				if (Changed != null){
					Changed(this, null);
				}

				_previewControl.StartPreview();
			}
		}

		public bool HasProperties{
			get { return false; }
		}
		public void ShowProperties(){}
		public event EventHandler<EventArgs> Changed;

		public string Name{
			get { return Resource.BinningControl_Name_Binning; }
		}
		public CommonPropertyIDs Id{
			get { return new CommonPropertyIDs(); }
		}

		public void Initialize(){}
		public void WriteValue(TextWriter tw){
			PropertyUtils.WriteValue(this, tw);
		}
		public void ReadValue(string value){
			PropertyUtils.ReadValue(this, value);
		}

		public void Refresh(){}
		public bool Available{
			// Unavailable when a single mode exists, such as symmetric binning with MaxBinY=1
			// giving only "1x1".
			get { return _values.Count > 1; }
		}
		public bool StopPreviewWhenChanging{
			get { return true; }
		}
	}
}
