using System.Collections.Generic;
using System.Linq;

namespace AlvaRa.ASISDK.ObjectModel
{
	/// <summary>
	/// The ASI cameras connected now, one Camera object per camera index.
	/// </summary>
	public static class ASICameras
	{
		public static IEnumerable<Camera> Cameras
		{
			get
			{
				var count = ASICameraDll.GetNumOfConnectedCameras();
				var cameras = new List<Camera>();
				for (var i = 0; i < count; i++)
				{
					cameras.Add(new Camera(i));
				}
				return cameras;
			}
		}

		/// <summary>
		/// The camera with this id, or null when no connected camera has it.
		/// </summary>
		public static Camera GetCamera(int cameraId)
		{
			return Cameras.FirstOrDefault(x => x.CameraId == cameraId);
		}
	}
}
