using System;

namespace RenreVia.Base
{
	/// <summary>
	/// Window has a setter, so the owning window can be assigned after the display object is
	/// created.
	/// </summary>
	public interface IFrameDisplay
	{
		System.Windows.Forms.IWin32Window Window { get; set; }
        void Clear();

        /// <summary>
        /// This event should be raised whenever the content of the control
        /// changes - for example when the image changes. 
        /// </summary>
        event EventHandler<EventArgs> Invalidate;
	}
}
