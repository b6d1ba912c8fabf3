/*
 * Holds one control's capabilities, copied from a ControlCaps struct when Camera.Controls builds
 * the list, and reads or writes the control's live value through the camera id it was given.
 */
namespace AlvaRa.ASISDK.ObjectModel
{
	/// <summary>
	/// One control of an open camera (gain, exposure, ...). Value and IsAuto are read from and
	/// written to the camera on each access.
	/// </summary>
	public class CameraControl
	{
		private readonly int _cameraId;

		internal CameraControl(int cameraId, ASICameraDll.ControlCaps caps)
		{
			_cameraId = cameraId;
			Name = caps.Name;
			Description = caps.Description;
			ControlType = caps.ControlType;
			MinValue = caps.MinValue;
			MaxValue = caps.MaxValue;
			DefaultValue = caps.DefaultValue;
			// Native nonzero ints become true.
			IsAutoAvailable = caps.IsAutoSupported != 0;
			Writeable = caps.IsWritable != 0;
		}

		public string Name { get; private set; }

		public string Description { get; private set; }

		public ASICameraDll.ControlType ControlType { get; private set; }

		public int MinValue { get; private set; }

		public int MaxValue { get; private set; }

		public int DefaultValue { get; private set; }

		public bool IsAutoAvailable { get; private set; }

		public bool Writeable { get; private set; }

		public int Value
		{
			get
			{
				int value, isAuto;
				ASICameraDll.Check(ASICameraDll.GetControlValue(_cameraId, ControlType, out value, out isAuto));
				return value;
			}
			set
			{
				// The native set takes the value and the auto flag together, so this first reads
				// the current flag from the camera and sends it back unchanged; one write costs
				// two native calls.
				ASICameraDll.Check(ASICameraDll.SetControlValue(_cameraId, ControlType, value, IsAuto ? 1 : 0));
			}
		}

		public bool IsAuto
		{
			get
			{
				int value, isAuto;
				ASICameraDll.Check(ASICameraDll.GetControlValue(_cameraId, ControlType, out value, out isAuto));
				return isAuto != 0;
			}
			set
			{
				// Likewise, this reads the current value first so that switching auto on or off
				// resends it. MinValue and MaxValue are not enforced here.
				ASICameraDll.Check(ASICameraDll.SetControlValue(_cameraId, ControlType, Value, value ? 1 : 0));
			}
		}
	}
}
